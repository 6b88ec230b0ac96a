using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// Contains process launcher settings.
    /// </summary>
    public class KioskModeProcessLauncherSettings
    {
        /// <summary>
        /// Gets or sets pre-launch arguments.
        /// </summary>
        /// <value>
        /// The args.
        /// </value>
        public string Args
        {
            // Callers never see null: a missing or null argument string reads back as empty, so it
            // can be appended to a command line without a check.
            get { return _args ?? string.Empty; }
            set { _args = value; }
        }

        private string _args;

        /// <summary>
        /// Determines if enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets application to launch.
        /// </summary>
        /// <value>
        /// The application.
        /// </value>
        public string Application { get; set; }

        /// <summary>
        /// Determines if last username used is cleared when pre-launching VMWare View.
        /// </summary>
        public bool ClearLastUsernameVMWare { get; set; }

        /// <summary>
        /// Determines if VMWare view mode is enabled.
        /// </summary>
        public bool EnableVMWareViewMode { get; set; }

        /// <summary>
        /// Determines if Microsoft RDS mode is enabled.
        /// </summary>
        public bool EnableMicrosoftRdsMode { get; set; }

        /// <summary>
        /// Determines if Obrotro mode is enabled.
        /// </summary>
        public bool EnableObrotroMode { get; set; }

        /// <summary>
        /// Processes the single setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            switch (setting.Name)
            {
                // Enabled and the three mode flags are separate settings; nothing here stops more
                // than one mode being true at once.
                case KioskModeRawConstants.PRELAUNCH_ENABLED:
                    Enabled = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.PRELAUNCH_APP:
                    // The application path is kept as sent, possibly null, unlike Args which never
                    // reads back as null.
                    Application = setting.Value;
                    break;
                case KioskModeRawConstants.PRELAUNCH_ARGS:
                    Args = setting.Value;
                    break;
                case KioskModeRawConstants.PRELAUNCH_VMWARE_CLEAN_USERNAME:
                    ClearLastUsernameVMWare = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.PRELAUNCH_VMWARE_MODE:
                    EnableVMWareViewMode = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.PRELAUNCH_OBROTRO_MODE:
                    EnableObrotroMode = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.PRELAUNCH_RDS_MODE:
                    EnableMicrosoftRdsMode = MiscUtils.StringToBool(setting.Value);
                    break;
            }
        }
    }
}
