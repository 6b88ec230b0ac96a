/*
 * Refreshes the agent host's configuration on a timer, from the broker when it can be reached and
 * otherwise from the local SQLite cache. It then runs follow-on steps (agent switch, upgrade,
 * registration, computer group policies, hierarchy control, optimizations) and raises change
 * events for listeners. RefreshAgentHostConfigurationAll does this work under _syncLock and writes
 * the live ConnectivityState into the shared runtime values. ProcessPostConfigurationRefresh
 * compares that value with CurrentConnectivityState, the last state this monitor acted on; on a
 * difference it logs the change and calls back every listening agent process. Network availability
 * events take a separate path under _networkLock: they update the state and, on reconnection, run
 * a full refresh followed by a local cache sync through IAgentLocalCacheSync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Wem.Common.Data.Agent.Sqlite;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Agent.Proxy.GroupPolicy;
using Dravenor.Common.Data.Contracts;
using Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Monitoring.Controllers;
using Dravenor.Vuem.Agent.Upgrade.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Agent.Optimization.Controllers;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    /// <summary>
    /// Handle Service configuration from central store
    /// </summary>
    public class CentralConfigurationMonitor : BaseScheduledWorker, IConfigurationMonitor
    {
        #region public values

        /// <summary>
        /// Agent Service Host configuration 
        /// </summary>
        public event Action ConfigurationRefreshed;

        /// <summary>
        /// CPU clamping settings changed
        /// </summary>
        public event Action CpuClampingConfigurationChanged;

        /// <summary>
        /// WEM Agent SQL cache refresh rate changed
        /// </summary>
        public event Action AgentSqlSettingsRefreshDelayChanged;

        /// <summary>
        /// WEM Agent cache refresh rate changed
        /// </summary>
        public event Action AgentCacheRefreshDelayChanged;

        /// <summary>
        /// Monitoring Sampling rate rate changed
        /// </summary>
        public event Action SystemMonitoringSamplingDelayChanged;

        #endregion

        #region private values

        /// <summary>
        /// Configuration sync lock
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Serializes network availability handlers; the reconnection path takes _syncLock and the
        /// cache sync lock while this lock is still held.
        /// </summary>
        private readonly object _networkLock = new object();

        /// <summary>
        /// Agent Service Host settings
        /// </summary>
        private readonly IAgentServiceSettings _agentServiceSettings;

        /// <summary>
        /// Configuration data sources helper
        /// </summary>
        private readonly ConfigurationDataSourcesHelper _dataSourcesHelper;

        /// <summary>
        /// Service configuration helper
        /// </summary>
        private readonly VuemAgentServiceConfigurationHelper _agentConfigurationHelper;

        /// <summary>
        /// Agent helper
        /// </summary>
        private readonly AgentServiceHelper _agentHelper;

        /// <summary>
        /// Instance of local cache synchrnization helper
        /// </summary>
        private readonly IAgentLocalCacheSync _agentLocalCacheSyncHelper;

        /// <summary>
        /// Broker Host connectivity state
        /// </summary>
        private ConnectivityState _connectivityState;

        /// <summary>
        /// reader(1)/writer(n) lock
        /// </summary>
        private readonly ReaderWriterLockSlim _rwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Holds the last connectivity state that was logged and announced to agents, kept apart
        /// from RuntimeValues.ConnectivityState so that a change can be detected. The reader/writer
        /// lock guards it because timer runs, public refreshes and network events can reach it on
        /// different threads.
        /// </summary>
        private ConnectivityState CurrentConnectivityState
        {
            get
            {
                // The lock helpers return disposables, so the lock is released when the using
                // statement ends, including on return.
                using (_rwLock.GetReadLock())
                    return _connectivityState;
            }
            set
            {
                using (_rwLock.GetWriteLock())
                    _connectivityState = value;
            }
        }

        #endregion

        #region ctors

        /// <summary>
        /// C'tor
        /// </summary>
        public CentralConfigurationMonitor(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentLocalCacheSync agentLocalCacheSync) : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
            // Starting as Connected means the first refresh that finds the broker unreachable
            // counts as a change and is logged and announced. A first refresh that connects
            // announces nothing.
            CurrentConnectivityState = ConnectivityState.Connected;
            _dataSourcesHelper = new ConfigurationDataSourcesHelper(Logger);
            _agentConfigurationHelper = new VuemAgentServiceConfigurationHelper(Logger, _agentServiceSettings);
            _agentHelper = new AgentServiceHelper(Logger, _agentServiceSettings, _dataSourcesHelper);
            _agentLocalCacheSyncHelper = agentLocalCacheSync;

            // Network availability changes reach OnNetworkAvailabilityChanged independently of the
            // timer.
            NetworkStatus.AvailabilityChanged += OnNetworkAvailabilityChanged;
            Randomized = VuemValues.IsCloudAgent;
        }

        #endregion

        #region Host Configuration

        /// <summary>
        /// WorkSpace Agent Host internal service procedure 
        /// </summary>
        protected override void InternalRun()
        {
            /// Execute configuration settings refresh from broker site
            ProcessConfigurationRefresh();
        }

        /// <summary>
        /// Central configuration sync period
        /// </summary>
        protected override int TimerPeriod()
        {
            // Converts minutes to milliseconds, e.g. a delay of 15 gives 15 * 1000 * 60 = 900,000
            // ms.
            return _agentServiceSettings.ServiceAdvancedOptions.AgentSqlSettingsRefreshDelay * 1000 * 60;
        }

        /// <summary>
        /// Central configuration sync time 
        /// </summary>
        protected override int TimerDueTime()
        {
            // Unlike the cache sync worker, there is no immediate start. A host that is not
            // Connected waits HostOfflineWorkersTimerDueTime seconds, and a connected host waits a
            // random 300,000 to 900,000 ms.
            return _agentServiceSettings.RuntimeValues.ConnectivityState != ConnectivityState.Connected ? _agentServiceSettings.HostOfflineWorkersTimerDueTime * 1000
                : MiscUtils.RandomNumber(5 * 60 * 1000, 15 * 60 * 1000);
        }

        /// <summary>
        /// Refresh host configuration (from agent SQLite, than central)
        /// </summary>
        public bool RefreshAgentHostConfiguration(out string message)
        {
            //Update from Local Cache than from Central DB
            var result = RefreshAgentHostConfigurationAll(out message);

            //Process general configuration refresh actions.
            ProcessPostConfigurationRefresh();

            //Notify all listening agents for data refresh
            if (result)
            {
                // Post-processing has already run at this point even if the refresh failed, so a
                // lost connection is still announced; the configuration events fire only when
                // configuration was actually read.
                NotifyAgentsForConfigurationRefresh();
            }
            return result;
        }

        /// <summary>
        /// Processing connectivity state check and configuration refresh.
        /// </summary>
        protected void ProcessConfigurationRefresh()
        {
            //Update from central for every scheduled refresh
            var result = RefreshAgentHostConfigurationAll();

            // Follows the same sequence as RefreshAgentHostConfiguration and serves timer runs and
            // the reconnection path.
            ProcessPostConfigurationRefresh();

            if (result)
            {
                NotifyAgentsForConfigurationRefresh();
            }
        }

        private bool RefreshAgentHostConfigurationAll()
        {
            string unusedMessage;
            return RefreshAgentHostConfigurationAll(out unusedMessage);
        }

        /// <summary>
        /// Refreshes all configuration and computer information.
        /// </summary>
        private bool RefreshAgentHostConfigurationAll(out string message)
        {
            // Holds _syncLock for the whole refresh, so timer runs, public refresh calls and the
            // reconnection path never read or apply configuration at the same time; a second
            // caller waits.
            lock (_syncLock)
            {
                var agentBrokerClient = new AgentBrokerClient(Logger);
                // Both sources are created for the current SiteId; OpenDataConnection below
                // decides which of them ends up open.
                var agentCacheDataProvider = AgentSqliteHelper.Instance.CreateCacheDataProvider(_agentServiceSettings.RuntimeValues.SiteId);
                bool result = false;
                message = string.Empty;
                try
                {
                    //Make sure our Network/Broker connectivity status is checked
                    var isBrokerSvcConnectionValid = _dataSourcesHelper.CheckBrokerSvcConnection(_agentServiceSettings.BrokerSvcName, _agentServiceSettings.BrokerSvcPort, _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);
                    // The live state is written before any data is read, so
                    // ProcessPostConfigurationRefresh can compare it with CurrentConnectivityState
                    // after this method returns.
                    _agentServiceSettings.RuntimeValues.ConnectivityState = isBrokerSvcConnectionValid ? ConnectivityState.Connected : ConnectivityState.Disconnected;

                    // May open the broker client, the cache provider or both; the code below
                    // branches only on their IsOpened flags.
                    _agentHelper.OpenDataConnection(agentBrokerClient, agentCacheDataProvider);

                    //process configuration only if it is available.
                    if (agentBrokerClient.IsOpened || agentCacheDataProvider.IsOpened)
                    {
                        //More against broker (central), than sqlite
                        if (agentBrokerClient.IsOpened)
                        {
                            // The configuration set is pulled from the broker only when it is
                            // open, but ReadCentralConfiguration runs for either source.
                            _agentConfigurationHelper.UpdateConfigurationSet(agentBrokerClient);
                        }

                        _agentConfigurationHelper.ReadCentralConfiguration();

                        // If a later step in this block throws, result stays true while message
                        // carries the exception text.
                        result = true;

                        // Agent switch, upgrade, registration update and statistics need both an
                        // open broker and a Valid registration; a cache-only refresh skips all
                        // four.
                        if (agentBrokerClient.IsOpened && _agentServiceSettings.RuntimeValues.RegistrationState == AgentRegistrationState.Valid)
                        {
                            ProcessAgentSwitch(agentBrokerClient);
                            ProcessWorkspaceAgentVdaUpgrade(agentBrokerClient);
                            _agentConfigurationHelper.TryUpdateAgentRegistration(agentBrokerClient);

                            //Only report session data up if our instance has been registered.
                            _agentServiceSettings.SessionsMonitoringValues.StatisticsQueue.Enqueue(new StrongBox<Object>(_agentConfigurationHelper.GetCurrentInstanceAgentStatistic()));
                        }

                        //Group Policy (computer)
                        if (agentBrokerClient.IsOpened)
                        {
                            // Group policies come from the broker when it is open and otherwise
                            // from the cache, so they are still applied offline.
                            ProcessComputerGroupPolicies(agentBrokerClient);
                        }
                        else
                        {
                            ProcessComputerGroupPolicies(agentCacheDataProvider); //local cache with old data
                        }

                        ProcessPreConfigurationRefresh();
                        // This parameterless overload runs ExecutableTaskController task
                        // processing with either source, unlike the broker-only overload above.
                        ProcessAgentSwitch();

                        // If neither source opened, result stays false and message stays empty.
                        message = @"Configuration has been updated";
                    }

                    // These two steps run whether or not a source opened, but they are skipped if
                    // an earlier step in the try block throws.
                    ProcessObrotroOptimizations();
                    cleanupDataSources();
                }
                catch (ThreadAbortException)
                {
                }
                catch (OperationCanceledException)
                {
                }
                catch (System.Exception ex)
                {
                    // Other exceptions are logged and their message is returned; cancellation and
                    // thread-abort exceptions are caught without logging and leave message as it
                    // was.
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    message = ex.Message;
                }
                return result;
            }
        }

        private void cleanupDataSources()
        {
            _agentServiceSettings.DataRepository.CloseDataRepositoryConnection();
        }

        /// <summary>
        /// Each Process helper catches and logs its own exceptions, so one failing step does not
        /// stop the rest of the refresh.
        /// </summary>
        private void ProcessComputerGroupPolicies(IAgentBrokerHostDataProvider agentCacheDataProvider)
        {
            try
            {
                GroupPolicyStore.Instance.ProcessComputerGroupPolicies(agentCacheDataProvider);
            }
            catch (System.Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(@"Error while processing computer group policies : {0}", ex));
            }
        }

        private void ProcessAgentSwitch(IAgentBrokerHostDataProvider agentCacheDataProvider)
        {
            try
            {
                // Cloud agents return here without processing the switch data.
                if (VuemValues.IsCloudAgent) return;
                AgentSwitchHelper.Instance.ProcessAgentSwitch(agentCacheDataProvider);
            }
            catch (System.Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(@"Error while processing Agent Switch data form central store : {0}", ex));
            }
        }

        private void ProcessAgentSwitch()
        {
            try
            {
                ExecutableTaskController.Instance.ProcessingExecutableTask();
            }
            catch (System.Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(@"Error while processing agent switch command : {0}", ex));
            }
        }

        private void ProcessObrotroOptimizations()
        {
            try
            {
                // Queues a CentralScheduledTask for the optimizer controller rather than running
                // the optimization inline.
                ObrotroOptimizerController.Instance.TaskTypeQueue.TryAdd(ObrotroOptimizerHelper.TaskType.CentralScheduledTask);
            }
            catch (System.Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(@"Error while processing Obrotro Optimizations : {0}", ex));
            }
        }

        /// <summary>
        /// Processing Agent Control Hierarchies for Parent Agent Processes
        /// </summary>
        private void ProcessPreConfigurationRefresh()
        {
            try
            {
                AgentProcessHierarchyControlHelper.Instance.ProcessAgentHierarchyControl();
            }
            catch (System.Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(@"Error while processing agent hierarchy control : {0}", ex));
            }
        }

        private void ProcessWorkspaceAgentVdaUpgrade(IAgentBrokerHostDataProvider agentBrokerClient)
        {
            try
            {
                // Only cloud agents process upgrades here, the reverse of the cloud check in
                // ProcessAgentSwitch.
                if (VuemValues.IsCloudAgent)
                {
                    AgentUpgradeHelper.Instance.ProcessAgentUpgrade(agentBrokerClient, false);
                }
            }
            catch (System.Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format(@"Error while processing agent upgrade : {0}", ex));
            }
        }

        private void ProcessPostConfigurationRefresh()
        {
            //Only do this if we have change in connectivity state.
            if (_agentServiceSettings.RuntimeValues.ConnectivityState != CurrentConnectivityState)
            {
                // The new state is recorded before logging and notifying, so a later refresh with
                // the same state does neither again.
                CurrentConnectivityState = _agentServiceSettings.RuntimeValues.ConnectivityState;

                LogConnectionStateChange();
                NotifyAgentsForConnectivityStateChange();
            }

            // The central configuration report is produced after every refresh, whether or not
            // connectivity changed.
            _agentConfigurationHelper.DoCentralCfgReport();
        }

        /// <summary>
        /// Report back connection state messages
        /// </summary>
        protected void LogConnectionStateChange()
        {
            // Any state other than Disconnected is reported as Connected.
            var statusMessage = _agentServiceSettings.RuntimeValues.ConnectivityState == ConnectivityState.Disconnected ? "Lost Connection" : "Connected";
            Logger.AddWarning(MiscUtils.GetCodePath(), @"Obrotro Broker link status : " + statusMessage);
        }

        /// <summary> 
        /// Sync Local Cache On Network Availablity State Change
        /// </summary>
        private void OnNetworkAvailabilityChanged(object networkProvider, NetworkStatusChangedArgs e)
        {
            // Example: with CurrentConnectivityState Connected, a network loss sets Disconnected,
            // which differs, so the change is logged, recorded and announced at the bottom. When
            // the network returns and the broker answers, Connected differs from Disconnected and
            // the reconnection branch runs.
            lock (_networkLock)
            {
                //Network disconnected case;
                if (!e.IsAvailable)
                {
                    _agentServiceSettings.RuntimeValues.ConnectivityState = ConnectivityState.Disconnected;
                }
                else
                {
                    //Check Connection to Broker Now
                    var isBrokerSvcConnectionValid = _dataSourcesHelper.CheckBrokerSvcConnection(_agentServiceSettings.BrokerSvcName, _agentServiceSettings.BrokerSvcPort, _agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode);
                    _agentServiceSettings.RuntimeValues.ConnectivityState = isBrokerSvcConnectionValid ? ConnectivityState.Connected : ConnectivityState.Disconnected;
                }

                // A state equal to the last announced one ends the handler, e.g. the network
                // returning while the broker stays unreachable after an earlier loss.
                if (_agentServiceSettings.RuntimeValues.ConnectivityState == this.CurrentConnectivityState) return;

                //Are we on line again? Can we sync with broker
                if (_agentServiceSettings.RuntimeValues.ConnectivityState == ConnectivityState.Connected)
                {
                    //Sync host & session settings with broker service.
                    _agentConfigurationHelper.TryRefreshNetworkInformation();
                    // The refresh checks the broker again, and its post-processing records the new
                    // state, logs it and notifies agents, so this branch returns without doing
                    // that itself. The cache sync runs only after the configuration has been
                    // refreshed.
                    ProcessConfigurationRefresh();
                    _agentLocalCacheSyncHelper.SynchonizeData();

                    return;
                }

                LogConnectionStateChange();
                // Unlike the reconnection branch, a lost connection is recorded and announced here
                // directly, without a refresh.
                this.CurrentConnectivityState = _agentServiceSettings.RuntimeValues.ConnectivityState;
                NotifyAgentsForConnectivityStateChange();
            }
        }


        #endregion

        #region Monitoring Configuration

        private void NotifyAgentsForConfigurationRefresh()
        {
            /// Notify consuming processes for dynamic central config.
            if (ConfigurationRefreshed != null)
            {
                // ConfigurationRefreshed fires on every successful refresh. Each other event fires
                // only when its matching change flag in the settings is set and it has
                // subscribers.
                ConfigurationRefreshed();
            }

            //Process clamping configuration change
            if (_agentServiceSettings.ProcessClampingChanged)
            {
                if (CpuClampingConfigurationChanged != null)
                {
                    CpuClampingConfigurationChanged();
                }
            }

            //Agent SQL cache refresh rate change
            if (_agentServiceSettings.AgentSqlSettingsRefreshDelayChanged)
            {
                if (AgentSqlSettingsRefreshDelayChanged != null)
                {
                    AgentSqlSettingsRefreshDelayChanged();
                }
            }

            //Agent cache refresh rate change
            if (_agentServiceSettings.AgentCacheRefreshDelayChanged)
            {
                if (AgentCacheRefreshDelayChanged != null)
                {
                    AgentCacheRefreshDelayChanged();
                }
            }

            //Monitoring sampling rate
            if (_agentServiceSettings.SystemMonitoringSamplingDelayChanged)
            {
                if (SystemMonitoringSamplingDelayChanged != null)
                {
                    SystemMonitoringSamplingDelayChanged();
                }
            }
        }

        private void NotifyAgentsForConnectivityStateChange()
        {
            // Runs one callback per connected listening agent, keyed by process id, in parallel.
            // Each callback catches its own exceptions, so one failing agent stops neither the
            // others nor escapes as an aggregate exception.
            Parallel.ForEach(_agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents, NotifyAgentForConnectivityStateChange);
        }

        private void NotifyAgentForConnectivityStateChange(KeyValuePair<uint, WorkspaceAgentRegistration> agentData)
        {
            uint pid = agentData.Key;
            var agentRegistration = agentData.Value;
            var callbackChannel = agentRegistration.CallbackChannel;
            // Registrations without a callback channel are skipped.
            if (callbackChannel != null)
            {
                NotifyAgentForConnectivityStateChange(pid, callbackChannel);
            }
        }

        private void NotifyAgentForConnectivityStateChange(uint pid, IAgentCommands agentCommands)
        {
            try
            {
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), @"Callback to notify Connectivity state to process " + pid);
                }
                // Sends the live RuntimeValues.ConnectivityState as read at the time of the call.
                agentCommands.NotifyConnectivityStateChange(_agentServiceSettings.RuntimeValues.ConnectivityState);
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings with the process id and do not reach the caller.
                Logger.AddWarning(MiscUtils.GetCodePath(), string.Format("Warning occurred for process {0} : {1}", pid, ex.Message));
            }
        }

        #endregion
    }
}
