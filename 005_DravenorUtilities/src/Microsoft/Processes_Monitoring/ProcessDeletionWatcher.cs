/*
 * Subscribes to WMI process-stop trace events, either for every process or for one process name,
 * and re-raises each one to its own subscribers as a Win32_ProcessStopTrace built from the raw
 * event. Each constructor runs BroadConfig once, which builds the WQL query and hooks the base
 * EventArrived to OnProcessDeleted. Subscribers are kept in one delegate field that is changed
 * lock-free.
 */
using System;
using System.Management;
using System.Threading;

namespace Dravenor.Utilities.Microsoft.Processes_Monitoring
{
    public class ProcessDeletionWatcher : ManagementEventWatcher {
        private static readonly String EVENT_QUERY_REGULAR = $"Select * from Win32_ProcessStopTrace";
        /// <summary>
        /// The doubled braces survive interpolation as a literal {0}, which String.Format fills
        /// later; "notepad.exe" gives "... where ProcessName = 'notepad.exe'".
        /// </summary>
        private static readonly String EVENT_QUERY_WITH_FILTER = $"{EVENT_QUERY_REGULAR} where ProcessName = '{{0}}'";
        private ProcessDeletionEventHandler _deletionWatcher;
        public ProcessDeletionWatcher() {
            BroadConfig(String.Empty);
        }
        public ProcessDeletionWatcher(String processName) {
            BroadConfig(processName);
        }
        public event ProcessDeletionEventHandler ProcessDeleted {
            add {
                ProcessDeletionEventHandler combined;
                ProcessDeletionEventHandler current;
                // Compare-and-swap loop: the new chain is published only if the field still holds
                // the value it was built from, otherwise the loop retries, so concurrent
                // subscribers are not lost.
                var observed = _deletionWatcher;
                do  {
                    current = observed;
                    combined = (ProcessDeletionEventHandler)Delegate.Combine(current, value);
                    observed = Interlocked.CompareExchange(ref _deletionWatcher, combined, current);
                } while (observed != current);
            }
            remove {
                ProcessDeletionEventHandler reduced;
                ProcessDeletionEventHandler current;
                var observed = _deletionWatcher;
                do {
                    current = observed;
                    reduced = (ProcessDeletionEventHandler)Delegate.Remove(current, value);
                    observed = Interlocked.CompareExchange(ref _deletionWatcher, reduced, current);
                } while (observed != current);
            }
        }
        private void BroadConfig(String processName) {
            Query.QueryLanguage = "WQL";
            if (String.IsNullOrEmpty(processName)) {
                Query.QueryString = EVENT_QUERY_REGULAR;
            }
            else {
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled too: O'Brien becomes O\'Brien.
                Query.QueryString = String.Format(EVENT_QUERY_WITH_FILTER, processName.Replace("\\", "\\\\").Replace("'", "\\'"));
            }

            EventArrived += OnProcessDeleted;
        }

        private void OnProcessDeleted(object sender, EventArrivedEventArgs e) {
            var processDeleted = new Win32_ProcessStopTrace(e.NewEvent);
            // With no subscribers the event is dropped.
            if (_deletionWatcher != null) {
                _deletionWatcher.Invoke(processDeleted);
            }
        }
    }
}
