using System;
using System.Linq;
using System.Management;
using System.Threading;

namespace Dravenor.Utilities.Microsoft.Processes_Monitoring
{
    /// <summary>
    /// Polls WMI instance events for Win32_Process and routes creation, deletion and modification
    /// to separate events, optionally for one process name.
    /// </summary>
    public class ProcessWatcher : ManagementEventWatcher{
        /// <summary>
        /// WITHIN 2 makes WMI poll every 2 seconds, so a process that starts and ends inside one
        /// interval can raise no event.
        /// </summary>
        private static readonly String EVENT_QUERY_REGULAR = $"Select * from __InstanceOperationEvent WITHIN 2 Where TargetInstance ISA 'Win32_Process'";
        private static readonly String EVENT_QUERY_WITH_FILTER = $"{EVENT_QUERY_REGULAR} and TargetInstance.Name = '{{0}}'";
        private ProcessEventHandler _createdWatcher;
        private ProcessEventHandler _deletedWatcher;
        private ProcessEventHandler _modifiedWatcher;

        public ProcessWatcher() {
            BroadConfig(String.Empty);
        }
        public ProcessWatcher(String processName) {
            BroadConfig(processName);
        }
        public event ProcessEventHandler ProcessCreated {
            add {
                ProcessEventHandler @new;
                ProcessEventHandler current;
                // Same compare-and-swap retry as the other accessors: a lost race rereads the
                // field and recombines.
                var mode = _createdWatcher;
                do {
                    current = mode;
                    @new = (ProcessEventHandler)Delegate.Combine(current, value);
                    mode = Interlocked.CompareExchange(ref _createdWatcher, @new, current);
                } while (mode != current);
            }
            remove
            {
                ProcessEventHandler new1;
                ProcessEventHandler current;
                var mode = _createdWatcher;
                do {
                    current = mode;
                    new1 = (ProcessEventHandler)Delegate.Remove(current, value);
                    mode = Interlocked.CompareExchange(ref _createdWatcher, new1, current);
                } while (mode != current);
                return; 
            }
        }

        public event ProcessEventHandler ProcessDeleted {
            add
            {
                ProcessEventHandler @new;
                ProcessEventHandler current;
                var mode = _deletedWatcher;
                do {
                    current = mode;
                    @new = (ProcessEventHandler)Delegate.Combine(current, value);
                    mode = Interlocked.CompareExchange(ref _deletedWatcher, @new, current);
                } while (mode != current);
            }
            remove
            {
                ProcessEventHandler new1;
                ProcessEventHandler current;
                var mode = _deletedWatcher;
                do {
                    current = mode;
                    new1 = (ProcessEventHandler)Delegate.Remove(current, value);
                    mode = Interlocked.CompareExchange(ref _deletedWatcher, new1, current);
                } while (mode != current);
            }
        }

        public event ProcessEventHandler ProcessModified {
            add {
                ProcessEventHandler @new;
                ProcessEventHandler current;
                var mode = _modifiedWatcher;
                do {
                    current = mode;
                    @new = (ProcessEventHandler)Delegate.Combine(current, value);
                    mode = Interlocked.CompareExchange(ref _modifiedWatcher, @new, current);
                } while (mode != current);
            }
            remove {
                ProcessEventHandler new1;
                ProcessEventHandler current;
                var mode = _modifiedWatcher;
                do {
                    current = mode;
                    new1 = (ProcessEventHandler)Delegate.Remove(current, value);
                    mode = Interlocked.CompareExchange(ref _modifiedWatcher, new1, current);
                } while (mode != current);
            }
        }

        private void BroadConfig(string processName) {
            Query.QueryLanguage = "WQL";
            if (String.IsNullOrEmpty(processName)) {
                Query.QueryString = EVENT_QUERY_REGULAR;
            }
            else {
                // Escape backslashes first, then quotes, so the name stays one WQL string literal;
                // "a'b" becomes "a\'b".
                Query.QueryString = String.Format(EVENT_QUERY_WITH_FILTER, processName.Replace("\\", "\\\\").Replace("'", "\\'"));
            }

            EventArrived += OnProcessEvent;
        }

        private void OnProcessEvent(Object sender, EventArrivedEventArgs e) {
            // The query selects the base __InstanceOperationEvent, so the concrete class name
            // tells which kind of change arrived.
            var eventTrigger = e.NewEvent.ClassPath.ClassName;
            // The process is built before the switch, even for event classes that are then
            // ignored.
            var process = new Win32_Process(e.NewEvent["TargetInstance"] as ManagementBaseObject);
            switch (eventTrigger) {
                case "__InstanceCreationEvent":
                    // The null-conditional call reads the field once, so a concurrent unsubscribe
                    // cannot null it between check and invoke.
                    _createdWatcher?.Invoke(process);
                    break;
                case "__InstanceDeletionEvent":
                    _deletedWatcher?.Invoke(process);
                    break;
                case "__InstanceModificationEvent":
                    _modifiedWatcher?.Invoke(process);
                    break;
                default:
                   return; 
            }
        }
    }
}
