/*
 * Raises ProcessStarted on each instance with the properties of every process start that one
 * shared monitor reports. That monitor runs a WMI query on Win32_ProcessStartTrace. The first
 * subscriber creates it, and it is disposed when the last one leaves, which a static count under a
 * static lock tracks. Handlers attach to the instance event without locks, and a per-instance flag
 * makes repeated Subscribe or Unsubscribe calls harmless.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Dravenor.Utilities.Microsoft.Processes_Monitoring;

namespace Dravenor.Common.Data.Agent
{
    public class ProcessStartEventSubscriber : IDisposable
    {
        /// <summary>
        /// These statics are shared by all instances and changed only under
        /// _processStartMonitorLock.
        /// </summary>
        private static DynamicProcessMonitor _processMonitor = null;
        private static long _processStartSubscribersCount = 0;
        private static readonly object _processStartMonitorLock = new object();

        public delegate void ProcessStartEventHandler(IDictionary<string, object> properties);

        private ProcessStartEventHandler _processStartEventHandler;
        public event ProcessStartEventHandler ProcessStarted
        {
            add
            {
                // Compare-and-swap loop: the handler is combined with the value read and stored
                // only if the field still holds that value; otherwise the loop retries with the
                // value the exchange returned, so concurrent adds never lose a handler.
                ProcessStartEventHandler initialHandler = _processStartEventHandler;
                ProcessStartEventHandler newHandler;
                do
                {
                    newHandler = initialHandler;
                    ProcessStartEventHandler combinedHandler = (ProcessStartEventHandler) Delegate.Combine(newHandler, value);
                    initialHandler = Interlocked.CompareExchange(ref _processStartEventHandler, combinedHandler, newHandler);
                } while (initialHandler != newHandler);
            }
            remove
            {
                ProcessStartEventHandler initialHandler = _processStartEventHandler;
                ProcessStartEventHandler newHandler;
                do
                {
                    newHandler = initialHandler;
                    ProcessStartEventHandler combinedHandler = (ProcessStartEventHandler)Delegate.Remove(newHandler, value);
                    initialHandler = Interlocked.CompareExchange(ref _processStartEventHandler, combinedHandler, newHandler);
                } while (initialHandler != newHandler);
            }
        }

        public ProcessStartEventSubscriber()
        {
        }

        /// <summary>
        /// Kept per instance, so one subscriber adds to the shared count at most once.
        /// </summary>
        private bool _processStartSubscribed;

        public void Subscribe()
        {
            lock (_processStartMonitorLock)
            {
                if (_processStartSubscribed)
                    return;

                if (_processMonitor == null)
                {
                    _processMonitor = new DynamicProcessMonitor("SELECT * FROM Win32_ProcessStartTrace");
                    _processMonitor.Start();
                }
                _processStartSubscribersCount++;
                _processMonitor.OnProcessEventArrived += _StartOnProcessEventArrived;
                _processStartSubscribed = true;
            }
        }

        public void Unsubscribe()
        {
            lock (_processStartMonitorLock)
            {
                if (!_processStartSubscribed)
                    return;

                _processMonitor.OnProcessEventArrived -= _StartOnProcessEventArrived;
                _processStartSubscribersCount--;
                // With two subscribers the count is 2, so the first Unsubscribe leaves the monitor
                // running at 1. The second reaches 0, disposes the monitor and nulls the field, so
                // a later Subscribe starts a fresh one.
                if (_processStartSubscribersCount == 0)
                {
                    _processMonitor?.Dispose();
                    _processMonitor = null;
                }

                _processStartSubscribed = false;
            }
        }
        private void _StartOnProcessEventArrived(object sender, IDictionary<string, object> properties)
        {
            try
            {
                // Handler exceptions are swallowed so they never propagate into the monitor's
                // event raising.
                _processStartEventHandler?.Invoke(properties);
            }
            catch
            {
                // ignored
            }
        }
        public void Dispose()
        {
            Unsubscribe();
        }
    }
}
