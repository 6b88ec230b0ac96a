/*
 * Contract for the agent's cached configuration data. Most list properties are paired with a
 * parameterless Refresh method of matching name. User-specific data comes through
 * GetVuemUserAssigned methods keyed by an assignedUserId string. Global catalogs come through
 * parameterless GetVuem List methods. Connection facts and directory lookups for domain type,
 * groups and associated identities sit alongside the data. AssignedExternalTaskList is the only
 * settable property; every other property is get-only.
 */
using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using System.Threading.Tasks;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;

namespace Dravenor.Common.Data.Agent
{
    public interface IVuemAgentDataRepository
    {
        void CloseDataRepositoryConnection();
        /// <summary>
        /// These connection facts are not cached lists, and none of them has a Refresh counterpart.
        /// </summary>
        VUEMSite Site { get; }
        ConnectivityState ConnectivityState { get; }
        bool IsCacheReady { get; }
        string BrokerSvcName { get; }

        /// <summary>
        /// The broker port is typed as a string, like the name above it, not as a number.
        /// </summary>
        string BrokerSvcPort { get; }

        BrokerChannelCredentialsType BrokerConnectionCredentialsType { get; }
        /// <summary>
        /// Looks up one encrypted value by name. RefreshSessionAgentEncryptedData is its paired
        /// refresh, and no list property exposes this data.
        /// </summary>
        string GetSessionAgentEncryptedData(string name);
        void RefreshSessionAgentEncryptedData();
        IList<VUEMAgentConfigurationSetting> AgentConfigurationSettings { get; }
        void RefreshAgentConfigurationSettings();
        IList<VUEMConfigurationSetting> ConfigurationSettings { get; }
        void RefreshConfigurationSettings();
        IList<VUEMEnvironmentalSetting> EnvironmentalSettings { get; }
        void RefreshEnvironmentalSettings();
        IList<VUEMSystemMonitoringSetting> SystemMonitoringSettings { get; }
        void RefreshSystemMonitoringSettings();
        IList<VUEMFilterCondition> FiltersConditionsList { get; }
        void RefreshFiltersConditionsList();
        IList<VUEMFilterRule> FiltersRulesList { get; }
        void RefreshFiltersRulesList();
        string GetNameFromItemsSidsDictionary(string sid);
        IList<VUEMItem> ItemsList { get; }
        void RefreshItemsList();
        IList<VUEMKioskSettings> KioskSettings { get; }
        void RefreshKioskSettings();
        IList<VUEMSystemUtilitiesSetting> SystemUtilitiesSettings { get; }
        void RefreshSystemUtilitiesSettings();
        IList<VUEMUSVConfigurationSetting> UsvConfigurationSettings { get; }
        void RefreshUsvConfigurationSettings();
        /// <summary>
        /// An action taking an overrideMode flag rather than a data getter; it returns nothing.
        /// </summary>
        void ProcessAppLockerRules(bool overrideMode);
        IList<WemAppLockerSetting> AppLockerSettings { get; }
        void RefreshAppLockerSettings();
        /// <summary>
        /// Each per-user getter below takes the same assignedUserId string. All return
        /// VUEMUserAssigned lists except the two action group getters, which return
        /// VUEMAssignedActionGroup types.
        /// </summary>
        IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string assignedUserId);
        IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string assignedUserId);
        IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string assignedUserId);
        IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string assignedUserId);
        IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string assignedUserId);
        IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string assignedUserId);
        IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string assignedUserId);
        IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string assignedUserId);
        IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string assignedUserId);
        IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string assignedUserId);
        IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string assignedUserId);
        IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string assignedUserId);
        IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(string assignedUserId);
        IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(string assignedUserId);
        /// <summary>
        /// Global getters take no parameter and each returns a list for one item kind. They match
        /// the per-user getters above kind for kind, apart from action groups.
        /// </summary>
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
        /// Each tuple pairs an assigned external task with a VUEMItem.
        /// </summary>
        IList<System.Tuple<VUEMUserAssignedExtTask, VUEMItem>> AssignedExternalTaskList { get; set; }

        /// <summary>
        /// Domain type comes back synchronously. The group lookup below returns a Task, so its
        /// string list must be awaited or waited on.
        /// </summary>
        DomainType RetrieveDomainType();
        Task<IList<string>> RetrieveUserDirectoryServiceGroups();
        (IList<string> sids, string machine) GetAssociatedIdentities();

        /// <summary>
        /// Group policy and event trigger data follow the same property and Refresh pairing.
        /// Per-user GPO assignments are again keyed by assignedUserId.
        /// </summary>
        IList<GroupPolicyGlobalSetting> GroupPolicyGlobalSettings { get; }
        void RefreshGroupPolicyGlobalSettings();
        IList<AssignedGroupPolicyObject> GetVuemUserAssignedGpoList(string assignedUserId);
        IList<EventTrigger> EventTriggers { get; }
        void RefreshEventTriggers();
        IList<EventTriggerAssociation> EventTriggerAssociations { get; }
        void RefreshEventTriggerAssociations();
    }
}
