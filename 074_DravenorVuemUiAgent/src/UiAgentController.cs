/*
 * Runs the UI agent's lifetime: the constructor reads the Reconnect and sessionguid arguments and
 * builds the kiosk, splash, shutdown-monitor and automatic-refresh helpers. InternalRun then
 * starts the background workers, begins a startup or reconnect refresh, blocks until its token is
 * cancelled and stops the workers. Message-listener events feed DoAsyncSafeRefresh, which runs
 * session triggers on an isolated MainController with its own settings and logger. It starts a
 * desktop refresh only when the shared _agentProcessingEvidence monitor is free. Each desktop
 * MainController reports back through events that drive the splash screen, context menu, kiosk,
 * input hooks and error balloons.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using DevExpress.UserSkins;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Agent.Kiosk.Controller;
using Dravenor.Vuem.Agent.Libraries;
using Dravenor.Vuem.Agent.Logging;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Ui;
using Dravenor.Vuem.UiAgent.Workers;
using CmdLineHelper = Dravenor.Utilities.Utils.CmdLineHelper;

namespace Dravenor.Vuem.UiAgent
{
    public partial class UiAgentController : BaseWorker, IUiAgentController
    {
        /// <summary>
        /// Shared with AgentAutomaticRefresh and every desktop MainController;
        /// IsRefreshAlreadyInProgress treats a held monitor on this object as a refresh in
        /// progress.
        /// </summary>
        private readonly object _agentProcessingEvidence = new object();
        /// <summary>
        /// Serializes connectivity notifications so the compare-and-set of ConnectivityState and
        /// the notification that follows run one at a time.
        /// </summary>
        private readonly object _connectionChangeinProgress = new object();
        private readonly IAgentApplicationContext _uiContext;
        private readonly IAgentSettings _agentSettings;

        private MainController _mwTh;
        private readonly IAgentAutomaticRefresh _refreshTh;
        private IBaseWorker _intTh;
        private IBaseWorker _desktopCheckTh;
        private IBaseWorker _statsTh;

        private IBaseWorker _uxMonitorTh;
        private IBaseWorker _uxMonitorConsumerTh;

        private IAgentMessagesListener _localMessagesListener;

        private readonly ShellHelper _shellHelper;
        private readonly ISplashScreenController _splashScreenController;
        /// <summary>
        /// Created unsignaled and handed to both the splash screen controller and each desktop
        /// MainController.
        /// </summary>
        private readonly ManualResetEvent _splashScreenDisplaySignal = new ManualResetEvent(false);
        private readonly KioskModeController _kiosk;
        private readonly AgentShutdownMonitor _agentShutdownMonitor;
        /// <summary>
        /// True when the process was started with any non-empty Reconnect argument; it selects the
        /// Reconnect context at startup and can hide the splash screen.
        /// </summary>
        private readonly bool _agentReconnect;


        // Constructor
        public UiAgentController(ILogger logger, IAgentSettings agentSettings, IAgentApplicationContext uiContext, ShellHelper shellHelper) : base(logger)
        {
            _agentSettings = agentSettings;
            _uiContext = uiContext;
            _shellHelper = shellHelper;

            // Define Running Agent Type
            _agentSettings.RuntimeValues.RunningAgentType = VuemAgentType.Ui;

            // Get Command line arguments
            var args = new CmdLineHelper.Arguments(Environment.GetCommandLineArgs());
            // Any value counts, so "Reconnect=0" still sets the flag.
            _agentReconnect = !String.IsNullOrEmpty(args["Reconnect"]);
            Guid sessionGuid;
            // The session GUID is stored only when the argument is present and parses; otherwise
            // the runtime value is left unchanged.
            if (!String.IsNullOrEmpty(args["sessionguid"]) && Guid.TryParse(args["sessionguid"], out sessionGuid))
            {
                _agentSettings.RuntimeValues.SessionGuid = sessionGuid;
            }

            // Create Kiosk Instance
            _kiosk = new KioskModeController(base.Logger, _agentSettings, _uiContext, this, _shellHelper);

            // Splash screen controller should be instantiated as soon as possible, to be ready to catch all coming steps
            _splashScreenController = new SplashScreenController(base.Logger, _agentSettings, _splashScreenDisplaySignal);

            // Initialize Shutdown Monitor
            _agentShutdownMonitor = new AgentShutdownMonitor(Logger, _agentSettings, _agentSettings.AgentPowerSettings);

            // Initialize Automatic Refresh
            _refreshTh = new AgentAutomaticRefresh(Logger, _agentSettings, _shellHelper, _kiosk, _agentShutdownMonitor, _uiContext, _agentProcessingEvidence);
            // Subscribed here so a delay change reported by the refresh worker restarts it with
            // the new configuration.
            _refreshTh.AutomaticRefreshConfigurationChanged += OnAutomaticRefreshConfigurationChanged;
        }


        /// <summary>
        /// Start order matters: the desktop checker and input hooks come up before the first
        /// refresh is requested, and the listener is registered in settings before any refresh
        /// runs.
        /// </summary>
        protected override void InternalRun(CancellationToken token)
        {
            StartDesktopChecker();
            StartUserActivityHook();
            StartAutoRefreshThread();
            StartInteropThread();
            StartMessagesListenerThread();
            StartEventTriggerController();
            StartStatisticsThread();
            StartUxMonitorThreads();
            // The first refresh uses the Reconnect context when the process was started with the
            // Reconnect argument, and Startup otherwise.
            if (!_agentReconnect)
            {
                DoAsyncSafeRefresh(AgentExecutionContext.Startup);
            }
            else
            {
                DoAsyncSafeRefresh(AgentExecutionContext.Reconnect);
            }

            // Blocks this worker thread until cancellation; everything after it is shutdown.
            token.WaitHandle.WaitOne();

            // StopDesktopChecker has no null check and relies on StartDesktopChecker having run
            // above.
            StopDesktopChecker();
            StopUserActivityHook();
            StopInteropThread();
            StopMainWorkerThread();
            StopAutoRefreshThread();
            StopEventTriggerController();
            StopMessagesListenerThread();
            StopStatisticsThread();
            StoptUxMonitorThreads();
        }


        // UiAgent - Automatic refresh methods
        public void DoAsyncSafeRefresh(AgentExecutionContext executionContext, AgentRefreshType refreshType = AgentRefreshType.Desktop)
        {
            // Logon, session, reconnect, disconnect, lock and unlock triggers run on their own
            // settings and logger, so they skip the busy check and never block or get blocked by a
            // desktop refresh.
            if (executionContext == AgentExecutionContext.UserLogon ||
                executionContext == AgentExecutionContext.SessionEstablished ||
                executionContext == AgentExecutionContext.SessionReconnect ||
                executionContext == AgentExecutionContext.Disconnect ||
                executionContext == AgentExecutionContext.Lock ||
                executionContext == AgentExecutionContext.Unlock)
            {
                CreateMainWorkerAndRunAsyncForTriggeredExtTasks(executionContext);
                return;
            }
            // Desktop and administrative refreshes share one busy check, so a second request while
            // one is running only shows a message.
            if (!IsRefreshAlreadyInProgress())
            {
                // The context menu is disabled before the worker starts.
                _uiContext.DisableContextMenu();
                CreateMainWorkerAndRunAsync(executionContext, refreshType);
            }
            else
            {
                _uiContext.ShowProcessAlreadyExecutingMessage();
            }
        }

        /// <summary>
        /// Probes the monitor without waiting: if TryEnter with a zero timeout succeeds, the lock
        /// is released at once and false is returned. Because Monitor is reentrant, a thread that
        /// already holds the lock also gets false.
        /// </summary>
        public bool IsRefreshAlreadyInProgress()
        {
            bool monitorAcquire = false;
            Monitor.TryEnter(_agentProcessingEvidence, 0, ref monitorAcquire);
            if (monitorAcquire) Monitor.Exit(_agentProcessingEvidence);
            return !monitorAcquire;
        }

        public void StopAutoRefreshThread()
        {
            // Stop and Start are guarded by the Stopped flag so repeated calls are harmless.
            if (!_refreshTh.Stopped)
            {
                _refreshTh.Stop();
            }
        }

        public void StartAutoRefreshThread()
        {
            if (_refreshTh.Stopped)
            {
                _refreshTh.Start();
            }
        }


        // Event listeners
        public void OnCloseRequestReceived()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "\r\n\r\nProcessing received close request -> Terminating agent instance\r\n\r\n");
            // Called with 30000 just before the application exits without a confirmation prompt.
            MainController.IsExecuteTaskAlreadyInProgress(30000);
            _uiContext.ExitApplicationWithoutConfirmation();
        }

        public void OnRefreshRequestReceived()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "\r\n\r\nProcessing received refresh request -> Starting non silent refresh\r\n\r\n");
            DoAsyncSafeRefresh(AgentExecutionContext.Refresh, AgentRefreshType.Administrative);
        }

        public void OnSilentRefreshRequestReceived()
        {
            // The balloon is shown unless administrative refresh feedback is turned off in the UI
            // agent options.
            if (!_agentSettings.UiAgentOptions.DisableAdministrativeRefreshFeedback)
            {
                _uiContext.ShowBalloonTip(10000, _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.RefreshMenuItem),
                    _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.AdministrativeRefreshBalloonTitleBalloonText), ToolTipIcon.Warning);
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "\r\n\r\nProcessing received silent refresh request -> Starting silent refresh\r\n\r\n");
            DoAsyncSafeRefresh(AgentExecutionContext.Refresh, AgentRefreshType.Silent);
        }

        public void OnUpgradeUpToDateReceived(bool isSuccess)
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "\r\n\r\nUpgrade up-to-date received\r\n\r\n");
            _uiContext.UpgradeUpToDate(isSuccess);
        }

        public void OnUpgradeStartReceived()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "\r\n\r\nUpgrade start received\r\n\r\n");
            _uiContext.UpgradeStart();
        }

        public void OnUpgradeRestartReceived()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "\r\n\r\nUpgrade start received\r\n\r\n");
            _uiContext.UpgradeRestart();
        }

        public void OnConnectivityStateChangeReceived(ConnectivityState connectivityState)
        {
            // Example: two Offline notifications in a row; the first stores Offline and logs, and
            // the second returns at the equality check below.
            lock (_connectionChangeinProgress)
            {
                if (_agentSettings.RuntimeValues.ConnectivityState == connectivityState) return;
                _agentSettings.RuntimeValues.ConnectivityState = connectivityState;
                // With UseCacheEvenIfOnline the new state is still stored, but no warning is
                // logged and components are not notified.
                if (_agentSettings.OfflineMode.UseCacheEvenIfOnline) return;
                Logger.AddWarning(MiscUtils.GetCodePath(), _agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Online ? 
                    "Connection State Change Detected. Agent is now : Online" : "Connection State Change Detected. Agent is now : Offline");

                // If Connection State change notification is disabled, return
                if (!_agentSettings.ConnectionStateChangeNotification.ConnectionStateChangeNotificationEnabled) return;
                // Notify Network Components | State change
                _uiContext.NotifyNetworkStatusChanged();
            }
        }

        public void OnTriggeredExtTaskEventReceived(BuiltinTriggerType type)
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), $"\r\n\r\n Triggered external task event received -> Starting {type} refresh\r\n\r\n");

            AgentExecutionContext executionContext = AgentExecutionContext.None;
            // Maps each of the six trigger types onto the context that DoAsyncSafeRefresh routes
            // to the isolated trigger path.
            switch (type)
            {
                case BuiltinTriggerType.UserLogon:
                    executionContext = AgentExecutionContext.UserLogon;
                    break;
                case BuiltinTriggerType.SessionStart:
                    executionContext = AgentExecutionContext.SessionEstablished;
                    break;
                case BuiltinTriggerType.Reconnect:
                    executionContext = AgentExecutionContext.SessionReconnect;
                    break;
                case BuiltinTriggerType.SessionDisconnect:
                    executionContext = AgentExecutionContext.Disconnect;
                    break;
                case BuiltinTriggerType.SessionLock:
                    executionContext = AgentExecutionContext.Lock;
                    break;
                case BuiltinTriggerType.SessionUnlock:
                    executionContext = AgentExecutionContext.Unlock;
                    break;
                default:
                    executionContext = AgentExecutionContext.None;
                    break;
            }

            // Only the six trigger types map to a context; anything else is logged and dropped.
            if (executionContext == AgentExecutionContext.None)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), $"Invalid session state received. {type}");
                return;
            }

            // Passed without a refresh type, so the Desktop default applies, though the trigger
            // branch never reads it.
            DoAsyncSafeRefresh(executionContext);
        }


        // MainController Event listeners
        protected void OnAgentInitConfigLoaded(bool isSilentRefresh)
        {
            // Show Splash Screen (if valid)
            _agentSettings.RuntimeValues.UiAgentSplashScreenHidden = _agentSettings.Branding.HideUiAgentSplashScreen
                        || (_agentSettings.PublishedResourcesBehavior.HideUiAgentSplashScreenInPublishedApplications
                            && _agentSettings.RuntimeValues.ShellExecutionContext == ShellExecutionContext.Shell)
                        || (_agentSettings.Branding.HideUiAgentSplashScreenOnReconnect && _agentReconnect);

            // Toggle on NotificationIcon if needed (might have been hidden by LogonStatus previously)
            _uiContext.ShowNotificationIconIfNeeded();

            // Abort on Silent Refresh
            if (isSilentRefresh) return;

            // Initial Configuration loaded -> Build/Show Splash Screen
            ShowSplashScreen();
        }

        /// <summary>
        /// Raised by the desktop MainController once it is initialized, so the registry theme is
        /// applied after settings are loaded.
        /// </summary>
        protected static void OnAgentInitialized()
        {
            DevExpressHelper.ApplyThemeFromRegistry();
        }

        /// <summary>
        /// Forwards every step to the splash controller, which acts only on steps registered in
        /// advance.
        /// </summary>
        protected void OnAgentStepChanged(AgentProcess agentStep)
        {
            // FYI - This only acts on pre-registered steps
            _splashScreenController.UpdateSplashScreenStep(agentStep);
        }

        /// <summary>
        /// Runs when the desktop MainController raises MainThSyncWorkEvt. It rebuilds the context
        /// menu in its normal state, brings the shutdown monitor and kiosk in line with the new
        /// settings, closes the splash screen and stops interop.
        /// </summary>
        protected void MainControllerSyncWorkEventListener(AgentExecutionContext executionContext, AgentRefreshType refreshType)
        {
            // The argument is false here and true in OnMainThreadError, so the menu is rebuilt in
            // its normal state on this path and in its error state on the error path.
            _uiContext.BuildAgentContextMenu(false);

            // Ensure Shutdown Monitor state
            _agentShutdownMonitor.EnsureIsInCorrectState();

            // Ensure Kiosk Mode state
            _kiosk.EnsureKioskModeIsInCorrectState(executionContext);

            // Close Splash Screen if its up
            CloseSplashScreen();

            // Check Build Version
            _uiContext.CheckBuildVersion();

            // Stop Interop. Wait for next sequence to restart it
            StopInteropThread();
        }

        /// <summary>
        /// Handles the desktop MainController's final state; cleanup always runs, and error
        /// handling runs only when the state lacks the Ok flag.
        /// </summary>
        protected void MainControllerEventListener(AgentMainControllerState agentMainControllerState,
            AgentExecutionContext agentExecutionContext, AgentRefreshType refreshType, string message)
        {
            // Register Extended Skins
            BonusSkins.Register();

            // Update icon text to default
            _uiContext.SetIconStandardText();

            // Stop Interop
            StopInteropThread();

            _uiContext.MinimizeUsedMemory();

            // Update Automatic refresh if GPO value is different from registry
            if (_agentSettings.UiAgentAutomaticRefreshDelayChanged)
            {
                // Restarts the refresh worker when the loaded delay differs from the stored one,
                // as well as on the worker's own change event.
                OnAutomaticRefreshConfigurationChanged();
            }

            // On success it returns here, so hooks, kiosk window and error reporting are left
            // untouched.
            if (agentMainControllerState.HasFlag(AgentMainControllerState.Ok)) return;

            // Stop Taskbar hiding if needed
            StopUserActivityHook();

            // Close Kiosk if enabled, not in tray mode and UI mode only
            CloseKioskWindowIfEnabled();

            // Handle Main Thread Errors if any
            OnMainThreadError(message);
        }

        /// <summary>
        /// Trigger runs on isolated settings only free memory when they finish; no splash, menu or
        /// kiosk work is done for them.
        /// </summary>
        protected void MainControllerEventListenerForTriggeredExtTasks(AgentMainControllerState agentMainControllerState,
            AgentExecutionContext agentExecutionContext, AgentRefreshType refreshType, string message)
        {
            _uiContext.MinimizeUsedMemory();
        }

        // MainController Event listeners - Dependency functions
        protected void CloseKioskWindowIfEnabled()
        {
            // Closes the kiosk window only when kiosk mode is enabled and its process launcher is
            // not, because the kiosk window is closed only in that configuration.
            if (_kiosk != null && _agentSettings.Kiosk.Enabled & !_agentSettings.Kiosk.ProcessLauncher.Enabled)
            {
                _kiosk.CloseKioskWindow();
            }
        }

        /// <summary>
        /// Shows the tray icon and closes the splash screen first so the error balloon has
        /// something to attach to.
        /// </summary>
        protected void OnMainThreadError(string message = "")
        {
            _uiContext.ShowNotificationIcon();
            CloseSplashScreen();

            // Show Error Messages
            if (string.IsNullOrEmpty(message))
            {
                // An empty or missing message falls back to the default error text; otherwise the
                // message is shown as a warning balloon for 10000.
                _uiContext.ShowDefaultErrorOccuredMessage();
            }
            else
            {
                _uiContext.ShowBalloonTip(10000, "WEM Agent", message, ToolTipIcon.Warning);
            }

            _uiContext.BuildAgentContextMenu(true);
        }

        /// <summary>
        /// Example: kiosk enabled with HideTaskbar off, so the second test is true and the hooks
        /// are released; only kiosk mode with HideTaskbar keeps input hooked.
        /// </summary>
        protected void OnSystemUtilitiesSettingsProcessed()
        {
            // Hide Taskbar
            if (!_agentSettings.Kiosk.Enabled || !_agentSettings.Kiosk.Advanced.HideTaskbar)
            {
                StopUserActivityHook();
            }
        }

        protected void OnAutomaticRefreshConfigurationChanged()
        {
            if (_agentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), "Ui Agent Automatic Refresh Delay Configuration Change Detected");
            }
            // Restart is used even when the worker is stopped, so a configuration change can start
            // it.
            _refreshTh.Restart();
        }


        // GUI methods
        protected void ShowSplashScreen()
        {
            _splashScreenController.ShowSplashScreen();
        }

        protected void CloseSplashScreen()
        {
            _splashScreenController.CloseSplashScreen();
        }


        // Thread start/stop management
        protected void StopDesktopChecker()
        {
            _desktopCheckTh.Stop();
        }

        protected void StartDesktopChecker()
        {
            // A new monitor is built on every call; the previous reference, if any, is replaced.
            _desktopCheckTh = new AgentDesktopMonitor(Logger, _agentSettings);
            _desktopCheckTh.Start();
        }

        protected void StartMessagesListenerThread()
        {
            // The null check keeps a second listener, and a second set of subscriptions, from
            // being created.
            if (_localMessagesListener != null) return;
            _localMessagesListener = new AgentMessagesListener(Logger, _agentSettings);
            _localMessagesListener.CloseRefreshReceived += OnCloseRequestReceived;
            _localMessagesListener.RefreshRequestReceived += OnRefreshRequestReceived;
            _localMessagesListener.SilentRefreshRequestReceived += OnSilentRefreshRequestReceived;
            _localMessagesListener.UpgradeUpToDateReceived += OnUpgradeUpToDateReceived;
            _localMessagesListener.UpgradeStartReceived += OnUpgradeStartReceived;
            _localMessagesListener.UpgradeRestartReceived += OnUpgradeRestartReceived;
            _localMessagesListener.ConnectivityStateChangeReceived += OnConnectivityStateChangeReceived;
            _localMessagesListener.TriggeredExtTaskEventReceived += OnTriggeredExtTaskEventReceived;

            // Started only after all handlers are attached so no message arrives before a handler
            // exists.
            _localMessagesListener.Start();
            // Published to settings so other components can reach the running listener;
            // StopMessagesListenerThread clears it first.
            _agentSettings.AgentMessagesListener = _localMessagesListener;
        }

        protected void StopMessagesListenerThread()
        {
            if (_localMessagesListener == null) return;

            // Cleared before unsubscribing and stopping so nothing reaches the listener through
            // settings while it shuts down.
            _agentSettings.AgentMessagesListener = null;

            _localMessagesListener.CloseRefreshReceived -= OnCloseRequestReceived;
            _localMessagesListener.RefreshRequestReceived -= OnRefreshRequestReceived;
            _localMessagesListener.SilentRefreshRequestReceived -= OnSilentRefreshRequestReceived;
            _localMessagesListener.UpgradeUpToDateReceived -= OnUpgradeUpToDateReceived;
            _localMessagesListener.UpgradeStartReceived -= OnUpgradeStartReceived;
            _localMessagesListener.UpgradeRestartReceived -= OnUpgradeRestartReceived;
            _localMessagesListener.ConnectivityStateChangeReceived -= OnConnectivityStateChangeReceived;
            _localMessagesListener.TriggeredExtTaskEventReceived -= OnTriggeredExtTaskEventReceived;
            _localMessagesListener.Stop();
        }

        protected void StartUxMonitorThreads()
        {
            _uxMonitorTh = new UxMonitor(Logger, _agentSettings);
            _uxMonitorTh.Start();

            _uxMonitorConsumerTh = new UxMonitorConsumer(Logger, _agentSettings);
            _uxMonitorConsumerTh.Start();
        }

        /// <summary>
        /// The two UX monitor workers are stopped in the reverse of their start order, each only if
        /// it was created.
        /// </summary>
        protected void StoptUxMonitorThreads()
        {
            if (_uxMonitorConsumerTh != null) _uxMonitorConsumerTh.Stop();
            if (_uxMonitorTh != null) _uxMonitorTh.Stop();
        }

        protected void StartStatisticsThread()
        {
            _statsTh = new UserStatisticsUpdater(Logger,_agentSettings);
            _statsTh.Start();
        }

        protected void StopStatisticsThread()
        {
            if (_statsTh == null) return;
            _statsTh.Stop();
        }

        protected void StartInteropThread()
        {
            // Each start builds a fresh Interop bound to the current RDS session id; the sync and
            // final main-controller handlers stop it.
            _intTh = new Interop(Logger) {SessionId = _agentSettings.RuntimeValues.RdsSessionId};
            _intTh.Start();
        }

        protected void StopInteropThread()
        {
            if (_intTh == null) return;
            _intTh.Stop();
        }

        protected void StopMainWorkerThread()
        {
            // Only the most recent desktop MainController is held here, so only that one is
            // stopped.
            if (_mwTh == null) return;
            _mwTh.Stop();
        }

        /// <summary>
        /// Skips hooking in the Shell execution context and when input is already locked, so hooks
        /// are never installed twice.
        /// </summary>
        protected void StartUserActivityHook()
        {
            // We don't want to enable hooks in non interactive session
            if (_agentSettings.RuntimeValues.ShellExecutionContext == ShellExecutionContext.Shell) return;

            // Input is already locked
            if (_agentSettings.RuntimeValues.InputLocked) return;

            _uiContext.EnableKeyboardHook(true);
            _uiContext.EnableMouseHook();
            // The InputLocked flag records that the keyboard and mouse hooks are installed;
            // StopUserActivityHook reads it to decide whether to release them.
            _agentSettings.RuntimeValues.InputLocked = true;
            // The Start menu is hidden along with the hooks.
            TaskbarNative.HideStartMenu();
        }

        /// <summary>
        /// Returns at once when input is not locked, so calling it from several handlers is
        /// harmless.
        /// </summary>
        public void StopUserActivityHook()
        {
            // Input is already unlocked
            if (!_agentSettings.RuntimeValues.InputLocked) return;
            _uiContext.ReleaseKeyboardHook();
            _uiContext.ReleaseMouseHook();

            // Cleared after both hooks are released so StartUserActivityHook can install them
            // again later.
            _agentSettings.RuntimeValues.InputLocked = false;
        }


        // MainController methods
        protected void CreateMainWorkerAndRunAsync(AgentExecutionContext executionContext, AgentRefreshType refreshType)
        {
            // Force icon text update for hidden tray icons
            _uiContext.SetIconProcessingText();

            // Init the agent main thread using MVC
            _mwTh = new MainController(Logger, _agentSettings, _shellHelper, _splashScreenDisplaySignal,
                    _agentProcessingEvidence, executionContext, refreshType);
            // All handlers are attached before Start so no early event from the worker is missed.
            _mwTh.MainThEvt += MainControllerEventListener;
            _mwTh.MainThSyncWorkEvt += MainControllerSyncWorkEventListener;
            _mwTh.ProcessStepChangedEvt += OnAgentStepChanged;
            _mwTh.InitialConfigLoaded += OnAgentInitConfigLoaded;
            _mwTh.AgentInitialized += OnAgentInitialized;
            _mwTh.SystemUtilitiesSettingsProcessed += OnSystemUtilitiesSettingsProcessed;
            // The field is replaced on each refresh; the busy check comes from the shared lock
            // passed in, not from this field.
            _mwTh.Start();
        }

        /// <summary>
        /// Runs a trigger refresh on its own logger and a fresh AgentSettings, so it does not share
        /// runtime state or the refresh lock with desktop refreshes.
        /// </summary>
        protected void CreateMainWorkerAndRunAsyncForTriggeredExtTasks(AgentExecutionContext executionContext)
        {
            // The logger is named after the execution context, such as Lock or Unlock, so each
            // trigger writes to its own log.
            TriggeredExtTasksLogger logger = new TriggeredExtTasksLogger(executionContext.ToString());
            AgentSettings settings = new AgentSettings(logger);
            // Only the components path and the current user SID are copied from the main settings;
            // everything else starts at the new settings' defaults.
            settings.RuntimeValues.ComponentsPath = _agentSettings.RuntimeValues.ComponentsPath;
            settings.RuntimeValues.CurrentUserSid = _agentSettings.RuntimeValues.CurrentUserSid;

            // A null shell helper and two fresh objects are passed, so this run shares no lock
            // with the busy check and is not held by any field or stopped at shutdown.
            MainController mainControllerTeriggeredExtTasksh = new MainController(logger, settings, null, new object(), new object(),
                                                executionContext);
            // Only the final event is handled; step, splash and initialization events from this
            // controller are not subscribed.
            mainControllerTeriggeredExtTasksh.MainThEvt += MainControllerEventListenerForTriggeredExtTasks;
            mainControllerTeriggeredExtTasksh.Start();
        }
    }
}
