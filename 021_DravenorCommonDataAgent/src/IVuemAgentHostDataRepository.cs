/*
 * Contract for host-side cached configuration data. It mostly pairs get-only list properties with
 * parameterless Refresh methods but has no per-user getters. It adds UPM, Obrotro optimizer,
 * persona, AppLocker rule, global parameter, privilege, process hierarchy control and executable
 * task data. Some Refresh methods cover two sets of data at once.
 */
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using System.Collections.Generic;

namespace Dravenor.Common.Data.Agent
{
    public interface IVuemAgentHostDataRepository
    {
        void CloseDataRepositoryConnection();
        IList<VUEMAgentConfigurationSetting> AgentConfigurationSettings { get; }
        void RefreshAgentConfigurationSettings();
        IList<VUEMConfigurationSetting> ConfigurationSettings { get; }
        void RefreshConfigurationSettings();
        IList<VUEMEnvironmentalSetting> EnvironmentalSettings { get; }
        void RefreshEnvironmentalSettings();
        IList<VUEMSystemMonitoringSetting> SystemMonitoringSettings { get; }
        void RefreshSystemMonitoringSettings();
        IList<VUEMKioskSettings> KioskSettings { get; }
        void RefreshKioskSettings();
        IList<VUEMSystemUtilitiesSetting> SystemUtilitiesSettings { get; }
        void RefreshSystemUtilitiesSettings();
        IList<VUEMUPMConfigurationSetting> UpmConfigurationSettings { get; }
        void RefreshUpmConfigurationSettings();
        /// <summary>
        /// Returns UPM credential entries drawn from encrypted data, with no property or Refresh of
        /// its own.
        /// </summary>
        IList<UPMCredentialEntry> GetAllUpmCredentialsFromEncryptedData();

        IList<VUEMObrotroOptimizerConfiguration> ObrotroOptimizerConfigurationSettings { get; }
        void RefreshObrotroOptimizerConfigurationSettings();
        IList<VUEMObrotroOptimizerTemplateHash> ObrotroOptimizerTemplateHash { get; }
        void RefreshObrotroOptimizerTemplateHash();

        IList<VUEMPersonaConfigurationSetting> PersonaConfigurationSettings { get; }
        void RefreshPersonaConfigurationSettings();

        IList<VUEMUSVConfigurationSetting> UsvConfigurationSettings { get; }
        void RefreshUsvConfigurationSettings();
        IList<WemAppLockerRule> AppLockerRules { get; }
        /// <summary>
        /// The only Refresh in this interface that takes an argument, a SID string.
        /// </summary>
        void RefreshAppLockerRules(string sid);
        IList<GroupPolicyGlobalSetting> GroupPolicyGlobalSettings { get; }
        void RefreshGroupPolicyGlobalSettings();
        IList<GlobalParameter> GlobalParameters { get; }
        void RefreshGlobalParameters();
        /// <summary>
        /// Same name-keyed lookup and paired Refresh as the session encrypted data in the agent
        /// repository, but for host data.
        /// </summary>
        string GetAgentHostEncryptedData(string name);
        void RefreshAgentHostEncryptedData();
        /// <summary>
        /// Settings come from this property, but rules come from GetElevationRules, and
        /// RefreshPrivilegeData is the one Refresh for both. The process hierarchy control members
        /// below follow the same shape.
        /// </summary>
        IList<WemPrivilegeMgmtSetting> PrivilegeSettings { get; }
        IList<WemPrivilegeMgmtRule> GetElevationRules();
        void RefreshPrivilegeData();
        IList<ProcessHierarchyControlSetting> ProcessHierarchyControlSettings { get; }
        IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules();
        void RefreshProcessHierarchyControlData();
        /// <summary>
        /// Definitions and settings are two lists sharing one Refresh method.
        /// </summary>
        IList<ExecutableTask> ExecutableTaskDefinition { get; }
        IList<ExecutableTaskSetting> ExecutableTaskSetting { get; }
        void RefreshExecutableTaskSettingsAndDefinitions();

        IList<EventTrigger> EventTriggers { get; }
        void RefreshEventTriggers();
        IList<EventTriggerAssociation> EventTriggerAssociations { get; }
        void RefreshEventTriggerAssociations();
    }
}
