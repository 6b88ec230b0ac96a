/*
 * Polls every 500 ms for mstsc processes and turns changes in their presence and responsiveness
 * into four events. Two int flags, read and written through Interlocked, carry the previous poll's
 * result: whether any mstsc existed and whether any was responding. AnalyzeRdsProcess compares the
 * current poll with those flags, raises events on each transition and then stores the new state.
 * Stopping the worker resets only the process flag.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public class RdsProcessWatcher : BaseScheduledWorker, IRdsProcessWatcher
    {
        /// <summary>
        /// 1 means mstsc was seen on the last poll, 0 means it was not; it is an int so Interlocked
        /// can operate on it.
        /// </summary>
        private int _isRdsLaunched;
        /// <summary>
        /// 1 means at least one mstsc process was responding on the last poll.
        /// </summary>
        private int _isRdsResourceLaunched;
        private Action _remoteProcessCreated;
        private Action _remoteProcessClosed;
        private Action _remoteResourceConnected;
        private Action _remoteResourceDisconnected;

        public RdsProcessWatcher(ILogger logger) : base(logger)
        {
            InitializeWatcherSettings();

            // After a stop and restart, the first poll that finds mstsc raises RdsProcessCreated
            // again. The resource flag is not reset here and keeps its value.
            OnStopped += sender => InitializeWatcherSettings();
        }

        protected override void InternalRun() => AnalyzeRdsProcess();

        protected override int TimerPeriod() => 500;

        protected void InitializeWatcherSettings()
        {
            IsRdsProcessLaunched = false;
        }

        public event Action RdsProcessCreated
        {
            add { Interlocked.Exchange(ref _remoteProcessCreated, (Action) Delegate.Combine(_remoteProcessCreated, value)); }
            remove { Interlocked.Exchange(ref _remoteProcessCreated, (Action) Delegate.Remove(_remoteProcessCreated, value)); }
        }

        protected void OnRdsProcessCreated()
        {
            var rdsProcessCreated = _remoteProcessCreated;
            if (rdsProcessCreated == null)
            {
                return;
            }

            rdsProcessCreated();
        }

        public event Action RdsProcessClosed
        {
            add { Interlocked.Exchange(ref _remoteProcessClosed, (Action) Delegate.Combine(_remoteProcessClosed, value)); }
            remove { Interlocked.Exchange(ref _remoteProcessClosed, (Action) Delegate.Remove(_remoteProcessClosed, value)); }
        }

        protected void OnRdsProcessClosed()
        {
            var rdsProcessClosed = _remoteProcessClosed;
            if (rdsProcessClosed == null)
            {
                return;
            }

            rdsProcessClosed();
        }

        public event Action RdsResourceConnected
        {
            add { Interlocked.Exchange(ref _remoteResourceConnected, (Action) Delegate.Combine(_remoteResourceConnected, value)); }
            remove { Interlocked.Exchange(ref _remoteResourceConnected, (Action) Delegate.Remove(_remoteResourceConnected, value)); }
        }

        protected void OnRdsResourceConnected()
        {
            var remoteResourceConnected = _remoteResourceConnected;
            if (remoteResourceConnected == null)
            {
                return;
            }

            remoteResourceConnected();
        }

        public event Action RdsResourceDisconnected
        {
            add { Interlocked.Exchange(ref _remoteResourceDisconnected, (Action) Delegate.Combine(_remoteResourceDisconnected, value)); }
            remove { Interlocked.Exchange(ref _remoteResourceDisconnected, (Action) Delegate.Remove(_remoteResourceDisconnected, value)); }
        }

        protected void OnRdsResourceDisconnected()
        {
            var remoteResourceDisconnected = _remoteResourceDisconnected;
            if (remoteResourceDisconnected == null)
            {
                return;
            }

            remoteResourceDisconnected();
        }
        
        public bool IsRdsProcessLaunched
        {
            // CompareExchange with 1 and 1 changes nothing and returns the current value, which
            // makes it an atomic read.
            get { return Interlocked.CompareExchange(ref _isRdsLaunched, 1, 1) == 1; }
            set { Interlocked.Exchange(ref _isRdsLaunched, value ? 1 : 0); }
        }

        public bool IsRdsResourceLaunched
        {
            get { return Interlocked.CompareExchange(ref _isRdsResourceLaunched, 1, 1) == 1; }
            set { Interlocked.Exchange(ref _isRdsResourceLaunched, value ? 1 : 0); }
        }

        /// <summary>
        /// Example: poll one finds a responding mstsc, raises Created then Connected and stores 1
        /// and 1; poll two finds none, raises Closed then Disconnected and stores 0 and 0.
        /// </summary>
        protected void AnalyzeRdsProcess()
        {
            var processes = Process.GetProcessesByName("mstsc");

            if (processes.Length == 0)
            {
                if (IsRdsProcessLaunched)
                {
                    OnRdsProcessClosed();
                }

                if (IsRdsResourceLaunched)
                {
                    OnRdsResourceDisconnected();
                }

                IsRdsResourceLaunched = false;
                IsRdsProcessLaunched = false;
                return;
            }

            // Fires on the first poll that sees mstsc; the flag is only set at the end of the
            // method.
            if (!IsRdsProcessLaunched)
            {
                OnRdsProcessCreated();
            }

            // Connected means at least one mstsc process reports Responding.
            var areResourcesStillConnected = processes.Any(x => x.Responding);

            if (!IsRdsResourceLaunched && areResourcesStillConnected)
            {
                OnRdsResourceConnected();
            }

            if (IsRdsResourceLaunched && !areResourcesStillConnected)
            {
                OnRdsResourceDisconnected();
            }
            
            // Stored after the comparisons, so each transition raises its event exactly once.
            IsRdsResourceLaunched = areResourcesStillConnected;


            IsRdsProcessLaunched = true;
        }

    }
}
