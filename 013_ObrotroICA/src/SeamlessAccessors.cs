/*
 * Exposes seamless-session settings as typed read-only properties, each tagged with a
 * PolicySetting attribute giving a base registry path, subkey, value name and default, and each
 * read by name through FindSetting. One process-wide instance is created once by Initialize and
 * published in Settings. Other instances can be built for an explicit session number, a session
 * key, or a chosen locking and caching mode. Every constructor path sets its options first and
 * only then calls Init.
 */
using Obrotro.GroupPolicy.Accessors;
using System;

namespace Obrotro.ICA
{
    public class SeamlessAccessors : PolicySettingsBase
    {
        /// <summary>
        /// Stays null until Initialize runs; the private setter means only this class assigns it.
        /// </summary>
        public static SeamlessAccessors Settings { get; private set; }

        public static void Initialize()
        {
            Initialize(preload: false);
        }

        public static void Initialize(bool preload)
        {
            // A second call throws instead of replacing the instance that callers may already
            // hold.
            if (Settings != null)
            {
                throw new InvalidOperationException("SeamlessAccessors.Initialize called repeatedly");
            }

            Settings = new SeamlessAccessors();

            // Caching is chosen before Init so Init sees it; with preload false the base class's
            // caching is left as it is.
            if (preload)
            {
                Settings.Caching = CacheSetting.Data;
            }

            Settings.Init();
        }

        /// <summary>
        /// Init runs after the session number is stored, so the explicit session is already in
        /// place when it runs.
        /// </summary>
        public SeamlessAccessors(int sessionId) : base()
        {
            ExplicitSession = sessionId;
            Init();
        }

        public SeamlessAccessors(Guid sessionKey) : base()
        {
            ExplicitSessionKey = sessionKey;
            Init();
        }

        /// <summary>
        /// Same order as the other constructors: locking and caching are set first, then Init.
        /// </summary>
        public SeamlessAccessors(LockSetting locking, CacheSetting caching) : base()
        {
            Locking = locking;
            Caching = caching;
            Init();
        }

        /// <summary>
        /// Does not call Init; Initialize calls it after it has decided on caching.
        /// </summary>
        private SeamlessAccessors() : base()
        {
        }


        /// <summary>
        /// Each property looks up its setting by the name passed to FindSetting; the attribute
        /// supplies the path, value name and default.
        /// </summary>
        [PolicySetting(Phase = Phase.Session, Path = "TWI", Value = "SeamlessFlags", BasePath = "SYSTEM\\CurrentControlSet\\Control\\Obrotro\\Wfshell", Default = 0)]
        public int SeamlessFlags => FindSetting<int>("SeamlessFlags");

        [PolicySetting(Phase = Phase.Session, Path = "TWI", Value = "LogoffCheckIntervalWin16", BasePath = "SYSTEM\\CurrentControlSet\\Control\\Obrotro\\Wfshell", Default = 20000)]
        public int LogoffCheckIntervalWin16 => FindSetting<int>("LogoffCheckIntervalWin16");

        [PolicySetting(Phase = Phase.Session, Path = "TWI", Value = "WorkerFullCheckInterval", BasePath = "SYSTEM\\CurrentControlSet\\Control\\Obrotro\\Wfshell", Default = 500)]
        public int WorkerFullCheckInterval => FindSetting<int>("WorkerFullCheckInterval");

        [PolicySetting(Phase = Phase.Session, Path = "TWI", Value = "WorkerWaitInterval", BasePath = "SYSTEM\\CurrentControlSet\\Control\\Obrotro\\Wfshell", Default = 50)]
        public int WorkerWaitInterval => FindSetting<int>("WorkerWaitInterval");

        [PolicySetting(Phase = Phase.Session, Path = "TWI", Value = "LogoffCheckerStartupDelayInSeconds", BasePath = "SYSTEM\\CurrentControlSet\\Control\\Obrotro\\Wfshell", Default = 0)]
        public int LogoffCheckerStartupDelayInSeconds => FindSetting<int>("LogoffCheckerStartupDelayInSeconds");

        [PolicySetting(Phase = Phase.Session, Path = "TWI", Value = "LogoffCheckSysModules", BasePath = "SYSTEM\\CurrentControlSet\\Control\\Obrotro\\Wfshell", Default = "")]
        public string LogoffCheckSysModules => FindSetting<string>("LogoffCheckSysModules");

        [PolicySetting(Phase = Phase.Session, Path = "TWI", Value = "LogoffCheckVisibleSysModules", BasePath = "SYSTEM\\CurrentControlSet\\Control\\Obrotro\\Wfshell", Default = "")]
        public string LogoffCheckVisibleSysModules => FindSetting<string>("LogoffCheckVisibleSysModules");

        [PolicySetting(Phase = Phase.Session, Path = "TWI", Value = "PublishedAppCommandLineFlag", BasePath = "SYSTEM\\CurrentControlSet\\Control\\Obrotro\\Wfshell", Default = 0)]
        public int PublishedAppCommandLineFlags => FindSetting<int>("PublishedAppCommandLineFlags");

        /// <summary>
        /// Read as an int: any nonzero value gives true and zero gives false.
        /// </summary>
        [PolicySetting(Phase = Phase.Session, Path = "Seamless", Value = "EnableDesktopWindowMonitoring", BasePath = @"SOFTWARE\Obrotro\ICA", Default = false)]
        public bool EnableDesktopWindowMonitoring => FindSetting<int>("EnableDesktopWindowMonitoring") != 0;

        [PolicySetting(Phase = Phase.Session, Path = "Seamless", Value = "LogOffLingerDelayInSeconds", BasePath = @"SOFTWARE\Obrotro\ICA", Default = 3)]
        public int LogOffLingerDelayInSeconds => FindSetting<int>("LogOffLingerDelayInSeconds");
    }
}
