/*
 * Watches WMI instance operation events on Win32_Process, for every process or for one name, and
 * splits them into creation, deletion and modification events. BroadConfig builds the WQL query
 * and hooks EventArrived once per instance. Each public event has its own delegate field, updated
 * with the same compare-and-swap loop. OnProcessEvent reads the class of each incoming event,
 * wraps its TargetInstance in a Win32_Process and invokes only the matching field.
 */
using System;
using System.Linq;
using System.Management;
using System.Threading;

namespace Dravenor.Utilities.Microsoft.Processes_Monitoring
{
    public class ProcessWatcher : ManagementEventWatcher{
        /// <summary>
        /// __InstanceOperationEvent is the WMI parent of creation, deletion and modification
        /// events, so one query receives all three; WITHIN 2 asks WMI to poll at a two-second
        /// interval.
        /// </summary>
        private static readonly String EVENT_QUERY_REGULAR = $"Select * from __InstanceOperationEvent WITHIN 2 Where TargetInstance ISA 'Win32_Process'";
        /// <summary>
        /// Narrows matches to TargetInstance.Name; the doubled braces leave a {0} placeholder for
        /// String.Format.
        /// </summary>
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
                ProcessEventHandler combined;
                ProcessEventHandler current;
                // Retries until no other thread has replaced the field between the read and the
                // exchange, so two concurrent subscriptions both end up in the chain.
                var observed = _createdWatcher;
                do {
                    current = observed;
                    combined = (ProcessEventHandler)Delegate.Combine(current, value);
                    observed = Interlocked.CompareExchange(ref _createdWatcher, combined, current);
                } while (observed != current);
            }
            remove
            {
                ProcessEventHandler reduced;
                ProcessEventHandler current;
                var observed = _createdWatcher;
                do {
                    current = observed;
                    // Delegate.Remove drops the last matching entry, leaves the chain unchanged if
                    // the handler is absent and yields null once the last handler goes.
                    reduced = (ProcessEventHandler)Delegate.Remove(current, value);
                    observed = Interlocked.CompareExchange(ref _createdWatcher, reduced, current);
                } while (observed != current);
                return; 
            }
        }

        public event ProcessEventHandler ProcessDeleted {
            add
            {
                ProcessEventHandler combined;
                ProcessEventHandler current;
                // Same compare-and-swap pattern as ProcessCreated, on the deletion field.
                var observed = _deletedWatcher;
                do {
                    current = observed;
                    combined = (ProcessEventHandler)Delegate.Combine(current, value);
                    observed = Interlocked.CompareExchange(ref _deletedWatcher, combined, current);
                } while (observed != current);
            }
            remove
            {
                ProcessEventHandler reduced;
                ProcessEventHandler current;
                var observed = _deletedWatcher;
                do {
                    current = observed;
                    reduced = (ProcessEventHandler)Delegate.Remove(current, value);
                    observed = Interlocked.CompareExchange(ref _deletedWatcher, reduced, current);
                } while (observed != current);
            }
        }

        public event ProcessEventHandler ProcessModified {
            add {
                ProcessEventHandler combined;
                ProcessEventHandler current;
                // Same compare-and-swap pattern, on the modification field.
                var observed = _modifiedWatcher;
                do {
                    current = observed;
                    combined = (ProcessEventHandler)Delegate.Combine(current, value);
                    observed = Interlocked.CompareExchange(ref _modifiedWatcher, combined, current);
                } while (observed != current);
            }
            remove {
                ProcessEventHandler reduced;
                ProcessEventHandler current;
                var observed = _modifiedWatcher;
                do {
                    current = observed;
                    reduced = (ProcessEventHandler)Delegate.Remove(current, value);
                    observed = Interlocked.CompareExchange(ref _modifiedWatcher, reduced, current);
                } while (observed != current);
            }
        }

        private void BroadConfig(string processName) {
            Query.QueryLanguage = "WQL";
            if (String.IsNullOrEmpty(processName)) {
                Query.QueryString = EVENT_QUERY_REGULAR;
            }
            else {
                // Backslashes are escaped before quotes so the inserted escape characters are not
                // doubled; a\b'c becomes a\\b\'c.
                Query.QueryString = String.Format(EVENT_QUERY_WITH_FILTER, processName.Replace("\\", "\\\\").Replace("'", "\\'"));
            }

            // Each constructor runs BroadConfig once, so the handler is attached once per
            // instance.
            EventArrived += OnProcessEvent;
        }

        private void OnProcessEvent(Object sender, EventArrivedEventArgs e) {
            // The class name tells which subclass of __InstanceOperationEvent arrived and so which
            // event to raise.
            var eventTrigger = e.NewEvent.ClassPath.ClassName;
            // TargetInstance holds the process object the operation concerns; it is wrapped before
            // the switch, whichever case follows.
            var process = new Win32_Process(e.NewEvent["TargetInstance"] as ManagementBaseObject);
            switch (eventTrigger) {
                case "__InstanceCreationEvent":
                    // Null-conditional invoke skips the call when nobody has subscribed.
                    _createdWatcher?.Invoke(process);
                    break;
                case "__InstanceDeletionEvent":
                    _deletedWatcher?.Invoke(process);
                    break;
                case "__InstanceModificationEvent":
                    _modifiedWatcher?.Invoke(process);
                    break;
                // Any other event class is ignored and no subscriber is called.
                default:
                   return; 
            }
        }
    }
}
