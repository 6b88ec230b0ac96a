/*
 * Holds a single flag that is false after construction; its backing field is volatile, so a value
 * written on one thread is visible to reads on other threads.
 */
namespace Dravenor.Agents.Configuration.Settings
{
    public class EventTriggerSettings
    {
        private volatile bool _userProcessEventTriggerEnabled;

        public EventTriggerSettings()
        {
            UserProcessEventTriggerEnabled = false;
        }

        public bool UserProcessEventTriggerEnabled
        {
            get
            {
                return _userProcessEventTriggerEnabled;
            }
            set
            {
                _userProcessEventTriggerEnabled = value;
            }
        }
    }
}
