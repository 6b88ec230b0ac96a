using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// Contains kiosk advanced settings.
    /// </summary>
    public class KioskModeAdvancedSettings
    {
        /// <summary>
        /// Determines if browser rendering fix is applied.
        /// </summary>
        public bool FixBrowserRendering { get; set; }

        /// <summary>
        /// Determines if the LogOff window is cleared on redirect.
        /// </summary>
        public bool LogOffScreenRedirection { get; set; }

        /// <summary>
        /// Determines if false error messages displayed are suppressed.
        /// </summary>
        public bool SuppressScriptErrors { get; set; }

        /// <summary>
        /// Determines if Wi-Fi settings are shown.
        /// </summary>
        public bool ShowWifiSettings { get; set; }

        /// <summary>
        /// Determines if kiosk is hidden while a Obrotro session is running.
        /// </summary>
        public bool HideKioskWhileObrotroSession { get; set; }

        /// <summary>
        /// Determines if a fix is applied to Sites with SSL.
        /// </summary>
        public bool FixSslSites { get; set; }

        /// <summary>
        /// Determines if "Always show admin menu" is enabled.
        /// </summary>
        public bool AlwaysShowAdminMenu { get; set; }

        /// <summary>
        /// Determines if "Fix ZOrder window issues in Windows 10" is enabled.
        /// </summary>
        public bool FixZOrder { get; set; }

        /// <summary>
        /// Determines if Hide Taskbar is enabled.
        /// </summary>
        public bool HideTaskbar { get; set; }

        /// <summary>
        /// Determines if Alt+Tab is locked.
        /// </summary>
        public bool LockAltTab { get; set; }

        /// <summary>
        /// Determines if the Obrotro receiver should start in FSO mode instead of windowed mode.
        /// </summary>
        public bool SetObrotroReceiverFsoMode { get; set; }

        /// <summary>
        /// Processes the single setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            // Only names listed below change state; any other name reaching this class is ignored,
            // and a flag the server does not send stays false or keeps its last value.
            switch (setting.Name)
            {
                case KioskModeRawConstants.FIX_BROWSER_RENDER:
                    FixBrowserRendering = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.CLEAR_LOGOFF_ON_REDIRECT:
                    LogOffScreenRedirection = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.SUPPRESS_SCRIPT_ERRORS:
                    SuppressScriptErrors = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.SHOW_WIFI_SETTINGS:
                    ShowWifiSettings = MiscUtils.StringToBool(setting.Value);
                    break;
                // The constant speaks of an app running while the property speaks of a Obrotro
                // session; both map to the same flag with no extra check.
                case KioskModeRawConstants.HIDE_KIOSK_WHILE_APP_RUNNING:
                    HideKioskWhileObrotroSession = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.FIX_SSL_SITES:
                    FixSslSites = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.ALWAYS_SHOW_ADMIN_MENU:
                    AlwaysShowAdminMenu = MiscUtils.StringToBool(setting.Value);
                    break;
                // The three Win10 constants are read the same way as the others; the code here
                // does not check the Windows version.
                case KioskModeRawConstants.WIN10_ZORDER_FIX:
                    FixZOrder = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.WIN10_HIDE_TASKBAR:
                    HideTaskbar = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.WIN10_KEYBOARD_LOCK_ALTTAB:
                    LockAltTab = MiscUtils.StringToBool(setting.Value);
                    break;
                // This flag and the Obrotro mode flag in the process launcher group are separate
                // settings; neither one sets the other.
                case KioskModeRawConstants.START_OBROTRO_RECEIVER_FSO:
                    SetObrotroReceiverFsoMode = MiscUtils.StringToBool(setting.Value);
                    break;
            }
        }
    }
}
