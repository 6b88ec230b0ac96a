// Stands in for the broker's agent service (the infrastructure server that manages the agents, not
// part of this source): serves IAgentContract over net.tcp with no security, answering each
// operation the agent host calls from a JSON file that maps operation names to the values to
// return. An operation missing from the file answers an empty list or the default value; the
// operations the host never calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Contracts;
using Dravenor.Common.Data.Tasks;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Dravenor.Vuem.Common.Libraries.Report;
using Newtonsoft.Json.Linq;
using Obrotro.Wem.Common.Data.Shared;

namespace Dravenor.Broker.StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class BrokerService : IAgentContract
    {
        private readonly JObject _data;

        public BrokerService(string dataFile)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile));
        }

        /// <summary>
        /// Opens the service on net.tcp://localhost:port/ at the path the agent's client addresses.
        /// </summary>
        public static ServiceHost Open(string dataFile, int port)
        {
            var host = new ServiceHost(new BrokerService(dataFile));
            host.AddServiceEndpoint(typeof(IAgentContract), new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue },
                $"net.tcp://localhost:{port}/{Dravenor.Common.Data.Agent.AgentBrokerServiceConstants.AgentBrokerServiceEncodingKey}");
            host.Open();
            return host;
        }

        private List<T> Items<T>([CallerMemberName] string operation = null) =>
            _data[operation]?.ToObject<List<T>>() ?? new List<T>();

        private T Item<T>([CallerMemberName] string operation = null) =>
            _data[operation] == null ? default(T) : _data[operation].ToObject<T>();

        public IList<VUEMSite> GetVuemSitesList() => throw new NotSupportedException();
        public VUEMSite GetVuemSite() => Item<VUEMSite>();
        public bool SetAgentPublicKey(string agentPublicKey) => Item<bool>();
        public Tuple<string, string> GetEncryptedData(AgentDataScope scope) => Item<Tuple<string, string>>();
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsList(long siteId) => throw new NotSupportedException();
        public IList<VUEMFilterRule> GetVuemFiltersRulesList(long siteId) => throw new NotSupportedException();
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsList() => Items<VUEMFilterCondition>();
        public IList<VUEMFilterCondition> GetVuemFiltersConditionsEx() => Items<VUEMFilterCondition>();
        public IList<VUEMFilterRule> GetVuemFiltersRulesList() => Items<VUEMFilterRule>();
        public IList<VUEMFilterRule> GetVuemFiltersRulesEx() => Items<VUEMFilterRule>();
        public IList<VUEMItem> GetVuemItemsList(long siteId) => throw new NotSupportedException();
        public IList<VUEMItem> GetVuemItemsList() => Items<VUEMItem>();
        public IList<VUEMItem> GetVuemItemsEx() => throw new NotSupportedException();
        public IList<VUEMConfigurationSetting> GetVuemConfigurationSettings(long siteId) => throw new NotSupportedException();
        public IList<VUEMConfigurationSetting> GetVuemConfigurationSettings() => Items<VUEMConfigurationSetting>();
        public IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings(long siteId) => throw new NotSupportedException();
        public IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings() => Items<VUEMAgentConfigurationSetting>();
        public IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings(long siteId) => throw new NotSupportedException();
        public IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings() => Items<VUEMSystemUtilitiesSetting>();
        public IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings(long siteId) => throw new NotSupportedException();
        public IList<VUEMKioskSettings> GetVuemKioskSettings(long siteId) => throw new NotSupportedException();
        public IList<VUEMStorefrontItem> GetVuemStorefrontSettings() => Items<VUEMStorefrontItem>();
        public IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings() => Items<VUEMEnvironmentalSetting>();
        public IList<VUEMKioskSettings> GetVuemKioskSettings() => Items<VUEMKioskSettings>();
        public IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings(long siteId) => throw new NotSupportedException();
        public IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings() => Items<VUEMSystemMonitoringSetting>();
        public IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings(long siteId) => throw new NotSupportedException();
        public IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings() => Items<VUEMUSVConfigurationSetting>();
        public IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings(long siteId) => throw new NotSupportedException();
        public IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings() => Items<VUEMUPMConfigurationSetting>();
        public IList<VUEMObrotroOptimizerConfiguration> GetVuemObrotroOptimizerConfigurationSettings() => Items<VUEMObrotroOptimizerConfiguration>();
        public IList<VUEMObrotroOptimizerTemplateHash> GetVuemObrotroOptimizerTemplateHash() => Items<VUEMObrotroOptimizerTemplateHash>();
        public string GetVuemObrotroOptimizerTemplateHashById(long idContent) => throw new NotSupportedException();
        public string GetVuemObrotroOptimizerTemplateContentById(long idContent) => Item<string>();
        public IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings(long siteId) => throw new NotSupportedException();
        public IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings() => Items<VUEMPersonaConfigurationSetting>();
        public IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string groupName, long siteId) => throw new NotSupportedException();
        public IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string groupName) => Items<VUEMUserAssignedApplication>();
        public IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string groupName) => Items<VUEMUserAssignedEnvVariable>();
        public IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string groupName) => Items<VUEMUserAssignedExtTask>();
        public IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string groupName) => Items<VUEMUserAssignedFileAssoc>();
        public IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string groupName) => Items<VUEMUserAssignedFileSystemOp>();
        public IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string groupName) => Items<VUEMUserAssignedIniFileOp>();
        public IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string groupName) => Items<VUEMUserAssignedNetDrive>();
        public IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string groupName) => Items<VUEMUserAssignedPort>();
        public IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string groupName) => Items<VUEMUserAssignedPrinter>();
        public IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string groupName) => Items<VUEMUserAssignedRegValue>();
        public IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string groupName) => Items<VUEMUserAssignedUserDSN>();
        public IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string groupName) => Items<VUEMUserAssignedVirtualDrive>();
        [Obsolete] public bool UpdateVuemUserInformations(VUEMUserInformations myUserInformationsItem) => throw new NotSupportedException();
        public bool RecordOrUpdateAgentInformation(AgentInformation agentInformation) => Item<bool>();
        public bool RecordOrUpdateAgentStatistic(AgentStatistic agentStatistic, string agentHardwareId) => Item<bool>();
        public bool RecordOrUpdateUserInformation(UserInformation userInformation, string agentHardwareId) => Item<bool>();
        public bool IsUserRegistered(string userName) => Item<bool>();
        public bool RecordOrUpdateAgentLogs(List<VUEMAgentLogItem> agentLogs) => Item<bool>();
        public bool RecordOrUpdateUserStatistic(UserStatistic userStatistic, string agentHardwareId) => Item<bool>();
        public IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(string groupName) => Items<VUEMAssignedActionGroup>();
        public IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(string groupName) => Items<VUEMAssignedActionGroupProperty>();
        public IList<VUEMApplication> GetVuemAppsList() => Items<VUEMApplication>();
        public IList<VUEMEnvVariable> GetVuemEnvVariablesList() => Items<VUEMEnvVariable>();
        public IList<VUEMExtTask> GetVuemExtTasksList() => Items<VUEMExtTask>();
        public IList<VUEMFileAssoc> GetVuemFileAssocsList() => Items<VUEMFileAssoc>();
        public IList<VUEMFileSystemOp> GetVuemFileSystemOpsList() => Items<VUEMFileSystemOp>();
        public IList<VUEMIniFileOp> GetVuemIniFilesOpsList() => Items<VUEMIniFileOp>();
        public IList<VUEMNetDrive> GetVuemNetDrivesList() => Items<VUEMNetDrive>();
        public IList<VUEMPort> GetVuemPortsList() => Items<VUEMPort>();
        public IList<VUEMPrinter> GetVuemPrintersList() => Items<VUEMPrinter>();
        public IList<VUEMRegValue> GetVuemRegValuesList() => Items<VUEMRegValue>();
        public IList<VUEMUserDSN> GetVuemUserDsNsList() => Items<VUEMUserDSN>();
        public IList<VUEMVirtualDrive> GetVuemVirtualDrivesList() => Items<VUEMVirtualDrive>();
        public AppliedTask GetAppliedTask(string agentHardwareId, long siteId) => throw new NotSupportedException();
        public AppliedTask GetUpdatedTask(string agentHardwareId, long siteId) => throw new NotSupportedException();
        public AppliedTask GetAppliedTask(string agentHardwareId) => throw new NotSupportedException();
        public IList<AppliedTask> GetPendingAppliedTasks(string agentHardwareId) => throw new NotSupportedException();
        public AppliedTask GetUpdatedTask(string agentHardwareId) => throw new NotSupportedException();
        public bool SetTaskStatus(string agentHardwareId, AppliedTask appliedTask, ApplyStatus applyStatus, TaskResult taskResult) => throw new NotSupportedException();
        public bool RegisterUserProcesses(IList<LocalProcessEntry> entries) => Item<bool>();
        public bool RegisterSystemMonitoringData(string agentHardwareId, IList<LocalSystemMonitoringEntry> entries) => Item<bool>();
        public bool RegisterActivityMonitoringData(string agentHardwareId, IList<LocalProcessMonitoringEntry> entries) => Item<bool>();
        public bool RegisterUserExperienceMonitoringData(string agentHardwareId, IList<LocalUxMonitoringEntry> entries) => Item<bool>();
        public bool RegisterResourceOptimizationData(string agentHardwareId, IList<LocalProcessOptimizationEntry> entries) => Item<bool>();
        public IList<WemAppLockerSetting> GetAppLockerSettings() => Items<WemAppLockerSetting>();
        public IList<WemAppLockerRule> GetAppLockerRules(string userName) => Items<WemAppLockerRule>();
        public IList<WemPrivilegeMgmtSetting> GetPrivilegeMgmtSettings() => Items<WemPrivilegeMgmtSetting>();
        public IList<Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule> GetPrivilegeMgmtRules() => Items<Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule>();
        public IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings() => Items<ProcessHierarchyControlSetting>();
        public IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules() => Items<ProcessHierarchyControlRule>();
        public bool RecordOrUpdateAgentCallback(CallbackRelayPoint relay, string agentHardwareId) => Item<bool>();
        public IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings() => Items<GroupPolicyGlobalSetting>();
        public IList<AssignedGroupPolicyObject> GetGroupPolicyObjects(string userSid) => Items<AssignedGroupPolicyObject>();
        public bool ReportGroupPolicyResult(string agentHardwareId, GroupPolicyReport report) => Item<bool>();
        public IList<GlobalParameter> GetGlobalParameters() => Items<GlobalParameter>();
        public AgentUpgradeInformation GetAgentUpgradeInformation(string initialVersion, bool isManual) => Item<AgentUpgradeInformation>();
        public IList<bool> RecordOrUpdateAgentReports(IList<AgentReportData> reports, string agentHardwareId) => Items<bool>();
        public IList<EventTrigger> GetEventTriggers() => Items<EventTrigger>();
        public IList<EventTriggerAssociation> GetEventTriggerAssociations() => Items<EventTriggerAssociation>();
        public ExecutableTask GetExecutableTaskDefinitionById(long id) => Item<ExecutableTask>();
        public Tuple<IList<ExecutableTaskSetting>, IList<ExecutableTask>> GetExecutableTaskSettings() => Item<Tuple<IList<ExecutableTaskSetting>, IList<ExecutableTask>>>();
        public UniversalClaimItem GetUniversalClaimItem(string oid, string directoryContext) => Item<UniversalClaimItem>();
    }
}
