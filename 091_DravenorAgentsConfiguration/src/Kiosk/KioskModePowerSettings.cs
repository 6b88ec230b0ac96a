using System;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// Contains power-saving settings.
    /// </summary>
    /// <seealso cref="IPowerSavingSettings" />
    public class KioskModePowerSettings : IPowerSavingSettings
    {
        /// <summary>
        /// Determines if the client should not check for battery power while deciding to shutdown.
        /// </summary>
        public bool DontCheckBattery { get; set; }

        /// <summary>
        /// Contains the duration in seconds for idle time.
        /// </summary>
        public int ShutdownAfterIdleTime { get; set; }

        /// <summary>
        /// Determines if shutdown after idle enabled.
        /// </summary>
        public bool ShutdownAfterIdleEnabled { get; set; }

        /// <summary>
        /// Gets or sets the shutdown after.
        /// </summary>
        /// <value>
        /// The shutdown after.
        /// </value>
        public TimeSpan ShutdownAfter { get; set; }

        /// <summary>
        /// Gets or sets the shutdown after enabled.
        /// </summary>
        /// <value>
        /// The shutdown after enabled.
        /// </value>
        public bool ShutdownAfterEnabled { get; set; }

        /// <summary>
        /// Determines if client will suspend instead of shutting down.
        /// </summary>
        public bool SuspendInsteadOfShutdown { get; set; }

        /// <summary>
        /// Processes the single setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            // The two shutdown settings read the State field for their enabled flag and Value for
            // their amount, unlike the other power settings.
            switch (setting.Name)
            {
                case KioskModeRawConstants.POWER_DONT_CHECK_BATTERY:
                    DontCheckBattery = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeRawConstants.SHUTDOWN_AFTER_IDLE_TIME_ENABLED:
                    // Enabled comes from the integer State, not from Value, so a setting with
                    // State 0 is disabled whatever its Value holds.
                    ShutdownAfterIdleEnabled = MiscUtils.IntToBool(setting.State);
                    // Value is read as whole seconds; text that is not an integer, such as "5m" or
                    // null, gives 0 rather than an error.
                    ShutdownAfterIdleTime = TryGetInt(setting.Value);
                    break;
                // Despite this constant's name, it fills the timed shutdown fields,
                // ShutdownAfterEnabled and ShutdownAfter, not the idle ones.
                case KioskModeRawConstants.SHUTDOWN_AFTER_IDLE_TIME:
                    ShutdownAfterEnabled = MiscUtils.IntToBool(setting.State);

                    // If the value cannot be parsed, ShutdownAfter keeps its previous value, which
                    // starts as TimeSpan.Zero, while ShutdownAfterEnabled is still updated from
                    // State.
                    if (KioskHourMinuteFormatParser.TryParse(setting.Value, out var shutdownAfterOutput))
                    {
                        ShutdownAfter = shutdownAfterOutput;
                    }
                    break;
                case KioskModeRawConstants.POWER_SUSPEND_INSTEAD_OF_SHUTDOWN:
                    SuspendInsteadOfShutdown = MiscUtils.StringToBool(setting.Value);
                    break;
            }
        }

        /// <summary>
        /// Tries to get int from value.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <returns></returns>
        private int TryGetInt(string val)
        {
            // Returning 0 on failure keeps one bad value from stopping the whole batch; callers
            // cannot tell 0 sent by the server from a failed parse.
            if (!int.TryParse(val, out var output)) return 0;
            return output;
        }
    }
}
