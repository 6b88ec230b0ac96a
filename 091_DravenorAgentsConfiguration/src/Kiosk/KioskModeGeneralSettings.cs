using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// Contains kiosk general settings.
    /// </summary>
    public class KioskModeGeneralSettings
    {
        /// <summary>
        /// Gets or sets the start URL.
        /// </summary>
        /// <value>
        /// The start URL.
        /// </value>
        public string StartUrl { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Determines if browser is in window mode.
        /// </summary>
        public bool WindowMode { get; set; }

        /// <summary>
        /// Determines if language selection is enabled.
        /// </summary>
        public bool EnableLanguageSelect { get; set; }

        /// <summary>
        /// Determines if navigation buttons are displayed.
        /// </summary>
        public bool ShowNavigationButtons { get; set; }

        /// <summary>
        /// Gets or sets the unlock password.
        /// </summary>
        /// <value>
        /// The unlock password.
        /// </value>
        public string UnlockPassword { get; set; }

        /// <summary>
        /// Determines if clock is visible.
        /// </summary>
        public bool ClockEnabled { get; set; }

        /// <summary>
        /// Determines if 12 hours format is used.
        /// </summary>
        public bool ClockUses12Hours { get; set; }

        /// <summary>
        /// Determines if the password is encrypted.
        /// </summary>
        public bool IsPasswordEncrypt { get; set; }

        /// <summary>
        /// Determines if app panel auto-hide is enabled.
        /// </summary>
        public bool AutoHideAppPanel { get; set; }

        /// <summary>
        /// Determines if app panel usage is enabled.
        /// </summary>
        public bool EnableAppPanel { get; set; }

        /// <summary>
        /// Processes the single setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            // The value is read once and shared by every case; string settings keep it as sent,
            // including null or empty, while boolean ones go through StringToBool.
            var val = setting.Value;
            switch (setting.Name)
            {
                // The start URL is stored exactly as sent, with no check of its form; an empty
                // value overwrites any URL set before.
                case KioskModeRawConstants.BASE_SITE:
                    StartUrl = val;
                    break;
                case KioskModeRawConstants.TITLE:
                    Title = val;
                    break;
                case KioskModeRawConstants.USE_NAV_BUTTONS:
                    ShowNavigationButtons = MiscUtils.StringToBool(val);
                    break;
                case KioskModeRawConstants.WINDOW_MODE:
                    WindowMode = MiscUtils.StringToBool(val);
                    break;
                case KioskModeRawConstants.CLOCK_ENABLED:
                    ClockEnabled = MiscUtils.StringToBool(val);
                    break;
                case KioskModeRawConstants.CLOCK_USE12HOURS:
                    ClockUses12Hours = MiscUtils.StringToBool(val);
                    break;
                // The password is stored as received; whether it needs decrypting depends on
                // IsPasswordEncrypt, which may arrive before or after it, so consumers should read
                // both after the whole batch is processed.
                case KioskModeRawConstants.KIOSK_PASSWORD:
                    UnlockPassword = val;
                    break;
                case KioskModeRawConstants.LANG_ENABLED:
                    EnableLanguageSelect = MiscUtils.StringToBool(val);
                    break;
                // Only records the flag; no decryption happens here.
                case KioskModeRawConstants.IS_PASSWORD_ENCRYPT:
                    IsPasswordEncrypt = MiscUtils.StringToBool(val);
                    break;
                case KioskModeRawConstants.ENABLE_APP_PANEL:
                    EnableAppPanel = MiscUtils.StringToBool(val);
                    break;
                case KioskModeRawConstants.AUTO_HIDE_APP_PANEL:
                    AutoHideAppPanel = MiscUtils.StringToBool(val);
                    break;
            }
        }
    }
}
