/*
 * Polls at ProcessMonitorPollingInterval for the launcher's configured application and reports
 * what happened to it. Each run looks the process up again, keeps the result in _currentProcess
 * and may raise ProcessClosed or ProcessChange, both of which ProcessLauncherController handles.
 * Runs do nothing while the kiosk or the launcher is disabled. Exceptions inside the check are
 * swallowed so the worker keeps polling.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public class ProcessLauncherMonitor : BaseScheduledWorker, IProcessLauncherMonitor
    {
        private readonly IAgentSettings _agentSettings;
        /// <summary>
        /// Read once in the constructor, so later changes to the polling interval in settings are
        /// not picked up.
        /// </summary>
        private int _interval;
        private readonly KioskModeProcessLauncherSettings _kioskModeProcessLauncherSettings;
        private Process _currentProcess;
        /// <summary>
        /// Backing delegate for ProcessClosed; add and remove swap it through Interlocked.Exchange.
        /// </summary>
        private Action _processClosed;
        private Action _processChange;

        public ProcessLauncherMonitor(ILogger logger, IAgentSettings agentSettings) : base(logger)
        {
            _agentSettings = agentSettings;
            _kioskModeProcessLauncherSettings = _agentSettings.Kiosk.ProcessLauncher;
            _interval = agentSettings.ProcessMonitorPollingInterval;
        }

        public Process CurrentProcess
        {
            get { return _currentProcess; }
        }

        /// <summary>
        /// If no process matches, ProcessClosed is raised. If a match is still running after 100
        /// ms, nothing is raised. If it has exited, ProcessChange is raised when it no longer
        /// matches the settings, and ProcessClosed otherwise.
        /// </summary>
        protected override void InternalRun()
        {
            if (!_kioskModeProcessLauncherSettings.Enabled || !_agentSettings.Kiosk.Enabled)
            {
                return;
            }

            // This lookup sits outside the try block, so an exception here is not swallowed by the
            // catch below.
            SetCurrentProcess(ProcessExtensions.TryFindSpecifiedProcess(_kioskModeProcessLauncherSettings.Application, _kioskModeProcessLauncherSettings.Args));

            try
            {
                if (CurrentProcess != null)
                {
                    // Blocks the run for up to 100 ms; true means the process has exited.
                    if (!CurrentProcess.WaitForExit(100))
                    {
                        //CurrentProcess is still running
                        return;
                    }

                    // Matching is a case-insensitive substring test. For example, the setting
                    // "notepad.exe" matches "C:\Windows\notepad.exe". Blank arguments in the
                    // settings skip the argument check. The process was found by search, so its
                    // arguments are read from its command line, as the search does; where that
                    // cannot be read, the path alone decides.
                    var settingsAppName = _kioskModeProcessLauncherSettings.Application.ToLower();
                    var settingsArgsName = _kioskModeProcessLauncherSettings.Args.ToLower();

                    if (!CurrentProcess.MainModule.FileName.ToLower().Contains(settingsAppName) ||
                        (!string.IsNullOrWhiteSpace(settingsArgsName) && !(ProcessExtensions.GetCommandLine(CurrentProcess.Id) ?? settingsArgsName).ToLower().Contains(settingsArgsName)))
                    {
                        OnProcessChange();
                        return;
                    }
                }

                // Reached when no process was found, or when the exited process still matched the
                // settings; both cases count as closed.
                SetCurrentProcess(null);
                OnProcessClosed();
            }
            catch (Exception)
            {
                //tryCatch to prevent thread to stop
            }
        }

        protected override int TimerPeriod()
        {
            return _interval;
        }

        public event Action ProcessClosed
        {
            // Delegates are immutable, so adding builds a combined list and stores it in one
            // atomic write.
            add { Interlocked.Exchange(ref _processClosed, (Action)Delegate.Combine(_processClosed, value)); }
            remove { Interlocked.Exchange(ref _processClosed, (Action)Delegate.Remove(_processClosed, value)); }
        }

        protected void OnProcessClosed()
        {
            // The local copy keeps a concurrent unsubscribe between the null check and the call
            // from turning the invocation into a null call.
            var processClosed = _processClosed;
            if (processClosed == null)
            {
                return;
            }

            processClosed();
        }

        public event Action ProcessChange
        {
            add { Interlocked.Exchange(ref _processChange, (Action)Delegate.Combine(_processChange, value)); }
            remove { Interlocked.Exchange(ref _processChange, (Action)Delegate.Remove(_processChange, value)); }
        }

        protected void OnProcessChange()
        {
            var processChange = _processChange;
            if (processChange == null)
            {
                return;
            }

            processChange();
        }

        private void SetCurrentProcess(Process process)
        {
            _currentProcess = process;
        }
    }
}
