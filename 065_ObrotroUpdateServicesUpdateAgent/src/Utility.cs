/*
 * Static helpers for the agent: starting external processes with or without waiting, rebooting,
 * finding the machine account SID, reading the non-domain-joined flag, and building qualified
 * member names for event log entries. The process helpers log and rethrow failures, and close the
 * Process handle in finally blocks.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Security.Cryptography;
using Obrotro.Fma.Sdk.Utilities;


namespace Obrotro.UpdateServices.UpdateAgent
{
    static class Utility
    {
        #region Process Helpers

        /// <summary>
        /// Receives each standard output line from RunProcessSync when passed as its output
        /// argument.
        /// </summary>
        public delegate void OutputCallback(string outputLine);

        /// <summary>
        /// Defaults to no shell execute and a normal window.
        /// </summary>
        public static void RunProcessAsync(string exe, string args)
        {
            RunProcessAsync(exe, args, false);
        }

        public static void RunProcessAsync(string exe, string args, Boolean useShellExecute)
        {
            RunProcessAsync(exe, args, useShellExecute, ProcessWindowStyle.Normal);
        }

        /// <summary>
        /// Starts the process without waiting and returns what Process.Start returned. Closing in
        /// finally frees only this handle and leaves the child running.
        /// </summary>
        public static Boolean RunProcessAsync(string exe, string args, Boolean useShellExecute, ProcessWindowStyle procWindowStyle)
        {
            Boolean retval = false;
            Process proc = null;

            try
            {
                proc = new Process();

                proc.StartInfo.FileName = exe;

                if (args != null)
                {
                    proc.StartInfo.Arguments = args;
                }

                // Accorind to MSDN docs, "This property has no effect when the UseShellProperty property is true."
                proc.StartInfo.CreateNoWindow = false;

                proc.StartInfo.UseShellExecute = useShellExecute;
                proc.StartInfo.RedirectStandardOutput = false;
                proc.StartInfo.RedirectStandardError = false;

                proc.StartInfo.WindowStyle = procWindowStyle;

                CustomLogger.TraceInfo("Starting asynchronous process '" + exe + "' with args '" + args + "'");
                retval = proc.Start();
            }
            catch (Win32Exception winErr)
            {
                // Failures are logged and rethrown, so callers see the original exception.
                CustomLogger.TraceError("Failed to execute command. Win32 Exception " + winErr.Message);
                throw;
            }
            catch (Exception err)
            {
                CustomLogger.TraceError("Failed to execute command " + err.Message);
                throw;
            }
            finally
            {
                if (proc != null)
                {
                    proc.Close();
                }
            }

            return retval;
        }


        // Runs a process synchronously, waits for termination.

        public static int RunProcessSync(string exe, string args, bool log = true, OutputCallback output = null,
            ProcessWindowStyle procWindowStyle = ProcessWindowStyle.Normal)
        {
            // Standard error is always redirected and read by an event handler. Standard output is
            // redirected only when logging or a callback needs it, and is read line by line here.
            // Reading the two streams separately keeps the child from blocking on a full pipe
            // before the exit code is returned.
            Process proc = null;
            try
            {
                proc = new Process();
                proc.StartInfo.WindowStyle = procWindowStyle;
                proc.StartInfo.FileName = exe;

                // A null args value becomes an empty string.
                proc.StartInfo.Arguments = args ?? string.Empty;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = (log || (output != null));
                proc.StartInfo.RedirectStandardError = true;
                proc.ErrorDataReceived += LogProcessErrorHandler; ;
                CustomLogger.TraceInfo("Starting synchronous process '" + exe + "' with args '" + args + "'");

                proc.Start();
                proc.BeginErrorReadLine();

                if (log || (output != null))
                {
                    string line;
                    // Blocks until the child closes standard output, normally when it exits.
                    while ((line = proc.StandardOutput.ReadLine()) != null)
                    {
                        if (log)
                        {
                            CustomLogger.TraceInfo("Process output: '" + line + "'");
                        }

                        if (output != null)
                        {
                            output(line);
                        }


                    }
                }
                // Waits for exit even when output was not read, so ExitCode is available.
                proc.WaitForExit();

                CustomLogger.TraceInfo(string.Format("Process completed with error code  {0}",proc.ExitCode));

                return proc.ExitCode;
            }
            catch (Exception e)
            {
                // Failures are traced at info level and then rethrown.
                CustomLogger.TraceInfo(string.Format("Failed to execute command. {0}", e));
                throw;
            }
            finally{
                if (proc != null)
                {
                    proc.Close();
                }
            }
        }

        /// <summary>
        /// Runs for each standard error line. Empty lines, and the null sent at end of stream, are
        /// skipped.
        /// </summary>
        private static void LogProcessErrorHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                CustomLogger.TraceError("Process error output: " + outLine.Data);
            }
        }
        #endregion Process Helpers

        #region Windows Helpers
        public static void Reboot()
        {
            CustomLogger.TraceInfo("Rebooting the machine.");
            // shutdown /r /t 3 schedules a restart after three seconds. This process then exits
            // with code 0 at once.
            RunProcessAsync("shutdown", "/r /t 3");
            System.Environment.Exit(0);
        }
        #endregion Windows Helpers

        public static string GetMachineSid()
        {
            string retVal;
            // In non-domain-joined mode the SID is derived from the VdaHostId GUID under the
            // broker agent's registry key. A missing value gives the empty default, which
            // Guid.Parse throws on.
            if (NonDomainJoinedMode)
            {
                retVal = Sids.ComputerAccountVirtualSid.ToSid(
                    Guid.Parse(VersionHelper.GetRegistryKeyValue<string>(
                        @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\ObrotroBrokerAgent\WebSocket",
                        "VdaHostId", "")));

            }
            else
            {
                // On a domain-joined machine, the computer account name (the machine name plus
                // "$") is translated to its SID.
                retVal = new SecurityIdentifier(new NTAccount(Environment.MachineName + "$")
                    .Translate(typeof(SecurityIdentifier)).Value).ToString();
            }

            CustomLogger.TraceInfo("Machine Id:" + retVal);

            return retVal;
        }

        /// <summary>
        /// Retrieves whether the NonDomainJoinedMode value in the broker agent's WebSocket registry key is set.
        /// </summary>
        /// <returns>True if NonDomainJoinedMode is greater than zero.</returns>
        public static Boolean NonDomainJoinedMode
        {
            get
            {
                bool ret = false;

                // A missing value reads as 0, so the mode is off unless a positive number is
                // stored.
                ret = VersionHelper.GetRegistryKeyValue<int>(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\ObrotroBrokerAgent\WebSocket",
                    "NonDomainJoinedMode", 0) > 0;

                CustomLogger.TraceInfo(string.Format("Non Domain Join Mode: {0}", ret));

                return ret;
            }
        }

        /// <summary>
        /// Joins the caller's runtime type name with the member name. For example,
        /// GetMemberName(this, nameof(RunUpdater)) in UpdateAgent gives
        /// "Obrotro.UpdateServices.UpdateAgent.UpdateAgent.RunUpdater". When memberName is omitted,
        /// CallerMemberName supplies the calling method's name.
        /// </summary>
        public static string GetMemberName(object caller, [CallerMemberName] string memberName = "")
        {
            return caller.GetType().FullName + "." + memberName;
        }
    }
}
