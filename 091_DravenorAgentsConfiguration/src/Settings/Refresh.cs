/*
 * Exposes five flags from the agent configuration store. Four choose which areas are refreshed
 * when a refresh is triggered: environment settings, system settings, desktop and appearance. The
 * fifth controls whether a change seen by the monitor starts a refresh. Each value is read and
 * converted with GetBooleanValue on every call.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class Refresh : BaseSettings<VUEMAgentConfigurationSetting>
    {
        public bool RefreshEnvironmentSettings
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.RefreshEnvironmentSettingsOnTrigger]);
            }
        }

        public bool RefreshSystemSettings
        {
            get { return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.RefreshSystemSettingsOnTrigger]); }
        }

        public bool RefreshDesktop
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.RefreshDesktopOnTrigger]);
            }
        }

        public bool RefreshAppearance
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.RefreshAppearanceOnTrigger]);
            }
        }

        /// <summary>
        /// Backed by the RefreshOnVuemMonitorDetection key, not by any of the four OnTrigger keys
        /// above.
        /// </summary>
        public bool RefreshOnEnvironmentalSettingChange
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.RefreshOnVuemMonitorDetection]);
            }
        }
    }
}
