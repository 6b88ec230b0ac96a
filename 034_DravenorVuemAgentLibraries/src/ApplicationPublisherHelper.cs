/*
 * Starts the program named in the first argument, optionally after a delay read from the registry
 * and after a per-session named mutex, if it exists, has been acquired and released. All of it
 * runs inside the constructor. A one-shot timer signals an event that the constructor blocks on,
 * and an integer flag shared with the timer callback through Interlocked decides whether that
 * signal is sent. Any exception is written to the console, and the finally block stops and
 * disposes the timer.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Libraries
{
    public class ApplicationPublisherHelper : IDisposable
    {
        public static readonly string AgentConfigKey = "Software\\Dravenor\\VUEM\\VUEMAgent";
        /// <summary>
        /// Starts unsignalled and resets itself after releasing one waiter, so the single timer
        /// firing wakes the single wait in the constructor.
        /// </summary>
        private readonly AutoResetEvent _autoEvent = new AutoResetEvent(false);

        private readonly object _lockObject = new object();
        private readonly int _rdsSessionId = RdsHelper.GetCurrentRdsSessionId();
        /// <summary>
        /// The value 1 means disposed and 0 means active; it starts at 1 so the timer callback
        /// stays inert until the constructor clears it.
        /// </summary>
        private int IsDisposedValue = 1;

        private string[] _inputArgs;
        private readonly Timer _stateTimer;

        public ApplicationPublisherHelper(string[] args)
        {
            try
            {
                SetInputArgs(args);
                var _delay = 0;
                using (var agentRegistryKey = Registry.LocalMachine.OpenSubKey(AgentConfigKey))
                {
                    if (agentRegistryKey != null)
                    {
                        // A missing value gives 0, so there is no delay; a non-numeric value makes
                        // int.Parse throw, and the outer catch then skips both the mutex wait and
                        // the launch.
                        _delay = int.Parse(agentRegistryKey.GetValue("AppPublishingTimerInterval", 0).ToString());
                    }
                }
                if (_delay > 0)
                {
                    // The flag is cleared before the timer is created, so the callback finds the
                    // helper active when it fires; a period of -1 makes the timer fire only once.
                    lock (_lockObject)
                    {
                        SetIsDisposed(false);
                        _stateTimer = new Timer(StartAppLaunchThread, null, _delay, -1);
                    }

                    Console.WriteLine(string.Empty);
                    Console.WriteLine("Application Publishing Timer Interval is {0} ms", _delay);
                    Console.WriteLine(string.Empty);

                    // Blocks until the callback sets the event, about _delay milliseconds later.
                    WaitForAppLaunch();
                }

                OpenWFProfileMutex();

                ExecuteApplication();
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine("Got Exception." + ex.Message);
                Console.WriteLine(string.Empty);
            }
            finally
            {
                lock (_lockObject)
                {
                    if (_stateTimer != null)
                    {
                        // Cancels any pending firing before disposal, and the flag set to true
                        // makes a late callback skip the Set.
                        _stateTimer.Change(-1, -1);
                        _stateTimer.Dispose();
                        SetIsDisposed(true);
                    }
                }
            }
        }

        private bool IsDisposed()
        {
            // Comparand and replacement are both 1, so the field never changes; this is only an
            // atomic read.
            return Interlocked.CompareExchange(ref IsDisposedValue, 1, 1) == 1;
        }

        #region IDisposable Support

        private void SetIsDisposed(bool value)
        {
            Interlocked.Exchange(ref IsDisposedValue, (value ? 1 : 0));
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support

        private string[] GetInputArgs()
        {
            return _inputArgs;
        }

        private void SetInputArgs(string[] value)
        {
            _inputArgs = value;
        }

        private void StartAppLaunchThread(object stateInfo)
        {
            if (!IsDisposed())
            {
                _autoEvent.Set();
            }
        }

        private void WaitForAppLaunch()
        {
            _autoEvent.WaitOne();
        }

        private void OpenWFProfileMutex()
        {
            Mutex mutex = null;
            try
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine("Looking for mutex for current session - {0}.", _rdsSessionId);
                Console.WriteLine(string.Empty);

                // The session id is appended, so session 3 opens "Global\\VUEM_WFProfileMutex_3";
                // the Global prefix makes the name visible across sessions.
                mutex = Mutex.OpenExisting("Global\\VUEM_WFProfileMutex_" + _rdsSessionId);

                Console.WriteLine(string.Empty);
                Console.WriteLine("Got mutex for current session - {0} successfully.", _rdsSessionId);
                Console.WriteLine(string.Empty);

                // Waits without a timeout until the current owner releases it; the finally block
                // releases it straight away, so it acts as a gate and is not held during the
                // launch.
                mutex.WaitOne();
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                //Mutex not found.
                return;
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine("Got Exception trying to find existing mutex.." + ex.Message);
                Console.WriteLine(string.Empty);
                return;
            }
            finally
            {
                // Also runs after the returns in the catch blocks; mutex is still null when
                // OpenExisting failed.
                ReleaseMutext(mutex);
            }
        }

        private static void ReleaseMutext(Mutex _mutex)
        {
            if (_mutex == null) return;
            try
            {
                // ReleaseMutex throws when this thread does not own the mutex, and that exception
                // is swallowed.
                _mutex.ReleaseMutex();
            }
            catch
            {
            }
        }

        private void ExecuteApplication()
        {
            if (GetInputArgs().Length == 0)
            {
                return;
            }
            var cmdLineArgs = string.Empty;
            if (GetInputArgs().Length > 1)
            {
                // Arguments after the first are quoted and joined with separators, so
                // {"app.exe","a b","c"} becomes "\"a b\" c " before the last character is dropped.
                for (var i = 1; i < GetInputArgs().Length; i++)
                {
                    cmdLineArgs = cmdLineArgs + QuoteArg(GetInputArgs()[i]) + MiscUtils.Space(1);
                }
                if (!string.IsNullOrEmpty(cmdLineArgs))
                {
                    cmdLineArgs = MiscUtils.Left(cmdLineArgs, cmdLineArgs.Length - 1);
                }
            }

            if (!string.IsNullOrEmpty(cmdLineArgs))
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine(@"Executing {0}{1}with command line arg {2}", GetInputArgs()[0],
                    MiscUtils.Space(1), cmdLineArgs);
                Console.WriteLine(string.Empty);
            }
            else
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine("Executing " + GetInputArgs()[0]);
                Console.WriteLine(string.Empty);
            }

            try
            {
                using (var proc = new Process())
                {
                    proc.StartInfo.FileName = GetInputArgs()[0];
                    if (!string.IsNullOrEmpty(cmdLineArgs))
                    {
                        proc.StartInfo.Arguments = cmdLineArgs;
                    }
                    // Shell execution lets FileName resolve through file associations; disposing
                    // the Process object right after Start does not end the started program.
                    proc.StartInfo.UseShellExecute = true;
                    proc.Start();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine(@"Got Exception while executing an application" + ex.Message);
                Console.WriteLine(string.Empty);
            }
        }

        private static string QuoteArg(string arg)
        {
            // Entries with whitespace are wrapped in quotes so they stay a single argument.
            if (arg.IndexOf(' ') < 0 && arg.IndexOf('\t') < 0)
            {
                return arg;
            }
            // Backslashes that precede a quote are doubled and the quote is escaped, so say "hi"
            // becomes say \"hi\"; arguments without a space or tab are never rewritten.
            var escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so the added closing quote is not escaped, for
            // example C:\my dir\ becomes "C:\my dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Does nothing; the timer is already released in the constructor's finally block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
