/*
 * Raises ProcessStopped on each instance with the properties of every process stop that one shared
 * monitor reports on the WMI class Win32_ProcessStopTrace. Its monitor, subscriber count and lock
 * are statics of this class, separate from the start subscriber's, so start and stop monitoring
 * run independently. Subscribing raises the count and hooks the monitor. Unsubscribing reverses
 * both and tears the monitor down once no subscriber remains.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Dravenor.Utilities.Microsoft.Processes_Monitoring;

namespace Dravenor.Common.Data.Agent
{
    public class ProcessStopEventSubscriber : IDisposable
    {
        private static DynamicProcessMonitor _processMonitor;
        public delegate void ProcessStopEventHandler(IDictionary<string, object> properties);

        /// <summary>
        /// Holds the multicast delegate that the add and remove accessors replace atomically.
        /// </summary>
        private ProcessStopEventHandler _processStopEventHandler;

        public event ProcessStopEventHandler ProcessStopped
        {
            add
            {
                ProcessStopEventHandler initialHandler = _processStopEventHandler;
                ProcessStopEventHandler newHandler;
                do
                {
                    newHandler = initialHandler;
                    ProcessStopEventHandler combinedHandler = (ProcessStopEventHandler) Delegate.Combine(newHandler, value);
                    initialHandler = Interlocked.CompareExchange(ref _processStopEventHandler, combinedHandler, newHandler);
                } while (initialHandler != newHandler);
            }
            remove
            {
                ProcessStopEventHandler initialHandler = _processStopEventHandler;
                ProcessStopEventHandler newHandler;
                do
                {
                    // The exchange succeeds only if no other thread changed the field since it was
                    // read; otherwise the loop repeats with the newer value, so concurrent
                    // removals and additions all take effect.
                    newHandler = initialHandler;
                    ProcessStopEventHandler combinedHandler = (ProcessStopEventHandler)Delegate.Remove(newHandler, value);
                    initialHandler = Interlocked.CompareExchange(ref _processStopEventHandler, combinedHandler, newHandler);
                } while (initialHandler != newHandler);
            }
        }

        public ProcessStopEventSubscriber()
        {
        }

        private bool _processStopSubscribed;

        private static long _processStopSubscribersCount = 0;
        private static readonly object _processStopMonitorLock = new object();

        public void Subscribe()
        {
            lock (_processStopMonitorLock)
            {
                if (_processStopSubscribed)
                    return;

                // Only the first subscriber creates and starts the monitor; later ones just attach
                // a handler.
                if (_processMonitor == null)
                {
                    _processMonitor = new DynamicProcessMonitor("SELECT * FROM Win32_ProcessStopTrace");
                    _processMonitor.Start();
                }
                _processStopSubscribersCount++;
                _processMonitor.OnProcessEventArrived += _StopOnProcessEventArrived;
                _processStopSubscribed = true;
            }
        }

        public void Unsubscribe()
        {
            lock (_processStopMonitorLock)
            {
                // An instance that never subscribed returns here, so it can't decrement the shared
                // count.
                if (!_processStopSubscribed)
                    return;

                _processMonitor.OnProcessEventArrived -= _StopOnProcessEventArrived;
                _processStopSubscribersCount--;
                if (_processStopSubscribersCount == 0)
                {
                    _processMonitor?.Dispose();
                    _processMonitor = null;
                }

                _processStopSubscribed = false;
            }
        }

        private void _StopOnProcessEventArrived(object sender, IDictionary<string, object> properties)
        {
            try
            {
                _processStopEventHandler?.Invoke(properties);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Dispose only unsubscribes from the monitor; handlers attached to ProcessStopped stay on
        /// this instance.
        /// </summary>
        public void Dispose()
        {
            Unsubscribe();
        }
    }
}
