/*
 * Answers the session agents' proxy calls from three kinds of source. Host settings are read
 * straight from the shared data repository, with no connection opened. Assignment and item lists
 * go through FromDataSource, which opens the broker or else the SQLite agent cache for that one
 * call, runs the read and closes the source again. When neither opens, lists come back empty and
 * other calls return their fallback value. Group policy filter calls use the store's filter cache
 * under the key the caller sends in a message header, and privileged writes run a processor built
 * for the caller's Windows identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading.Tasks;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Agent.Proxy;
using Dravenor.Common.Data.Agent.Proxy.GroupPolicy;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.Report;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Agent.DirectoryServices.Controller;
using Dravenor.Vuem.Agent.Upgrade.Controllers;
using Obrotro.Wem.Common.Data.Agent.Sqlite;

namespace Dravenor.Agent.Host.Controllers.Services
{
    /// <summary>
    /// The host side of IAgentProxy the session agents call over the proxy pipe. Host settings come
    /// from the data repository; assignments come from the broker, or from the agent cache when
    /// the broker is offline; privileged writes go through the 029 processors for the caller.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AgentProxyService : IAgentProxy
    {
        /// <summary>
        /// Name of the incoming message header that carries the filter cache key; it is matched
        /// exactly, case included.
        /// </summary>
        private const string GroupPolicyCacheKeyHeader = "GroupPolicyCacheKey";

        private readonly ILogger logger;
        private readonly IAgentServiceSettings settings;

        public AgentProxyService(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            this.logger = logger;
            this.settings = agentServiceSettings;
        }

        /// <summary>
        /// The Windows account of the calling session agent.
        /// </summary>
        protected virtual WindowsIdentity CallerIdentity => ServiceSecurityContext.Current?.WindowsIdentity;

        /// <summary>
        /// The group policy set the filter utility works on, sent as an address header.
        /// </summary>
        protected virtual string GroupPolicyCacheKey
        {
            get
            {
                var headers = OperationContext.Current?.IncomingMessageHeaders;
                // Headers are scanned in order and the first one with this name wins. No operation
                // context, or no such header, gives null.
                for (var i = 0; headers != null && i < headers.Count; i++)
                    if (headers[i].Name == GroupPolicyCacheKeyHeader) return headers.GetHeader<string>(i);
                return null;
            }
        }

        /// <summary>
        /// The broker when it is reachable and not bypassed, otherwise the agent cache (the choice
        /// the computer group policy step makes); null when neither opens.
        /// </summary>
        protected virtual IAgentBrokerHostDataProvider OpenDataSource()
        {
            // The broker is tried only when the agent is connected and the cache is not forced;
            // any other state goes straight to the cache.
            if (settings.RuntimeValues.ConnectivityState == ConnectivityState.Connected && !settings.ServiceAdvancedOptions.UseCacheEvenIfOnline)
                try
                {
                    var broker = new AgentBrokerClient(logger) { ServiceName = settings.BrokerSvcName, ServicePort = settings.BrokerSvcPort };
                    broker.Open();
                    return broker;
                }
                catch (Exception ex)
                {
                    // A broker that fails to open is logged and the cache is tried next, so
                    // callers may get cached data even while connected.
                    logger.AddWarning(MiscUtils.GetCodePath(), "Normal connection failed: " + ex.Message);
                }

            try
            {
                // Throwing here reuses the catch below, so a cache that is not ready is logged
                // like any other cache failure and gives null.
                if (!AgentSqliteHelper.Instance.IsAgentCacheReady)
                    throw new InvalidOperationException("Agent cache is not initialized!");
                // The cache provider is created for the site id the agent holds at runtime.
                var cache = AgentSqliteHelper.Instance.CreateCacheDataProvider(settings.RuntimeValues.SiteId);
                cache.Open();
                return cache;
            }
            catch (Exception ex)
            {
                logger.AddWarning(MiscUtils.GetCodePath(), "Cache not available: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A new source is opened for each call and closed in the finally block, also when read
        /// throws; the exception itself still reaches the caller. With no source, read never runs
        /// and none is returned, so each caller picks its offline answer, such as false for a
        /// statistic write.
        /// </summary>
        private T FromDataSource<T>(Func<IAgentBrokerHostDataProvider, T> read, T none)
        {
            var source = OpenDataSource();
            if (source == null) return none;
            try
            {
                return read(source);
            }
            finally
            {
                (source as AgentBrokerClient)?.Close();
                (source as AgentCacheDataProvider)?.Close();
            }
        }

        /// <summary>
        /// A missing source and a read that returns null both become an empty list, so callers of
        /// this helper never get null.
        /// </summary>
        private IList<T> ListFromDataSource<T>(Func<IAgentBrokerHostDataProvider, IList<T>> read) =>
            FromDataSource(read, null) ?? new List<T>();

        /// <summary>
        /// The processor factories are virtual so a derived class can supply its own processor.
        /// Each factory receives the caller's identity.
        /// </summary>
        protected virtual AgentEnvironmentalSettingsProcessor CreateEnvironmentalSettingsProcessor(WindowsIdentity user) =>
            new AgentEnvironmentalSettingsProcessor(logger, settings, user);

        protected virtual AgentSystemUtilitiesProcessor CreateSystemUtilitiesProcessor(WindowsIdentity user) =>
            new AgentSystemUtilitiesProcessor(logger, settings, user);

        protected virtual AgentPolicyRegistryValueProcessor CreatePolicyRegistryValueProcessor(WindowsIdentity user) =>
            new AgentPolicyRegistryValueProcessor(logger, settings, user);

        protected virtual TransformerPolicyProcessor CreateTransformerPolicyProcessor(WindowsIdentity user) =>
            new TransformerPolicyProcessor(logger, settings, user);

        /// <summary>
        /// These calls report state the host already holds, without opening a source.
        /// </summary>
        public ConnectivityState BrokerConnectivityState() => settings.RuntimeValues.ConnectivityState;

        public bool IsCacheReady() => AgentSqliteHelper.Instance.IsAgentCacheReady;

        public string BrokerSvcName() => settings.BrokerSvcName;

        public string BrokerSvcPort() => settings.BrokerSvcPort;

        /// <summary>
        /// A source is opened just to read its credentials type. The cache has no credentials type,
        /// so a cache source or no source gives the default value.
        /// </summary>
        public BrokerChannelCredentialsType BrokerConnectionCredentialsType() =>
            FromDataSource(s => (s as AgentBrokerClient)?.ServiceCredentialsType ?? default(BrokerChannelCredentialsType), default(BrokerChannelCredentialsType));

        /// <summary>
        /// The site is read from the source; with no source the default value is returned.
        /// </summary>
        public VUEMSite GetVuemSite() => FromDataSource(s => s.GetVuemSite(), default(VUEMSite));

        /// <summary>
        /// The filter utility of a group policy run reads the conditions and rules stored for it.
        /// </summary>
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsList() =>
            FilterCacheData()?.FilterConditions ?? ListFromDataSource(s => s.GetVuemFiltersConditionsList());

        /// <summary>
        /// Filter conditions and rules come from the filter cache entry when the caller sent a
        /// known key and the entry's list is not null. Otherwise they are read from the data source
        /// like any other list.
        /// </summary>
        public IList<VUEMFilterRule> GetVuemFiltersRulesList() =>
            FilterCacheData()?.FilterRules ?? ListFromDataSource(s => s.GetVuemFiltersRulesList());

        public IList<VUEMItem> GetVuemItemsList() => ListFromDataSource(s => s.GetVuemItemsList());

        /// <summary>
        /// These repository reads open no broker or cache connection; they return whatever the
        /// repository holds when called.
        /// </summary>
        public IList<VUEMConfigurationSetting> GetVuemConfigurationSettings() => settings.DataRepository.ConfigurationSettings;

        public IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings() => settings.DataRepository.AgentConfigurationSettings;

        public IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings() => settings.DataRepository.SystemUtilitiesSettings;

        public IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings() => settings.DataRepository.EnvironmentalSettings;

        public IList<VUEMKioskSettings> GetVuemKioskSettings() => settings.DataRepository.KioskSettings;

        public IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings() => settings.DataRepository.SystemMonitoringSettings;

        public IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings() => settings.DataRepository.UsvConfigurationSettings;

        /// <summary>
        /// Each user-assigned list is read for the group name the caller passes, through a fresh
        /// source for each call.
        /// </summary>
        public IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedAppsList(groupName));

        public IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedEnvVariablesList(groupName));

        public IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedExtTasksList(groupName));

        public IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedFileAssocsList(groupName));

        public IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedFileSystemOpsList(groupName));

        public IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedIniFilesOpsList(groupName));

        public IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedNetDrivesList(groupName));

        public IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedPortsList(groupName));

        public IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedPrintersList(groupName));

        public IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedRegValuesList(groupName));

        public IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedUserDsnsList(groupName));

        public IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedVirtualDrivesList(groupName));

        /// <summary>
        /// The statistic is recorded under this machine's hardware id; the call returns false when
        /// no source opens.
        /// </summary>
        public bool RecordOrUpdateUserStatistic(UserStatistic userStatistic) =>
            FromDataSource(s => s.RecordOrUpdateUserStatistic(userStatistic, settings.RuntimeValues.HardwareId), false);

        public IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedActionGroupsList(groupName));

        public IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(string groupName) => ListFromDataSource(s => s.GetVuemUserAssignedActionGroupsPropertiesList(groupName));

        public IList<VUEMApplication> GetVuemAppsList() => ListFromDataSource(s => s.GetVuemAppsList());

        public IList<VUEMEnvVariable> GetVuemEnvVariablesList() => ListFromDataSource(s => s.GetVuemEnvVariablesList());

        public IList<VUEMExtTask> GetVuemExtTasksList() => ListFromDataSource(s => s.GetVuemExtTasksList());

        public IList<VUEMFileAssoc> GetVuemFileAssocsList() => ListFromDataSource(s => s.GetVuemFileAssocsList());

        public IList<VUEMFileSystemOp> GetVuemFileSystemOpsList() => ListFromDataSource(s => s.GetVuemFileSystemOpsList());

        public IList<VUEMIniFileOp> GetVuemIniFilesOpsList() => ListFromDataSource(s => s.GetVuemIniFilesOpsList());

        public IList<VUEMNetDrive> GetVuemNetDrivesList() => ListFromDataSource(s => s.GetVuemNetDrivesList());

        public IList<VUEMPort> GetVuemPortsList() => ListFromDataSource(s => s.GetVuemPortsList());

        public IList<VUEMPrinter> GetVuemPrintersList() => ListFromDataSource(s => s.GetVuemPrintersList());

        public IList<VUEMRegValue> GetVuemRegValuesList() => ListFromDataSource(s => s.GetVuemRegValuesList());

        public IList<VUEMUserDSN> GetVuemUserDsNsList() => ListFromDataSource(s => s.GetVuemUserDsNsList());

        public IList<VUEMVirtualDrive> GetVuemVirtualDrivesList() => ListFromDataSource(s => s.GetVuemVirtualDrivesList());

        /// <summary>
        /// The single entry is wrapped in a one-item list because the source takes a batch; the
        /// call returns false when no source opens.
        /// </summary>
        public bool RegisterUserExperienceMonitoringData(LocalUxMonitoringEntry entry) =>
            FromDataSource(s => s.RegisterUserExperienceMonitoringData(settings.RuntimeValues.HardwareId, new List<LocalUxMonitoringEntry> { entry }), false);

        /// <summary>
        /// The app-control policy processor is not in this build, so no rules are applied.
        /// </summary>
        public bool ProcessAppLockerRules(bool overridMode) => false;

        public IList<WemAppLockerSetting> GetAppLockerSettings() => ListFromDataSource(s => s.GetAppLockerSettings());

        /// <summary>
        /// Elevation and process hierarchy settings and rules are repository reads too, with no
        /// source opened.
        /// </summary>
        public IList<WemPrivilegeMgmtSetting> GetElevationSettings() => settings.DataRepository.PrivilegeSettings;

        public IList<WemPrivilegeMgmtRule> GetElevationRules(uint sessionId, string sid) => settings.DataRepository.GetElevationRules();

        /// <summary>
        /// The logs are not written here: they are boxed in a StrongBox and added to the local
        /// database write queue.
        /// </summary>
        public void CreateElevationLog(List<VUEMAgentLogItem> logs) =>
            settings.AgentLocalDatabaseValues.LocalDatabaseWriteQueue.Add(new StrongBox<object>(logs));

        public IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings() => settings.DataRepository.ProcessHierarchyControlSettings;

        public IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules(uint sessionId, string sid) => settings.DataRepository.GetProcessHierarchyControlRules();

        public bool ProcessEnvironmentalSetting(string settingName)
        {
            // The processor is built for the caller's identity and given the repository's
            // environmental settings before it handles the named setting.
            var processor = CreateEnvironmentalSettingsProcessor(CallerIdentity);
            processor.CurrentSettings = settings.DataRepository.EnvironmentalSettings;
            return processor.ProcessEntitySetting(settingName);
        }

        public bool ProcessUsvSetting(string settingName) => false;

        public bool ProcessSystemUtilitiesSetting(string settingName)
        {
            // This follows the same steps as the environmental settings, with the system utilities
            // list.
            var processor = CreateSystemUtilitiesProcessor(CallerIdentity);
            processor.CurrentSettings = settings.DataRepository.SystemUtilitiesSettings;
            return processor.ProcessEntitySetting(settingName);
        }

        public string GetDecryptedPassword(string encryptedPwd)
        {
            // A new RSA helper is created for each call and disposed after the decryption.
            using (var rsa = new RSAEncryptionHelper())
            {
                return rsa.GetDecryptedString(encryptedPwd);
            }
        }

        /// <summary>
        /// The values assigned through the group the agent names are the ones the processor lets
        /// the caller write.
        /// </summary>
        public bool ProcessPolicyRegistryValue(VUEMUserAssignedRegValue setting, string assignedUserId, PrivilegedRegistryAction action)
        {
            var processor = CreatePolicyRegistryValueProcessor(CallerIdentity);
            // The current settings are read through the data source for assignedUserId, so with no
            // source the processor gets an empty list.
            processor.CurrentSettings = GetVuemUserAssignedRegValuesList(assignedUserId);
            return processor.ProcessEntitySetting(setting, assignedUserId, action);
        }

        public bool ProcessFtaPrivilegedOperation(VUEMUserAssignedFileAssoc setting, string assignedUserId, PrivilegedRegistryAction action) => false;

        public bool ProcessTransformerPolicyRegistryValue(TransformerPolicyAction policyAction)
        {
            var processor = CreateTransformerPolicyProcessor(CallerIdentity);
            // Transformer actions are handled against the kiosk settings from the repository.
            processor.CurrentSettings = settings.DataRepository.KioskSettings;
            return processor.ProcessEntitySetting(policyAction);
        }

        public IAsyncResult BeginRetrieveUserDirectoryServiceGroups(AsyncCallback callback, object state)
        {
            // The identity is read before the task starts, while the call is still being served on
            // its own operation.
            var user = CallerIdentity;
            // The state object is passed to StartNew so the returned task carries it as the
            // AsyncState the IAsyncResult pattern expects.
            var task = Task.Factory.StartNew(_ => new HostDirectoryServicesController(logger, settings).RetrieveUserDirectoryServiceGroups(user), state);
            // The callback receives the finished task, whether it ran to completion or faulted.
            task.ContinueWith(t => callback?.Invoke(t));
            return task;
        }

        /// <summary>
        /// Result blocks until the task ends and rethrows a fault wrapped in an AggregateException.
        /// </summary>
        public IList<string> EndRetrieveUserDirectoryServiceGroups(IAsyncResult result) => ((Task<IList<string>>)result).Result;

        public DomainType RetrieveDomainType() => new HostDirectoryServicesController(logger, settings).GetCurrentDomainType();

        /// <summary>
        /// A call without a Windows identity passes a null sid on.
        /// </summary>
        public (IList<string> sidList, string cloudUserId) GetCurrentUserAssociatedIdentities() => GetUserAssociatedIdentities(CallerIdentity?.User?.Value);

        /// <summary>
        /// With the cache as source, the broker client argument is null. The mapped user comes back
        /// through the out variable as the tuple's second item. With no source the call returns an
        /// empty list and a null id.
        /// </summary>
        public (IList<string> sidList, string cloudUserId) GetUserAssociatedIdentities(string localAccountSid) =>
            FromDataSource(s => (AgentLocalMappedAccountHelper.Instance.GetAssociatedIdentitiesOfLocalAccount(localAccountSid, out var mappedUser, s as AgentBrokerClient), mappedUser), (new List<string>(), null));

        public IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings() => settings.DataRepository.GroupPolicyGlobalSettings;

        public bool ProcessUserGroupPolicies(uint sessionId)
        {
            // Group policies are processed for the caller's identity and the given session. A
            // result of true only means the call returned without throwing while a source was
            // open.
            var user = CallerIdentity;
            return FromDataSource(s =>
            {
                GroupPolicyStore.Instance.ProcessUserGroupPolicies(s, user, sessionId);
                return true;
            }, false);
        }

        private GroupPolicyStore.FilterCacheData FilterCacheData()
        {
            var key = GroupPolicyCacheKey;
            GroupPolicyStore.FilterCacheData data = null;
            // The == true comparison makes a missing store instance count as a miss. A null key,
            // no store or no entry each give null.
            return key != null && GroupPolicyStore.Instance?.FilterCache.TryGetValue(key, out data) == true ? data : null;
        }

        /// <summary>
        /// Without a cache entry these return empty lists rather than reading any source.
        /// </summary>
        public IList<AssignedGroupPolicyObject> GetAssignedGroupPolicyObjects() =>
            FilterCacheData()?.AssignedGroupPolicyObjects ?? new List<AssignedGroupPolicyObject>();

        public IList<string> GetGroupPolicyAssociatedGroups() =>
            FilterCacheData()?.AssociatedGroups ?? new List<string>();

        /// <summary>
        /// The store reads the result under the same key once the filter utility has exited.
        /// </summary>
        public void SetGroupPolicyFilterResult(string result)
        {
            var key = GroupPolicyCacheKey;
            if (key == null)
            {
                logger.AddWarning(MiscUtils.GetCodePath(), "A group policy filter result came without its cache key.");
                return;
            }

            // A later result for the same key replaces the earlier one.
            GroupPolicyStore.Instance.FilterResults[key] = result;
        }

        /// <summary>
        /// Group policy objects for a group are read through the source like the other assigned
        /// lists.
        /// </summary>
        public IList<AssignedGroupPolicyObject> GetVuemUserAssignedGpoList(string groupName) => ListFromDataSource(s => s.GetGroupPolicyObjects(groupName));

        public bool ProcessLogoffScript(uint sessionId) => false;

        /// <summary>
        /// A manual upgrade asks the broker, so it fails with the cache as the data source.
        /// </summary>
        public bool ProcessUpgradeRequest() => FromDataSource(s =>
        {
            // The helper receives the open source. True means it returned without throwing; false
            // means no source opened.
            AgentUpgradeHelper.Instance.ProcessAgentUpgrade(s, true);
            return true;
        }, false);

        /// <summary>
        /// The flag is the version a manual upgrade records before it installs.
        /// </summary>
        public bool ClearUpgradeFlag()
        {
            // The method always returns true after resetting the recorded version.
            VuemValues.PreAgentVersion = string.Empty;
            return true;
        }

        /// <summary>
        /// Only session-scoped encrypted items are requested.
        /// </summary>
        public IList<EncryptedDataItem> GetEncryptedData() => ListFromDataSource(s => s.GetEncryptedData(AgentDataScope.Session));

        /// <summary>
        /// The report is sent as a one-item batch and its single result is returned. An empty
        /// result list gives false, as does no source.
        /// </summary>
        public bool AddNewAgentReport(AgentReportData report, AgentReportUploadSchedule schedule) =>
            FromDataSource(s => s.RecordOrUpdateAgentReports(new List<AgentReportData> { report }, settings.RuntimeValues.HardwareId).FirstOrDefault(), false);

        /// <summary>
        /// Event triggers and their associations also come from the repository.
        /// </summary>
        public IList<EventTrigger> GetEventTriggers() => settings.DataRepository.EventTriggers;

        public IList<EventTriggerAssociation> GetEventTriggerAssociations() => settings.DataRepository.EventTriggerAssociations;
    }
}
