/*
 * Builds kiosk autologon settings from name/value records, one ProcessSingleSetting call per
 * record. Each recognized name sets one property, a later record with the same name overwrites the
 * earlier one, and unknown names are ignored. Only Enabled is converted, through
 * MiscUtils.StringToBool; the other properties keep the raw text.
 */
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Kiosk
{
    public class KioskAutologonSettings
    {
        public bool Enabled { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public string ForceAutoLogon { get; set; }

        public string IgnoreShiftOverride { get; set; }

        public void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            // Names are matched case-sensitively, so AutologonLogonusername would be ignored.
            switch (setting.Name)
            {
                case "AutologonEnableAutoLogOn":
                    Enabled = MiscUtils.StringToBool(setting.Value);
                    break;
                case "AutologonLogonUsername":
                    Username = setting.Value;
                    break;
                case "AutologonDefaultDomainName":
                    Domain = setting.Value;
                    break;
                case "AutologonLogonPassword":
                    Password = setting.Value;
                    break;
                case "AutologonForceAutoLogOn":
                    ForceAutoLogon = setting.Value;
                    break;
                case "AutologonIgnoreShiftOverride":
                    IgnoreShiftOverride = setting.Value;
                    break;
            }
        }
    }
}
