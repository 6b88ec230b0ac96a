/*
 * Forwards agent data requests and actions over a named pipe on the local machine to a service
 * behind the IAgentProxy contract, and serves as this process's IAgentDataProvider. The
 * constructor builds the binding and endpoint and passes them, with the logger, to BaseIpcClient,
 * which supplies IpcClient, IpcClientLock and the helpers used below. Each public member gets the
 * channel from IpcClient and calls one contract operation, mostly under the same name. Most reads
 * go through the base helpers GetItems, GetItem, ProcessItem, RecordOrUpdate and RegisterItems,
 * each given a lambda that makes the call. Many of the other members take the read lock and check
 * the client state themselves before calling.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Dravenor.Vuem.Common.Libraries.Report;
using PrivilegeMgmtRule = Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule;
using PrivilegeMgmtSetting = Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings.WemPrivilegeMgmtSetting;
using AppLockerSetting = Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings.WemAppLockerSetting;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Adapts the IAgentProxy service contract to the IAgentDataProvider interface, so callers use
    /// the provider interface while the connection handling stays in BaseIpcClient.
    /// </summary>
    public class AgentProxyClient : BaseIpcClient<IAgentProxy>, IAgentDataProvider
    {
        /// <summary>
        /// The same logger instance is also handed to the base constructor.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// The binding gives the pipe one minute to open or close and ten minutes to send or
        /// receive, so long-running operations on the service side do not time out early. Message,
        /// buffer and pool sizes are raised to int.MaxValue so large setting lists are not rejected
        /// by size limits. MaxBufferSize and MaxReceivedMessageSize are kept equal, which buffered
        /// named-pipe transfer requires. GetXmlDictionaryReaderQuotas and GetEndPointAddress are
        /// static because they run before the base constructor, when no instance members can be
        /// used yet.
        /// </summary>
        public AgentProxyClient(ILogger logger) : base(logger, new NetNamedPipeBinding
        {
            OpenTimeout = TimeSpan.FromMinutes(1),
            CloseTimeout = TimeSpan.FromMinutes(1),
            SendTimeout = TimeSpan.FromMinutes(10),
            ReceiveTimeout = TimeSpan.FromMinutes(10),
            MaxReceivedMessageSize = int.MaxValue,
            MaxBufferPoolSize = int.MaxValue,
            MaxBufferSize = int.MaxValue,
            ReaderQuotas = GetXmlDictionaryReaderQuotas()
        }, GetEndPointAddress())
        {
            _logger = logger;
        }

        /// <summary>
        /// Raises every XML reader quota to int.MaxValue, so deeply nested objects, long strings
        /// and large arrays in replies can be deserialized. The binding size limits alone would not
        /// cover these cases.
        /// </summary>
        private static System.Xml.XmlDictionaryReaderQuotas GetXmlDictionaryReaderQuotas() => 
            new System.Xml.XmlDictionaryReaderQuotas
            {
                MaxStringContentLength = int.MaxValue,
                MaxArrayLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue,
                MaxDepth = int.MaxValue,
                MaxNameTableCharCount = int.MaxValue
            };

        private static EndpointAddress GetEndPointAddress() => 
            new EndpointAddress(
                new UriBuilder(
                    Uri.UriSchemeNetPipe, Environment.MachineName, -1, ServiceDefinitions.AgentProxyServicePipeURI).ToString());

        /// <summary>
        /// Takes the read lock for the whole call, and the using block releases it even if the
        /// remote call throws. The client state is checked before the channel is fetched, and the
        /// same lock, check and call order is repeated in each hand-written member below.
        /// </summary>
        public ConnectivityState BrokerConnectivityState()
        {
            using (IpcClientLock.GetReadLock())
            {
                // Runs inside the lock, so the state that is checked is the state in force while
                // the channel is in use.
                CheckIpcClientState();
                return IpcClient.GetChannel().BrokerConnectivityState();
            }
        }

        /// <summary>
        /// Reports whether the service's data cache is ready, using the same lock-and-check order
        /// as above.
        /// </summary>
        public bool IsCacheReady()
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().IsCacheReady();
            }
        }

        public string BrokerSvcName()
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().BrokerSvcName();
            }
        }

        public string BrokerSvcPort()
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().BrokerSvcPort();
            }
        }

        public BrokerChannelCredentialsType BrokerConnectionCredentialsType()
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().BrokerConnectionCredentialsType();
            }
        }

        /// <summary>
        /// Passes a lambda to the base GetItem helper rather than calling the channel directly, so
        /// the lock and state handling come from the helper. The channel is fetched inside the
        /// lambda, at the time the helper runs it.
        /// </summary>
        public VUEMSite GetVuemSite() => 
            GetItem(() => IpcClient.GetChannel().GetVuemSite());

        /// <summary>
        /// The list readers from here on are single-line forwards to GetItems; only the contract
        /// operation and its arguments change from one to the next.
        /// </summary>
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemFiltersConditionsList());

        public IList<VUEMFilterRule> GetVuemFiltersRulesList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemFiltersRulesList());

        public IList<VUEMItem> GetVuemItemsList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemItemsList());

        public IList<VUEMConfigurationSetting> GetVuemConfigurationSettings() => 
            GetItems(() => IpcClient.GetChannel().GetVuemConfigurationSettings());

        public IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings() => 
            GetItems(() => IpcClient.GetChannel().GetVuemAgentConfigurationSettings());

        public IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings() => 
            GetItems(() => IpcClient.GetChannel().GetVuemSystemUtilitiesSettings());

        public IList<AppLockerSetting> GetAppLockerSettings() => 
            GetItems(() => IpcClient.GetChannel().GetAppLockerSettings());

        public IList<PrivilegeMgmtSetting> GetElevationSettings() => 
            GetItems(() => IpcClient.GetChannel().GetElevationSettings());

        /// <summary>
        /// sessionId and sid are captured by the lambda and passed unchanged to the service, which
        /// returns the rules for that session and security identifier.
        /// </summary>
        public IList<PrivilegeMgmtRule> GetElevationRules(uint sessionId, string sid) => 
            GetItems(() => IpcClient.GetChannel().GetElevationRules(sessionId, sid));

        public IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings() => 
            GetItems(() => IpcClient.GetChannel().GetProcessHierarchyControlSettings());

        /// <summary>
        /// Takes the same session and SID parameters as GetElevationRules, passed through the
        /// lambda unchanged.
        /// </summary>
        public IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules(uint sessionId, string sid) => 
            GetItems(() => IpcClient.GetChannel().GetProcessHierarchyControlRules(sessionId, sid));

        /// <summary>
        /// Sends the log items straight to the channel without going through a helper or taking
        /// IpcClientLock.
        /// </summary>
        public void CreateElevationLog(List<VUEMAgentLogItem> logs)
        {
            IpcClient.GetChannel().CreateElevationLog(logs);
        }

        public IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings() => 
            GetItems(() => IpcClient.GetChannel().GetVuemEnvironmentalSettings());

        public IList<VUEMKioskSettings> GetVuemKioskSettings() => 
            GetItems(() => IpcClient.GetChannel().GetVuemKioskSettings());

        public IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings() => 
            GetItems(() => IpcClient.GetChannel().GetVuemSystemMonitoringSettings());

        public IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings() => 
            GetItems(() => IpcClient.GetChannel().GetVuemUsvConfigurationSettings());

        /// <summary>
        /// groupName is captured by the lambda and passed unchanged to the service; the
        /// user-assigned list readers that follow all use the same pattern.
        /// </summary>
        public IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedAppsList(groupName));

        public IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedEnvVariablesList(groupName));

        public IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedExtTasksList(groupName));

        public IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedFileAssocsList(groupName));

        public IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedFileSystemOpsList(groupName));

        public IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedIniFilesOpsList(groupName));

        public IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedNetDrivesList(groupName));

        public IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedPortsList(groupName));

        public IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedPrintersList(groupName));

        public IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedRegValuesList(groupName));

        public IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedUserDsnsList(groupName));

        public IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedVirtualDrivesList(groupName));

        /// <summary>
        /// Passes the statistic to RecordOrUpdate, which hands it to the lambda as e; the bool
        /// returned by the service operation is what callers receive.
        /// </summary>
        public bool RecordOrUpdateUserStatistic(UserStatistic userStatistic) => 
            RecordOrUpdate(userStatistic, e => IpcClient.GetChannel().RecordOrUpdateUserStatistic(e));

        /// <summary>
        /// Same value-passing pattern as RecordOrUpdateUserStatistic, but through the RegisterItems
        /// helper.
        /// </summary>
        public bool RegisterUserExperienceMonitoringData(LocalUxMonitoringEntry entry) => 
            RegisterItems(entry, e => IpcClient.GetChannel().RegisterUserExperienceMonitoringData(e));

        public IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedActionGroupsList(groupName));

        public IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(String groupName) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedActionGroupsPropertiesList(groupName));

        public IList<VUEMApplication> GetVuemAppsList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemAppsList());

        public IList<VUEMEnvVariable> GetVuemEnvVariablesList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemEnvVariablesList());

        public IList<VUEMExtTask> GetVuemExtTasksList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemExtTasksList());

        public IList<VUEMFileAssoc> GetVuemFileAssocsList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemFileAssocsList());

        public IList<VUEMFileSystemOp> GetVuemFileSystemOpsList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemFileSystemOpsList());

        public IList<VUEMIniFileOp> GetVuemIniFilesOpsList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemIniFilesOpsList());

        public IList<VUEMNetDrive> GetVuemNetDrivesList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemNetDrivesList());

        public IList<VUEMPort> GetVuemPortsList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemPortsList());

        public IList<VUEMPrinter> GetVuemPrintersList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemPrintersList());

        public IList<VUEMRegValue> GetVuemRegValuesList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemRegValuesList());

        public IList<VUEMUserDSN> GetVuemUserDsNsList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserDsNsList());

        public IList<VUEMVirtualDrive> GetVuemVirtualDrivesList() => 
            GetItems(() => IpcClient.GetChannel().GetVuemVirtualDrivesList());

        /// <summary>
        /// Uses the GetItem overload that takes an argument, so encryptedPwd reaches the channel
        /// call through the lambda parameter e instead of a captured variable.
        /// </summary>
        public string GetDecryptedPassword(string encryptedPwd) => 
            GetItem(encryptedPwd, e => IpcClient.GetChannel().GetDecryptedPassword(e));

        /// <summary>
        /// The setting, user id and action are sent to the service together, and the bool result
        /// comes back unchanged.
        /// </summary>
        public bool ProcessPolicyRegistryValue(VUEMUserAssignedRegValue setting, string assignedUserId, PrivilegedRegistryAction action)
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().ProcessPolicyRegistryValue(setting, assignedUserId, action);
            }
        }

        public bool ProcessFtaPrivilegedOperation(VUEMUserAssignedFileAssoc setting, string assignedUserId, PrivilegedRegistryAction action)
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().ProcessFtaPrivilegedOperation(setting, assignedUserId, action);
            }
        }

        /// <summary>
        /// Uses the same lock, check and call order as the other hand-written members, with a
        /// single policy action argument.
        /// </summary>
        public bool ProcessTransformerPolicyRegistryValue(TransformerPolicyAction policyAction)
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().ProcessTransformerPolicyRegistryValue(policyAction);
            }
        }

        /// <summary>
        /// The public name speaks of a policy, but the contract operation it calls is
        /// ProcessAppLockerRules; modeOn is passed through unchanged.
        /// </summary>
        public bool ProcessAppLockerPolicy(bool modeOn)
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().ProcessAppLockerRules(modeOn);
            }
        }

        /// <summary>
        /// The contract offers the group lookup as a Begin/End pair; the task ends when End returns.
        /// </summary>
        public Task<IList<string>> RetrieveUserDirectoryServiceGroups() =>
            GetItem(() =>
            {
                // The channel is read once into a local, so the Begin and End delegates given to
                // FromAsync are bound to the same channel object.
                var channel = IpcClient.GetChannel();
                // FromAsync calls Begin immediately, with null as the state object. The returned
                // task completes with End's result or faults with its exception, and GetItem
                // returns that task itself.
                return Task<IList<string>>.Factory.FromAsync(channel.BeginRetrieveUserDirectoryServiceGroups, channel.EndRetrieveUserDirectoryServiceGroups, null);
            });

        public DomainType RetrieveDomainType() => 
            GetItem(() => IpcClient.GetChannel().RetrieveDomainType());

        /// <summary>
        /// The contract operation returns the pair directly. This overload asks about the current
        /// user, and the pair's elements are unnamed.
        /// </summary>
        public (IList<string>, string) GetAssociatedIdentities() => 
            GetItem(() => IpcClient.GetChannel().GetCurrentUserAssociatedIdentities());

        /// <summary>
        /// Asks about the given local account SID instead of the current user. The tuple elements
        /// are named here, with the identity list first and the domain SID second.
        /// </summary>
        public (IList<string> localAccountIdentities, string domainSid) GetAssociatedIdentities(string localAccountSid) => 
            GetItem(() => IpcClient.GetChannel().GetUserAssociatedIdentities(localAccountSid));

        /// <summary>
        /// ProcessItem passes settingName to the lambda as e, and the service's bool result is
        /// returned; the USV and system utilities variants below follow the same shape.
        /// </summary>
        public bool ProcessEnvironmentalSetting(string settingName) =>
            ProcessItem(settingName, e => IpcClient.GetChannel().ProcessEnvironmentalSetting(e));

        public bool ProcessUsvSetting(string settingName) =>
            ProcessItem(settingName, e => IpcClient.GetChannel().ProcessUsvSetting(e));

        public bool ProcessSystemUtilitiesSetting(string settingName) => 
            ProcessItem(settingName, e => IpcClient.GetChannel().ProcessSystemUtilitiesSetting(e));

        /// <summary>
        /// assignedUserId is captured by the lambda and sent unchanged to select that user's group
        /// policy objects.
        /// </summary>
        public IList<AssignedGroupPolicyObject> GetVuemUserAssignedGpoList(string assignedUserId) => 
            GetItems(() => IpcClient.GetChannel().GetVuemUserAssignedGpoList(assignedUserId));

        public IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings() => 
            GetItems(() => IpcClient.GetChannel().GetGroupPolicyGlobalSettings());

        /// <summary>
        /// Runs group policy processing for the given session on the service side and returns its
        /// bool result.
        /// </summary>
        public bool ProcessUserGroupPolicies(uint sessionId)
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().ProcessUserGroupPolicies(sessionId);
            }
        }

        public IList<AssignedGroupPolicyObject> GetAssignedGroupPolicyObjects() => 
            GetItems(() => IpcClient.GetChannel().GetAssignedGroupPolicyObjects());

        public IList<string> GetGroupPolicyAssociatedGroups() => 
            GetItems(() => IpcClient.GetChannel().GetGroupPolicyAssociatedGroups());

        /// <summary>
        /// The only hand-written member with no return value; the result string is sent one way
        /// after the same lock and state check.
        /// </summary>
        public void SetGroupPolicyFilterResult(string result)
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                IpcClient.GetChannel().SetGroupPolicyFilterResult(result);
            }
        }

        public bool ProcessLogoffScript(uint sessionId)
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().ProcessLogoffScript(sessionId);
            }
        }

        /// <summary>
        /// Upgrade handling is done on the service side. This member and ClearUpgradeFlag just
        /// return the service's bool under the read lock.
        /// </summary>
        public bool ProcessUpgradeRequest()
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().ProcessUpgradeRequest();
            }
        }

        public bool ClearUpgradeFlag()
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().ClearUpgradeFlag();
            }
        }

        /// <summary>
        /// Fetches encrypted data items through GetItems; any decryption of a password goes through
        /// GetDecryptedPassword above.
        /// </summary>
        public IList<EncryptedDataItem> GetEncryptedData() => 
            GetItems(() => IpcClient.GetChannel().GetEncryptedData());

        /// <summary>
        /// The report and its upload schedule are sent together in one call, and the service's bool
        /// result is returned.
        /// </summary>
        public bool AddNewAgentReport(AgentReportData report, AgentReportUploadSchedule schedule)
        {
            using (IpcClientLock.GetReadLock())
            {
                CheckIpcClientState();
                return IpcClient.GetChannel().AddNewAgentReport(report, schedule);
            }
        }

        /// <summary>
        /// Event triggers and their associations are fetched by separate calls, so the two lists
        /// reflect the service's data at two different moments.
        /// </summary>
        public IList<EventTrigger> GetEventTriggers() => 
            GetItems(() => IpcClient.GetChannel().GetEventTriggers());

        public IList<EventTriggerAssociation> GetEventTriggerAssociations() => 
            GetItems(() => IpcClient.GetChannel().GetEventTriggerAssociations());
    }
}
