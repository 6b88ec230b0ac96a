/*
 * Polls on a scheduled worker for processes of one looked-up name and turns the result into two
 * edge events. ObrotroProcessCreated fires when a process appears while the flag is clear.
 * ObrotroProcessClosed fires when none remain after the flag was set. IsObrotroProcessLaunched
 * carries that flag between runs, and each run reads and updates it. The run period comes from the
 * agent settings.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public class ObrotroProcessWatcher : BaseScheduledWorker, IObrotroProcessWatcher
    {
        #region Fields

        private readonly IAgentSettings _agentSettings;

        #endregion Fields

        #region Constructors

        public ObrotroProcessWatcher(ILogger logger, IAgentSettings agentSettings) : base(logger)
        {
            _agentSettings = agentSettings;
            // The flag is cleared again every time the worker stops. After a restart, a process
            // that is already running raises ObrotroProcessCreated once more.
            InitializeWatcherSettings();

            ReportWatcherSettings();
            OnStopped += sender => InitializeWatcherSettings();
        }

        #endregion Constructors

        #region Properties

        public bool IsObrotroProcessLaunched
        {
            get
            {
                // CompareExchange with 1 as both the new value and the comparand never changes the
                // field, so this is an atomic read. The setter stores 1 or 0 with
                // Interlocked.Exchange.
                return Interlocked.CompareExchange(ref _isObrotroProcessLaunched, 1, 1) == 1;
            }
            set { Interlocked.Exchange(ref _isObrotroProcessLaunched, (value ? 1 : 0)); }
        }

        #endregion Properties

        #region Methods

        private void ReportWatcherSettings()
        {
            // The period is logged only when it differs from 500 and debug mode is on.
            if (TimerPeriod() == 500)
                return;

            if (_agentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(StringLookup.GetString(1090071906), TimerPeriod()));
        }

        protected override void InternalRun()
        {
            AnalyzeObrotroProcess();
        }

        protected override int TimerPeriod()
        {
            return _agentSettings.ObrotroProcessWatcherTimerPeriod;
        }

        protected void InitializeWatcherSettings()
        {
            IsObrotroProcessLaunched = false;
        }

        #endregion Methods

        #region Events

        private event Action _onObrotroProcessCreated;
        public event Action ObrotroProcessCreated
        {
            add
            {
                _onObrotroProcessCreated += value;
            }
            remove { _onObrotroProcessCreated -= value; }
        }

        private event Action _onObrotroProcessClosed;
        public event Action ObrotroProcessClosed
        {
            add
            {
                _onObrotroProcessClosed += value;
            }
            remove { _onObrotroProcessClosed -= value; }
        }

        /// <summary>
        /// Backing int for the flag, since Interlocked works on int rather than bool. Only 0 and 1
        /// are stored.
        /// </summary>
        private int _isObrotroProcessLaunched;

        protected void OnObrotroProcessCreated()
        {
            var action = _onObrotroProcessCreated;
            if (action != null)
                action();
        }

        protected void OnObrotroProcessClosed()
        {
            var action = _onObrotroProcessClosed;
            if (action != null)
                action();
        }

        protected void AnalyzeObrotroProcess()
        {
            // For example, a process present at runs 1 and 2 raises Created once, at run 1, and
            // its absence at run 3 raises Closed once.
            if (Process.GetProcessesByName(StringLookup.GetString(1090071201)).Length == 0)
            {
                // Closed is raised only when the flag was set, so a process that is absent on
                // every run raises nothing.
                if (IsObrotroProcessLaunched)
                    OnObrotroProcessClosed();

                IsObrotroProcessLaunched = false;
                return;
            }

            if (IsObrotroProcessLaunched)
                return;

            // The flag is set before Created is raised, so a handler that reads
            // IsObrotroProcessLaunched sees true.
            IsObrotroProcessLaunched = true;
            OnObrotroProcessCreated();
        }

        #endregion Events
    }
}
