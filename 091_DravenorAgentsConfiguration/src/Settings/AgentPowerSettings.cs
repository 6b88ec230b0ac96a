namespace Dravenor.Agents.Configuration.Settings
{
    #region Using Directives

    using System;
    using Dravenor.Agents.Configuration.Kiosk;
    using Dravenor.Vuem.Common.Libraries;
    #endregion

    /// <summary>
    /// Class to get power values from the database
    /// </summary>
    public class AgentPowerSettings : BaseSettings<VUEMAgentConfigurationSetting>, IPowerSavingSettings
    {
        #region Public Constructors

        public AgentPowerSettings() { }

        #endregion

        #region Properties

        /// <summary>
        /// Never check battery
        /// </summary>
        public bool DontCheckBattery
        {
            // Constant true: the battery is never checked whatever the configuration holds.
            get { return true; }
        }

        /// <summary>
        /// Number of seconds for idle shutdown
        /// </summary>
        public int ShutdownAfterIdleTime
        {
            // Value in seconds; an unset setting gives 30 × 60 = 1800.
            get
            {
                var shutdownAfterIdleTimeValue = this["ShutdownAfterIdleTime"];
                return string.IsNullOrEmpty(shutdownAfterIdleTimeValue)
                    ? 30 * 60 // if not set, default to 30 minutes
                    : TryParseSeconds(shutdownAfterIdleTimeValue);
            }
        }

        /// <summary>
        /// Return true if shutdown after idle is toggled on
        /// </summary>
        public bool ShutdownAfterIdleEnabled => GetBooleanValue(this["ShutdownAfterIdleEnabled"]);

        /// <summary>
        /// The time after which the computer should be shut down
        /// </summary>
        public TimeSpan ShutdownAfter
        {
            get
            {
                var shutdownAfterTimeValue = this["ShutdownAfterTime"];

                // Both an empty value and an unparsable one fall back to 01:00.
                var validTime = KioskHourMinuteFormatParser.TryParse(shutdownAfterTimeValue, out TimeSpan dateTime);
                // The default is parsed each time so it carries the same form as a parsed setting.
                KioskHourMinuteFormatParser.TryParse("01:00", out TimeSpan defaultTime); // if not set use 01:00

                return !string.IsNullOrEmpty(shutdownAfterTimeValue) && validTime ? dateTime : defaultTime;
            }
        }

        /// <summary>
        /// Return true if auto logoff is toggled on
        /// </summary>
        public bool ShutdownAfterEnabled => GetBooleanValue(this["ShutdownAfterEnabled"]);

        /// <summary>
        /// Return true if suspend should be used instead
        /// </summary>
        public bool SuspendInsteadOfShutdown => GetBooleanValue(this["SuspendInsteadOfShutdown"]);

        #endregion
    }
}
