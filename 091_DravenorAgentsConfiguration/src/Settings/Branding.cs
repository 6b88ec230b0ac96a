/*
 * Handles UI agent branding (splash-screen colours and visibility, and the skin name) in two
 * forms. Each *Internal property reads the current setting. The matching plain property returns a
 * field that ProcessSavedValues fills from values saved in the agent registry, and
 * UpdateSavedValues writes the current settings there. So the plain properties show the last saved
 * values, and only after ProcessSavedValues has run; before that they are null or false. The skin
 * name has no field and is worked out on each read.
 */
namespace Dravenor.Agents.Configuration.Settings
{
    using Dravenor.Vuem.Common.Libraries;

    #region Using Directives
    #endregion

    public class Branding : BaseSettings<VUEMAgentConfigurationSetting>
    {
        #region Private Variables

        /// <summary>
        /// Filled by ProcessSavedValues or by the setters, never from the live setting.
        /// </summary>
        private string _uiAgentSplashScreenBackGround;
        private string _uiAgentLoadingCircleColor;
        private string _uiAgentLbl1TextColor;
        private bool _hideUiAgentSplashScreen;
        private bool _hideUiAgentSpashScreenOnReconnect;

        #endregion

        #region Public Constructors

        public Branding() { }

        #endregion

        public string UiAgentSplashScreenBackGround
        {
            get { return _uiAgentSplashScreenBackGround; }
            set { _uiAgentSplashScreenBackGround = value; }
        }

        /// <summary>
        /// Live setting value; UpdateSavedValues saves this, not the field-backed property.
        /// </summary>
        public string UiAgentSplashScreenBackGroundInternal => this["UiAgentSplashScreenBackGround"];

        public string UiAgentLoadingCircleColor
        {
            get { return _uiAgentLoadingCircleColor; }
            set { _uiAgentLoadingCircleColor = value; }
        }

        public string UiAgentLoadingCircleColorInternal => this["UiAgentLoadingCircleColor"];

        public string UiAgentLbl1TextColor
        {
            get { return _uiAgentLbl1TextColor; }
            set { _uiAgentLbl1TextColor = value; }
        }

        public string UiAgentLbl1TextColorInternal => this["UiAgentLbl1TextColor"];

        public bool HideUiAgentSplashScreen
        {
            get { return _hideUiAgentSplashScreen; }
            set { _hideUiAgentSplashScreen = value; }
        }

        public bool HideUiAgentSplashScreenInternal => GetBooleanValue(this["HideUiAgentSplashScreen"]);

        public bool HideUiAgentSplashScreenOnReconnect
        {
            get { return _hideUiAgentSpashScreenOnReconnect; }
            set { _hideUiAgentSpashScreenOnReconnect = value; }
        }

        public bool HideUiAgentSplashScreenOnReconnectInternal => GetBooleanValue(this["HideUiAgentSplashScreenOnReconnect"]);

        /// <summary>
        /// Falls back from the live setting to the saved registry value and then to a built-in
        /// default name, so it never returns empty. For example, an empty setting with a saved
        /// "Blue" returns "Blue".
        /// </summary>
        public string UiAgentSkinName
        {
            get
            {
                var skinName = this["UiAgentSkinName"];
                if (string.IsNullOrEmpty(skinName))
                {
                    var savedSkinName = this.SettingsHelper.GetAgentSavedStringRegistryValue("UiAgentSkinName");
                    return !string.IsNullOrEmpty(savedSkinName) ? savedSkinName : @"Dravenor Default";
                }
                return skinName;
            }
        }

        /// <summary>
        /// Raw setting without fallbacks, possibly empty; this is what UpdateSavedValues stores.
        /// </summary>
        public string UiAgentSkinNameInternal => this["UiAgentSkinName"];

        #region Methods

        /// <summary>
        /// Process the values saved
        /// </summary>
        public override void ProcessSavedValues()
        {
            // Overwrites all five fields, including any values set earlier through the setters.
            this.UiAgentSplashScreenBackGround = this.SettingsHelper.GetAgentSavedStringRegistryValue("UiAgentSplashScreenBackGround");
            this.UiAgentLoadingCircleColor = this.SettingsHelper.GetAgentSavedStringRegistryValue("UiAgentLoadingCircleColor");
            this.UiAgentLbl1TextColor = this.SettingsHelper.GetAgentSavedStringRegistryValue("UiAgentLbl1TextColor");
            this.HideUiAgentSplashScreen = this.SettingsHelper.GetAgentSavedBooleanRegistryValue("HideUiAgentSplashScreen");
            this.HideUiAgentSplashScreenOnReconnect = this.SettingsHelper.GetAgentSavedBooleanRegistryValue("HideUiAgentSplashScreenOnReconnect");
        }

        /// <summary>
        /// Update the values for caching/saving
        /// </summary>
        public override void UpdateSavedValues()
        {
            // Saves the live values, so a later ProcessSavedValues call loads them into the plain
            // properties.
            this.SettingsHelper.SetAgentSavedStringRegistryValue("UiAgentSplashScreenBackGround", this.UiAgentSplashScreenBackGroundInternal);
            this.SettingsHelper.SetAgentSavedStringRegistryValue("UiAgentLoadingCircleColor", this.UiAgentLoadingCircleColorInternal);
            this.SettingsHelper.SetAgentSavedStringRegistryValue("UiAgentLbl1TextColor", this.UiAgentLbl1TextColorInternal);
            this.SettingsHelper.SetAgentSavedBooleanRegistryValue("HideUiAgentSplashScreen", this.HideUiAgentSplashScreenInternal);
            this.SettingsHelper.SetAgentSavedBooleanRegistryValue("HideUiAgentSplashScreenOnReconnect", this.HideUiAgentSplashScreenOnReconnectInternal);
            // Skin name is saved but never loaded into a field; UiAgentSkinName reads the saved
            // copy directly when the setting is empty.
            this.SettingsHelper.SetAgentSavedStringRegistryValue("UiAgentSkinName", this.UiAgentSkinNameInternal);
        }
        #endregion
    }
}
