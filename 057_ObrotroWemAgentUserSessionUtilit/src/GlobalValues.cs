/*
 * Holds process-wide state for the utility. The logger, debug flag and parsed options are static
 * and guarded by one recursive reader-writer lock. Process name, id, session id, base directory
 * and entry assembly version are captured once into a single lazily built instance. Initialize
 * must run before AgentLocation, IsSystemSession, SessionId or AssemblyVersion are read, because
 * those dereference that instance.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Dravenor.Utilities.Extensions.Threading;

namespace Obrotro.Wem.Agent.UserSessionUtility
{
    internal class GlobalValues
    {
        private static readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private static Logger _logger;
        private static bool _debug;
        private static object _options;
        private static readonly object _initLock = new object();
        /// <summary>
        /// Volatile so that the unlocked null check in Initialize sees an instance only after it is
        /// fully assigned; it stays null until Initialize runs.
        /// </summary>
        private static volatile GlobalValues _lazyValues = null;

        private readonly string _processName;
        private readonly int _processId;
        private readonly int _sessionId;
        private readonly string _appDirectory;

        private readonly Version _assemblyVersion;

        public static Logger Logger
        {
            get
            {
                using (_lock.GetReadLock())
                {
                    return _logger;
                }
            }
            set
            {
                using (_lock.GetWriteLock())
                {
                    _logger = value;
                }
            }
        }

        public static bool Debug
        {
            get
            {
                using (_lock.GetReadLock())
                {
                    return _debug;
                }
            }
            set
            {
                using (_lock.GetWriteLock())
                {
                    _debug = value;
                }
            }
        }

        public static object Options
        {
            get
            {
                using (_lock.GetReadLock())
                {
                    return _options;
                }
            }
            set
            {
                using (_lock.GetWriteLock())
                {
                    _options = value;
                }
            }
        }

        public static string AgentLocation => _lazyValues._appDirectory;

        /// <summary>
        /// Session 0 is the non-interactive system session, so a process started there reports
        /// true, and the logger then writes under the all-users profile.
        /// </summary>
        public static bool IsSystemSession => _lazyValues._sessionId == 0;

        public static int SessionId => _lazyValues._sessionId;

        public static Version AssemblyVersion => _lazyValues._assemblyVersion;

        /// <summary>
        /// The outer check skips the lock once the instance is built, and the inner check stops two
        /// racing threads from both constructing one; later calls keep the first instance.
        /// </summary>
        public static void Initialize()
        {
            if (_lazyValues == null)
            {
                lock (_initLock)
                {
                    if (_lazyValues == null)
                    {
                        _lazyValues = new GlobalValues();
                    }
                }
            }
        }

        private GlobalValues()
        {
            // If any call here throws, the exception is swallowed and the remaining fields keep
            // their defaults. For example, if GetCurrentProcess fails, the session id stays 0 and
            // IsSystemSession reports true.
            try
            {
                using (var currentProcess = Process.GetCurrentProcess())
                {
                    _processName = currentProcess.ProcessName;
                    _processId = currentProcess.Id;
                    _sessionId = currentProcess.SessionId;
                }

                _appDirectory = AppDomain.CurrentDomain.BaseDirectory;
                _assemblyVersion = Assembly.GetEntryAssembly().GetName().Version;
            }
            catch
            {
                // ignored
            }
        }
    }
}
