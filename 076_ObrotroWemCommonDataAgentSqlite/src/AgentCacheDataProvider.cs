/*
 * Serves agent configuration reads from a local SQLite cache through a CacheSqliteDataClient that
 * Open creates from the cache file and key and Close disposes. Each supported getter goes through
 * ExecuteAtomically, which holds a read lock and throws InvalidOperationException unless the
 * client exists. Open and Close replace the client under the write lock, so a read never sees the
 * client disposed partway through. Most reads are scoped to the site id given at construction, and
 * the Ex and group policy reads can append rows cached for a second, positive-id site when the
 * agent runs as a cloud agent. Write, report and console-only members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obrotro.Wem.Common.Data.Shared;
using Obrotro.Wem.Common.Data.Sqlite;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Tasks;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Dravenor.Vuem.Common.Libraries.Report;
using ExecutableTask = Dravenor.Vuem.Common.Libraries.ExecutableTask;

namespace Obrotro.Wem.Common.Data.Agent.Sqlite
{
    /// <summary>
    /// Holds at most one cache client at a time. Callers must call Open before any getter and
    /// Dispose when done, which also closes the client. Reset disposes and recreates the client
    /// with the same file and key.
    /// </summary>
    public class AgentCacheDataProvider : IAgentBrokerHostDataProvider, IDisposable
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Site filter passed to most cache queries; a value at or below zero also turns off the
        /// cloud-site merge in the Ex and group policy reads.
        /// </summary>
        private readonly long _siteId;
        /// <summary>
        /// Path and key are kept only to build a new client on each Open.
        /// </summary>
        private readonly string _cacheFile;
        private readonly string _cacheKey;
        /// <summary>
        /// Guards _cacheClient. Readers share it through ExecuteAtomically while Open and Close
        /// need it exclusively, so Close waits until every in-flight read has finished before
        /// disposing the client.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Null while closed; IsOpened and ValidateState both test this reference.
        /// </summary>
        private CacheSqliteDataClient _cacheClient;
        /// <summary>
        /// Makes a repeated Dispose call a no-op.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Only stores its arguments. No client is built until Open, so a bad path or key cannot
        /// surface before Open is called.
        /// </summary>
        public AgentCacheDataProvider(ILogger logger, long siteId, string cacheFile, string cacheKey)
        {
            _logger = logger;
            _siteId = siteId;
            _cacheFile = cacheFile;
            _cacheKey = cacheKey;
        }

        public void Open()
        {
            // Taking the write lock waits for running reads. The null check makes a second Open
            // keep the existing client instead of replacing it.
            using (_lock.GetWriteLock())
            {
                if (_cacheClient != null)
                    return;

                _cacheClient = new CacheSqliteDataClient(_logger, _cacheFile, _cacheKey);
            }
        }

        public void Close()
        {
            // Calling Close when already closed returns without doing anything. Otherwise the
            // client is disposed while no reader holds the lock.
            using (_lock.GetWriteLock())
            {
                if (_cacheClient == null)
                    return;

                _cacheClient.Dispose();
                // Clearing the field is what makes IsOpened false, so later reads fail in
                // ValidateState rather than reaching a disposed client.
                _cacheClient = null;
            }
        }

        /// <summary>
        /// Read without the lock, so the answer is only a snapshot that a concurrent Open or Close
        /// can change at once.
        /// </summary>
        public bool IsOpened => _cacheClient != null;

        /// <summary>
        /// Close and Open each take the write lock separately, so a read that lands between them
        /// throws InvalidOperationException from ValidateState.
        /// </summary>
        public void Reset()
        {
            Close();
            Open();
        }

        #region Implementation of IAgentDataProvider

        /// <summary>
        /// Per-user reads pass the user id through unchanged together with _siteId; matching it
        /// against cached rows is left to the cache client.
        /// </summary>
        public IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedActionGroupsList(assignedUserId, _siteId));
        }

        public IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedActionGroupsPropertiesList(assignedUserId, _siteId));
        }

        /// <summary>
        /// Site-wide lists take no user argument; each returns the cache's rows for _siteId.
        /// </summary>
        public IList<VUEMApplication> GetVuemAppsList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemAppsList(_siteId));
        }

        public IList<VUEMEnvVariable> GetVuemEnvVariablesList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemEnvVariablesList(_siteId));
        }

        public IList<VUEMExtTask> GetVuemExtTasksList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemExtTasksList(_siteId));
        }

        public IList<VUEMFileAssoc> GetVuemFileAssocsList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemFileAssocsList(_siteId));
        }

        public IList<VUEMFileSystemOp> GetVuemFileSystemOpsList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemFileSystemOpsList(_siteId));
        }

        public IList<VUEMIniFileOp> GetVuemIniFilesOpsList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemIniFilesOpsList(_siteId));
        }

        public IList<VUEMNetDrive> GetVuemNetDrivesList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemNetDrivesList(_siteId));
        }

        public IList<VUEMPort> GetVuemPortsList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemPortsList(_siteId));
        }

        public IList<VUEMPrinter> GetVuemPrintersList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemPrintersList(_siteId));
        }

        public IList<VUEMRegValue> GetVuemRegValuesList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemRegValuesList(_siteId));
        }

        public IList<VUEMUserDSN> GetVuemUserDsNsList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserDsNsList(_siteId));
        }

        public IList<VUEMVirtualDrive> GetVuemVirtualDrivesList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemVirtualDrivesList(_siteId));
        }

        public IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemAgentConfigurationSettings(_siteId));
        }

        public IList<VUEMConfigurationSetting> GetVuemConfigurationSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVUEMConfigurationSettings(_siteId));
        }

        public IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemEnvironmentalSettings(_siteId));
        }

        public IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemSystemMonitoringSettings(_siteId));
        }

        /// <summary>
        /// Returns only rows for _siteId; GetVuemFiltersConditionsEx is the variant that can add
        /// another site's rows.
        /// </summary>
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemFiltersConditions(_siteId));
        }

        /// <summary>
        /// The whole lookup, including the site list query, runs under one read lock, so Close
        /// cannot slip in between the queries. Example: on a cloud agent with _siteId 7 whose first
        /// positive-id cached site is 2, the result is site 7's conditions followed by site 2's.
        /// With _siteId 2, only site 2's rows come back.
        /// </summary>
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsEx()
        {
            return ExecuteAtomically(() =>
            {
                var result = _cacheClient.GetCachedVuemFiltersConditions(_siteId);

                // check & insert vendor created filter conditions
                if (!VuemValues.IsCloudAgent || _siteId <= 0)
                {
                    // returns on-prem filters
                    return result;
                }

                // get cloud info
                var cloudSite = _cacheClient.GetCachedVUEMSites().FirstOrDefault(d => d.IdSite > 0);
                // FirstOrDefault takes the first cached site with a positive id, in the order the
                // cache returns sites. No merge happens when that site is the provider's own.
                if (cloudSite.IdSite <= 0 || _siteId == cloudSite.IdSite)
                {
                    // returns cloud filters for on-prem console
                    return result;
                }

                // get cloud filters for cloud console
                var cloudFilters = _cacheClient.GetCachedVuemFiltersConditions(cloudSite.IdSite);
                // Concat keeps own-site rows first and drops no duplicates. ToList materializes
                // the result while the read lock is still held.
                return result.Concat(cloudFilters).ToList();
            });
        }

        public IList<VUEMFilterRule> GetVuemFiltersRulesList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemFiltersRules(_siteId));
        }

        /// <summary>
        /// Applies the same cloud-site merge rule as GetVuemFiltersConditionsEx, here to filter
        /// rules.
        /// </summary>
        public IList<VUEMFilterRule> GetVuemFiltersRulesEx()
        {
            return ExecuteAtomically(() =>
            {
                var result = _cacheClient.GetCachedVuemFiltersRules(_siteId);

                // check & insert vendor created filter rules
                if (!VuemValues.IsCloudAgent || _siteId <= 0)
                {
                    // returns on-prem filters
                    return result;
                }

                // get cloud info
                var cloudSite = _cacheClient.GetCachedVUEMSites().FirstOrDefault(d => d.IdSite > 0);
                if (cloudSite.IdSite <= 0 || _siteId == cloudSite.IdSite)
                {
                    // returns cloud filters for on-prem console
                    return result;
                }

                // get cloud filters for cloud console
                var cloudFilters = _cacheClient.GetCachedVuemFiltersRules(cloudSite.IdSite);
                // Rows are appended, not merged by id, so a rule cached for both sites appears
                // once per site.
                return result.Concat(cloudFilters).ToList();
            });
        }

        public IList<VUEMItem> GetVuemItemsList()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemItems(_siteId));
        }

        /// <summary>
        /// Applies the same merge rule to items; GetVuemItemsList returns only _siteId's items.
        /// </summary>
        public IList<VUEMItem> GetVuemItemsEx()
        {
            return ExecuteAtomically(() =>
            {
                var result = _cacheClient.GetCachedVuemItems(_siteId);

                // check & insert vendor created items
                if (!VuemValues.IsCloudAgent || _siteId <= 0)
                {
                    // returns on-prem items
                    return result;
                }

                // get cloud info
                var cloudSite = _cacheClient.GetCachedVUEMSites().FirstOrDefault(d => d.IdSite > 0);
                if (cloudSite.IdSite <= 0 || _siteId == cloudSite.IdSite)
                {
                    // returns cloud items for on-prem console
                    return result;
                }

                // get cloud items for cloud console
                var cloudItems = _cacheClient.GetCachedVuemItems(cloudSite.IdSite);
                return result.Concat(cloudItems).ToList();
            });
        }

        public IList<VUEMKioskSettings> GetVuemKioskSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemKioskSettings(_siteId));
        }

        /// <summary>
        /// Storefront reads must not be routed to this provider, because every call throws
        /// NotSupportedException.
        /// </summary>
        public IList<VUEMStorefrontItem> GetVuemStorefrontSettings()
        {
            // Console relative.
            throw new NotSupportedException();
        }

        public VUEMSite GetVuemSite()
        {
            // Only the site list is read under the lock. Single then runs outside it and throws
            // InvalidOperationException when no cached site, or more than one, has id _siteId.
            return ExecuteAtomically(() => _cacheClient.GetCachedVUEMSites()).Single(site => site.IdSite == _siteId);
        }

        public bool SetAgentPublicKey(string agentPublicKey)
        {
            // Console relative.
            throw new NotSupportedException();
        }

        /// <summary>
        /// The scope argument is not passed to the cache, so the rows depend on _siteId alone.
        /// </summary>
        public IList<EncryptedDataItem> GetEncryptedData(AgentDataScope scope)
        {
            return ExecuteAtomically(() => _cacheClient.GetEncryptedData(_siteId));
        }

        public IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemSystemUtilitiesSettings(_siteId));
        }
        
        public IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemupmConfigurationSettings(_siteId));
        }
        
        public IList<VUEMObrotroOptimizerConfiguration> GetVuemObrotroOptimizerConfigurationSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemObrotroOptimizerConfigurationSettings(_siteId));
        }

        public IList<VUEMObrotroOptimizerTemplateHash> GetVuemObrotroOptimizerTemplateHash()
        {
            // This read and GetVuemObrotroOptimizerTemplateHashById are not filtered by site id,
            // so they return whatever the cache holds for all sites.
            return ExecuteAtomically(() => _cacheClient.GetVuemObrotroOptimizerTemplateHash());
        }

        public string GetVuemObrotroOptimizerTemplateHashById(long idContent)
        {
            return ExecuteAtomically(() => _cacheClient.GetVuemObrotroOptimizerTemplateHashById(idContent));
        }


        /// <summary>
        /// Only template hashes are read from the cache; asking for template content always throws.
        /// </summary>
        public string GetVuemObrotroOptimizerTemplateContentById(long idContent)
        {
            throw new NotSupportedException();
        }

        public IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemPersonaConfigurationSettings(_siteId));
        }

        public IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemusvConfigurationSettings(_siteId));
        }


        public IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedAppsList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedEnvVariablesList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedExtTasksList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedFileAssocsList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedFileSystemOpsList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedIniFilesOpsList(assignedUserId, _siteId));
        }

        /// <summary>
        /// AppLocker rules are selected by user name, where the other per-user reads take an
        /// assigned user id.
        /// </summary>
        public IList<WemAppLockerRule> GetAppLockerRules(string userName)
        {
            return ExecuteAtomically(() => _cacheClient.GetAppLockerRules(userName, _siteId));
        }

        public IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedNetDrivesList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedPortsList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedPrintersList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedRegValuesList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedUserDsNsList(assignedUserId, _siteId));
        }

        public IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string assignedUserId)
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedVuemUserAssignedVirtualDrivesList(assignedUserId, _siteId));
        }

        public IList<WemAppLockerSetting> GetAppLockerSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetAppLockerSettings(_siteId));
        }

        /// <summary>
        /// Global group policy settings follow the same cloud-site merge as the Ex reads, with
        /// own-site rows first.
        /// </summary>
        public IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings()
        {
            return ExecuteAtomically(() =>
            {
                var result = _cacheClient.GetCachedGroupPolicyGlobalSettings(_siteId);

                // check & insert vendor created group policies
                if (!VuemValues.IsCloudAgent || _siteId <= 0)
                {
                    // returns on-prem items
                    return result;
                }

                // get cloud info
                var cloudSite = _cacheClient.GetCachedVUEMSites().FirstOrDefault(d => d.IdSite > 0);
                if (cloudSite.IdSite <= 0 || _siteId == cloudSite.IdSite)
                {
                    // returns cloud items for on-prem console
                    return result;
                }

                // get cloud items for cloud console
                var cloudItems = _cacheClient.GetCachedGroupPolicyGlobalSettings(cloudSite.IdSite);
                return result.Concat(cloudItems).ToList();
            });
        }

        /// <summary>
        /// The user SID filters both the own-site query and the cloud-site query, so any appended
        /// rows belong to the same user.
        /// </summary>
        public IList<AssignedGroupPolicyObject> GetGroupPolicyObjects(string userSid)
        {
            return ExecuteAtomically(() =>
            {
                var result = _cacheClient.GetCachedAssignedGroupPolicyObjects(userSid, _siteId);
                
                // check & insert vendor created group policies
                if (!VuemValues.IsCloudAgent || _siteId <= 0)
                {
                    // returns on-prem items
                    return result;
                }

                // get cloud info
                var cloudSite = _cacheClient.GetCachedVUEMSites().FirstOrDefault(d => d.IdSite > 0);
                if (cloudSite.IdSite <= 0 || _siteId == cloudSite.IdSite)
                {
                    // returns cloud items for on-prem console
                    return result;
                }

                // get cloud items for cloud console
                var cloudItems = _cacheClient.GetCachedAssignedGroupPolicyObjects(userSid, cloudSite.IdSite);
                return result.Concat(cloudItems).ToList();
            });
        }

        /// <summary>
        /// Submitting a group policy report is not supported against the cache; the call always
        /// throws.
        /// </summary>
        public bool ReportGroupPolicyResult(string agentHardwareId, GroupPolicyReport report)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Global parameters are read without any site filter.
        /// </summary>
        public IList<GlobalParameter> GetGlobalParameters()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedGlobalParameters());
        }

        public AgentUpgradeInformation GetAgentUpgradeInformation(string initialVersion, bool isManual)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Elevation reads map onto the cache's privilege management settings for _siteId;
        /// GetElevationRules does the same for rules.
        /// </summary>
        public IList<WemPrivilegeMgmtSetting> GetElevationSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetPrivilegeMgmtSettings(_siteId));
        }

        public IList<WemPrivilegeMgmtRule> GetElevationRules()
        {
            return ExecuteAtomically(() => _cacheClient.GetPrivilegeMgmtRules(_siteId));
        }

        public IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings()
        {
            return ExecuteAtomically(() => _cacheClient.GetProcessHierarchyControlSettings(_siteId));
        }

        public IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules()
        {
            return ExecuteAtomically(() => _cacheClient.GetProcessHierarchyControlRules(_siteId));
        }

        public IList<bool> RecordOrUpdateAgentReports(IList<AgentReportData> reports, string agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public IList<EventTrigger> GetEventTriggers()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedEventTriggers(_siteId));
        }

        public IList<EventTriggerAssociation> GetEventTriggerAssociations()
        {
            return ExecuteAtomically(() => _cacheClient.GetCachedEventTriggerAssociations(_siteId));
        }

        /// <summary>
        /// Executable task definitions and settings are not served from the cache; both methods
        /// throw NotSupportedException.
        /// </summary>
        public ExecutableTask GetExecutableTaskDefinitionById(long id)
        {
            throw new NotSupportedException();
        }
        
        public Tuple<IList<ExecutableTaskSetting>, IList<ExecutableTask>> GetExecutableTaskSettings()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Implementation of IAgentReportDataProvider
        

        /// <summary>
        /// Every member in this region throws NotSupportedException, so through this interface the
        /// cache provider accepts no records or task updates.
        /// </summary>
        public bool RecordOrUpdateAgentInformation(AgentInformation agentInformation)
        {
            throw new NotSupportedException();
        }

        public bool RecordOrUpdateAgentStatistic(AgentStatistic agentStatistic, string agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public bool RecordOrUpdateUserInformation(UserInformation userInformation, string agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public bool IsUserRegistered(string userName)
        {
            throw new NotSupportedException();
        }

        public bool RecordOrUpdateUserStatistic(UserStatistic userStatistic, string agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public AppliedTask GetUpdatedTask(string agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public IList<AppliedTask> GetPendingAppliedTasks(string agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public AppliedTask GetAppliedTask(string agentHardwareId)
        {
            throw new NotSupportedException();
        }

        public bool SetTaskStatus(string agentHardwareId, AppliedTask appliedTask, ApplyStatus applyStatus, TaskResult taskResult)
        {
            throw new NotSupportedException();
        }

        public bool RegisterUserProcesses(IList<LocalProcessEntry> entries)
        {
            throw new NotSupportedException();
        }

        public bool RegisterSystemMonitoringData(string agentHardwareId, IList<LocalSystemMonitoringEntry> entries)
        {
            throw new NotSupportedException();
        }

        public bool RegisterActivityMonitoringData(string agentHardwareId, IList<LocalProcessMonitoringEntry> entries)
        {
            throw new NotSupportedException();
        }

        public bool RegisterUserExperienceMonitoringData(string agentHardwareId, IList<LocalUxMonitoringEntry> entries)
        {
            throw new NotSupportedException();
        }

        public bool RegisterResourceOptimizationData(string agentHardwareId, IList<LocalProcessOptimizationEntry> entries)
        {
            throw new NotSupportedException();
        }

        public bool RecordOrUpdateAgentCallback(CallbackRelayPoint relay, string agentHardwareId)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Close must run before _lock.Dispose because Close takes the write lock; swapping the
        /// order would make Close use a disposed lock. With disposing false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Close();
                    _lock.Dispose();
                }
                
                _disposed = true;
            }
        }

        /// <summary>
        /// Public entry point that releases managed state, including an open cache client and the
        /// lock.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Called while the read lock is held, so the open state it checks cannot change before
        /// impl runs.
        /// </summary>
        private void ValidateState()
        {
            if (!IsOpened)
                throw new InvalidOperationException("Provider isn't opened.");
        }

        /// <summary>
        /// Every supported read goes through here. The read lock lets getters run in parallel with
        /// one another while blocking Open, Close and Reset. impl must produce its full result
        /// before returning, since anything evaluated after the lock is released is no longer
        /// protected.
        /// </summary>
        private T ExecuteAtomically<T>(Func<T> impl)
        {
            using (_lock.GetReadLock())
            {
                ValidateState();
                return impl();
            }
        }
    }
}
