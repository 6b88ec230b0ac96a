/*
 * Holds only an event type, which can be set after construction.
 */
namespace Dravenor.Vuem.Common.Libraries
{
    public class EventTriggerBase
    {
        public EventTriggerBase() { }

        public EventTriggerType EventType { get; set; }
    }
}
