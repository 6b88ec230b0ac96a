/*
 * Polls every 500 ms for processes named wswc or vmware-view. It raises ViewProcessCreated when
 * either one first appears and ViewProcessClosed once both are gone. A single Interlocked-guarded
 * flag carries the previous poll's result, and stopping the worker clears it so a restart reports
 * a running client as created again.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public class ViewProcessWatcher : BaseScheduledWorker, IViewProcessWatcher
    {
        /// <summary>
        /// 1 means a View process was seen on the last poll; it is an int for Interlocked.
        /// </summary>
        private int _isViewLaunched;
        private Action _viewProcessCreated;
        private Action _viewProcessClosed;

        public ViewProcessWatcher(ILogger logger) : base(logger)
        {
            InitializeWatcherSettings();

            OnStopped += sender => InitializeWatcherSettings();
        }

        protected override void InternalRun() => AnalyzeViewProcess();

        protected override int TimerPeriod() => 500;

        protected void InitializeWatcherSettings()
        {
            IsViewProcessLaunched = false;
        }

        public event Action ViewProcessCreated
        {
            add { Interlocked.Exchange(ref _viewProcessCreated, (Action) Delegate.Combine(_viewProcessCreated, value)); }
            remove { Interlocked.Exchange(ref _viewProcessCreated, (Action) Delegate.Remove(_viewProcessCreated, value)); }
        }

        protected void OnViewProcessCreated()
        {
            var viewProcessCreated = _viewProcessCreated;
            if (viewProcessCreated == null)
            {
                return;
            }

            viewProcessCreated();
        }

        public event Action ViewProcessClosed
        {
            add { Interlocked.Exchange(ref _viewProcessClosed, (Action) Delegate.Combine(_viewProcessClosed, value)); }
            remove { Interlocked.Exchange(ref _viewProcessClosed, (Action) Delegate.Remove(_viewProcessClosed, value)); }
        }

        protected void OnViewProcessClosed()
        {
            var viewProcessClosed = _viewProcessClosed;
            if (viewProcessClosed == null)
            {
                return;
            }

            viewProcessClosed();
        }

        public bool IsViewProcessLaunched
        {
            // An atomic read, since CompareExchange with 1 and 1 never changes the value.
            get { return Interlocked.CompareExchange(ref _isViewLaunched, 1, 1) == 1; }
            set { Interlocked.Exchange(ref _isViewLaunched, value ? 1 : 0); }
        }
        
        protected void AnalyzeViewProcess()
        {
            var processesCd = Process.GetProcessesByName("wswc");
            var processesExe = Process.GetProcessesByName("vmware-view");
            // Either process name counts as running; Closed is raised only on the poll after the
            // last one of them disappears.
            if (processesCd.Length == 0 && processesExe.Length == 0)
            {
                if (IsViewProcessLaunched)
                {
                    OnViewProcessClosed();
                }

                IsViewProcessLaunched = false;

                return;
            }

            // Already recorded as running, so later polls stay silent and Created fires once per
            // appearance.
            if (IsViewProcessLaunched)
            {
                return;
            }

            // The flag is set before the event is raised.
            IsViewProcessLaunched = true;
            OnViewProcessCreated();
        }
    }
}
