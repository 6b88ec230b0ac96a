using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// Holds the administration-mode flags, filled one setting at a time by ProcessSingleSetting; a
    /// flag keeps its last value until a setting with its name arrives.
    /// </summary>
    public class KioskModeAdministrationSettings
    {
        /// <summary>
        /// Determines if the display settings button is visible in admin mode.
        /// </summary>
        public bool HideDisplaySettings { get; set; }

        /// <summary>
        /// Determines if the keyboard settings button is visible in admin mode.
        /// </summary>
        public bool HideKeyboardSettings { get; set; }

        /// <summary>
        /// Determines if the mouse settings button is visible in admin mode.
        /// </summary>
        public bool HideMouseSettings { get; set; }

        /// <summary>
        /// Determines if the client details is visible in admin mode.
        /// </summary>
        public bool HideClientDetails { get; set; }

        /// <summary>
        /// Determines if unlock password button is readonly.
        /// </summary>
        public bool DisableUnlock { get; set; }

        /// <summary>
        /// Determines if Windows version is visible in admin mode.
        /// </summary>
        public bool HideWindowsVersion { get; set; }

        /// <summary>
        /// Determines if the progress spinner disabled while page loads in the kiosk browser.
        /// </summary>
        public bool DisableProgressBar { get; set; }

        /// <summary>
        /// Determines if printer settings button is visible in admin mode.
        /// </summary>
        public bool HidePrinterSettings { get; set; }

        /// <summary>
        /// Determines if logoff button is visible in admin mode.
        /// </summary>
        public bool HideLogOffOption { get; set; }

        /// <summary>
        /// Determines if restart button is visible in admin mode.
        /// </summary>
        public bool HideRestartOption { get; set; }

        /// <summary>
        /// Determines if shutdown button is visible in admin mode.
        /// </summary>
        public bool HideShutdownOption { get; set; }

        /// <summary>
        /// Determines if volume settings button is visible in admin mode.
        /// </summary>
        public bool HideVolumeSettings { get; set; }

        /// <summary>
        /// Determines if home button is visible in navigation bar.
        /// </summary>
        public bool HideHomeButton { get; set; }

        /// <summary>
        /// Determines if the receiver is pre-launched.
        /// </summary>
        public bool PreLaunchReceiver { get; set; }

        /// <summary>
        /// Determines if the last used language is ignored.
        /// </summary>
        public bool IgnoreLastLanguage { get; set; }

        /// <summary>
        /// Processes the single setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            // The server sends each setting by name, one at a time; a name not matched here leaves
            // every property unchanged, so unknown or misrouted names are ignored without error.
            switch (setting.Name)
            {
                // Several constants are named Show while the property is Hide; the value is stored
                // as parsed with no inversion, so the meaning of true follows the server's
                // convention for that constant.
                case KioskModeRawConstants.ADMIN_DISPLAY_SETTINGS:
                    // Each flag is set only when its setting arrives, so a flag the server omits
                    // keeps its previous value, which starts as false on a new instance.
                    HideDisplaySettings = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.ADMIN_KEYBOARD_SETTINGS:
                    HideKeyboardSettings = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.ADMIN_MOUSE_SETTINGS:
                    HideMouseSettings = MiscUtils.StringToBool(setting.Value);
                    break;
                // The constant says show but the property says hide; the parsed value is assigned
                // directly, so changing either side means checking what true means on the server.
                case KioskModeRawConstants.ADMIN_SHOW_CLIENT_DETAILS:
                    HideClientDetails = MiscUtils.StringToBool(setting.Value);
                    break;
                // Unlike the other cases, this constant has no admin prefix, yet it still reaches
                // this class only through the administration routing in KioskModeSettings.
                case KioskModeRawConstants.DISABLE_UNLOCK:
                    DisableUnlock = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.ADMIN_SHOW_WINDOWS_VERSION:
                    HideWindowsVersion = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.IS_DISABLE_PROGRESS_BAR:
                    DisableProgressBar = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.ADMIN_HIDE_PRINTER_SETTINGS:
                    HidePrinterSettings = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.ADMIN_LOGOUT:
                    HideLogOffOption = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.ADMIN_RESTART_COMPUTER:
                    HideRestartOption = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.ADMIN_SHUTDOWN_COMPUTER:
                    HideShutdownOption = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.ADMIN_SHOW_VOLUME_SETTINGS:
                    HideVolumeSettings = MiscUtils.StringToBool(setting.Value);
                    break;
                // Again a show constant feeds a hide property with no inversion between them.
                case KioskModeRawConstants.ADMIN_SHOW_HOME:
                    HideHomeButton = MiscUtils.StringToBool(setting.Value);
                    break;
                // This setting is stored here, separate from the process launcher group, because
                // its name falls under the administration prefix.
                case KioskModeRawConstants.PRELAUNCH_RECEIVER:
                    PreLaunchReceiver = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.IGNORE_LAST_LANG:
                    IgnoreLastLanguage = MiscUtils.StringToBool(setting.Value);
                    break;
            }
        }
    }
}
