namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Turns a triggered event into the start of the process associated with it.
    /// </summary>
    public interface IAgentEventTriggerController
    {
        /// <summary>
        /// Process the triggered event and start the process that is associtated the triggered event
        /// </summary>
        /// <param name="triggeredEvent"></param>
        void ProcessTriggeredEventAsync(object triggeredEvent);
    }
}
