/*
 * Builds kiosk desktop-mode settings from name/value records: one name sets whether to log off the
 * web portal, another picks the end-of-session action.
 */
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Kiosk
{
    public class KioskDesktopModeSettings
    {
        public EndOfSession EndOfSession { get; set; }

        public bool LogOffWebPortal { get; set; }

        public void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            // Setting names other than these two are ignored, and a repeated name overwrites the
            // earlier value.
            if (setting.Name == "DesktopModeLogOffWebPortal")
                LogOffWebPortal = MiscUtils.StringToBool(setting.Value);

            else if (setting.Name == "DesktopModeEndOfSession") EndOfSession = GetEndOfSession(setting);
        }

        /// <summary>
        /// Maps LogOff, PowerOff and Restart case-sensitively to EndOfSession values, with PowerOff
        /// giving Shudown. Blank text, other casing such as logoff, or any other value gives
        /// Nothing.
        /// </summary>
        private static EndOfSession GetEndOfSession(VUEMKioskSettings setting)
        {
            if (string.IsNullOrWhiteSpace(setting.Value)) return EndOfSession.Nothing;

            var endOfSession = EndOfSession.Nothing;

            switch (setting.Value)
            {
                case "LogOff":
                    endOfSession = EndOfSession.LogOff;
                    break;
                case "PowerOff":
                    endOfSession = EndOfSession.Shudown;
                    break;
                case "Restart":
                    endOfSession = EndOfSession.Restart;
                    break;
            }

            return endOfSession;
        }
    }
}
