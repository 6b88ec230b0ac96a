namespace Dravenor.Agents.Configuration.Settings
{
    #region Using Directives

    using System.Threading;
    using Dravenor.Utilities.Extensions.Threading;
    using Dravenor.Vuem.Common.Libraries;
    #endregion

    /// <summary>
    /// Class to get log values from the database
    /// </summary>
    public class AgentLogs : BaseSettings<VUEMAgentConfigurationSetting>
    {
        #region Private Variables

        private bool _agentDebugMode;

        private bool? _agentDebugModeLocalOverride;

        private string _vuemAgentLogFile;

        private readonly ReaderWriterLockSlim _vuemAgentLogFileLock = new ReaderWriterLockSlim();

        #endregion

        #region Public Constructors

        public AgentLogs()
        {
            VuemAgentLogFile = string.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Return true if the logging should be enabled
        /// </summary>
        public bool EnableAgentLogging => VuemAgentLogFile == new AgentValues().InitLogFile || GetBooleanValue(this["EnableLogging"]);

        /// <summary>
        /// Return the name of the log file
        /// </summary>
        public string AgentLogFile
        {
            // The console value wins over the locally saved one; with neither, the literal "NoLog"
            // is returned.
            get
            {
                // Settings from console.
                var logFileLocation = this["AgentLogLocation"];
                if (!string.IsNullOrEmpty(logFileLocation))
                    return logFileLocation;

                // Locally saved settings.
                var logFileLocationInRegistry = this.SettingsHelper.GetAgentSavedStringRegistryValue("AgentLogLocation");
                if (string.IsNullOrEmpty(logFileLocationInRegistry))
                    return @"NoLog";
                return logFileLocationInRegistry;
            }
        }

        /// <summary>
        /// Return true if the agent debug mode should be enabled
        /// </summary>
        public bool AgentDebugMode
        {
            get
            {
                // Any one of the local override, the value set in code, or the DebugMode setting
                // turns debug on.
                return AgentDebugModeLocalOverride || _agentDebugMode || GetBooleanValue(this["DebugMode"]);
            }
            set { _agentDebugMode = value; }
        }

        /// <summary>
        /// Return true if agent debug mode should be enabled for local computer
        /// </summary>
        public bool AgentDebugModeLocalOverride
        {
            get
            {
                // Read from the machine registry once and cached; later registry changes show only
                // after RefreshAgentDebugModeLocalOverride.
                return _agentDebugModeLocalOverride ?? (bool)(_agentDebugModeLocalOverride =
                           this.SettingsHelper.GetMachineSavedBooleanRegistryValue("AgentDebugModeLocalOverride"));
            }
        }

        private void SetAgentDebugModeLocalOverride(bool value)
        {
            _agentDebugModeLocalOverride = value;
        }

        /// <summary>
        /// Update in instance the feature toggle state
        /// </summary>
        public void RefreshAgentDebugModeLocalOverride()
        {
            SetAgentDebugModeLocalOverride(this.SettingsHelper.GetMachineSavedBooleanRegistryValue("AgentDebugModeLocalOverride"));
        }

        /// <summary>
        /// Name of the log file
        /// </summary>
        public string VuemAgentLogFile
        {
            get
            {
                // Reader/writer lock lets many threads read the log file name while writes take it
                // alone.
                using (this._vuemAgentLogFileLock.GetReadLock())
                {
                    return this._vuemAgentLogFile;
                }
            }
            set
            {
                using (this._vuemAgentLogFileLock.GetWriteLock())
                {
                    this._vuemAgentLogFile = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Update the values for caching/saving
        /// </summary>
        public override void UpdateSavedValues()
        {
            // Saves the resolved log location, so a console value becomes the fallback when the
            // console gives none later.
            this.SettingsHelper.SetAgentSavedStringRegistryValue("AgentLogLocation", this.AgentLogFile);
        }

        #endregion
    }
}
