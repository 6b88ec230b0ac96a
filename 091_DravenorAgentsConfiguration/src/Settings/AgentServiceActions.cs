/*
 * Reads the agent service's launch options from the agent configuration settings, and holds two
 * extra flags that are set from outside rather than read from settings.
 */
namespace Dravenor.Agents.Configuration.Settings
{
    using Dravenor.Vuem.Common.Libraries;

    public class AgentServiceActions : BaseSettings<VUEMAgentConfigurationSetting>
    {
        /// <summary>
        /// Plain backing field, false until a caller sets IsProcessLogoffScriptToggledOn; no
        /// setting key is read for it.
        /// </summary>
        private bool isProcessLogoffScriptToggledOn;

        /// <summary>
        /// Same pattern for UserProfileContainerMonitorEnabled: defaults to false and changes only
        /// through its setter.
        /// </summary>
        private bool _userProfileContainerMonitorEnabled;

        #region Public Constructors

        public AgentServiceActions() { }

        #endregion

        public bool LaunchAgentOnLogon => GetBooleanValue(this["LaunchAgentOnLogon"]);

        public bool LaunchAgentOnReconnect => GetBooleanValue(this["LaunchAgentOnReconnect"]);

        public bool ProcessAgentLaunchForAdmins => GetBooleanValue(this["ProcessAgentLaunchForAdmins"]);

        public VuemAgentType AgentType
        {
            get
            {
                var agentType = this["AgentType"];
                // Exact, case-sensitive string match: "VUEMU" gives Ui, "VUEMC" gives Cmd, and
                // anything else, including null or "vuemu", gives Unknown.
                if (agentType == @"VUEMU")
                    return VuemAgentType.Ui;
                if (agentType == @"VUEMC")
                    return VuemAgentType.Cmd;
                return VuemAgentType.Unknown;
            }
        }

        public bool EnableVirtualDesktopCompatibility => GetBooleanValue(this["EnableVirtualDesktopCompatibility"]);

        public bool ExecuteOnlyCmdAgentInPublishedApplications => GetBooleanValue(this["ExecuteOnlyCmdAgentInPublishedApplications"]);

        public bool IsProcessLogoffScriptToggledOn
        {
            get
            {
                return isProcessLogoffScriptToggledOn;
            }
            set
            {
                isProcessLogoffScriptToggledOn = value;
            }
        }

        public bool UserProfileContainerMonitorEnabled
        {
            get
            {
                return _userProfileContainerMonitorEnabled;
            }
            set
            {
                _userProfileContainerMonitorEnabled = value;
            }
        }
    }
}
