/*
 * Reports whether the UI agent refreshes itself automatically and with what delay, kept as a
 * string of seconds.
 */
namespace Dravenor.Agents.Configuration.Settings
{
    using Dravenor.Vuem.Common.Libraries;

    public class AutomaticRefresh : BaseSettings<VUEMAgentConfigurationSetting>
    {
        #region Public Constructors

        public AutomaticRefresh() { }

        #endregion

        public bool EnableUiAgentAutomaticRefresh => GetBooleanValue(this["EnableUiAgentAutomaticRefresh"]);

        public string UiAgentAutomaticRefreshDelay
        {
            get
            {
                // The delay is chosen in three steps: the configured value, else the value saved
                // in the agent registry, else "90". For example, an empty setting with no saved
                // value yields "90".
                var newDelay = this["UiAgentAutomaticRefreshDelay"];
                return string.IsNullOrEmpty(newDelay)
                    ? UiAgentAutomaticRefreshDelayDefaultValue
                    : newDelay;
            }
        }

        public string UiAgentAutomaticRefreshDelayDefaultValue
        {
            get
            {
                var defaultDelay = this.SettingsHelper.GetAgentSavedStringRegistryValue("UiAgentAutomaticRefreshDelay");
                return string.IsNullOrEmpty(defaultDelay)
                    ? @"90" // if not set, default to 90 seconds
                    : defaultDelay;
            }
        }
    }
}
