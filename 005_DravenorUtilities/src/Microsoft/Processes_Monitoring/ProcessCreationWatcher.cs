using System;

namespace Dravenor.Utilities.Microsoft.Processes_Monitoring
{
    using System.Management;
    using System.Threading;

    /// <summary>
    /// Watcher for Process start trace events.
    /// </summary>
    public class ProcessCreationWatcher : ManagementEventWatcher
    {
        /// <summary>
        /// The event handler.
        /// </summary>
        private ProcessCreationEventHandler handler;

        /// <summary>
        /// Initializes a new instance of the ProcessCreationWatcher class.
        /// </summary>
        public ProcessCreationWatcher()
        {
            // An empty name produces a query for every process start.
            this.BuildQuery(string.Empty);
        }

        /// <summary>
        /// Initializes a new instance of the ProcessCreationWatcher class.
        /// </summary>
        /// <param name="processName">
        /// The name of the process to be watched.
        /// </param>
        public ProcessCreationWatcher(string processName)
        {
            this.BuildQuery(processName);
        }

        /// <summary>
        /// Initializes a new instance of the ProcessCreationWatcher class.
        /// </summary>
        /// <param name="processNames">
        /// The name of the process to be watched.
        /// </param>
        public ProcessCreationWatcher(params string[] processNames)
        {
            // Every constructor calls exactly one BuildQuery, and each BuildQuery subscribes the
            // EventArrived handler once.
            this.BuildQuery(processNames);
        }

        /// <summary>
        /// Initializes a new instance of the ProcessCreationWatcher class.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="processNames">
        /// The processNames.
        /// </param>
        public ProcessCreationWatcher(int session, params string[] processNames)
        {
            this.BuildQuery(session, processNames);
        }

        /// <summary>
        /// Initializes a new instance of the ProcessCreationWatcher class.
        /// </summary>
        /// <param name="processName">
        /// The process name.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        public ProcessCreationWatcher(string processName, int session)
        {
            this.BuildQuery(processName, session);
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The internal handler is unsubscribed only on explicit disposal, after the base
            // watcher is disposed.
            base.Dispose(disposing);
            if (disposing)
            {
                this.EventArrived -= this.ProcessCreationWatcher_EventArrived;
            }
        }

        /// <summary>
        /// Occurs when a process start event is arrived.
        /// </summary>
        public event ProcessCreationEventHandler ProcessCreated
        {
            add
            {
                // Retries Combine until no other thread replaced the delegate between the read and
                // the exchange, so concurrent add and remove lose no handler.
                ProcessCreationEventHandler prevHandler;
                ProcessCreationEventHandler newHandler;
                do
                {
                    prevHandler = this.handler;
                    newHandler = (ProcessCreationEventHandler)Delegate.Combine(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.handler, newHandler, prevHandler) != prevHandler);
            }
            remove
            {
                ProcessCreationEventHandler prevHandler;
                ProcessCreationEventHandler newHandler;
                do
                {
                    prevHandler = this.handler;
                    newHandler = (ProcessCreationEventHandler)Delegate.Remove(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.handler, newHandler, prevHandler) != prevHandler);
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        private static string EscapeWql(string value)
        {
            // Backslashes are escaped before quotes; the other order would double the backslash
            // added in front of each quote. Example: O'Neil.exe becomes O\'Neil.exe. Null passes
            // through unchanged.
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Builds the query.
        /// </summary>
        /// <param name="processName">The process name.</param>
        private void BuildQuery(string processName)
        {
            this.EventArrived += this.ProcessCreationWatcher_EventArrived;

            this.Query.QueryLanguage = "WQL";
            // A null or empty name selects all process starts.
            this.Query.QueryString = string.IsNullOrEmpty(processName)
                ? "SELECT * FROM Win32_ProcessStartTrace"
                : string.Format("SELECT * FROM Win32_ProcessStartTrace WHERE ProcessName = '{0}'", EscapeWql(processName));
        }

        /// <summary>
        /// Builds the query.
        /// </summary>
        /// <param name="processNames">The process names.</param>
        private void BuildQuery(string[] processNames)
        {
            var queryString = "SELECT * FROM Win32_ProcessStartTrace";
            var clausesCount = 0;

            // Null or empty entries are skipped. If every entry is skipped, no WHERE is added and
            // every process start matches.
            this.EventArrived += this.ProcessCreationWatcher_EventArrived;

            this.Query.QueryLanguage = "WQL";
            if (processNames != null)
            {
                foreach (string processName in processNames)
                {
                    if (string.IsNullOrEmpty(processName))
                        continue;

                    // Only the first clause adds WHERE, and later names are ORed. Example: WHERE
                    // (ProcessName = 'a.exe') OR (ProcessName = 'b.exe').
                    if (clausesCount == 0)
                    {
                        queryString = queryString + " WHERE (ProcessName = '" + EscapeWql(processName) + "')";
                        clausesCount++;
                    }
                    else
                        queryString = queryString + " OR (ProcessName = '" + EscapeWql(processName) + "')";
                }
            }

            this.Query.QueryString = queryString;
        }

        /// <summary>
        /// Builds the query.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="processNames">The processNames.</param>
        private void BuildQuery(int session, string[] processNames)
        {
            var queryString = "SELECT * FROM Win32_ProcessStartTrace";
            // The session filter is ANDed with the ORed name list, e.g. WHERE (sessionId = (1))
            // AND ((ProcessName = 'a.exe') OR (ProcessName = 'b.exe')).
            queryString = queryString + string.Format(" WHERE (sessionId = ({0}))", session);

            queryString = queryString + " AND (";
            var clausesCount = 0;

            this.EventArrived += this.ProcessCreationWatcher_EventArrived;
            this.Query.QueryLanguage = "WQL";
            // When processNames is null or empty, only the session filter is used.
            if (processNames != null && processNames.Length > 0)
            {
                foreach (string processName in processNames)
                {
                    if (string.IsNullOrEmpty(processName))
                        continue;

                    if (clausesCount == 0)
                    {
                        queryString = queryString + "(ProcessName = '" + EscapeWql(processName) + "')";
                        clausesCount++;
                    }
                    else
                        queryString = queryString + " OR (ProcessName = '" + EscapeWql(processName) + "')";
                }

                queryString = queryString + ")";
                this.Query.QueryString = queryString;
            }
            else
            {
                this.Query.QueryString = string.Format("SELECT * FROM Win32_ProcessStartTrace WHERE (sessionId = ({0}))", session);
            }
        }

        /// <summary>
        /// Builds the query.
        /// </summary>
        /// <param name="processName">Name of the process.</param>
        /// <param name="session">The session.</param>
        private void BuildQuery(string processName, int session)
        {
            this.EventArrived += this.ProcessCreationWatcher_EventArrived;

            this.Query.QueryLanguage = "WQL";
            // A start event matches only when both the name and the session match.
            this.Query.QueryString = string.Format(
                "SELECT * FROM Win32_ProcessStartTrace WHERE ProcessName = '{0}' AND SessionId = '{1}'",
                EscapeWql(processName),
                session);
        }

        /// <summary>
        /// Executes just before that the process start event is raised.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event datas</param>
        private void ProcessCreationWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // Each event reaches handlers wrapped in Win32_ProcessStartTrace. The delegate is read
            // once into a local, so a concurrent removal cannot null it between the check and the
            // call.
            var pStartTrace = new Win32_ProcessStartTrace(e.NewEvent);
            var tmpHandler = this.handler;
            if (tmpHandler != null)
                tmpHandler(pStartTrace);
        }
    }
}
