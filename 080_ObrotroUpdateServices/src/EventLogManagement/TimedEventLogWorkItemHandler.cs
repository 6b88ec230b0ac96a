using Obrotro.Cds.CdsUtilities.EventLogManagement;
namespace Obrotro.UpdateServices.EventLogManagement
{
    /// <summary>
    /// Delegate for code to be called when a timed event work item has expired, as managed by <see cref="ITimedEventLogWorkItemManager"/>.
    /// </summary>
    /// <param name="timedWorkItemId">The timed work item identifier, unique within the context of the managed agent when a timer expiry was detected</param>
    /// <param name="eventLogManager">The event log manager</param>
    public delegate void TimedEventLogWorkItemHandler(string timedWorkItemId, IEventLogManager eventLogManager);
}
