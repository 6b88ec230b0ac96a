namespace Obrotro.Cds.CdsUtilities.EventLogManagement
{
    /// <summary>
    /// Interface for operation of event log throttling
    /// </summary>
    public interface IThrottlingBehaviour
    {
        /// <summary>
        /// Determines whether an event detected should be logged to the Event Log, or suppressed
        /// </summary>
        /// <param name="manager"><see cref="EventLogManager"/> managing this event group</param>
        /// <param name="eventGroupId">The event group ID</param>
        /// <param name="detectedEvent">The detected event, to determine whether it should be logged</param>
        /// <returns>Returns a boolean value indicating if the event should be logged</returns>
        bool ShouldLogDetectedEvent(IEventLogManager manager, string eventGroupId, EventDetails detectedEvent);
    }
}
