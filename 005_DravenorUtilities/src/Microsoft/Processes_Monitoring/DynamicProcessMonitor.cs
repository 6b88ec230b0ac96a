using System;
using System.Collections.Generic;
using System.Management;

namespace Dravenor.Utilities.Microsoft.Processes_Monitoring
{
    /// <summary>
    /// Monitors dynamically process start events.
    /// </summary>
    public class DynamicProcessMonitor : IDisposable
    {
        private string _query;
        private ManagementEventWatcher _watcher;
        private bool _disposed;

        /// <summary>
        /// Initializes an instance of DynamicProcessMonitor class.
        /// </summary>
        /// <param name="query">the WMI events request</param>
        public DynamicProcessMonitor(string query)
        {
            Query = query;
        }

        /// <summary>
        /// Triggered when a process start event has been picked up.
        /// </summary>
        public event Win32ProcessEventHandler OnProcessEventArrived;

        /// <summary>
        /// Gets or sets the query for WMI event gathering.
        /// </summary>
        public string Query
        {
            get { return this._query; }
            set { this._query = value; }
        }

        /// <summary>
        /// Starts to gather events according to the set query.
        /// </summary>
        public void Start()
        {
            // Start needs a non-empty query.
            if (string.IsNullOrEmpty(this.Query))
            {
                throw new ArgumentException("You must define a query before starting the monitoring process.");
            }

            // Stopping first means a repeated Start replaces the previous watcher instead of
            // leaving it running and subscribed.
            this.Stop();

            this._watcher = new ManagementEventWatcher(this.Query);
            this._watcher.EventArrived += ProcessEventArrived;
            this._watcher.Start();
        }

        /// <summary>
        /// Stops the monitoring and disposes the monitor class.
        /// </summary>
        public void Stop()
        {
            // Does nothing when no watcher exists, so Stop can be called any number of times.
            if (this._watcher == null) return;

            this._watcher.Stop();
            this._watcher.EventArrived -= ProcessEventArrived;
            this._watcher.Dispose();
            this._watcher = null;
        }


        /// <summary>
        /// Executes when a specified process start event has been intercepted.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event data</param>
        private void ProcessEventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Subscribers can read event properties by name, either through the dictionary or
                // dynamically. ClassName and Path are added first. An event property with the same
                // name makes Add throw, and the whole event is dropped.
                IDictionary<string, object> processEvent = new System.Dynamic.ExpandoObject();
                processEvent.Add("ClassName", e.NewEvent.ClassPath.ClassName);
                processEvent.Add("Path", e.NewEvent.ClassPath.Path);

                foreach (PropertyData prop in e.NewEvent.Properties)
                {
                    processEvent.Add(prop.Name, prop.Value);
                }

                // Exceptions from subscribers are swallowed here. A failing handler stops the
                // handlers after it, but the exception never reaches the WMI callback thread.
                if (this.OnProcessEventArrived != null)
                    this.OnProcessEventArrived(this, processEvent);
            }
            catch
            {
            }
            finally
            {
                try
                {
                    // NewEvent is disposed once handlers return, and any disposal error is
                    // ignored.
                    e.NewEvent.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Disposes the monitoring process.
        /// </summary>
        /// <param name="disposing">dispose all specified resources if true, false otherwise</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call does work. With disposing false, nothing is stopped.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Stop the monitoring
                    Stop();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Disposes all the resources used by the monitoring process.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// processEvent holds every event property by name, plus ClassName and Path.
        /// </summary>
        public delegate void Win32ProcessEventHandler(object sender, IDictionary<string, Object> processEvent);
    }
}
