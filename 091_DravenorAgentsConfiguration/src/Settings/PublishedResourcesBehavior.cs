/*
 * Exposes two flags for published-application sessions, the agent icon and the splash screen, each
 * in two forms. The Internal property reads the live agent configuration store, and the plain
 * property holds a saved copy. UpdateSavedValues writes each live value under its own key.
 * ProcessSavedValues reads both keys back into the plain properties, icon first, then splash
 * screen.
 */
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class PublishedResourcesBehavior : BaseSettings<VUEMAgentConfigurationSetting>
    {
        private bool _hideUiAgentIconInPublishedApplications;
        private bool _hideUiAgentSplashScreenInPublishedApplications;
        
        /// <summary>
        /// Changed only by the setter or ProcessSavedValues, so it can differ from the Internal
        /// value until the saved copy has been written and read back.
        /// </summary>
        public bool HideUiAgentIconInPublishedApplications
        {
            get
            {
                return _hideUiAgentIconInPublishedApplications;
            }
            set
            {
                _hideUiAgentIconInPublishedApplications = value;
            }
        }


        public bool HideUiAgentIconInPublishedApplicationsInternal
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.HideIconsInPublishedAppsSessions]);
            }
        }
        

        public bool HideUiAgentSplashScreenInPublishedApplications
        {
            get
            {
                return _hideUiAgentSplashScreenInPublishedApplications;
            }
            set
            {
                _hideUiAgentSplashScreenInPublishedApplications = value;
            }
        }

        public bool HideUiAgentSplashScreenInPublishedApplicationsInternal
        {
            get
            {
                return
                    GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.HideSplashScreenInPublishedAppsSessions]);
            }
        }

        public override void ProcessSavedValues()
        {
            HideUiAgentIconInPublishedApplications =
                SettingsHelper.GetAgentSavedBooleanRegistryValue
                    (VuemConstants.AgentConfigurationSettings.HideIconsInPublishedAppsSessions);
            HideUiAgentSplashScreenInPublishedApplications =
                SettingsHelper.GetAgentSavedBooleanRegistryValue
                    (VuemConstants.AgentConfigurationSettings.HideSplashScreenInPublishedAppsSessions);
        }

        public override void UpdateSavedValues()
        {
            // Each key written here is the one ProcessSavedValues reads, pairing icon with icon
            // and splash screen with splash screen.
            SettingsHelper.SetAgentSavedBooleanRegistryValue
                (VuemConstants.AgentConfigurationSettings.HideIconsInPublishedAppsSessions, HideUiAgentIconInPublishedApplicationsInternal);
            SettingsHelper.SetAgentSavedBooleanRegistryValue
                (VuemConstants.AgentConfigurationSettings.HideSplashScreenInPublishedAppsSessions, HideUiAgentSplashScreenInPublishedApplicationsInternal);

        }
    }
}
