namespace Obrotro.UpdateServices.EventLogManagement
{
    /// <summary>
    /// Used to denote the treatment of the "Number of events suppressed" event parameter that would ordinarily be passed in when
    /// aggregate events are reported via a <see cref="TimedEventLogWorkItemHandler"/> delegate.
    /// Can be overridden by the actual <see cref="DetectedEventLogEntry"/> of an aggregate event detected.
    /// </summary>
    public enum SuppressEventArg
    {
        /// <summary>
        /// No "Number of events suppressed" event parameter should be passed in when the aggregate event is reported via a <see cref="TimedEventLogWorkItemHandler"/> delegate.
        /// </summary>
        None,

        /// <summary>
        /// The number of events suppressed, and an indicator that it is with reference to the same event as the suppressed event, should be passed in when the aggregate event is reported via a <see cref="TimedEventLogWorkItemHandler"/> delegate.
        /// </summary>
        SameAsSuppressedEvent
    }
}
