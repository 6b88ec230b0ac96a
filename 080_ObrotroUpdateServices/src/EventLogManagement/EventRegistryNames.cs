/*
 * String constants naming event log control settings, so every lookup uses one spelling.
 */
namespace Obrotro.UpdateServices.EventLogManagement
{
    internal static class EventRegistryNames
    {
        public const string EventLogControl = "EventLogControl";
        public const string SuppressRepeatedMessage = "SuppressRepeatedMessage";
        public const string SuppressThresholdCount = "SuppressThresholdCount";
        public const string ThresholdWindowDurationMinutes = "ThresholdWindowDurationMinutes";
        /// <summary>
        /// The stored string is UnsuppressQuietDurationMinutes, not the constant's own name;
        /// lookups match this value.
        /// </summary>
        public const string RemoveSuppressQuietDurationMinutes = "UnsuppressQuietDurationMinutes";
        public const string MachineSampleSize = "MachineSampleSize";
        public const string SuppressionSummaryIntervalMinutes = "SuppressionSummaryIntervalMinutes";
        public const string StaleSuppressionDataCheckInterval = "StaleSuppressionDataCheckInterval";
    }
}
