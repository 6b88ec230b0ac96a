/*
 * Runs one agent pass for a user session. It opens the data connection, loads configuration and
 * resolves the user's groups and identities. It then builds and sorts the working set of assigned
 * items, applies settings and entity actions in a fixed order, and reports progress and the final
 * state through events. A static lock serializes passes across instances, and full passes also
 * hold the monitor of a shared processing-evidence object. A one-shot timer and an auto-reset
 * event pace the stages, and entity kinds not configured as asynchronous are waited on at once,
 * the rest joined in WaitForASyncOperationsCompletion. Execute-task, logoff, triggered and
 * system-utilities contexts take a shorter path that loads only what external tasks need.
 */
namespace Dravenor.Vuem.Agent.Controllers
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Obrotro.Wem.JsonUtilities;
    using Dravenor.Agents.Configuration;
    using Dravenor.Common.Data;
    using Dravenor.Common.Data.Agent;
    using Dravenor.Common.Data.Contracts;
    using Dravenor.Common.Data.Faults;
    using Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Microsoft.Windows.Helpers;
    using Dravenor.Utilities.Microsoft.Windows.Shell;
    using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Agent.DirectoryServices.Controller;
    using Dravenor.Vuem.Agent.History.Controllers;
    using Dravenor.Vuem.Agent.Libraries;
    using Dravenor.Vuem.Agent.Libraries.Common;
    using Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent;
    using Dravenor.Vuem.Agent.Libraries.Tasks.Controllers;
    using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
    using Dravenor.Vuem.Common.Libraries;
    using static Dravenor.Vuem.Common.Libraries.VuemValues;

    /// <summary>
    ///     This is the main Controller class
    ///     Instantiate the other Agent Classes
    /// </summary>
    public class MainController : BaseWorker
    {
        /// <summary>
        /// Pacing signal for the stage sequence. The timer callback sets it and each
        /// WaitForContinueWorkflowSignal call consumes it. Because it is auto-reset, one Set
        /// releases exactly one wait, so the following stage blocks until the timer fires again.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Fixed for the life of the instance. Every Is...Context helper compares against it, so
        /// one controller serves exactly one kind of pass.
        /// </summary>
        private readonly AgentExecutionContext _executionContext;

        /// <summary>
        /// Only meaningful together with the AgentRefreshMode context; IsEnvironmentRefreshContext
        /// needs both values to match.
        /// </summary>
        private readonly AgentRefreshType _executionRefreshType;

        /// <summary>
        /// Static, so passes are serialized across all MainController instances in the process.
        /// InternalRun holds it for the whole of ExecuteMainThread, and
        /// IsExecuteTaskAlreadyInProgress probes it with a timeout.
        /// </summary>
        private static readonly object _executionThreadLockObject = new object();

        /// <summary>
        /// Typed as object but cast to ManualResetEvent in WaitForAgentSplashscreenIfNeeded. The
        /// caller must therefore pass a ManualResetEvent whenever a UI agent pass can reach the
        /// splash screen wait.
        /// </summary>
        private readonly object _splashScreenDisplaySignal;

        /// <summary>
        /// Guards the timer together with the in-progress flag. The check-and-rearm in
        /// WaitForContinueWorkflowSignal and the stop-and-dispose in ExecuteMainThread's finally
        /// block both take it, so they cannot interleave.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// One-shot timer with no period whose callback is ContinueWorkflow. It is re-armed after
        /// each consumed signal and disposed when the pass ends.
        /// </summary>
        private readonly Timer _timer;

        private readonly IAgentSettings _agentSettings;
        private readonly AgentControllersHelper _controllersHelper;
        private readonly VuemAgentHistoryController _historyController;
        private readonly DirectoryServicesController _domainServicesHelper;
        private readonly VuemAgentHelper _agentHelper;
        private readonly VuemAgentConfigurationHelper _configurationHelper;
        private readonly ObjectsCleanupController _cleanUpOperationsController;
        private readonly PrintersSelfServiceController _printersSelfServiceController;
        private readonly SettingsRefreshController _settingsRefreshController;
        private readonly ShellHelper _shellHelper;
        /// <summary>
        /// Items assigned to the user, filled by CreateWorkingSet and ordered by
        /// SortWorkingSetAccordingToConfiguredPriorities. The same instance is handed to every
        /// entity controller, several of which can run at once on separate tasks, and is also
        /// published to the settings.
        /// </summary>
        private readonly ConcurrentDictionary<VUEMItem, string> WorkingSet;
        private readonly RemoteClientHelper _remoteClientHelper;

        /// <summary>
        /// 1 means no pass is running and 0 means one is. It is kept as an int so it can be read
        /// and written through Interlocked. The constructor sets it to 0 before it starts the
        /// timer.
        /// </summary>
        private int _noExecutionInProgress = 1;
        private bool _quickLogon = true;

        /// <summary>
        /// Monitor object taken for a full pass by LockProcessingEvidence and released in the
        /// finally block of ExecuteMainThread. Other code locking the same object waits until the
        /// pass ends.
        /// </summary>
        public object AgentProcessingEvidence;
        public bool UseOnlineData;
        /// <summary>
        /// Started by StartUserGroupsRetrievalASync and joined by WaitForUserGroupsRetrievalASync,
        /// so the directory group lookup overlaps with loading configured users and associated
        /// identities.
        /// </summary>
        public Task<IList<string>> GetUserGroupsAsync;
        /// <summary>
        /// Directory groups plus any associated identities merged in. The same list is assigned to
        /// the settings and passed to the system utilities controller.
        /// </summary>
        public List<string> UserGroups;

        /// <summary>
        /// Handles for the entity tasks, kept so the WaitFor...ASync methods can join those started
        /// as asynchronous. Each stays null while its entity is not processed, which is why every
        /// wait guard mirrors its start condition.
        /// </summary>
        public Task ProcessVuemApplications;
        public Task ProcessVuemPrinters;
        public Task ProcessVuemNetworkDrives;
        public Task ProcessVuemVirtualDrives;
        public Task ProcessVuemRegistryValues;
        public Task ProcessVuemEnvironmentVariables;
        public Task ProcessVuemPorts;
        public Task ProcessVuemIniFileOperations;
        public Task ProcessVuemFileSystemOperations;
        public Task ProcessVuemUserDsns;
        public Task ProcessVuemFileAssociations;
        public Task ProcessVuemExternalTasks;
        public Task SetUserManagedDefaultPrinter;

        /// <summary>
        ///     Constructor
        ///     All parameters are set here
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="agentSettings"></param>
        /// <param name="shellHelper"></param>
        /// <param name="splashScreenDisplaySignal"></param>
        /// <param name="agentProcessingEvidenceParam"></param>
        /// <param name="executionContext"></param>
        /// <param name="refreshType"></param>
        public MainController(
            ILogger logger,
            IAgentSettings agentSettings,
            ShellHelper shellHelper,
            object splashScreenDisplaySignal,
            object agentProcessingEvidenceParam,
            AgentExecutionContext executionContext,
            AgentRefreshType refreshType = AgentRefreshType.None) : base(logger)
        {
            // Created before any helper, because the entity controllers later receive this same
            // dictionary instance.
            WorkingSet = new ConcurrentDictionary<VUEMItem, string>();

            _agentSettings = agentSettings;
            _executionContext = executionContext;
            _executionRefreshType = refreshType;
            AgentProcessingEvidence = agentProcessingEvidenceParam;
            _splashScreenDisplaySignal = splashScreenDisplaySignal;

            // Every helper gets the same logger and settings object, so values one helper writes
            // to the settings are visible to this controller and to the others.
            _agentHelper = new VuemAgentHelper(Logger, _agentSettings);
            _controllersHelper = new AgentControllersHelper(Logger, _agentSettings);
            _configurationHelper = new VuemAgentConfigurationHelper(Logger, _agentSettings);
            _historyController = new VuemAgentHistoryController(Logger, _agentSettings);
            _domainServicesHelper = new DirectoryServicesController(Logger, _agentSettings);
            _cleanUpOperationsController = new ObjectsCleanupController(Logger, _agentSettings);
            _printersSelfServiceController = new PrintersSelfServiceController(Logger, _agentSettings);
            _settingsRefreshController = new SettingsRefreshController(Logger, _agentSettings);
            _remoteClientHelper = new RemoteClientHelper(Logger, _agentSettings);
            _shellHelper = shellHelper;

            // Marks a pass as running and starts the timer with due time 0 and no period. It fires
            // once almost at once, so the first WaitForContinueWorkflowSignal returns without a
            // pacing delay. Both steps run under _syncRoot to match the finally block that stops
            // the timer.
            lock(_syncRoot)
            {
                SetNoExecutionInProgress(false);
                _timer = new Timer(ContinueWorkflow, null, 0, -1);
            }
        }

        /// <summary>
        ///     Determines whether [is reconnect context].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is reconnect context]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsReconnectContext()
        {
            // Reconnect passes use the ReconnectionActions flags instead of AgentActions. They
            // also skip initial cleanups, shortcut removal and drive and printer cleanup.
            return _executionContext == AgentExecutionContext.Reconnection;
        }

        /// <summary>
        ///     Determines whether the [is environment refresh context].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is environment refresh context]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsEnvironmentRefreshContext()
        {
            // True only for an AgentRefreshMode pass whose refresh type is EnvironmentRefresh.
            // Such a pass skips startup values, the init log, initial cleanups, environmental and
            // USV settings and refresh operations, and it reads configuration in refresh mode.
            return _executionContext == AgentExecutionContext.AgentRefreshMode &&
                   _executionRefreshType == AgentRefreshType.EnvironmentRefresh;
        }

        /// <summary>
        ///     Determines whether [is logon context].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is logon context]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsLogOnContext()
        {
            return _executionContext == AgentExecutionContext.LogOn;
        }

        /// <summary>
        ///     Determines whether the [is executetask context].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is executetask context]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsExecuteTaskContext()
        {
            return _executionContext == AgentExecutionContext.ExecuteTask;
        }

        /// <summary>
        ///     Determines whether [is triggered event context].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is triggered event context]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsTriggeredEventContext()
        {
            return _executionContext == AgentExecutionContext.Triggered;
        }

        /// <summary>
        ///     Determines whether [is SystemUtilities only context].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is SystemUtilities only context]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsSystemUtilitiesOnlyContext()
        {
            return _executionContext == AgentExecutionContext.SystemUtilitiesOnly;
        }

        /// <summary>
        ///     Determines whether [is logoff context].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is logoff context]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsLogOffContext()
        {
            return _executionContext == AgentExecutionContext.LogOff;
        }

        /// <summary>
        ///     Determines whether the current context only processes external tasks.
        /// </summary>
        private bool IsExternalTasksOnlyContext()
        {
            // These four contexts bypass the full pass in ExecuteMainThread and go through
            // ProcessTriggeredExtTasks. The finally block uses the same test to decide whether the
            // processing evidence must be released, since this path never takes it.
            return IsExecuteTaskContext() || IsLogOffContext() || IsTriggeredEventContext() || IsSystemUtilitiesOnlyContext();
        }

        private bool IsNoExecutionInProgress()
        {
            // CompareExchange with equal value and comparand works as an atomic read. It writes 1
            // only when the value is already 1, and it returns the current value either way.
            return Interlocked.CompareExchange(ref _noExecutionInProgress, 1, 1) == 1;
        }

        private void SetNoExecutionInProgress(bool value)
        {
            // Exchange publishes the new value atomically, so the check in
            // WaitForContinueWorkflowSignal sees it from any thread.
            Interlocked.Exchange(ref _noExecutionInProgress, value ? 1 : 0);
        }

        private bool RuntimeValuesHaveClientInformation()
        {
            // True when the host is an RDS host or a remote client name was found. It gates both
            // the lookup and the logging of the client IP address.
            return _agentSettings.RuntimeValues.IsRdsHost || !string.IsNullOrEmpty(_agentSettings.RuntimeValues.ClientName);
        }

        /// <summary>
        /// Carries the outcome of a full pass, Completed or a failure state, with the context and
        /// refresh type so listeners can tell passes apart. The external-tasks-only path raises it
        /// only when an exception reaches the catch blocks.
        /// </summary>
        public event Action<AgentMainControllerState, AgentExecutionContext, AgentRefreshType, string> MainThEvt;
        /// <summary>
        /// Raised by OnMainThSyncWorkEvt after the synchronous stages finish and before the
        /// asynchronous tasks are joined.
        /// </summary>
        public event Action<AgentExecutionContext, AgentRefreshType> MainThSyncWorkEvt;
        public event Action<AgentProcess> ProcessStepChangedEvt;
        /// <summary>
        /// Raised only for the UI agent, before it may wait for the splash screen; the argument
        /// tells whether the pass is an environment refresh.
        /// </summary>
        public event Action<bool> InitialConfigLoaded;
        public event Action AgentInitialized;
        public event Action UserAppsListLoaded;
        public event Action SystemUtilitiesSettingsProcessed;

        /// <summary>
        ///     Loads the configuration and processes the external tasks of the current context.
        /// </summary>
        protected void ProcessTriggeredExtTasks(CancellationToken token)
        {
            // Startup operations are skipped on this path, so the task cache root is created here
            // before any external task runs.
            _agentHelper.CreateTasksCacheRoot();

            if(!OpenDataConnection())
                return;

            // Needs the open connection; the site check below reads values loaded by this step.
            InitializeConfiguration();

            // A site id of 0 means the agent is not assigned to a site. This path only logs and
            // returns, with no state event.
            if(_agentSettings.DataRepository.Site.IdSite == 0)
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    "Agent is not assigned to a site. Please assign agent to a site.");
                return;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(),
                "Core agent external tasks configuration was reloaded. Starting external tasks processing.");

            // Only the core agent configuration is read here, with refresh mode off. Encrypted
            // data, USV, policy, AppLocker, monitoring and kiosk settings are not loaded on this
            // path.
            if(!_configurationHelper.ReadAgentConfiguration(false))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Can not read agent configuration from data connection.");
                return;
            }

            // Being offline ends the pass only when offline mode is disabled; with offline mode
            // on, the pass goes on with cached settings.
            if(_agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Offline &&
               !_agentSettings.OfflineMode.OfflineModeEnabled)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Agent is offline and offline mode is disabled.");
                return;
            }

            // Starts the group lookup first so it overlaps with the configured-user and identity
            // reads below. It must come before WaitForUserGroupsRetrievalASync, which reads the
            // task this call stores.
            StartUserGroupsRetrievalASync();

            if(!RetrieveConfiguredUsers())
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Can not retrieve configured users.");
                return;
            }

            // Returns an empty list and a null mapped user on failure, which leaves UserGroups
            // with the directory result alone.
            var directAssociatedIdentities = GetAssociatedIdentities(out var mappedUser);
            WaitForUserGroupsRetrievalASync();

            // Identities are merged only when a mapped user came back, and List.Contains skips
            // duplicates. Example: groups [A, B] with identities [B, C] give [A, B, C].
            if(!string.IsNullOrEmpty(mappedUser))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $"Found {directAssociatedIdentities.Count} associated identity for {mappedUser}.");
                _agentSettings.RuntimeValues.MappedUser = mappedUser;

                foreach(var identity in directAssociatedIdentities)
                    if(!UserGroups.Contains(identity)) UserGroups.Add(identity);
            }

            // The settings receive the same list instance, not a copy.
            _agentSettings.UserGroups = UserGroups;

            // An empty group list ends the pass, because the working set is built from these
            // groups.
            if(UserGroups.Count == 0)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Can not retrieve user groups.");
                return;
            }

            // Needs the final UserGroups. Sorting then publishes the ordered set to the settings
            // for the entity controllers.
            CreateWorkingSet();
            SortWorkingSetAccordingToConfiguredPriorities();

            if(!RetrieveFilterRulesandConditions())
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Can not retrieve agent filtering settings.");
                return;
            }

            // Unlike the full pass, triggers are loaded here whether or not EventTriggerController
            // is enabled.
            if(!RetrieveEventTriggers())
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Can not retrieve event triggers.");
                return;
            }

            // Starts the external-task task. When it is configured as synchronous it has already
            // finished here; otherwise the wait below joins it.
            ProcessTriggeredExtTasks();
            WaitForProcessExtTasksASync();

            Logger.AddEvent(MiscUtils.GetCodePath(), "=====================================" + Environment.NewLine);
        }

        /// <summary>
        ///     Internals the run.
        /// </summary>
        protected override void InternalRun(CancellationToken token)
        {
            // Holding the static lock for the whole pass makes a second InternalRun on any
            // instance wait, and lets IsExecuteTaskAlreadyInProgress report the pass as busy.
            lock(_executionThreadLockObject)
            {
                ExecuteMainThread(token);
            }
        }

        /// <summary>
        ///     Execute main thread as a Task
        /// </summary>
        /// <param name="token"></param>
        private void ExecuteMainThread(CancellationToken token)
        {
            try
            {
                // Returns early, but the finally block still closes connections and stops the
                // timer.
                if(IsExternalTasksOnlyContext())
                {
                    ProcessTriggeredExtTasks(token);
                    return;
                }

                /* CODE PATH TO AVOID CONCORRENCY WITH ON-THE-FLY RETRIEVED PROCESSING EVIDENCE */
                LockProcessingEvidence();

                // Logging goes to the init log file until SwitchToMainLog moves it to the
                // configured location.
                CreateInitLogFile();

                CheckIfUserAdmin();

                // Fills runtime values such as user name, OS version, shell context and client
                // details before configuration is read. It is skipped for an environment refresh.
                ProcessAgentStartupOperations();

                // Each failure from here on raises its own state through OnMaintThEvt and returns;
                // the finally block then does the cleanup.
                if(!OpenDataConnection())
                {
                    OnMaintThEvt(AgentMainControllerState.DataBaseConnectionFailed);
                    return;
                }

                // Startup configuration is read before the splash screen wait, so the UI agent is
                // notified only after it is loaded.
                InitializeConfiguration();

                /* Display UI Agent Splashscreen if required */
                WaitForAgentSplashscreenIfNeeded();

                OnProcessStepChangedEvt(AgentProcess.ConfigRetrieval);

                if(_agentSettings.DataRepository.Site.IdSite == 0)
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        "Agent is not assigned to a site. Please assign agent to a site.");
                    OnMaintThEvt(AgentMainControllerState.AgentNotAssignedToSite);
                    return;
                }

                // Runs the full chain of configuration reads, stopping at the first one that
                // fails.
                if(!ReadAgentConfiguration())
                {
                    OnMaintThEvt(AgentMainControllerState.CanNotReadConfiguration);
                    return;
                }

                if(_agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Offline &&
                   !_agentSettings.OfflineMode.OfflineModeEnabled)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Agent is offline and offline mode is disabled.");
                    OnMaintThEvt(AgentMainControllerState.OfflineAndOfflineModeDisabled);
                    return;
                }

                // The log is switched only after configuration is read, because the main log
                // location comes from the repository settings.
                SwitchToMainLog();

                OnAgentInitialized();

                OnProcessStepChangedEvt(AgentProcess.UserInformationsProcessing);

                // Checked before any group lookup; a failure reports AdQueryingFailed.
                if(!CheckDomainType())
                {
                    OnMaintThEvt(AgentMainControllerState.AdQueryingFailed);
                    return;
                }

                StartUserGroupsRetrievalASync();

                //We need to be sure that retrieved configured user are not outdated
                if(!RetrieveConfiguredUsers())
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Can not retrieve configured users.");
                    OnMaintThEvt(AgentMainControllerState.UnableToDetermineConfiguredUser);
                    return;
                }

                var directAssociatedIdentities = GetAssociatedIdentities(out var mappedUser);
                WaitForUserGroupsRetrievalASync();

                if(!string.IsNullOrEmpty(mappedUser))
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Found {directAssociatedIdentities.Count} associated identity for {mappedUser}.");
                    _agentSettings.RuntimeValues.MappedUser = mappedUser;

                    foreach(var identity in directAssociatedIdentities)
                        if(!UserGroups.Contains(identity))
                            UserGroups.Add(identity);
                }

                _agentSettings.UserGroups = UserGroups;

                if(UserGroups.Count == 0)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Can not retrieve user groups.");
                    OnMaintThEvt(AgentMainControllerState.AdUserGroupRetrievalFailed);
                    return;
                }

                CreateWorkingSet();
                SortWorkingSetAccordingToConfiguredPriorities();

                if(!RetrieveFilterRulesandConditions())
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Can not retrieve agent filtering settings.");
                    OnMaintThEvt(AgentMainControllerState.UnableToLoadFilterRulesAndConditions);
                    return;
                }

                // Triggers are loaded and then cleared so none fire during the pass.
                // ProcessActionTriggering refreshes them once all asynchronous work has been
                // joined.
                if(EventTriggerController.Enabled)
                {
                    if(!RetrieveEventTriggers())
                    {
                        OnMaintThEvt(AgentMainControllerState.UnableToLoadTriggers);
                        return;
                    }

                    Logger.AddEvent(MiscUtils.GetCodePath(), "Clearing triggers to avoid events mess.");
                    EventTriggerController.Instance.ClearEventTriggers();
                }

                // Blocks until the desktop is visible unless the agent runs in a remote desktop
                // session; the token can cut the wait short.
                WaitForDesktopIfRequired(token);

                // From here each WaitForContinueWorkflowSignal holds the next stage until the
                // timer fires, 20 or 40 ms after the previous wait returned. A stage shorter than
                // that delay is padded to it; after a longer one the signal is already set and the
                // pass continues at once.
                WaitForContinueWorkflowSignal();

                if(!IsEnvironmentRefreshContext() && !IsReconnectContext())
                {
                    // Initial cleanups run once per user through the history cache, and they do
                    // not run on refresh or reconnect passes.
                    ProcessInitialEnvironmentCleanup();

                    ProcessInitialDesktopUiCleaning();

                    ProcessDesktopLnkIfNeeded();
                }

                WaitForContinueWorkflowSignal();

                if(!IsEnvironmentRefreshContext())
                {
                    ProcessEnvironmentalSettings();
                }

                WaitForContinueWorkflowSignal();

                ProcessAppLockerSettings();

                WaitForContinueWorkflowSignal();

                // Uses the resolved UserGroups, so it has to come after group resolution. The
                // processed event below is raised even when the feature is disabled.
                ProcessSystemUtilities();

                OnSystemUtilitiesSettingsProcessed();

                WaitForContinueWorkflowSignal();

                ProcessEnvironmentVariables();

                WaitForContinueWorkflowSignal();

                if(!IsEnvironmentRefreshContext() && !IsReconnectContext())
                {
                    ProcessUsvSettings();
                }

                WaitForContinueWorkflowSignal();

                // Registry values, drives, printers, ports, file, INI, DSN, file association and
                // external task work, then shortcuts and applications, each paced by the workflow
                // signal.
                ProcessStandardActions();

                WaitForContinueWorkflowSignal();

                if(!IsEnvironmentRefreshContext())
                {
                    ProcessRefreshOperations();
                }

                // FinalSuccess and the sync-work event mark the end of the synchronous stages;
                // asynchronous entity tasks may still be running.
                OnProcessStepChangedEvt(AgentProcess.FinalSuccess);

                OnMainThSyncWorkEvt();

                if(_agentSettings.RuntimeValues.RunningAgentType == VuemAgentType.Ui)
                {
                    _shellHelper.EnsureState();
                }

                // Blocks until every entity task started as asynchronous, and the managed default
                // printer task, has finished. Only then are triggers refreshed and the statistic
                // queued.
                WaitForASyncOperationsCompletion();

                ProcessActionTriggering();

                if(_agentSettings.RuntimeValues.RunningAgentType == VuemAgentType.Ui)
                {
                    // Only the UI agent subscribes the messages listener to built-in session
                    // events.
                    RegisterToEventTriggering();
                }

                Logger.AddEvent(MiscUtils.GetCodePath(), "=====================================" + Environment.NewLine);
                // Queued after the asynchronous end time is stamped, so the statistic carries the
                // timing of both phases.
                EnqueueUserStatistic();
                OnMaintThEvt(AgentMainControllerState.Completed);
            }
            catch(ThreadAbortException)
            {
                // An aborted thread reports no state. The runtime raises the abort again after
                // this catch block, and the finally block still runs.
                return;
            }
            catch(FaultException<AgentSiteBindingFault> fault)
            {
                // The site binding fault comes from a service call. It maps to the same
                // AgentNotAssignedToSite state as a site id of 0, but with a localized message.
                Logger.AddWarning(MiscUtils.GetCodePath(), fault.Detail.Details);

                var message = _agentSettings.LocalizationHelper.GetItemByName("AgentNotAssignedToSite");

                OnMaintThEvt(AgentMainControllerState.AgentNotAssignedToSite, message);
            }
            catch(Exception ex)
            {
                // Any other exception becomes UnHandledError, for example a failed group lookup
                // surfacing through Result in WaitForUserGroupsRetrievalASync.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                OnMaintThEvt(AgentMainControllerState.UnHandledError);
            }
            finally
            {
                // Runs on every exit, including the early returns of failed checks.
                CloseDataConnections();
                // Only the full path takes the processing evidence, so only it releases it.
                // Monitor.Exit must run on the thread that entered, which holds because the try
                // and finally blocks run on the same thread.
                if(!IsExternalTasksOnlyContext())
                    ReleaseProcessingEvidence();
                /*Reset agent process state to default */

                lock(_syncRoot)
                {
                    // Stops and disposes the timer and marks the pass idle under the lock
                    // WaitForContinueWorkflowSignal uses, so no re-arm reaches the disposed timer.
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    _timer.Dispose();
                    SetNoExecutionInProgress(true);
                }
            }
        }

        public void WaitForDesktopIfRequired(CancellationToken token)
        {
            // ShellExecutionContext is set in ProcessAgentStartupValues, so remote desktop
            // sessions never wait on DesktopVisible here.
            if(_agentSettings.RuntimeValues.ShellExecutionContext == ShellExecutionContext.RemoteDesktopSession) return;
            Logger.AddEvent(MiscUtils.GetCodePath(), "Waiting for session ready");
            _agentSettings.DesktopVisible.Wait(token);
        }

        public void ProcessAgentStartupOperations()
        {
            if(IsEnvironmentRefreshContext())
                return;
            // Skipped for an environment refresh, so the runtime values, special folders and
            // caches of the earlier pass stay in the settings.
            ProcessAgentStartupValues();
            /* Retrieve the localized path of the start menu programs and start menu folders */
            RetrieveSpecialFolders();
            CreateOperationsCaches();
        }

        public void WaitForUserGroupsRetrievalASync()
        {
            // Blocks on Result, so a failed lookup throws an AggregateException to the caller.
            // ToList gives a list that identities can be appended to.
            UserGroups = GetUserGroupsAsync.Result.ToList();
        }

        public void StartUserGroupsRetrievalASync()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "Beginning retrievale of user groups.");
            // Stores the task returned by the repository without waiting for it.
            GetUserGroupsAsync = _agentSettings.DataRepository.RetrieveUserDirectoryServiceGroups();
        }

        /// <summary>
        ///     Gets the associated identities.
        /// </summary>
        /// <returns>IList&lt;System.String&gt;.</returns>
        private List<string> GetAssociatedIdentities(out string mappedUser)
        {
            try
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Resolving associated identities");
                // The repository returns a pair: Item1 holds the identities and Item2 the mapped
                // user name.
                var identity = _agentSettings.DataRepository.GetAssociatedIdentities();
                var userIdentities = identity.Item1;
                var user = identity.Item2;
                mappedUser = user;
                return userIdentities.ToList();
            }
            catch(Exception ex)
            {
                // Failures are logged and the method falls through to a null mapped user and an
                // empty list, so the caller skips the identity merge.
                Logger.AddException(MiscUtils.GetCodePath(), "GetAssociatedIdentitiesError:" + ex.Message);
            }

            mappedUser = null;
            return new List<string>();
        }

        public void OnSystemUtilitiesSettingsProcessed()
        {
            SystemUtilitiesSettingsProcessed?.Invoke();
        }

        public void OnUserAppsListLoaded()
        {
            UserAppsListLoaded?.Invoke();
        }

        public void OnAgentInitialized()
        {
            AgentInitialized?.Invoke();
        }

        public void OnProcessStepChangedEvt(AgentProcess agentStep)
        {
            ProcessStepChangedEvt?.Invoke(agentStep);
        }

        public void OnMainThSyncWorkEvt()
        {
            // The sync end time is stamped before listeners run, so both they and the later user
            // statistic see it.
            _agentSettings.RuntimeValues.AgentSyncTasksEndTime = DateTime.UtcNow;
            MainThSyncWorkEvt?.Invoke(_executionContext, _executionRefreshType);
        }

        public void OnMaintThEvt(AgentMainControllerState status, string message = "")
        {
            // The message is empty unless a caller supplies one, as the site binding fault handler
            // does.
            MainThEvt?.Invoke(status, _executionContext, _executionRefreshType, message);
        }
        #region Process triggered external Tasks

        /// <summary>
        /// TO BE USED WHEN THE AGENT IS RUNNING AS A SHELL
        /// </summary>
        protected void ProcessTriggeredExtTasks()
        {
            //Log current event ackowledged by the agent:
            Logger.AddEvent(MiscUtils.GetCodePath(), $"Executing A new Verson of Vuem  task(s) of type {_executionContext}.");

            // Goes straight to ProcessExternalTasks, with none of the other stages of the full
            // pass.
            ProcessExternalTasks();
        }
        #endregion

        #region Specific actions processing

        /// <summary>
        ///     Main process.
        /// </summary>
        protected void ProcessStandardActions()
        {
            // Every entity step below is followed by a workflow signal wait, so the timer paces
            // the pass between entity kinds.
            Logger.AddEvent(MiscUtils.GetCodePath(), "Process standard actions");
            // Process Vuem Registry Values                
            ProcessRegistryValues();

            WaitForContinueWorkflowSignal();

            // Drive cleanup runs synchronously before the drive task starts, so existing mappings
            // are removed before new ones are made; it is skipped on refresh and reconnect passes.
            OnProcessStepChangedEvt(AgentProcess.NetworkDrivesProcessing);

            // Cleanup mapped drives if needed
            if(!IsEnvironmentRefreshContext() && !IsReconnectContext())
                DeleteExistingNetworkDrives();

            //Process user allowed drives
            ProcessNetworkDrives();

            WaitForContinueWorkflowSignal();

            ProcessVirtualDrives();

            WaitForContinueWorkflowSignal();

            // Printer cleanup follows the same rule as drives: synchronous, before the printer
            // task, and skipped on refresh and reconnect passes.
            OnProcessStepChangedEvt(AgentProcess.PrintersProcessing);

            // Cleanup printers if needed
            if(!IsEnvironmentRefreshContext() && !IsReconnectContext())
                DeleteExistingNetworkPrinters();

            ProcessPrinters();

            // Started after ProcessPrinters, so when printers run asynchronously the two tasks can
            // overlap. It is joined unconditionally in WaitForASyncOperationsCompletion.
            StartSetUserManagedDefaultPrinterASync();

            WaitForContinueWorkflowSignal();

            ProcessPorts();

            WaitForContinueWorkflowSignal();

            ProcessFileSystemOperations();

            WaitForContinueWorkflowSignal();

            ProcessIniFileOperations();

            WaitForContinueWorkflowSignal();

            ProcessUserDsns();

            WaitForContinueWorkflowSignal();

            ProcessFileAssociations();

            WaitForContinueWorkflowSignal();

            ProcessExternalTasks();

            WaitForContinueWorkflowSignal();

            OnProcessStepChangedEvt(AgentProcess.ApplicationsProcessing);

            // Shortcuts are removed before ProcessApplications starts, and orphaned Start Menu
            // folders are cleaned after it returns.
            RemoveShortcuts();

            ProcessApplications();

            CleanOrphanedStartMenuDirectories();
        }

        protected void ProcessApplications()
        {
            // The run test is the same for every entity method: the AgentActions flag on normal
            // passes, the ReconnectionActions flag on reconnect passes. Example: ProcessVuemApps
            // true, ProcessVuemAppsOnReconnect false, reconnect pass: the first clause fails on
            // the context and the second on the flag, so the else branch runs.
            if((_agentSettings.AgentActions.ProcessVuemApps && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemAppsOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing user applications.");

                // LongRunning hints the scheduler to use a dedicated thread. The stored task is
                // the ContinueWith continuation, which logs the controller's exceptions and
                // completes, so waiting on it does not rethrow them.
                ProcessVuemApplications = Task.Factory.StartNew(() =>
                {
                    //AppStartupController
                    IVuemTasksController controller = new VuemApplicationController(Logger,
                        _agentSettings,
                        WorkingSet,
                        _executionContext,
                        _executionRefreshType);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);
                // When applications are not asynchronous the pass blocks here; otherwise
                // WaitForProcessAppsASync joins the task later.
                if(!_agentSettings.ASyncProcessing.ASyncVuemAppsProcessing) ProcessVuemApplications.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemApps && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Agent configuration forbid processing of app entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemAppsOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of app entity on reconnection.");
                // When applications are not processed, the UI agent may still need the application
                // list for its shortcuts or kiosk panel.
                ProcessApplicationListForSelfServices();
            }
        }

        protected void ProcessApplicationListForSelfServices()
        {
            // The list is built only for the UI agent.
            if(_agentSettings.RuntimeValues.RunningAgentType != VuemAgentType.Ui) return;

            // Returns when applications were processed by ProcessApplications, using the same
            // test, so the list is built only where that step was skipped.
            if((_agentSettings.AgentActions.ProcessVuemApps && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemAppsOnReconnect && IsReconnectContext()))
                return;

            /*  Check required configuration :
             * a) Agent self service shortcuts or kiosk app panel are enabled
             * b) Not an environment refresh context
             */
            if(!((_agentSettings.UiAgentOptions.AgentEnableApplicationsShortcuts ||
                  _agentSettings.Kiosk.General.EnableAppPanel) && !IsEnvironmentRefreshContext())) return;
                /*Banner feature */
            _agentSettings.CompleteApplicationList.Clear();
            // The list was cleared above; if retrieval fails it is left empty.
            var appSelfServiceHelper = new ApplicationsSelfServiceHelper(Logger, _agentSettings, WorkingSet);

            if(!appSelfServiceHelper.GetUserApplications(out var applicationList))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Unable to retrieve app list for self services.");
                return;
            }

            // Filtered entries are appended one by one through AddBannerApplication.
            appSelfServiceHelper.FilterApplicationList(applicationList).ToList().ForEach(AddBannerApplication);
        }

        protected void ProcessExternalTasks()
        {
            OnProcessStepChangedEvt(AgentProcess.ExternalTasksProcessing);

            Logger.AddEvent(MiscUtils.GetCodePath(), $"Processing external tasks of {_executionContext}");

            // Unlike the other entity methods, this task is started in every case, has its own
            // try/catch instead of the ContinueWith logger, and receives the pass's real context.
            ProcessVuemExternalTasks = Task.Factory.StartNew(() =>
            {
                try
                {
                    //VuemExternalTaskController
                    IVuemTasksController controller;

                    controller = new VuemExternalTaskController(Logger,
                        _agentSettings,
                        WorkingSet,
                        _executionContext,
                        _executionRefreshType);

                    // On a reconnect pass with reconnect processing off but normal processing on,
                    // the actions are only retrieved, not processed.
                    if((_agentSettings.AgentActions.ProcessVuemExtTasks && !IsReconnectContext()) ||
                       (_agentSettings.ReconnectionActions.ProcessVuemExtTasksOnReconnect && IsReconnectContext()))
                    {
                        controller.ProcessEntityActions();
                    }
                    else
                    {
                        if(_agentSettings.AgentActions.ProcessVuemExtTasks)
                            controller.RetrieveEntityActions();
                        if(!_agentSettings.AgentActions.ProcessVuemExtTasks && !IsReconnectContext())
                            Logger.AddEvent(MiscUtils.GetCodePath(),
                                "Agent configuration forbid processing of ext.task.");
                        if(!_agentSettings.ReconnectionActions.ProcessVuemExtTasksOnReconnect && IsReconnectContext())
                            Logger.AddEvent(MiscUtils.GetCodePath(),
                                "Agent configuration forbid processing of ext.task on reconnection.");
                    }
                }
                catch(Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "A fatal error occured when processing ext.task = " + ex.Message);
                }
            }, TaskCreationOptions.LongRunning);

            // When external tasks are synchronous the caller blocks here; otherwise
            // WaitForProcessExtTasksASync joins the task.
            if(!_agentSettings.ASyncProcessing.ASyncVuemExtTasksProcessing) ProcessVuemExternalTasks.Wait();
        }

        protected void ProcessFileAssociations()
        {
            OnProcessStepChangedEvt(AgentProcess.FileAssociationsProcessing);

            if((_agentSettings.AgentActions.ProcessVuemFileAssocs && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemFileAssocsOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing user file associations.");

                // This controller and those for DSNs, INI files, file system, ports, printers,
                // drives and registry receive LogOn and None instead of the pass's context. The
                // application, environment variable and external task controllers receive the real
                // ones.
                ProcessVuemFileAssociations = Task.Factory.StartNew(() =>
                {
                    //VuemFileAssociationController
                    IVuemTasksController controller = new VuemFileAssociationController(Logger,
                        _agentSettings,
                        WorkingSet,
                        AgentExecutionContext.LogOn,
                        AgentRefreshType.None);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemFileAssocsProcessing) ProcessVuemFileAssociations.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemFileAssocs && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of file associations entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemFileAssocsOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of file associations entity on reconnection.");
            }
        }

        protected void ProcessUserDsns()
        {
            OnProcessStepChangedEvt(AgentProcess.UserDsnsProcessing);

            if((_agentSettings.AgentActions.ProcessVuemUserDsns && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemUserDsNsOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing user DSNs.");

                // Follows the same start, continuation and wait pattern as the other entity
                // methods.
                ProcessVuemUserDsns = Task.Factory.StartNew(() =>
                {
                    //VuemUserDsnController
                    IVuemTasksController controller = new VuemUserDsnController(Logger,
                        _agentSettings,
                        WorkingSet,
                        AgentExecutionContext.LogOn,
                        AgentRefreshType.None);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemUserDsNsProcessing) ProcessVuemUserDsns.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemUserDsns && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Agent configuration forbid processing of user DSNs.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemUserDsNsOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of user DSNs on reconnection.");
            }
        }

        protected void ProcessIniFileOperations()
        {
            OnProcessStepChangedEvt(AgentProcess.IniFilesOpsProcessing);

            if((_agentSettings.AgentActions.ProcessVuemIniFilesOps && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemIniFilesOpsOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing INI file operations.");

                ProcessVuemIniFileOperations = Task.Factory.StartNew(() =>
                {
                    //VuemIniFileOperationController
                    IVuemTasksController controller = new VuemIniFileOperationController(Logger,
                        _agentSettings,
                        WorkingSet,
                        AgentExecutionContext.LogOn,
                        AgentRefreshType.None);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemIniFilesOpsProcessing)
                    ProcessVuemIniFileOperations.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemIniFilesOps && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of INI file operations entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemIniFilesOpsOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of INI file operations entity on reconnection.");
            }
        }

        protected void ProcessFileSystemOperations()
        {
            OnProcessStepChangedEvt(AgentProcess.FileSystemOpsProcessing);

            if((_agentSettings.AgentActions.ProcessVuemFileSystemOps && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemFileSystemOpsOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing file system operations.");

                ProcessVuemFileSystemOperations = Task.Factory.StartNew(() =>
                {
                    //VuemFileSystemOperationController
                    IVuemTasksController controller = new VuemFilesystemOperationController(Logger,
                        _agentSettings,
                        WorkingSet,
                        AgentExecutionContext.LogOn,
                        AgentRefreshType.None);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemFileSystemOpsProcessing)
                    ProcessVuemFileSystemOperations.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemFileSystemOps && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of files system entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemFileSystemOpsOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of file system entity on reconnection.");
            }
        }

        protected void ProcessPorts()
        {
            OnProcessStepChangedEvt(AgentProcess.PortsProcessing);

            if((_agentSettings.AgentActions.ProcessVuemPorts && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemPortsOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing network ports.");

                ProcessVuemPorts = Task.Factory.StartNew(() =>
                {
                    //VuemPortController
                    IVuemTasksController controller = new VuemPortController(Logger,
                        _agentSettings,
                        WorkingSet,
                        AgentExecutionContext.LogOn,
                        AgentRefreshType.None);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemPortsProcessing)
                    ProcessVuemPorts.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemPorts && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Agent configuration forbid processing of port entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemPortsOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of port entity on reconnection.");
            }
        }


        protected void ProcessPrinters()
        {
            //Printer operations on reconnection 
            if((_agentSettings.AgentActions.ProcessVuemPrinters && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemPrintersOnReconnect && IsReconnectContext()))
            {
                // Reset before the task starts, so anything waiting on this event blocks until it
                // is set again.
                _agentSettings.VuemPrintersProcessingCompleted.Reset();

                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing user printers.");

                ProcessVuemPrinters = Task.Factory.StartNew(() =>
                {
                    //VuemPrinterController
                    IVuemTasksController controller = new VuemPrinterController(Logger,
                        _agentSettings,
                        WorkingSet,
                        AgentExecutionContext.LogOn,
                        AgentRefreshType.None);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemPrintersProcessing) ProcessVuemPrinters.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemPrinters && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of printer entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemPrintersOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of printer entity on reconnection.");
            }
        }

        protected void ProcessVirtualDrives()
        {
            OnProcessStepChangedEvt(AgentProcess.VirtualDrivesProcessing);

            if((_agentSettings.AgentActions.ProcessVuemVirtualDrives && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemVirtualDrivesOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing user virtual drives.");

                ProcessVuemVirtualDrives = Task.Factory.StartNew(() =>
                {
                    //VuemVirtualDriveController
                    IVuemTasksController controller = new VuemVirtualDriveController(Logger,
                        _agentSettings,
                        WorkingSet,
                        AgentExecutionContext.LogOn,
                        AgentRefreshType.None);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemVirtualDrivesProcessing)
                    ProcessVuemVirtualDrives.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemVirtualDrives && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of virtual drive entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemVirtualDrivesOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of virtual drive entity on reconnection.");
            }
        }

        protected void ProcessNetworkDrives()
        {
            if((_agentSettings.AgentActions.ProcessVuemNetDrives && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemNetDrivesOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing user network drives.");

                ProcessVuemNetworkDrives = Task.Factory.StartNew(() =>
                {
                    //VuemNetworkDriveController
                    IVuemTasksController controller = new VuemNetworkDriveController(Logger,
                        _agentSettings,
                        WorkingSet,
                        AgentExecutionContext.LogOn,
                        AgentRefreshType.None);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemNetDrivesProcessing) ProcessVuemNetworkDrives.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemNetDrives && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of network drive entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemNetDrivesOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of network drive entity on reconnection.");
            }
        }

        protected void ProcessRegistryValues()
        {
            OnProcessStepChangedEvt(AgentProcess.RegistryValuesProcessing);

            if((_agentSettings.AgentActions.ProcessVuemRegValues && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemRegValuesOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing user registry values.");

                ProcessVuemRegistryValues = Task.Factory.StartNew(() =>
                {
                    // Declared outside the try block so the finally block can close it even when
                    // Open or the controller throws; the null check covers a failing constructor.
                    AgentProxyClient proxy = null;
                    try
                    {
                        proxy = new AgentProxyClient(Logger);
                        proxy.Open();

                        //VuemRegistryValueController
                        IVuemTasksController controller = new VuemRegistryValueController(Logger,
                            _agentSettings,
                            WorkingSet,
                            proxy,
                            AgentExecutionContext.LogOn,
                            AgentRefreshType.None);

                        controller.ProcessEntityActions();
                    }
                    finally
                    {
                        proxy?.Close();
                    }
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemRegValuesProcessing)
                    ProcessVuemRegistryValues.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemRegValues && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of registry value entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemRegValuesOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of registry value entity on reconnection.");
            }
        }

        protected void ProcessEnvironmentVariables()
        {
            OnProcessStepChangedEvt(AgentProcess.EnvironmentVariablesProcessing);

            //Environment variables
            if((_agentSettings.AgentActions.ProcessVuemEnvVariables && !IsReconnectContext()) ||
               (_agentSettings.ReconnectionActions.ProcessVuemEnvVariablesOnReconnect && IsReconnectContext()))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing environment variables.");

                // Receives the pass's real context and refresh type, unlike most entity
                // controllers.
                ProcessVuemEnvironmentVariables = Task.Factory.StartNew(() =>
                {
                    //VuemEnvironmentVariableController
                    IVuemTasksController controller = new VuemEnvironmentVariableController(Logger,
                        _agentSettings,
                        WorkingSet,
                        _executionContext,
                        _executionRefreshType);

                    controller.ProcessEntityActions();
                }, TaskCreationOptions.LongRunning).ContinueWith(UnroleAggregateExceptions);

                if(!_agentSettings.ASyncProcessing.ASyncVuemEnvVariablesProcessing)
                    ProcessVuemEnvironmentVariables.Wait();
            }
            else
            {
                if(!_agentSettings.AgentActions.ProcessVuemEnvVariables && !IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of environment variable entity.");
                if(!_agentSettings.ReconnectionActions.ProcessVuemEnvVariablesOnReconnect && IsReconnectContext())
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Agent configuration forbid processing of environment variable entity on reconnection.");
            }
        }

        protected void WaitForASyncOperationsCompletion()
        {
            // Printers and the managed default printer are joined before SetDefaultPrinterIfNone,
            // so the fallback acts only when neither of them left a default printer.
            WaitForProcessEnvVariablesASync();
            WaitForProcessPrintersASync();
            WaitForStartSetUserManagedDefaultPrinterASync();
            SetDefaultPrinterIfNone();
            WaitForProcessNetDrivesASync();
            WaitForProcessVirtualDrivesASync();
            WaitForProcessRegValuesASync();
            WaitForProcessPortsASync();
            WaitForProcessFileSystemOpsASync();
            WaitForProcessIniFilesOpsASync();
            WaitForProcessUserDsNsASync();
            WaitForProcessFileAssocsASync();
            WaitForProcessExtTasksASync();
            WaitForProcessAppsASync();

            if(!_quickLogon)
                GetUserGroupsAsync.Wait();

            // Stamped after every join, so it marks when the asynchronous phase ended.
            _agentSettings.RuntimeValues.AgentASyncTasksEndTime = DateTime.UtcNow;
        }

        protected void WaitForProcessAppsASync()
        {
            // Returns when the entity was not started or was run synchronously. Example:
            // ProcessVuemApps true on a normal pass gives (false || false) in the first clause, so
            // the AND is false and, with the async flag on, the task is waited on.
            if((!_agentSettings.AgentActions.ProcessVuemApps || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemAppsOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemAppsProcessing)
                return;

            ProcessVuemApplications.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "User applications have been successfully processed.");
        }

        protected void WaitForProcessExtTasksASync()
        {
            // Only the async flag is checked, because ProcessExternalTasks starts the task in
            // every case. Exceptions from the wait are logged only in debug mode.
            if(!_agentSettings.ASyncProcessing.ASyncVuemExtTasksProcessing) return;

            try
            {
                ProcessVuemExternalTasks.Wait();
            }
            catch(Exception ex)
            {
                if(_agentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        "Error wait for SetUserManagedDefaultPrinter: " + ex.Message);
            }

            Logger.AddEvent(MiscUtils.GetCodePath(),
                "ProcessExternalTasks task finished. Applying user environment variables");
        }

        protected void WaitForProcessFileAssocsASync()
        {
            // Same guard shape as WaitForProcessAppsASync; skipping when the entity was not
            // started avoids waiting on a null task.
            if((!_agentSettings.AgentActions.ProcessVuemFileAssocs || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemFileAssocsOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemFileAssocsProcessing)
                return;

            ProcessVuemFileAssociations.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "Frite associations have been successfully processed.");
        }

        protected void WaitForProcessUserDsNsASync()
        {
            // Example: a reconnect pass with ProcessVuemUserDsNsOnReconnect false makes both first
            // clauses true, so the method returns without touching the task.
            if((!_agentSettings.AgentActions.ProcessVuemUserDsns || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemUserDsNsOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemUserDsNsProcessing)
                return;

            ProcessVuemUserDsns.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "User DSNs have been successfully processed.");
        }

        protected void WaitForProcessIniFilesOpsASync()
        {
            // Mirrors the start condition of ProcessIniFileOperations so it waits only on a task
            // that was created.
            if((!_agentSettings.AgentActions.ProcessVuemIniFilesOps || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemIniFilesOpsOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemIniFilesOpsProcessing)
                return;

            ProcessVuemIniFileOperations.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "INI file operations have been successfully processed.");
        }

        protected void WaitForProcessFileSystemOpsASync()
        {
            // Mirrors the start condition of ProcessFileSystemOperations; with the async flag off,
            // the task was already waited on when started.
            if((!_agentSettings.AgentActions.ProcessVuemFileSystemOps || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemFileSystemOpsOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemFileSystemOpsProcessing)
                return;

            ProcessVuemFileSystemOperations.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "File system operations have been successfully processed.");
        }

        protected void WaitForProcessPortsASync()
        {
            // Mirrors the start condition of ProcessPorts and waits only for asynchronous runs.
            if((!_agentSettings.AgentActions.ProcessVuemPorts || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemPortsOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemPortsProcessing)
                return;

            ProcessVuemPorts.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "Network ports have been successfully processed.");
        }

        protected void WaitForProcessRegValuesASync()
        {
            // Mirrors the start condition of ProcessRegistryValues; the proxy is closed inside the
            // task, so joining here also covers the proxy shutdown.
            if((!_agentSettings.AgentActions.ProcessVuemRegValues || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemRegValuesOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemRegValuesProcessing)
                return;

            ProcessVuemRegistryValues.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "Registry values have been successfully processed.");
        }

        protected void WaitForProcessVirtualDrivesASync()
        {
            // Mirrors the start condition of ProcessVirtualDrives and waits only for asynchronous
            // runs.
            if((!_agentSettings.AgentActions.ProcessVuemVirtualDrives || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemVirtualDrivesOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemVirtualDrivesProcessing)
                return;

            ProcessVuemVirtualDrives.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "Virtual drives have been successfully processed.");
        }

        protected void WaitForProcessNetDrivesASync()
        {
            // Mirrors the start condition of ProcessNetworkDrives and waits only for asynchronous
            // runs.
            if((!_agentSettings.AgentActions.ProcessVuemNetDrives || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemNetDrivesOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemNetDrivesProcessing)
                return;

            ProcessVuemNetworkDrives.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "Network drives have been successfully processed.");
        }

        protected void WaitForProcessPrintersASync()
        {
            // Mirrors the start condition of ProcessPrinters; it runs before
            // SetDefaultPrinterIfNone in WaitForASyncOperationsCompletion.
            if((!_agentSettings.AgentActions.ProcessVuemPrinters || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemPrintersOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemPrintersProcessing)
                return;

            ProcessVuemPrinters.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "Printers have been successfully processed.");
        }

        protected void WaitForProcessEnvVariablesASync()
        {
            // Mirrors the start condition of ProcessEnvironmentVariables and is the first join in
            // WaitForASyncOperationsCompletion.
            if((!_agentSettings.AgentActions.ProcessVuemEnvVariables || IsReconnectContext()) &&
               (!_agentSettings.ReconnectionActions.ProcessVuemEnvVariablesOnReconnect || !IsReconnectContext()) ||
               !_agentSettings.ASyncProcessing.ASyncVuemEnvVariablesProcessing)
                return;

            ProcessVuemEnvironmentVariables.Wait();
            Logger.AddEvent(MiscUtils.GetCodePath(), "Environment variables have been successfully processed.");
        }

        private void ProcessActionTriggering()
        {
            try
            {
                // Refreshes the triggers cleared earlier in the pass. Failures are logged and do
                // not change the pass outcome.
                if(EventTriggerController.Enabled)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Starting refresh of event triggers.");
                    EventTriggerController.Instance.RefreshEventTriggers();
                }
            }
            catch(Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    string.Format("An exception occured when refreshing event triggers: {0}", ex));
            }
        }

        /// <summary>
        ///     Registers the built-in triggers that are linked to an assigned external task.
        /// </summary>
        private void RegisterToEventTriggering()
        {
            try
            {
                /* First : Retrieve the interresting EventTrigger
                 * Second, for each EventTrigger, find corresponding assoc (EventTriggerAssociation.TriggerId == EventTrigger.TriggerId)
                 * Third, for each associated EventTriggerAssociation, find corresponding ExternalTask
                 * */
                long eventTriggerMask = 0;

                // Only triggers and associations of the current site are considered.
                var builtInTriggers =
                    _agentSettings.DataRepository.EventTriggers.Where(p => p.IdSite == _agentSettings.DataRepository.Site.IdSite)
                        .ToList();

                var assocs = _agentSettings.DataRepository.EventTriggerAssociations
                    .Where(p => p.IdSite == _agentSettings.DataRepository.Site.IdSite).ToList();

                var assignedTasks = _agentSettings.DataRepository.AssignedExternalTaskList;

                foreach(var evntTrg in builtInTriggers)
                {
                    // The built-in type is read from the trigger's JSON extension data; triggers
                    // with None are skipped.
                    var btt = evntTrg.ExtendableData.GetSimpleJsonProperty<BuiltinTriggerType>("BuiltInTrigger");

                    if(btt == BuiltinTriggerType.None)
                        continue;

                    foreach(var assoc in assocs)
                    {
                        if(assoc.TriggerId != evntTrg.TriggerId)
                            continue;

                        // Action types that do not parse to an ActionType are ignored, and only
                        // ExternalTasks associations count.
                        if(!Enum.TryParse(assoc.ActionType, out ActionType actionType))
                            continue;

                        if(!(actionType == ActionType.ExternalTasks))
                            continue;

                        //ExtTask
                        var tuple = assignedTasks.Where(it => it.Item1.IdExtTask == assoc.ActionId)
                            .FirstOrDefault();

                        // FirstOrDefault yields null when no assigned external task has the
                        // association's action id, so that association is passed over.
                        if(tuple == null)
                            continue;

                        if(_agentSettings.AgentLogs.AgentDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(),
                                string.Format("Found matching ExtTask for BuiltInTrigger ID={0}, Name={1}. Found ExtTask (ID={2}, Name={3})",
                                    evntTrg.TriggerId,
                                    evntTrg.Name,
                                    tuple.Item1.IdExtTask,
                                    tuple.Item1.Name));

                        // Each built-in type sets the bit at its enum value. Example: value 3
                        // gives 1L << 3 = 8, and values 1 and 3 together give a mask of 10.
                        eventTriggerMask |= (1L << (int)btt);

                        // One matching association is enough for a trigger, so the inner loop
                        // stops there.
                        break;
                    }
                }

                // The mask is sent once, after all triggers are scanned, even when no bit was set.
                RegisterTriggersInEventTriggerListener(eventTriggerMask);
            }
            catch(Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    string.Format("An exception occured when registering to event triggers: {0}", ex));
            }
        }

        /// <summary>
        ///     Sets the session events monitored by the agent messages listener.
        /// </summary>
        private void RegisterTriggersInEventTriggerListener(long triggers)
        {
            // A false return from the listener is logged and does not stop the pass.
            if(!_agentSettings.AgentMessagesListener.SetMonitoredSessionEvents(triggers))
                Logger.AddException(MiscUtils.GetCodePath(), "Agent Messages Listener returns set session events error.");
        }
        #endregion

        #region Process refresh options

        /// <summary>
        /// The four refresh steps run in a fixed order, each paced by the workflow signal and each
        /// gated by its own Refresh flag.
        /// </summary>
        protected void ProcessRefreshOperations()
        {
            //Desktop
            ProcessRefreshDesktop();

            WaitForContinueWorkflowSignal();
            ProcessRefreshAppearance();

            //Environemnt
            WaitForContinueWorkflowSignal();
            ProcessRefreshEnvironmentSettings();

            //This should be the last operation.
            WaitForContinueWorkflowSignal();
            ProcessRefreshSystemSettings();
        }

        protected void ProcessRefreshSystemSettings()
        {
            // The step event is raised whether or not the refresh is enabled.
            OnProcessStepChangedEvt(AgentProcess.RefreshSystemSettingsProcessing);

            if(_agentSettings.Refresh.RefreshSystemSettings)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing system settings refresh operations.");
                _settingsRefreshController.RefreshSystemSettings();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Do not process system settings refresh operations.");
            }
        }

        protected void ProcessRefreshEnvironmentSettings()
        {
            OnProcessStepChangedEvt(AgentProcess.RefreshEnvironmentSettingsProcessing);

            if(_agentSettings.Refresh.RefreshEnvironmentSettings)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing environment settings refresh operations.");
                _settingsRefreshController.RefreshEnvironmentSettings();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Do not process environment settings refresh operations.");
            }
        }

        protected void ProcessRefreshAppearance()
        {
            OnProcessStepChangedEvt(AgentProcess.RefreshAppearanceProcessing);

            if(_agentSettings.Refresh.RefreshAppearance)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing appearance settings refresh operations.");
                _settingsRefreshController.RefreshAppearance();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Do not process appearance settings refresh operations.");
            }
        }

        protected void ProcessRefreshDesktop()
        {
            OnProcessStepChangedEvt(AgentProcess.RefreshDesktopProcessing);

            if(_agentSettings.Refresh.RefreshDesktop)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing user shell and desktop refresh operations.");
                _settingsRefreshController.RefreshDesktopSettings();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    "Do not process user shell and desktop refresh operations.");
            }
        }
        #endregion

        #region Specific settings processing

        /// <summary>
        ///     Processes the USV settings.
        /// </summary>
        protected void ProcessUsvSettings()
        {
            OnProcessStepChangedEvt(AgentProcess.FoldersRedirectionConfiguration);

            // Two levels of flags: USV processing as a whole, then folder redirection within it.
            if(_agentSettings.MicrosoftUsv.ProcessUsvConfiguration)
            {
                if(_agentSettings.MicrosoftUsv.ProcessFoldersRedirectionConfiguration)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Processing USV settings (User Data Redirection).");
                    IVuemPoliciesController controller =
                        new VuemUsvSettingsController(Logger, _agentSettings);

                    controller.ProcessEntitySettings();
                }
                else
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Do not process USV settings.");
                }
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "USV controller has been disabled by group policy.");
            }
        }

        protected void ProcessAppLockerSettings()
        {
            // Needs both the controller flag and the AppLocker flag. The step event is raised only
            // when the settings are actually processed, and OS versions below Windows 7 only log a
            // warning.
            if(_agentSettings.ProcessManagement.EnableAppLockerController &&
               _agentSettings.AppLockerSettings.EnableProcessesAppLocker)
            {
                if(VersionInfo.IsWindows7OrGreater())
                {
                    OnProcessStepChangedEvt(AgentProcess.AppLockerSettingsProcessing);
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Processing Applocker policy settings...");
                    IVuemPoliciesController controller =
                        new VuemAppLockerSettingsController(Logger, _agentSettings);

                    controller.ProcessEntitySettings();
                }
                else
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), "AppLocker requires OS version 6.1+, skipping...");
                }
            }
            else
            {
                if(_agentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Applocker settings are disabled for this user.");
            }
        }

        protected void ProcessSystemUtilities()
        {
            // Receives the resolved UserGroups, so it depends on group resolution having finished.
            if(_agentSettings.ProcessManagement.EnableProcessesManagement)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing system utilities settings...");
                IVuemPoliciesController controller =
                    new VuemSystemUtilitiesController(Logger, _agentSettings, UserGroups);

                controller.ProcessEntitySettings();
            }
        }

        protected void ProcessEnvironmentalSettings()
        {
            OnProcessStepChangedEvt(AgentProcess.EnvironmentalSettingsProcessing);
            // The step event is raised before the flag check, so listeners see the stage even when
            // it is disabled.
            if(_agentSettings.EnvironmentalSettings.ProcessEnvironmentalSettings)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Processing environmental settings...");
                IVuemPoliciesController controller =
                    new VuemEnvironmentalSettingsController(Logger, _agentSettings);

                controller.ProcessEntitySettings();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Not processing environmental settings.");
            }
        }

        protected void RemoveShortcuts()
        {
            // process NOT in refresh contexts
            if(IsEnvironmentRefreshContext() || IsReconnectContext())
                return;

            // Runs the five cleanups in a fixed order; each checks its own flag and logs when it
            // is skipped.
            DeleteDesktopShortcuts();
            DeleteStartMenuShortcuts();
            DeleteQuickLaunchShortcuts();
            DeleteStartMenuPinnedShortcuts();
            DeleteTaskBarPinnedShortcuts();
        }

        protected void DeleteStartMenuShortcuts()
        {
            if(_agentSettings.CleanupActions.DeleteStartMenuShortcuts)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Starting Start Menu links cleanup operations.");
                _cleanUpOperationsController.DeleteUserStartMenuShortcuts();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Do not process start menu links cleanup operations.");
            }
        }

        protected void DeleteStartMenuPinnedShortcuts()
        {
            //Win7+
            if(_agentSettings.CleanupActions.DeleteStartMenuPinnedShortcuts && VersionInfo.IsWindows7OrGreater())
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Starting unpinning startup links operations.");
                _cleanUpOperationsController.UnPinUserStartMenuPinnedShortCuts();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Do not perform Start Menu unpinning operations.");
            }
        }

        protected void DeleteQuickLaunchShortcuts()
        {
            if(_agentSettings.CleanupActions.DeleteQuickLaunchShortcuts)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Starting quick launch shortcuts cleanup operations.");
                _cleanUpOperationsController.DeleteUserQuickLaunchShortcuts();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Do not perform quick launch shortcut cleanup operations.");
            }
        }

        protected void DeleteTaskBarPinnedShortcuts()
        {
            // Taskbar unpinning follows the same two conditions as Start Menu unpinning.
            if(_agentSettings.CleanupActions.DeleteTaskBarPinnedShortcuts && VersionInfo.IsWindows7OrGreater())
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Starting unpinning taskbar links operations.");
                _cleanUpOperationsController.UnPinUserTaskBarPinnedShortCuts();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Do not perform taskbar unpinning operations.");
            }
        }

        protected void DeleteDesktopShortcuts()
        {
            if(_agentSettings.CleanupActions.DeleteDesktopShortcuts)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Starting desktop cleanup operations.");
                _cleanUpOperationsController.DeleteUserDesktopShortcuts();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    "Do not perform desktop shortcuts and desktop shell object cleanup operations.");
            }
        }
        #endregion

        #region Set user managed default printer

        protected void StartSetUserManagedDefaultPrinterASync()
        {
            // Not marked LongRunning, so it runs on a pool thread; exceptions are logged by the
            // continuation.
            SetUserManagedDefaultPrinter = Task.Factory.StartNew(() =>
            {
                _printersSelfServiceController.SetUserManagedDefaultPrinter();
            }).ContinueWith(UnroleAggregateExceptions);
        }

        protected void WaitForStartSetUserManagedDefaultPrinterASync()
        {
            // Waits unconditionally, so StartSetUserManagedDefaultPrinterASync must have run
            // earlier in the pass.
            SetUserManagedDefaultPrinter.Wait();
        }

        protected void SetDefaultPrinterIfNone()
        {
            try
            {
                // The fallback setter is called only when no default printer exists. Errors are
                // logged and the pass continues.
                if(string.IsNullOrEmpty(NetworkPrinterUtils.GetDftPrinter()))
                    NetworkPrinterUtils.SetDftPrinter(null, true);
            }
            catch(Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }
        #endregion

        #region Desktop/Start Menu/Task bar special cases

        //W8/2012 control panel.lnk issue when starting control panel from Start Menu
        //Each user should have a link to control panel in the start menu programs folder
        protected void ProcessDesktopLnkIfNeeded()
        {
            // Together with the next check, this limits the step to Windows 8 and 8.1.
            if(!VersionInfo.IsWindows8OrGreater())
                return;

            // we do NOT want to process this under Win10
            if(VersionInfo.IsWindows10OrGreater())
                return;

            // Runs only when common programs are hidden by the environmental settings.
            if(!_agentSettings.EnvironmentalSettings.HideCommonPrograms)
                return;

            // Link path inside the user's Start Menu programs folder; the existence check below is
            // bounded by the configured network resource timeout.
            var destFileName =
                $@"{_agentSettings.RuntimeValues.UserStartMenuProgramsFolder}\Control Panel.lnk";

            //If there is no control panel link
            if(!IOHelper.FileExistsAsync(destFileName, _agentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
                _agentHelper.ProcessDesktopLnkCopy(_agentSettings.RuntimeValues.UserStartMenuProgramsFolder);
        }

        #endregion

        #region Start menu cleanup and catalog file processing

        protected void CleanOrphanedStartMenuDirectories()
        {
            if(_agentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), "Start Menu Cleanup");

            // A false return is logged as a warning and the pass continues.
            if(!_cleanUpOperationsController.DeleteUserOrphanedStartMenuShortcuts())
                Logger.AddWarning(MiscUtils.GetCodePath(), "Error while Cleaning Up Start Menu.");
        }
        #endregion

        #region Network cleanup operations

        protected void DeleteExistingNetworkPrinters()
        {
            if(_agentSettings.CleanupActions.DeleteNetworkPrinters)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Starting network printers cleanup operations.");
                _cleanUpOperationsController.DeleteUserNetworkPrinters();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Do not process network printers cleanup operations.");
            }
        }

        protected void DeleteExistingNetworkDrives()
        {
            if(_agentSettings.CleanupActions.DeleteNetworkDrives)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Starting network drives cleanup operations.");
                _cleanUpOperationsController.DeleteUserNetworkDrives();
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Do not process network drives cleanup operations.");
            }
        }
        #endregion

        #region Process task bar and start menu user initial cleanup operations

        protected void ProcessInitialDesktopUiCleaning()
        {
            //Perform clean up once, then set the task cache
            if(_agentSettings.ExtraFeatures.InitialDesktopUiCleaning)
            {
                // The history cache key (CleanUp, 1) records that this cleanup was done. It is
                // written only after the cleanup returns, so an exception leaves it unset and the
                // cleanup is tried again on the next pass.
                if(!_historyController.GetTaskCacheState(VuemAgentTaskType.CleanUp, 1))
                {
                    // Runs only in the WinLogon shell context; other contexts log and leave the
                    // cache unset, so a later WinLogon pass still performs it.
                    if(_agentSettings.RuntimeValues.ShellExecutionContext == ShellExecutionContext.WinLogon)
                    {
                        OnProcessStepChangedEvt(AgentProcess.InitialCleanupProcessing);
                        Logger.AddEvent(MiscUtils.GetCodePath(), "Performing initial desktop ui cleaning operations.");
                        _cleanUpOperationsController.InitialDesktopUiCleanUp();
                        _historyController.SetTaskCacheState(true, VuemAgentTaskType.CleanUp, 1);
                    }
                    else
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            "Do not process initial desktop ui cleaning operations outside WinLogon.");
                    }
                }
                else
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Do not process initial desktop ui cleanup operations, operation has been already performed.");
                }
            }
        }

        protected void ProcessInitialEnvironmentCleanup()
        {
            if(_agentSettings.ExtraFeatures.InitialEnvironmentCleanUp)
            {
                // Uses the key (CleanUp, 0), separate from the desktop UI cleanup, and has no
                // shell context restriction.
                if(!_historyController.GetTaskCacheState(VuemAgentTaskType.CleanUp, 0))
                {
                    OnProcessStepChangedEvt(AgentProcess.InitialCleanupProcessing);
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Performing initial user environment cleanup operations.");
                    _cleanUpOperationsController.InitialEnvironmentCleanUp();
                    _historyController.SetTaskCacheState(true, VuemAgentTaskType.CleanUp, 0);
                }
                else
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Do not process initial user environment cleanup operations, operation has been already performed.");
                }
            }
            else
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    "Do not process initial user environment cleanup operation due to environment policy.");
            }
        }
        #endregion

        #region Configuration and startup

        /// <summary>
        ///     Retrieves the filter rules and conditions.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if the filter settings were retrieved successfuly; otherwise,
        ///     <c>false</c>.
        /// </returns>
        protected bool RetrieveFilterRulesandConditions()
        {
            // Rules are read before conditions, and the first failure stops the chain.
            if(!RetrieveFilterRules())
                return false;

            if(!RetrieveFilterConditions())
                return false;

            return true;
        }

        /// <summary>
        ///     Retrieves the filter conditions.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        protected bool RetrieveFilterConditions()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieve the filter conditions");
            OnProcessStepChangedEvt(AgentProcess.FiltersConditionsProcessing);
            return _configurationHelper.RetrieveVuemFiltersConditions();
        }

        /// <summary>
        ///     Retrieves the filter rules.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        protected bool RetrieveFilterRules()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieve the filter rules");
            OnProcessStepChangedEvt(AgentProcess.FiltersRulesProcessing);
            return _configurationHelper.RetrieveVuemFiltersRules();
        }

        /// <summary>
        ///     Retrieves the configured users.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        protected bool RetrieveConfiguredUsers()
        {
            // Called again on every pass so the configured users are current before identities are
            // resolved.
            return _configurationHelper.RetrieveConfiguredUsers();
        }

        protected bool RetrieveEventTriggers()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieve event triggers.");

            // Triggers are read before their associations; either failure returns false.
            if(!_configurationHelper.RetrieveEventTriggers())
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Can't retrieve event triggers.");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieve event trigger associations.");
            if(!_configurationHelper.RetrieveEventTriggerAssociations())
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Can't retrieve event trigger associations.");
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Reads the agent configuration.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        protected bool ReadAgentConfiguration()
        {
            // Reads run in a fixed order and the first failure returns false. Every read after the
            // encrypted data receives the environment refresh flag.
            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving encrypted configuration");
            if(!_configurationHelper.ReadEncryptedData())
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    "Can't retrieve encrypted configuration");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving agent configuration");
            if(!_configurationHelper.ReadAgentConfiguration(IsEnvironmentRefreshContext()))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to retrieve agent configuration.");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving USV configuration");
            if(!_configurationHelper.ReadAgentUsvConfigurationSettings(IsEnvironmentRefreshContext()))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to retrieve USV configuration.");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving environmental settings");
            if(!_configurationHelper.ReadAgentEnvironmentalSettings(IsEnvironmentRefreshContext()))
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    "Failed to retrieve environmental settings configuration.");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving policies settings");
            if(!_configurationHelper.ReadGroupPolicyGlobalSettings(IsEnvironmentRefreshContext()))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to retrieve applock settings configuration.");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving system settings");
            if(!_configurationHelper.ReadAgentSystemUtilitiesSettings(IsEnvironmentRefreshContext()))
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    "Failed to retrieve process management configuration.");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving applocker settings");
            if(!_configurationHelper.ReadAppLockerSettings(IsEnvironmentRefreshContext()))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to retrieve applock settings configuration.");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving system monitoring settings");
            if(!_configurationHelper.ReadAgentSystemMonitoringSettings(IsEnvironmentRefreshContext()))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to retrieve session monitoring configuration.");
                return false;
            }

            Logger.AddEvent(MiscUtils.GetCodePath(), "Retrieving kiosk mode settings");
            if(!_configurationHelper.ReadAgentKioskModeSettings(IsEnvironmentRefreshContext()))
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Failed to retrieve kiosk mode configuration.");
                return false;
            }

            return true;
        }

        protected void InitializeConfiguration()
        {
            OnProcessStepChangedEvt(AgentProcess.ConfigRetrieval);
            Logger.AddEvent(MiscUtils.GetCodePath(), "Reading agent configuration from registry.");
            // Logged as a registry read; the environment refresh flag is passed through.
            _configurationHelper.ReadAgentStartupConfiguration(IsEnvironmentRefreshContext());
        }

        /// <summary>
        /// Returns true only when another thread holds the execution lock for the whole timeout.
        /// Example: with 500 ms and a pass running longer, it returns true after 500 ms; with no
        /// pass running, it takes the lock, releases it at once and returns false.
        /// </summary>
        public static bool IsExecuteTaskAlreadyInProgress(int millisecondsTimeout)
        {
            var acquiredLock = false;
            // Monitor is reentrant, so a call from the thread already running a pass acquires the
            // lock and returns false.
            Monitor.TryEnter(_executionThreadLockObject, millisecondsTimeout, ref acquiredLock);
            if(acquiredLock)
                Monitor.Exit(_executionThreadLockObject);

            return !acquiredLock;
        }

        protected bool OpenDataConnection()
        {
            OnProcessStepChangedEvt(AgentProcess.InitialConnection);
            // The step event is raised before the connection attempt, so listeners see the stage
            // even when it fails.
            return _controllersHelper.OpenDataConnection();
        }

        protected void CloseDataConnections()
        {
            _controllersHelper.CloseDataConnection();
        }

        protected void CheckIfUserAdmin()
        {
            _controllersHelper.CheckIfUserAdmin();
        }

        /// <summary>
        ///     Creates the initialize log file.
        /// </summary>
        protected void CreateInitLogFile()
        {
            // An environment refresh keeps writing to the log that is already active.
            if(IsEnvironmentRefreshContext())
                return;

            // The log path is set before InitLog, which opens it.
            _agentSettings.AgentLogs.VuemAgentLogFile = _agentSettings.AgentValues.InitLogFile;
            Logger.InitLog();
        }

        /// <summary>
        ///     Takes the processing evidence lock, waiting until it is available.
        /// </summary>
        protected void LockProcessingEvidence()
        {
            var acquiredLock = false;
            // Blocks until no other holder has the evidence object's monitor. It stays held until
            // ReleaseProcessingEvidence runs, on the same thread, in ExecuteMainThread's finally
            // block.
            Monitor.Enter(AgentProcessingEvidence, ref acquiredLock);
        }

        /// <summary>
        ///     Creates the userManagedActions.
        /// </summary>
        protected void CreateWorkingSet()
        {
            // Built from UserGroups, so the groups and merged identities must be final before this
            // call.
            _controllersHelper.CreateWorkingSet(WorkingSet, UserGroups);
        }

        /// <summary>
        ///     Sorts the userManagedActions according to configured priorities.
        /// </summary>
        protected void SortWorkingSetAccordingToConfiguredPriorities()
        {
            // Sorts the dictionary, then publishes the same instance to the settings.
            _controllersHelper.SortWorkingSetAccordingToConfiguredPriorities(WorkingSet);
            _agentSettings.WorkingSet = WorkingSet;
        }

        protected bool CheckDomainType()
        {
            return _controllersHelper.CheckDomainType();
        }

        //UI AGENT
        /// <summary>
        ///     Waits for the UI agent splash screen signal if needed.
        /// </summary>
        protected void WaitForAgentSplashscreenIfNeeded()
        {
            if(_agentSettings.RuntimeValues.RunningAgentType != VuemAgentType.Ui)
                return;

            // Raised for every UI agent pass, including those where the splash screen wait is
            // skipped.
            OnInitialConfigLoaded();

            if(_agentSettings.RuntimeValues.UiAgentSplashScreenHidden || IsEnvironmentRefreshContext())
                return;

            // The wait below blocks until the UI side sets the ManualResetEvent passed to the
            // constructor, with no timeout.
            if(_agentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), "Waiting for ui agent signal");

            ((ManualResetEvent)_splashScreenDisplaySignal).WaitOne();
        }

        //UI AGENT
        /// <summary>
        ///     Raises the initial configuration loaded event.
        /// </summary>
        protected void OnInitialConfigLoaded()
        {
            InitialConfigLoaded?.Invoke(IsEnvironmentRefreshContext());
        }

        protected void ReleaseProcessingEvidence()
        {
            // Must run on the thread that called LockProcessingEvidence, or Monitor.Exit throws
            // SynchronizationLockException.
            Monitor.Exit(AgentProcessingEvidence);
        }

        protected void SwitchToMainLog()
        {
            // An environment refresh keeps the current log instead of opening the configured one.
            if(!IsEnvironmentRefreshContext())
                InitAgentLog();

            Logger.AddEvent(MiscUtils.GetCodePath(), $"Matching agent message listener name: {_agentSettings.BrokerSvcName}");
            Logger.AddEvent(MiscUtils.GetCodePath(), $"Matching agent message listener port: {_agentSettings.BrokerSvcPort}");
            Logger.AddEvent(MiscUtils.GetCodePath(),
                $"Agent logging is enabled: {_agentSettings.AgentLogs.EnableAgentLogging}");
            Logger.AddEvent(MiscUtils.GetCodePath(), $"Agent log file is: {_agentSettings.AgentLogs.AgentLogFile}");
            Logger.AddEvent(MiscUtils.GetCodePath(), $"Agent debug mode is: {_agentSettings.AgentLogs.AgentDebugMode}");

            if(IsReconnectContext())
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), "Agent was reconnected to this session");
            }

            if(_agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Online)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    "Agent has lost connection with the management console.");
            else if(_agentSettings.OfflineMode.OfflineModeEnabled)
                Logger.AddEvent(MiscUtils.GetCodePath(), "Agent will use cached managed settings.");

            // Startup values and special folders were already written to the init log; they are
            // logged again here into the main log.
            LogAgentStartupValues();
            LogAgentSpecialFolders();
        }

        protected void CreateOperationsCaches()
        {
            // The task cache and icon cache roots are created first; pinned shortcut caches need
            // Windows 7 or later.
            _agentHelper.CreateTasksCacheRoot();
            _agentHelper.CreateAppIconsCache();

            if(VersionInfo.IsWindows7OrGreater())
            {
                _agentHelper.CreatePinnedShortcutsCaches();

                // When the roaming application data folder is not local, local copies of the
                // pinned caches are created and synchronized.
                if(!SpecialFoldersHelper.IsUserSpecialFolderLocal(FolderIdentifiers.RoamingAppData))
                {
                    _agentHelper.CreateLocalPinnedShortcutsCaches();
                    _agentHelper.SyncPinnedShortcutCaches();
                }
            }

            _agentHelper.CreateUserPrintersManagementRoot();
            _agentHelper.CreateScreenCapturesCache();
            _agentHelper.CreateCustomBackgroundCache();
            // Clears the directory service type and groups remembered from earlier passes, so this
            // pass resolves them afresh.
            _historyController.ClearPreviouslyUserKnownDirectoryServiceType();
            _historyController.ClearPreviouslyUserKnownGroups();
        }

        protected void RetrieveSpecialFolders()
        {
            _controllersHelper.RetrieveSpecialFolders();
        }

        protected void LogAgentSpecialFolders()
        {
            _controllersHelper.LogAgentSpecialFolders();
        }

        protected void ProcessAgentStartupValues()
        {
            _agentSettings.RuntimeValues.UserName =
                $@"{Environment.UserDomainName}\{Environment.UserName}";

            _agentSettings.RuntimeValues.ClearItemsNtAccountsDictionary();
            _agentSettings.RuntimeValues.WindowsMajorVersion = VersionInfo.OSVersion().Major;
            _agentSettings.RuntimeValues.WindowsMinorVersion = VersionInfo.OSVersion().Minor;
            // IsRunningInaDesktop decides WinLogon; anything else counts as RemoteDesktopSession,
            // which later skips the desktop-visible wait.
            _agentSettings.RuntimeValues.ShellExecutionContext = _agentHelper.IsRunningInaDesktop()
                ? ShellExecutionContext.WinLogon
                : ShellExecutionContext.RemoteDesktopSession;
            _agentSettings.RuntimeValues.ComputerName = Environment.MachineName;
            _agentSettings.RuntimeValues.LogonServer = _domainServicesHelper.GetUserLogonServer();

            // The IP address is read only when the network is available; a null address is stored
            // as Unknown.
            if(NetworkStatus.IsAvailable)
            {
                var mainIpAddress = SystemHelper.GetIpAddress();
                _agentSettings.RuntimeValues.MainIpAddress = mainIpAddress == null
                    ? "Unknown"
                    : mainIpAddress.ToString();
            }

            _agentSettings.RuntimeValues.ClientName = _remoteClientHelper.GetClientName();

            // The client IP lookup runs only for an RDS host or when a client name was found.
            if(RuntimeValuesHaveClientInformation())
                _agentSettings.RuntimeValues.ClientIpAddress = _remoteClientHelper.GetClientIpAddress();

            LogAgentStartupValues();
        }

        protected void LogAgentStartupValues()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), $@"Username: {_agentSettings.RuntimeValues.UserName}");
            Logger.AddEvent(MiscUtils.GetCodePath(),
                $@"Windows OS version is: {_agentSettings.RuntimeValues.WindowsMajorVersion}.{_agentSettings.RuntimeValues.WindowsMinorVersion}");
            // WinLogon is logged as DesktopSession and the other context as Logon.
            Logger.AddEvent(MiscUtils.GetCodePath(),
                $"Shell execution context is: {(_agentSettings.RuntimeValues.ShellExecutionContext == ShellExecutionContext.WinLogon ? "DesktopSession" : "Logon")}");
            Logger.AddEvent(MiscUtils.GetCodePath(),
                $@"Computer LogonServer is: {_agentSettings.RuntimeValues.LogonServer}");
            Logger.AddEvent(MiscUtils.GetCodePath(),
                $@"Computer name is: {_agentSettings.RuntimeValues.ComputerName}");

            if(NetworkStatus.IsAvailable)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $@"Computer IP address is: {_agentSettings.RuntimeValues.MainIpAddress}");

            // Client details are logged only under the same condition that gates their lookup.
            if(!RuntimeValuesHaveClientInformation())
                return;

            Logger.AddEvent(MiscUtils.GetCodePath(), $@"Client name is: {_agentSettings.RuntimeValues.ClientName}");
            Logger.AddEvent(MiscUtils.GetCodePath(),
                $@"Client Ip address is: {_agentSettings.RuntimeValues.ClientIpAddress}");
        }

        /// <summary>
        ///     Inits the agent log.
        /// </summary>
        protected void InitAgentLog()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), "Initiating Agent log file.");
            // The main log location comes from the repository setting named AgentLogLocation.
            _agentSettings.AgentLogs.VuemAgentLogFile = _agentSettings.DataRepository.AgentConfigurationSettings
                .FirstOrDefault(p => p.Name == "AgentLogLocation").Value;

            Logger.InitLog();
        }

        protected void EnqueueUserStatistic()
        {
            // Statistics are queued only for logon passes.
            if(!IsLogOnContext())
                return;

            // The user name field holds the value looked up in the NT accounts dictionary for the
            // domain-qualified name. The queue is cast to ConcurrentQueue of StrongBox, so the
            // settings must hold that type, and each statistic is wrapped in a StrongBox.
            var stat = new UserStatistic
            {
                UserName = _agentSettings.RuntimeValues.GetSidFromItemsNamesDictionary(
                    $@"{Environment.UserDomainName}\{Environment.UserName}"),
                SessionGuid = _agentSettings.RuntimeValues.SessionGuid,
                AgentStartTime = _agentSettings.RuntimeValues.AgentStartTime,
                AgentSyncTasksEndTime = _agentSettings.RuntimeValues.AgentSyncTasksEndTime,
                AgentASyncTasksEndTime = _agentSettings.RuntimeValues.AgentASyncTasksEndTime
            };

            ((ConcurrentQueue<StrongBox<object>>)_agentSettings.SessionsMonitoringValues.StatisticsQueue)
                .Enqueue(new StrongBox<object>(stat));
        }
        #endregion

        #region synchronization stuff

        /// <summary>
        ///     Timer callback: signals that the workflow may continue.
        /// </summary>
        /// <param name="state"></param>
        private void ContinueWorkflow(object state)
        {
            // Runs on a timer thread; setting the auto-reset event releases the single waiting
            // stage.
            _autoResetEvent.Set();
        }

        private void WaitForContinueWorkflowSignal()
        {
            // Blocks until the timer has fired since the last consumed signal.
            _autoResetEvent.WaitOne();

            //Reactivate next execution while the workflow is running
            lock(_syncRoot)
            {
                // Re-arms only while the pass is still running, as a one-shot after 20 ms when the
                // UI splash screen is hidden by branding and after 40 ms otherwise.
                if(!IsNoExecutionInProgress())
                    _timer.Change(_agentSettings.Branding.HideUiAgentSplashScreen ? 20 : 40, Timeout.Infinite);
            }
        }
        #endregion

        #region Task exceptions handling

        //UnroleAggregateExceptions
        private void UnroleAggregateExceptions(Task task)
        {
            // Exception is null when the task ran to completion, so there is nothing to log.
            if(task.Exception == null)
                return;
            // Flatten unwraps nested aggregate exceptions so each inner message is logged. Handle
            // returning true marks all of them handled, so the continuation completes normally.
            task.Exception.Flatten().Handle(ex =>
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return true;
            });
        }

        #endregion

        #region Self service applications

        //ProcessApplicationListForSelfServices
        private void AddBannerApplication(VUEMUserAssignedApplication entry)
        {
            // Called for each filtered entry by ProcessApplicationListForSelfServices after the
            // list has been cleared.
            _agentSettings.CompleteApplicationList.Add(entry);
        }
        #endregion
    }
}
