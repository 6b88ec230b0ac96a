/*
 * Keeps the agent's local SQLite cache in step with the broker or cloud service, both on a timer
 * and on demand through the IAgentLocalCacheSync methods. Timer runs enter through InternalRun,
 * which skips work while disconnected. Timer runs and public calls all go through
 * SynchonizeDataCore, which locks the CacheSyncInProgress object from the shared settings so that
 * only one sync runs at a time. SynchonizeDataEntry then picks a cloud or on-premises sync helper
 * and runs it. It records the outcome in the shared runtime values and, on success, in the cache's
 * LastSyncTime value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Obrotro.Wem.Common.Data.Agent.Sqlite;
using Obrotro.Wem.Common.Data.Sqlite;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    /// <summary>
    /// Lets other workers start a cache sync outside the timer schedule; both overloads take the
    /// same lock and path as scheduled runs.
    /// </summary>
    public interface IAgentLocalCacheSync : IBaseWorker
    {
        void SynchonizeData();
        /// <summary>
        /// Returns whether the sync succeeded and puts the failure reason or the provider's report
        /// in report; the parameterless overload discards both.
        /// </summary>
        bool SynchonizeData(out string report);

    }

    public class AgentCacheSyncWorker : BaseScheduledWorker, IAgentLocalCacheSync
    {
        /// <summary>
        /// Agent Service Host settings
        /// </summary>
        private readonly IAgentServiceSettings _agentServiceSettings;

        /// <summary>
        /// Service configuration helper
        /// </summary>
        private readonly VuemAgentServiceConfigurationHelper _agentConfigurationHelper;

        /// <summary>
        /// C'tor
        /// </summary>
        public AgentCacheSyncWorker(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
            _agentConfigurationHelper = new VuemAgentServiceConfigurationHelper(Logger, _agentServiceSettings);
            // Set only for cloud agents, from the same VuemValues.IsCloudAgent flag that selects
            // the cloud sync path below.
            Randomized = VuemValues.IsCloudAgent;
        }

        /// <summary>
        /// Cache sync refresh period
        /// </summary>
        protected override int TimerPeriod()
        {
            // Converts the configured delay from minutes to milliseconds, e.g. 30 minutes gives 30
            // * 1000 * 60 = 1,800,000 ms.
            return _agentServiceSettings.ServiceAdvancedOptions.AgentCacheRefreshDelay * 1000 * 60;
        }

        /// <summary>
        /// Cache sync time 
        /// </summary>
        protected override int TimerDueTime()
        {
            //We try to sync as soon as possible at runtime if broker data is not recent
            var isAgentCacheRecent =
                AgentSqliteHelper.Instance.IsAgentCacheValidAndUpdated(_agentServiceSettings.RuntimeValues.HardwareId,
                    _agentServiceSettings.ServiceAdvancedOptions.AgentCacheRefreshDelay);

            // A stale or invalid cache makes the first run start at once, whatever the
            // connectivity state.
            if (!isAgentCacheRecent)
            {
                //try to sync now as we don't have recent broker data in our cache
                return 0;
            }

            // With a recent cache, a host that is not Connected waits
            // HostOfflineWorkersTimerDueTime seconds (e.g. 30 gives 30,000 ms). A connected host
            // instead picks a random start between 300,000 and 900,000 ms (5 to 15 minutes), which
            // spreads the first syncs over that window.
            return _agentServiceSettings.RuntimeValues.ConnectivityState != ConnectivityState.Connected
                       ? _agentServiceSettings.HostOfflineWorkersTimerDueTime * 1000
                       : MiscUtils.RandomNumber(5 * 60 * 1000, 15 * 60 * 1000);
        }

        /// <summary>
        /// Synchronize cache with secure database
        /// </summary>
        public void SynchonizeData()
        {
            string output;
            SynchonizeDataCore(out output);
        }

        public bool SynchonizeData(out string report)
        {
            return SynchonizeDataCore(out report);
        }

        /// <summary>
        /// Internal data synchronization checker processing loop.
        /// </summary>
        protected override void InternalRun()
        {
            try
            {
                // Only the exact Disconnected state skips the run; any other state still tries to
                // sync and then depends on the network check inside SynchonizeDataEntry.
                if (_agentServiceSettings.RuntimeValues.ConnectivityState == ConnectivityState.Disconnected)
                {
                    Logger.AddWarning(MiscUtils.GetFuncName(), @"We are disconnected from broker service, skipping SQL cache syncing...");
                    return;
                }

                ///Execute data and host settings synchronization.
                string output;
                SynchonizeDataCore(out output);
            }
            catch (System.Exception Ex)
            {
                // Covers exceptions outside SynchonizeDataEntry's own handler, such as from the
                // connectivity check or logging; they are logged and do not propagate out of
                // InternalRun.
                Logger.AddException(MiscUtils.GetFuncName(), string.Format(@"Sql Cache data synchronization error : {0}", Ex));
            }
        }

        private bool SynchonizeDataCore(out string report)
        {
            // The lock object lives in the shared settings, so timer runs, SynchonizeData calls
            // from other workers and any other code locking that object run one at a time. A
            // second caller blocks until the first finishes rather than skipping.
            lock (_agentServiceSettings.CacheSyncInProgress)
            {
                return SynchonizeDataEntry(out report);
            }
        }

        private bool SynchonizeDataEntry(out string report)
        {
            // Each branch below either assigns a provider or returns before SyncCache is reached.
            SyncClientHelper cacheDataProvider = null;

            bool result = false;
            try
            {
                // These early returns leave LastSynchronizationState unchanged. They also skip the
                // statistics enqueue at the end of the method, which runs only after a provider
                // was tried or an exception was caught.
                if (!NetworkStatus.IsAvailable)
                {
                    report = @"Network connection is not functional or unavailable";
                    return false;
                }

                // Cloud agents authenticate with either service keys or FMA trust data;
                // on-premises agents connect to the named broker on CachedDataSyncPort.
                if (VuemValues.IsCloudAgent)
                {
                    if (_agentServiceSettings.RuntimeValues.ServiceKeyAuth == ServiceKeyAuthMode.ServiceKey)
                    {
                        string[] shuffledAvailableServiceKeys = ConnectorHelper.GetShuffledAvailable();

                        // A null key list and an empty one both end the sync with the same failure
                        // report.
                        if (shuffledAvailableServiceKeys == null || !shuffledAvailableServiceKeys.Any())
                        {
                            report = @"ServiceKeys are missing or invalid!";
                            return false;
                        }

                        cacheDataProvider = AgentSqliteHelper.Instance.CreateCloudSyncHelper(_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode, shuffledAvailableServiceKeys, VuemValues.AgentProxyAddress, _agentServiceSettings.RuntimeValues.HardwareId);
                    }
                    else
                    {
                        if (!FMATrustHelper.HasValidFMATrustData)
                        {
                            report = @"FMA trust keys are missing or invalid!";
                            return false;
                        }

                        cacheDataProvider = AgentSqliteHelper.Instance.CreateCloudSyncHelper(_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode, VuemValues.AgentProxyAddress, _agentServiceSettings.RuntimeValues.HardwareId);
                    }
                }
                else
                {
                    //We have not yet cached data and server is unavailable
                    if (String.IsNullOrEmpty(_agentServiceSettings.BrokerSvcName))
                    {
                        // An empty broker name means no broker is known yet, so there is nothing
                        // to sync against.
                        report = @"No broker data is available for cache sync";
                        return false;
                    }

                    cacheDataProvider = AgentSqliteHelper.Instance.CreateOnPremSyncHelper(_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode, _agentServiceSettings.BrokerSvcName, _agentServiceSettings.CachedDataSyncPort, _agentServiceSettings.RuntimeValues.HardwareId);
                }

                // SyncCache fills report for both outcomes; its return value alone decides which
                // state is recorded below.
                result = cacheDataProvider.SyncCache(out report);
                if (!result)
                {
                    // 0 marks the last attempt as failed; LastSynchronizationTime keeps the time
                    // of the last success.
                    _agentServiceSettings.RuntimeValues.LastSynchronizationState = 0;
                }
                else
                {
                    //record successful agent cache sync time
                    AgentSqliteHelper.Instance.SetAgentSqliteDbLocalValues(AgentSqliteHelper.AgentSqliteDb.AgentCache,
                        new Dictionary<string, string>
                    {
                        {
                            @"LastSyncTime"
                            , DateTime.UtcNow.ToString(@"yyyy-MM-dd HH:mm:ss")
                        }
                    });

                    //We have managed to connect and sync, we should stamp a recent Broker information
                    _agentServiceSettings.RuntimeValues.LastSynchronizationTime = DateTime.UtcNow;
                    // On success the UTC time is stored twice: as a "yyyy-MM-dd HH:mm:ss" string
                    // in the AgentCache database and in memory as LastSynchronizationTime, with
                    // state 1.
                    _agentServiceSettings.RuntimeValues.LastSynchronizationState = 1;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from creating the provider or from SyncCache becomes a failed
                // result, with the exception message as report and state 0. Control then still
                // reaches the statistics enqueue below.
                Logger.AddException(MiscUtils.GetFuncName(), string.Format(@"Sql Cache data synchronization error : {0}", ex));
                result = false;
                report = ex.Message;
                _agentServiceSettings.RuntimeValues.LastSynchronizationState = 0;
            }

            // Queues the current instance statistic, wrapped in StrongBox<object>, after every
            // attempt that passed the precondition checks, whether it succeeded or not.
            _agentServiceSettings.SessionsMonitoringValues.StatisticsQueue.Enqueue(new StrongBox<Object>(_agentConfigurationHelper.GetCurrentInstanceAgentStatistic()));
            return result;
        }
    }
}
