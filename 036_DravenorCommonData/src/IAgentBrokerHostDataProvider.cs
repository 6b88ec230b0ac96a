/*
 * Declares the data contract a broker host offers to agents: lookups that return site, filter,
 * item, configuration, optimizer, persona and assignment data, calls that record agent, user,
 * monitoring, task, group policy and report data, and task-processing calls. Most of the write
 * calls are keyed by an agentHardwareId string. Every write reports its outcome only as a bool, or
 * as a list of bools for reports. Assignment lookups go by group name, AppLocker rules by user
 * name and group policy objects by user SID.
 */
using System;
using System.Collections.Generic;

using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Dravenor.Common.Data.Tasks;

using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.Report;

namespace Dravenor.Common.Data
{
    public interface IAgentBrokerHostDataProvider
    {
        VUEMSite GetVuemSite();

        /// <summary>
        /// This and GetVuemFiltersConditionsEx both take no argument and return VUEMFilterCondition
        /// lists, so callers choose between them by name, not by type; the same List/Ex pairing
        /// recurs for filter rules and items.
        /// </summary>
        IList<VUEMFilterCondition> GetVuemFiltersConditionsList();

        IList<VUEMFilterCondition> GetVuemFiltersConditionsEx();

        IList<VUEMFilterRule> GetVuemFiltersRulesList();

        IList<VUEMFilterRule> GetVuemFiltersRulesEx();

        IList<VUEMItem> GetVuemItemsList();

        IList<VUEMItem> GetVuemItemsEx();

        IList<VUEMConfigurationSetting> GetVuemConfigurationSettings();

        IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings();

        IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings();

        IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings();

        IList<VUEMKioskSettings> GetVuemKioskSettings();

        IList<VUEMStorefrontItem> GetVuemStorefrontSettings();

        IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings();

        IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings();

        IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings();
        
        IList<VUEMObrotroOptimizerConfiguration> GetVuemObrotroOptimizerConfigurationSettings();

        IList<VUEMObrotroOptimizerTemplateHash> GetVuemObrotroOptimizerTemplateHash();

        /// <summary>
        /// Both calls take the same idContent key and return a string, so the hash and the content
        /// of one template are fetched by separate calls.
        /// </summary>
        string GetVuemObrotroOptimizerTemplateHashById(long idContent);
        string GetVuemObrotroOptimizerTemplateContentById(long idContent);

        IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings();

        /// <summary>
        /// This and the other GetVuemUserAssigned...List calls each take a group name and return
        /// one kind of assignment; the unassigned counterparts further down take no argument.
        /// </summary>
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
        /// Takes no separate agentHardwareId, unlike the statistic and user record calls that
        /// follow.
        /// </summary>
        bool RecordOrUpdateAgentInformation(AgentInformation agentInformation);
        
        bool RecordOrUpdateAgentStatistic(AgentStatistic agentStatistic, string agentHardwareId);

        bool RecordOrUpdateUserInformation(UserInformation userInformation, string agentHardwareId);
       

        /// <summary>
        /// A query only; it goes by user name, not by SID or hardware id.
        /// </summary>
        bool IsUserRegistered(string userName);

        bool RecordOrUpdateUserStatistic(UserStatistic userStatistic, string agentHardwareId);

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

        // Broker task processing

        AppliedTask GetAppliedTask(String agentHardwareId);

        /// <summary>
        /// Returns a list of tasks for the agent, whereas GetAppliedTask and GetUpdatedTask each
        /// return a single AppliedTask.
        /// </summary>
        IList<AppliedTask> GetPendingAppliedTasks(String agentHardwareId);

        AppliedTask GetUpdatedTask(String agentHardwareId);

        /// <summary>
        /// Takes both an ApplyStatus and a TaskResult along with the task and the agent's hardware
        /// id, so one call carries both state and outcome.
        /// </summary>
        bool SetTaskStatus(string agentHardwareId, AppliedTask appliedTask, ApplyStatus applyStatus, TaskResult taskResult);

        /// <summary>
        /// The only Register call without an agentHardwareId; the entries passed in are all it
        /// receives.
        /// </summary>
        bool RegisterUserProcesses(IList<LocalProcessEntry> entries);

        bool RegisterSystemMonitoringData(string agentHardwareId, IList<LocalSystemMonitoringEntry> entries);

        bool RegisterActivityMonitoringData(string agentHardwareId, IList<LocalProcessMonitoringEntry> entries);

        bool RegisterUserExperienceMonitoringData(string agentHardwareId, IList<LocalUxMonitoringEntry> entries);

        bool RegisterResourceOptimizationData(string agentHardwareId, IList<LocalProcessOptimizationEntry> entries);

        IList<WemAppLockerRule> GetAppLockerRules(string userName);

        IList<WemAppLockerSetting> GetAppLockerSettings();

        /// <summary>
        /// The relay type lives in a namespace that no using directive imports, hence the fully
        /// qualified name.
        /// </summary>
        bool RecordOrUpdateAgentCallback(Obrotro.Wem.Common.Data.Shared.CallbackRelayPoint relay, String agentHardwareId);

        IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings();

        /// <summary>
        /// Group policy objects are looked up per user SID here, while the global settings above
        /// take no argument.
        /// </summary>
        IList<AssignedGroupPolicyObject> GetGroupPolicyObjects(string userSid);

        bool ReportGroupPolicyResult(string agentHardwareId, GroupPolicyReport report);

        IList<GlobalParameter> GetGlobalParameters();

        /// <summary>
        /// Takes only the key string, with no agentHardwareId beside it.
        /// </summary>
        bool SetAgentPublicKey(String agentPublicKey);

        /// <summary>
        /// Takes an AgentDataScope argument; the agent-side GetEncryptedData in IAgentDataProvider
        /// takes none.
        /// </summary>
        IList<EncryptedDataItem> GetEncryptedData(AgentDataScope scope);

        /// <summary>
        /// Takes the caller's starting version as a string plus an isManual flag.
        /// </summary>
        AgentUpgradeInformation GetAgentUpgradeInformation(String initialVersion, bool isManual);

        IList<WemPrivilegeMgmtSetting> GetElevationSettings();

        IList<WemPrivilegeMgmtRule> GetElevationRules();

        IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings();

        IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules();

        /// <summary>
        /// Accepts many reports in one call and answers with a list of bools rather than a single
        /// bool.
        /// </summary>
        IList<bool> RecordOrUpdateAgentReports(IList<AgentReportData> reports, string agentHardwareId);

        IList<EventTrigger> GetEventTriggers();

        IList<EventTriggerAssociation> GetEventTriggerAssociations();

        ExecutableTask GetExecutableTaskDefinitionById(long id);

        /// <summary>
        /// Returns settings and tasks together in one Tuple: Item1 holds the ExecutableTaskSetting
        /// list and Item2 the ExecutableTask list.
        /// </summary>
        Tuple<IList<ExecutableTaskSetting>, IList<ExecutableTask>> GetExecutableTaskSettings();

    }
}
