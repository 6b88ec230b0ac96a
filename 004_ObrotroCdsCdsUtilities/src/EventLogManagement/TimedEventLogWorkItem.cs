namespace Obrotro.Cds.CdsUtilities.EventLogManagement
{
    /// <summary>
    /// A timed event log work item (timer-based reporting of aggregate events), passed to
    /// <see cref="IEventLogManager.AddOrUpdateTimedWorkItem"/>. No caller sets one up.
    /// </summary>
    public class TimedEventLogWorkItem
    {
    }
}
