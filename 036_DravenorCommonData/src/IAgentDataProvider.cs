/*
 * Declares the agent-side data contract: facts about the broker connection (connectivity state,
 * cache readiness, service name, port, credentials type), the same family of configuration and
 * assignment lookups as the broker host contract, and calls that process registry values,
 * AppLocker policy, group policies, logoff scripts and reports. Several calls take a session id as
 * UInt32 or uint, and the elevation and process hierarchy rule lookups add a SID. Where a name
 * matches IAgentBrokerHostDataProvider, the agent version often drops the agentHardwareId or scope
 * argument.
 */
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;

using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.Report;

namespace Dravenor.Common.Data
{
    public interface IAgentDataProvider
    {
        ConnectivityState BrokerConnectivityState();

        bool IsCacheReady();

        String BrokerSvcName();

        /// <summary>
        /// The port is returned as a String, not as a number.
        /// </summary>
        String BrokerSvcPort();

        BrokerChannelCredentialsType BrokerConnectionCredentialsType();

        VUEMSite GetVuemSite();

        IList<VUEMFilterCondition> GetVuemFiltersConditionsList();

        IList<VUEMFilterRule> GetVuemFiltersRulesList();

        IList<VUEMItem> GetVuemItemsList();

        IList<VUEMConfigurationSetting> GetVuemConfigurationSettings();

        IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings();

        IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings();

        IList<WemAppLockerSetting> GetAppLockerSettings();

        IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings();

        IList<VUEMKioskSettings> GetVuemKioskSettings();

        IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings();

        IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings();

        IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(String groupName);

        IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(String groupName);

        IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(String groupName);

        IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(String groupName);

        IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(String groupName);

        IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(String groupName);

        IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(String groupName);

        IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(String groupName);

        IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(String groupName);

        IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(String groupName);

        IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(String groupName);

        IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(String groupName);

        /// <summary>
        /// Takes no agentHardwareId, unlike the broker host version of this call.
        /// </summary>
        bool RecordOrUpdateUserStatistic(UserStatistic userStatistic);

        IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(String groupName);

        IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(String groupName);

        IList<VUEMApplication> GetVuemAppsList();

        IList<VUEMEnvVariable> GetVuemEnvVariablesList();

        IList<VUEMExtTask> GetVuemExtTasksList();

        IList<VUEMFileAssoc> GetVuemFileAssocsList();

        IList<VUEMFileSystemOp> GetVuemFileSystemOpsList();

        IList<VUEMIniFileOp> GetVuemIniFilesOpsList();

        IList<VUEMNetDrive> GetVuemNetDrivesList();

        IList<VUEMPort> GetVuemPortsList();

        IList<VUEMPrinter> GetVuemPrintersList();

        IList<VUEMRegValue> GetVuemRegValuesList();

        IList<VUEMUserDSN> GetVuemUserDsNsList();

        IList<VUEMVirtualDrive> GetVuemVirtualDrivesList();

        /// <summary>
        /// Takes a single LocalUxMonitoringEntry, where the broker host's register call takes a
        /// list plus an agentHardwareId.
        /// </summary>
        bool RegisterUserExperienceMonitoringData(LocalUxMonitoringEntry entry);

        String GetDecryptedPassword(String encryptedPwd);

        /// <summary>
        /// Takes the assigned registry value, the id of the assigned user and a
        /// PrivilegedRegistryAction, and reports success only as a bool.
        /// </summary>
        bool ProcessPolicyRegistryValue(VUEMUserAssignedRegValue setting, String assignedUserId, PrivilegedRegistryAction action);

        bool ProcessTransformerPolicyRegistryValue(TransformerPolicyAction policyAction);

        /// <summary>
        /// The override flag is the only input; no rules or settings are passed in.
        /// </summary>
        bool ProcessAppLockerPolicy(bool overrideModeOn);

        /// <summary>
        /// The only asynchronous member here: callers await the Task to get the list of group
        /// names.
        /// </summary>
        Task<IList<String>> RetrieveUserDirectoryServiceGroups();

        DomainType RetrieveDomainType();

        (IList<String>, String) GetAssociatedIdentities();

        IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings();

        /// <summary>
        /// Takes a session id, as ProcessLogoffScript does below.
        /// </summary>
        bool ProcessUserGroupPolicies(UInt32 sessionId);

        IList<AssignedGroupPolicyObject> GetAssignedGroupPolicyObjects();

        IList<String> GetGroupPolicyAssociatedGroups();

        /// <summary>
        /// Returns void, so the caller gets no signal back from storing the result.
        /// </summary>
        void SetGroupPolicyFilterResult(string result);

        IList<AssignedGroupPolicyObject> GetVuemUserAssignedGpoList(String assignedUserId);

        /// <summary>
        /// Unlike the broker host's parameterless GetElevationRules, this takes a session id and a
        /// SID.
        /// </summary>
        IList<WemPrivilegeMgmtRule> GetElevationRules(uint sessionId, string sid);

        IList<WemPrivilegeMgmtSetting> GetElevationSettings();

        /// <summary>
        /// Takes a concrete List of VUEMAgentLogItem and returns nothing.
        /// </summary>
        void CreateElevationLog(List<VUEMAgentLogItem> logs);

        IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules(uint sessionId, string sid);

        IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings();

        bool ProcessLogoffScript(UInt32 sessionId);

        IList<EncryptedDataItem> GetEncryptedData();

        /// <summary>
        /// Takes an upload schedule together with the report data.
        /// </summary>
        bool AddNewAgentReport(AgentReportData data, AgentReportUploadSchedule schedule);

        IList<EventTrigger> GetEventTriggers();

        IList<EventTriggerAssociation> GetEventTriggerAssociations();
    }
}
