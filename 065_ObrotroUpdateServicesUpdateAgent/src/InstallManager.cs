/*
 * Drives an update installation as a resumable state machine whose values live in the registry
 * rather than in memory. Start picks an install configuration from the stored upgrade component
 * type and passes itself to that configuration's callbacks. On a first run it moves Idle to
 * InProgress and calls download and validate, then install unless that step stored an end state;
 * on a later run it dispatches to reboot or resume handling, or marks Done. The callbacks receive
 * this manager, so the State, Reboot and Resume values checked after them may have been changed by
 * them, and a pending Reboot or Resume flag ends Start with a machine reboot. Reset returns every
 * stored value to its starting point so the next Start begins again.
 */
using Obrotro.UpdateServices.UpdateAgent.Model;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Obrotro.UpdateServices.UpdateAgent
{
    #region Install Manager

    internal class InstallManager : IDisposable, IInstallManager
    {
        /// <summary>
        /// Replaced on every Start and null until the first one.
        /// </summary>
        private IInstallConfig m_Config;

        #region IInstallManager

        /// <summary>
        /// Initiates the installation
        /// </summary>
        public void Start()
        {
            // CriticalError blocks every run until the stored state changes, for example through
            // Reset setting it back to Idle.
            if (State == InstallManagerState.CriticalError)
            {
                CustomLogger.TraceWarn($"Cannot start the InstallationManager, state = {State}");
                CustomLogger.EventLogManager.DetectedError("Obrotro VDA Upgrade Agent Service", EventIds.AgentError, Utility.GetMemberName(this), $"Cannot start the InstallationManager, state = {State}");
                return;
            }

            // load this from registry or init the first time we come up
            CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.AgentInfo, Utility.GetMemberName(this), $"LoadConfiguration :  state =  {State}");
            // Chosen anew on each Start from the stored upgrade info.
            m_Config = LoadConfiguration(UpgradeInfo.ComponentType);

            if (State == InstallManagerState.Idle)
            {
                // during initial startup state = Idle
                // start the setup process, change state to InProgress
                // then call OnDownloadAndValidate

                State = InstallManagerState.InProgress;

                CustomLogger.TraceInfo($"Starting the InstallationManager, state = {State}");
                CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.AgentInfo, Utility.GetMemberName(this), $"OnDownloadAndValidate :  state =  {State}");
                m_Config.OnDownloadAndValidate(this);

                // Each State read goes back to the registry, so this sees whatever
                // OnDownloadAndValidate stored; install runs unless one of these four end states
                // was stored.
                if (State != InstallManagerState.Failure && State != InstallManagerState.Done && State != InstallManagerState.DownloadFailure && State != InstallManagerState.ValidationFailure)
                {
                    CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.AgentInfo, Utility.GetMemberName(this), $"OnInstall :  state =  {State}");
                    m_Config.OnInstall(this);
                }
            }
            else if (State == InstallManagerState.InProgress)
            {
                // Reboot is checked before Resume, so if both are set only the reboot handler runs
                // on this call and Resume stays set.
                if (Reboot)
                {
                    // Cleared before the callback, so a flag found set at the end of Start was set
                    // again during this call rather than left over.
                    Reboot = false;

                    CustomLogger.TraceInfo($"Rebooted the InstallationManager, state = {State}");
                    CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.AgentInfo, Utility.GetMemberName(this), $"Rebooted the InstallationManager, state = {State}");
                    m_Config.OnReboot(this);
                }
                else if (Resume)
                {
                    Resume = false;

                    CustomLogger.TraceInfo($"Resuming the InstallationManager, state = {State}");
                    CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.AgentInfo, Utility.GetMemberName(this), $"Resuming the InstallationManager, state = {State}");
                    m_Config.OnResume(this);
                }
                else
                {
                    // InProgress with neither flag pending is treated as finished and stored as
                    // Done.
                    State = InstallManagerState.Done;
                    CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.AgentInfo, Utility.GetMemberName(this), $"InstallationManager completed, state = {State}");
                }
            }

            // Runs after either branch, and also for states that took no branch, such as Done or
            // Failure, so any flag still stored ends Start with a call to Utility.Reboot.
            if (Reboot || Resume)
            {
                CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.AgentInfo, Utility.GetMemberName(this), "About to Reboot");
                Utility.Reboot();
            }
        }

        /// <summary>
        /// Resets the InstallManager.  Upon calling Start, the InstallManager will start from
        /// the beginning
        /// </summary>
        public void Reset()
        {
            CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.AgentInfo, Utility.GetMemberName(this), "Resetting the state");

            // Clear all settings in the registry
            Reboot = false;
            Resume = false;
            // A null UpgradeInfo is serialized as the JSON text null, which the getter
            // deserializes back to null.
            UpdateFile = "";
            UpgradeInfo = null;
            State = InstallManagerState.Idle;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Indicates current state of installation process
        /// </summary>
        public enum InstallManagerState
        {

            /// <summary>
            /// State is stored by member name, not by these numbers, so renaming a member makes an
            /// already stored state unreadable and it falls back to Idle.
            /// </summary>
            Idle = 0,
            InProgress = 1,
            Rollback = 2,
            Failure = 3,
            Done = 4,
            CriticalError = 5,
            ValidationFailure = 6,
            DownloadFailure = 7
        }

        /// <summary>
        /// Key in HKLM\SOFTWARE\Obrotro\UpdateServices\UpdateAgent
        /// </summary>
        private static class Constants
        {
            /// <summary>
            /// Registry subkey holding every persisted value of this class; the names below are its
            /// value names.
            /// </summary>
            public const string RegKey = @"SOFTWARE\Obrotro\UpdateServices\UpdateAgent\InstallManager";
            public const string Reboot = "Reboot";
            public const string Resume = "Resume";
            public const string State = "State";
            public const string UpdateFile = "UpdateFile";
            public const string ScheduledUpdateId = "ScheduledUpdateId";
            public const string UpgradeInfo = "UpgradeInfo";
            public const string UpdateFamilyCvadVda = "C1FF9F3B-6CBA-4990-B029-108F463FB3BE";
            public const string UpdateFamilyVusAgent = "C1FF9F3B-6CBA-4990-B029-108F463FB3BB";
        }

        /// <summary>
        /// Gets/sets the reboot mode
        /// </summary>
        public bool Reboot
        {
            get
            {
                // The fallback string is "False". bool.TryParse ignores case, so stored "true" and
                // "True" both read as set, and any unparsable text reads as false.
                if (!bool.TryParse(RegistryConfiguration.GetSetting<string>(Constants.RegKey, Constants.Reboot, false.ToString(CultureInfo.InvariantCulture)), out bool status))
                {
                    return false; // By default reboot is false
                }

                return status;
            }

            set => RegistryConfiguration.SetSetting(Constants.RegKey, Constants.Reboot, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets/sets the resume mode 
        /// </summary>
        public bool Resume
        {
            get
            {
                if (!bool.TryParse(RegistryConfiguration.GetSetting<string>(Constants.RegKey, Constants.Resume, false.ToString(CultureInfo.InvariantCulture)), out bool status))
                {
                    return false; // By default resume is false
                }

                return status;
            }

            set => RegistryConfiguration.SetSetting<string>(Constants.RegKey, Constants.Resume, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets/sets the state
        /// </summary>
        public InstallManagerState State
        {
            get
            {
                // Enum.TryParse also accepts numeric text, so a stored "4" reads as Done; text
                // that matches neither a name nor a number yields Idle.
                if (!Enum.TryParse(RegistryConfiguration.GetSetting<string>(Constants.RegKey, Constants.State, InstallManagerState.Idle.ToString()), out InstallManagerState state))
                {
                    return InstallManagerState.Idle; // Default state is Idle
                }

                return state;
            }

            set => RegistryConfiguration.SetSetting<string>(Constants.RegKey, Constants.State, value.ToString());
        }

        /// <summary>
        /// Gets/sets the update file
        /// </summary>
        public string UpdateFile
        {
            get => RegistryConfiguration.GetSetting<string>(Constants.RegKey, Constants.UpdateFile, string.Empty); // Default update file is empty

            set => RegistryConfiguration.SetSetting<string>(Constants.RegKey, Constants.UpdateFile, value);
        }

        /// <summary>
        /// Upgrade information
        /// </summary>
        public UpgradeInfo UpgradeInfo
        {
            get
            {
                // The null fallback separates a value that was never written from one that was;
                // stored text is Json.NET output for UpgradeInfo.
                string upgradeInfoStr = RegistryConfiguration.GetSetting<string>(Constants.RegKey, Constants.UpgradeInfo, null);
                if (upgradeInfoStr == null)
                {
                    return null; // Default Upgrade Info is empty
                }

                return JsonConvert.DeserializeObject<UpgradeInfo>(upgradeInfoStr);
            }

            set => RegistryConfiguration.SetSetting<string>(Constants.RegKey, Constants.UpgradeInfo, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Gets or sets the error string.
        /// </summary>
        public string Error { get; set; }

        #endregion

        #region IDisposable

        /// <summary>
        /// Only guards against repeat calls; disposal releases nothing, m_Config included.
        /// </summary>
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
        }

        #endregion

        /// <summary>
        /// Returns a new configuration on every call; any component type other than VDA, unknown
        /// values included, gets VusUpdateConfig.
        /// </summary>
        public static IInstallConfig LoadConfiguration(ComponentType componentType)
        {
            switch (componentType)
            {  
                case ComponentType.VDA:
                    return new CvadUpdateConfig();
                default :
                    return new VusUpdateConfig();
            }
        }
    }

    #endregion
}
