/*
 * Drives the kiosk process launcher from lock and unlock events and from settings. The constructor
 * builds one generic monitor and three custom watchers, routes their close events to
 * OnProcessClosed and starts none of them. EnsureIsInCorrectState resolves the configured path,
 * picks the single watcher that should run, stops the others, launches or adopts the process and
 * then starts that watcher. Unlocking stops every watcher and swaps the hot key to Ctrl+Alt+L;
 * locking swaps it back to Ctrl+Alt+U and reruns EnsureIsInCorrectState. _process holds whichever
 * process was last launched or adopted, and TryStopCurrentProcess kills it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Hooks;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Agent.Kiosk.Controller;
using Dravenor.Vuem.Agent.Libraries;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// Keeps the configured kiosk application running. It picks one watcher strategy (a generic
    /// monitor, or a Obrotro, Remote Desktop or VMware View watcher) and relaunches or applies the
    /// end-of-session power action when that watcher reports a close.
    /// </summary>
    public class ProcessLauncherController
    {
        private readonly IProcessLauncherMonitor _processLauncherMonitor;
        /// <summary>
        /// Set by SafeStartNewProcess and null until its first success; TryStopCurrentProcess kills
        /// it but does not clear it.
        /// </summary>
        private Process _process;
        private readonly KioskModeProcessLauncherSettings _kioskModeProcessLauncherSettings;
        private readonly IAgentSettings _agentSettings;
        private readonly IObrotroProcessWatcher _obrotroWatcher;
        private readonly IRdsProcessWatcher _remoteDesktopWatcher;
        private readonly IViewProcessWatcher _vmWareViewProcessWatcher;
        /// <summary>
        /// Recomputed from the application path on each EnsureIsInCorrectState call; it also makes
        /// SafeStartNewProcess look up "Receiver" instead of the configured application.
        /// </summary>
        private bool _isObrotro;
        private readonly ILogger _logger;
        private readonly PowerOptionsHelper _powerOptionsHelper;
        private readonly IAgentApplicationContext _agentApplicationContext;
        private readonly ShellHelper _shellHelper;
        private readonly IUiAgentController _uiAgentController;
        /// <summary>
        /// Lets the lock and unlock handlers ignore a repeated event for the state already in
        /// force; EnsureIsInCorrectState resets it to false.
        /// </summary>
        private bool _isUnlocked;

        public ProcessLauncherController(ILogger logger, IAgentSettings agentSettings, IAgentApplicationContext agentApplicationContext, IUiAgentController uiAgentController, ShellHelper shellHelper)
        {
            _logger = logger;
            _agentSettings = agentSettings;
            _agentApplicationContext = agentApplicationContext;
            // Subscribes to lock and unlock first, so the hot-key handlers are wired before any
            // watcher exists.
            _agentApplicationContext.ProcessLauncherUnlocked += OnProcessLauncherUnlocked;
            _agentApplicationContext.ProcessLauncherLocked += OnProcessLauncherLocked;
            _uiAgentController = uiAgentController;
            _shellHelper = shellHelper;

            _processLauncherMonitor = new ProcessLauncherMonitor(_logger, _agentSettings);
            _processLauncherMonitor.ProcessChange += OnProcessChange;
            _processLauncherMonitor.ProcessClosed += OnProcessClosed;

            _obrotroWatcher = new ObrotroProcessWatcher(_logger, _agentSettings);
            // Only the closed event is wired for this watcher; its created event has no subscriber
            // here.
            _obrotroWatcher.ObrotroProcessClosed += OnProcessClosed;

            _remoteDesktopWatcher = new RdsProcessWatcher(_logger);
            _remoteDesktopWatcher.RdsProcessClosed += OnProcessClosed;
            // Both events go to the same handler. When mstsc vanishes while a resource was
            // connected, AnalyzeRdsProcess raises both in one poll, so OnProcessClosed runs twice;
            // SafeStartNewProcess searches for a matching process before it starts a new one.
            _remoteDesktopWatcher.RdsResourceDisconnected += OnProcessClosed;

            _vmWareViewProcessWatcher = new ViewProcessWatcher(_logger);
            _vmWareViewProcessWatcher.ViewProcessClosed += OnProcessClosed;

            // The same object that EnsureIsInCorrectState later rewrites with expanded Application
            // and Args values.
            _kioskModeProcessLauncherSettings = _agentSettings.Kiosk.ProcessLauncher;
            _powerOptionsHelper = new PowerOptionsHelper(_agentSettings);
        }

        /// <summary>
        /// Acts only when currently unlocked. The Ctrl+Alt+U registration made here is released and
        /// registered again inside EnsureIsInCorrectState, only when the launcher is enabled, and
        /// that call restarts the watcher that unlocking stopped.
        /// </summary>
        protected void OnProcessLauncherLocked()
        {
            if (!_isUnlocked)
            {
                return;
            }

            _isUnlocked = false;

            _shellHelper.EnsureState();
            _uiAgentController.StartAutoRefreshThread();

            // Releasing first keeps a single hot key registered at a time.
            _agentApplicationContext.ReleaseHotKey();
            _agentApplicationContext.RegisterHotKey(HotKeyModifierKeys.Alt | HotKeyModifierKeys.Control, Keys.U);

            EnsureIsInCorrectState();
        }

        /// <summary>
        /// Acts only when currently locked. It hands the desktop back to the default shell, stops
        /// auto-refresh and stops every watcher. The launched process is left running.
        /// </summary>
        protected void OnProcessLauncherUnlocked()
        {
            if (_isUnlocked)
            {
                return;
            }

            _isUnlocked = true;
            _shellHelper.RestoreDefaults();
            _uiAgentController.StopAutoRefreshThread();


            _agentApplicationContext.ReleaseHotKey();
            _agentApplicationContext.RegisterHotKey(HotKeyModifierKeys.Alt | HotKeyModifierKeys.Control, Keys.L);

            // Stopping the watchers means a user closing the application while unlocked triggers
            // no relaunch or power action.
            StopAllWatchers();
        }

        /// <summary>
        /// Public entry point, also reached on lock. Order matters: settings are resolved before
        /// the enabled check and before any launch, and each branch starts the process before its
        /// watcher, so the watcher's first poll can already see that process. While the chosen
        /// watcher is running, a repeat call starts nothing new.
        /// </summary>
        public void EnsureIsInCorrectState()
        {
            _isUnlocked = false;
            _uiAgentController.StartAutoRefreshThread();

            _agentApplicationContext.ReleaseHotKey();
            if (IsProcessLauncherEnabled())
            {
                _agentApplicationContext.RegisterHotKey(HotKeyModifierKeys.Alt | HotKeyModifierKeys.Control, Keys.U);
            }

            // Writes the resolved values back into the shared settings object, so
            // SafeStartNewProcess and later calls see, for example, a quoted
            // "%ProgramFiles%\App\app.exe" as an unquoted path with the variable replaced.
            _kioskModeProcessLauncherSettings.Application = MiscUtils.UnquoteString(Environment.ExpandEnvironmentVariables(_kioskModeProcessLauncherSettings.Application));
            _kioskModeProcessLauncherSettings.Args = Environment.ExpandEnvironmentVariables(_kioskModeProcessLauncherSettings.Args);

            // Any application path containing "wfica32" (case-insensitive) switches to Obrotro
            // handling, even when EnableObrotroMode is off.
            _isObrotro = _kioskModeProcessLauncherSettings.Application.ToLower().Contains("wfica32");
            // Runs before the enabled check, so the username is cleared whenever the setting is
            // on, even if the launcher is disabled.
            ClearLastUserNameVmWareIfNeeded();

            // Disabled launcher: every watcher is stopped and the tracked process is killed.
            if (!IsProcessLauncherEnabled())
            {
                StopAllWatchers();
                TryStopCurrentProcess();
                return;
            }

            // Generic mode. If the monitor is already running, no custom flag is set, so none of
            // the branches below match and the call ends without action.
            if (!IsCustomWatcherEnabled() && _processLauncherMonitor.Stopped)
            {
                StopCustomWatchers();
                SafeStartNewProcess();
                _processLauncherMonitor.Start();

                return;
            }

            // Obrotro takes priority over Remote Desktop and VMware View when several modes are
            // enabled.
            if (_isObrotro || _kioskModeProcessLauncherSettings.EnableObrotroMode)
            {
                // Returns whether or not it starts anything, so the Remote Desktop and View checks
                // are never reached in Obrotro mode.
                if (_obrotroWatcher.Stopped)
                {
                    StopNonObrotroWatchers();
                    SafeStartNewProcess();
                    _obrotroWatcher.Start();

                    return;
                }

                return;
            }

            // Entered only while the Remote Desktop watcher is stopped; once it runs, the call
            // falls through to the View check.
            if (_kioskModeProcessLauncherSettings.EnableMicrosoftRdsMode && _remoteDesktopWatcher.Stopped)
            {
                StopNonRdsWatchers();
                SafeStartNewProcess();
                _remoteDesktopWatcher.Start();

                return;
            }

            // Last branch; when it does not match, the method simply ends.
            if (_kioskModeProcessLauncherSettings.EnableVMWareViewMode && _vmWareViewProcessWatcher.Stopped)
            {
                StopNonViewWatchers();
                SafeStartNewProcess();
                _vmWareViewProcessWatcher.Start();
            }
        }

        /// <summary>
        /// Each worker is checked for Stopped before Stop, so calling this with everything already
        /// stopped does nothing.
        /// </summary>
        protected void StopAllWatchers()
        {
            if (!_processLauncherMonitor.Stopped)
            {
                _processLauncherMonitor.Stop();
            }

            StopCustomWatchers();
        }

        /// <summary>
        /// Stops the three mode-specific watchers and leaves the generic monitor as it is.
        /// </summary>
        protected void StopCustomWatchers()
        {
            if (!_obrotroWatcher.Stopped)
            {
                _obrotroWatcher.Stop();
            }

            if (!_remoteDesktopWatcher.Stopped)
            {
                _remoteDesktopWatcher.Stop();
            }

            if (!_vmWareViewProcessWatcher.Stopped)
            {
                _vmWareViewProcessWatcher.Stop();
            }
        }

        /// <summary>
        /// Leaves only the Obrotro watcher able to run.
        /// </summary>
        protected void StopNonObrotroWatchers()
        {
            if (!_processLauncherMonitor.Stopped)
            {
                _processLauncherMonitor.Stop();
            }

            if (!_remoteDesktopWatcher.Stopped)
            {
                _remoteDesktopWatcher.Stop();
            }

            if (!_vmWareViewProcessWatcher.Stopped)
            {
                _vmWareViewProcessWatcher.Stop();
            }
        }

        /// <summary>
        /// Leaves only the Remote Desktop watcher able to run.
        /// </summary>
        protected void StopNonRdsWatchers()
        {
            if (!_processLauncherMonitor.Stopped)
            {
                _processLauncherMonitor.Stop();
            }

            if (!_obrotroWatcher.Stopped)
            {
                _obrotroWatcher.Stop();
            }

            if (!_vmWareViewProcessWatcher.Stopped)
            {
                _vmWareViewProcessWatcher.Stop();
            }
        }

        /// <summary>
        /// Leaves only the View watcher able to run.
        /// </summary>
        protected void StopNonViewWatchers()
        {
            if (!_processLauncherMonitor.Stopped)
            {
                _processLauncherMonitor.Stop();
            }

            if (!_obrotroWatcher.Stopped)
            {
                _obrotroWatcher.Stop();
            }

            if (!_remoteDesktopWatcher.Stopped)
            {
                _remoteDesktopWatcher.Stop();
            }
        }

        /// <summary>
        /// Shared close handler for every watcher. For example, with EndOfSession set to Nothing
        /// the application is relaunched or adopted again; any other value goes to
        /// PowerOptionsHelper, and no relaunch happens.
        /// </summary>
        protected void OnProcessClosed()
        {
            if (_agentSettings.Kiosk.DesktopMode.EndOfSession == EndOfSession.Nothing)
            {
                SafeStartNewProcess();
            }
            else
            {
                _powerOptionsHelper.ApplyPowerSettings(_agentSettings.Kiosk.DesktopMode.EndOfSession);
            }
        }

        /// <summary>
        /// Raised only by the generic monitor. It kills the process this controller tracks, which
        /// need not be the one the monitor found, then launches or adopts a matching one.
        /// </summary>
        protected void OnProcessChange()
        {
            TryStopCurrentProcess();
            SafeStartNewProcess();
        }

        /// <summary>
        /// Runs only when the ClearLastUsernameVMWare setting is on.
        /// </summary>
        protected void ClearLastUserNameVmWareIfNeeded()
        {
            if (!_kioskModeProcessLauncherSettings.ClearLastUsernameVMWare)
            {
                return;
            }

            VmWareHelper.ClearLastUsername();
        }

        /// <summary>
        /// Does nothing before the first launch. Because _process is never cleared, a later call
        /// may hit the already-exited object and fall into the catch; other exceptions from Kill
        /// are not caught.
        /// </summary>
        protected void TryStopCurrentProcess()
        {
            if (_process == null)
            {
                return;
            }

            try
            {
                _process.Kill();
            }
            catch (InvalidOperationException) //if the system process is already closed
            {
            }
        }

        /// <summary>
        /// Both the kiosk and its process launcher must be enabled.
        /// </summary>
        protected bool IsProcessLauncherEnabled()
        {
            return _agentSettings.Kiosk.Enabled && _agentSettings.Kiosk.ProcessLauncher.Enabled;
        }

        /// <summary>
        /// True for any mode-specific watcher, including Obrotro detected from the path alone.
        /// </summary>
        protected bool IsCustomWatcherEnabled()
        {
            return _isObrotro || _kioskModeProcessLauncherSettings.EnableObrotroMode || _kioskModeProcessLauncherSettings.EnableMicrosoftRdsMode || _kioskModeProcessLauncherSettings.EnableVMWareViewMode;
        }

        /// <summary>
        /// Adopts an existing matching process before launching, so that repeated calls do not
        /// start duplicates. In Obrotro mode, any process named "Receiver" counts as running.
        /// Failures are logged, not thrown, so the event handlers that call this keep working.
        /// </summary>
        protected void SafeStartNewProcess()
        {
            try
            {
                // The first "Receiver" process is taken whatever its session or arguments;
                // otherwise a match on the configured path and arguments is searched for.
                var process = _isObrotro ? Process.GetProcessesByName("Receiver").FirstOrDefault() : ProcessExtensions.TryFindSpecifiedProcess(_kioskModeProcessLauncherSettings.Application, _kioskModeProcessLauncherSettings.Args);
                if (process != null)
                {
                    _process = process;
                    return;
                }

                // With UseShellExecute set, the window style is applied and Application may name
                // anything the shell can open.
                var startInfo = new ProcessStartInfo(_kioskModeProcessLauncherSettings.Application, _kioskModeProcessLauncherSettings.Args)
                {
                    WindowStyle = ProcessWindowStyle.Maximized,
                    UseShellExecute = true
                };

                // Process.Start can return null when the shell starts no new process, which leaves
                // _process null.
                _process = Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                // The full exception text is logged and the method returns normally.
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Could not start process {_kioskModeProcessLauncherSettings.Application}: {ex}");
            }
        }

    }
}
