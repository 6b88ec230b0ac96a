/*
 * Defines the WCF service contract that agents use to pull their site's configuration, filters,
 * actions, tasks and rule sets from the server, and to push back agent and user information,
 * statistics, logs, monitoring data, task status and reports. SessionMode.Required means only a
 * session-capable binding can host or call it, and calls made through one client channel belong to
 * one session. No operation sets IsInitiating or IsTerminating, so any call may open the session
 * and none closes it; the contract itself enforces no call order. Many reads come in pairs: an
 * overload that takes a site ID and fails to compile, kept on the wire under its method name, and
 * a newer overload without it under a renamed wire name.
 */
using Obrotro.Wem.Common.Data.Shared;
using Dravenor.Common.Data.Faults;
using Dravenor.Common.Data.Tasks;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Dravenor.Vuem.Common.Libraries.Report;
using System;
using System.Collections.Generic;
using System.ServiceModel;


namespace Dravenor.Common.Data.Contracts
{
    /// <summary>
    /// Agent => Database (Task, Registration, Statistics, Monitoring)
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    [StandardFaults]
    public interface IAgentContract
    {        
        /// <summary>
        /// Unlike the site-scoped reads that follow, this call takes no site and declares no
        /// AgentSiteBindingFault, so a client gets no typed site-binding fault from it.
        /// </summary>
        [OperationContract]
        IList<VUEMSite> GetVuemSitesList();

        /// <summary>
        /// A FaultContract lets the service throw FaultException&lt;AgentSiteBindingFault&gt; and
        /// lets the client catch it typed; if the attribute were removed, such a fault would reach
        /// the client only as an untyped FaultException.
        /// </summary>
        [FaultContract(typeof(AgentSiteBindingFault))]
        [OperationContract]
        VUEMSite GetVuemSite();

        /// <summary>
        /// The result is a bool, so the caller learns only success or failure; the contract does
        /// not require this call before GetEncryptedData or any other operation.
        /// </summary>
        [FaultContract(typeof(AgentSiteBindingFault))]
        [OperationContract]
        bool SetAgentPublicKey(string agentPublicKey);

        /// <summary>
        /// The pair travels as a serialized Tuple, so client and service must agree on what Item1
        /// and Item2 hold; swapping them breaks every deployed caller without a compile error.
        /// </summary>
        [FaultContract(typeof(AgentSiteBindingFault))]
        [OperationContract]
        Tuple<string, string> GetEncryptedData(AgentDataScope scope);

        /// <summary>
        /// Obsolete with error set to true turns any C# call to this overload into a compile error,
        /// but OperationContract keeps it in the contract under its default wire name, the method
        /// name. Older clients can still invoke it and the service must still implement it, so
        /// deleting it would break those callers.
        /// </summary>
        [Obsolete("== Drop for wem-113 == Please use new method GetVuemFiltersConditionsList() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMFilterCondition> GetVuemFiltersConditionsList(long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemFiltersRulesList() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMFilterRule> GetVuemFiltersRulesList(long siteId);


        /// <summary>
        /// WCF rejects two operations with the same wire name, so this overload needs an explicit
        /// Name; without it the contract clashes with the site-ID overload above and fails to load.
        /// The string is the operation's wire identity, so changing it breaks clients already built
        /// against it.
        /// </summary>
        [OperationContract(Name = "GetVuemFiltersConditionsList_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFilterCondition> GetVuemFiltersConditionsList();

        /// <summary>
        /// The Ex operations have distinct method names, so they need no Name override and do not
        /// overload the List operations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFilterCondition> GetVuemFiltersConditionsEx();

        /// <summary>
        /// Same pairing as the filter conditions: the wire name GetVuemFiltersRulesList reaches the
        /// obsolete site-ID overload, and GetVuemFiltersRulesList_NoArgs reaches this one.
        /// </summary>
        [OperationContract(Name = "GetVuemFiltersRulesList_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFilterRule> GetVuemFiltersRulesList();

        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFilterRule> GetVuemFiltersRulesEx();

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemItemsList() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMItem> GetVuemItemsList(long siteId);

        /// <summary>
        /// For example, a message for GetVuemItemsList_NoArgs is dispatched to this parameterless
        /// overload, while one for GetVuemItemsList still reaches the compile-blocked overload that
        /// takes a site ID.
        /// </summary>
        [OperationContract(Name = "GetVuemItemsList_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMItem> GetVuemItemsList();

        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMItem> GetVuemItemsEx();

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemConfigurationSettings() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMConfigurationSetting> GetVuemConfigurationSettings(long siteId);

        [OperationContract(Name = "GetVuemConfigurationSettings_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMConfigurationSetting> GetVuemConfigurationSettings();

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemAgentConfigurationSettings() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings(long siteId);

        [OperationContract(Name = "GetVuemAgentConfigurationSettings_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings();

        /// <summary>
        /// Its Obsolete message differs in wording, but the error flag is still true, so it blocks
        /// compilation the same way as the others.
        /// </summary>
        [Obsolete("Please use new method GetVuemSystemUtilitiesSettings() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings(long siteId);

        [OperationContract(Name = "GetVuemSystemUtilitiesSettings_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings();

        /// <summary>
        /// The environmental and kiosk overloads with a site ID are declared here, apart from their
        /// newer forms below; member order in the interface has no effect on dispatch.
        /// </summary>
        [Obsolete("== Drop for wem-113 == Please use new method GetVuemEnvironmentalSettings() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings(long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemKioskSettings() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMKioskSettings> GetVuemKioskSettings(long siteId);

        /// <summary>
        /// This read has no obsolete counterpart and, like GetVuemSitesList, declares no
        /// AgentSiteBindingFault.
        /// </summary>
        [OperationContract]
        IList<VUEMStorefrontItem> GetVuemStorefrontSettings();

        [OperationContract(Name = "GetVuemEnvironmentalSettings_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings();

        [OperationContract(Name = "GetVuemKioskSettings_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMKioskSettings> GetVuemKioskSettings();

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemSystemMonitoringSettings() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings(long siteId);

        [OperationContract(Name = "GetVuemSystemMonitoringSettings_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings();

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUsvConfigurationSettings() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings(long siteId);

        [OperationContract(Name = "GetVuemUsvConfigurationSettings_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings();
        

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUpmConfigurationSettings() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings(long siteId);

        [OperationContract(Name = "GetVuemUpmConfigurationSettings_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings();

        /// <summary>
        /// The optimizer operations keep their default method names because none of them is
        /// overloaded.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMObrotroOptimizerConfiguration> GetVuemObrotroOptimizerConfigurationSettings();

        /// <summary>
        /// This returns a list of template hashes; the two operations below each return a single
        /// string for one idContent.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMObrotroOptimizerTemplateHash> GetVuemObrotroOptimizerTemplateHash();

        /// <summary>
        /// This and GetVuemOptimizerTemplateContentById below take the same idContent key and
        /// differ only in the string they return.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        string GetVuemObrotroOptimizerTemplateHashById(long idContent);

        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        string GetVuemObrotroOptimizerTemplateContentById(long idContent);

        /// <summary>
        /// Persona settings follow the same pattern: an obsolete overload with a site ID, then a
        /// parameterless overload under a _NoArgs name.
        /// </summary>
        [Obsolete("== Drop for wem-113 == Please use new method GetVuemPersonaConfigurationSettings() that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings(long siteId);

        [OperationContract(Name = "GetVuemPersonaConfigurationSettings_NoArgs")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings();

        /// <summary>
        /// These obsolete user-assigned overloads take both a group name and a site ID and are kept
        /// under their default method names so that older callers still bind.
        /// </summary>
        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedAppsList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedEnvVariablesList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedExtTasksList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedFileAssocsList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedFileSystemOpsList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedIniFilesOpsList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedNetDrivesList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedPortsList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedPrintersList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedRegValuesList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedUserDsnsList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string groupName, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetVuemUserAssignedVirtualDrivesList(string groupName) that doesn't need site ID", true)]
        [OperationContract]
        IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string groupName, long siteId);

        /// <summary>
        /// The suffix here is _NoSiteArg rather than _NoArgs because the group name remains; only
        /// the site ID is gone. It separates the wire name from the obsolete two-argument overload.
        /// </summary>
        [OperationContract(Name = "GetVuemUserAssignedAppsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedEnvVariablesList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedExtTasksList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedFileAssocsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedFileSystemOpsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedIniFilesOpsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedNetDrivesList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedPortsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedPrintersList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedRegValuesList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedUserDsnsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedVirtualDrivesList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string groupName);

        /// <summary>
        /// This is the only obsolete operation with no replacement named in its message; it still
        /// has to be implemented because it remains an operation.
        /// </summary>
        [Obsolete("== Drop for wem-113 == Don't use it!!", true)]
        [OperationContract]
        bool UpdateVuemUserInformations(VUEMUserInformations myUserInformationsItem);

        /// <summary>
        /// The record and update operations report their outcome as a bool and declare no
        /// AgentSiteBindingFault, so callers get no typed site-binding fault from them.
        /// </summary>
        [OperationContract]
        bool RecordOrUpdateAgentInformation(AgentInformation agentInformation);

        /// <summary>
        /// The hardware ID is passed with each write here rather than taken from the session, so
        /// the caller must send it every time.
        /// </summary>
        [OperationContract]
        bool RecordOrUpdateAgentStatistic(AgentStatistic agentStatistic, string agentHardwareId);

        [OperationContract]
        bool RecordOrUpdateUserInformation(UserInformation userInformation, string agentHardwareId);

        /// <summary>
        /// This check takes only a user name; no hardware ID or site is passed.
        /// </summary>
        [OperationContract]
        bool IsUserRegistered(string userName);

        /// <summary>
        /// Unlike the other list parameters, this one is a concrete List&lt;T&gt;; changing the
        /// declared type changes the contract signature that clients compile against.
        /// </summary>
        [OperationContract]
        bool RecordOrUpdateAgentLogs(List<VUEMAgentLogItem> agentLogs);

        [OperationContract]
        bool RecordOrUpdateUserStatistic(UserStatistic userStatistic, string agentHardwareId);

        /// <summary>
        /// Action groups and their properties are fetched in two separate calls for the same group
        /// name, so a caller that needs both must make two round trips.
        /// </summary>
        [OperationContract(Name = "GetVuemUserAssignedActionGroupsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(string groupName);

        [OperationContract(Name = "GetVuemUserAssignedActionGroupsPropertiesList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(string groupName);

        /// <summary>
        /// This read does not overload anything in the contract, yet its wire name differs from the
        /// method name. Callers bind to GetVuemAppsList_NoSiteArg, so renaming either the method or
        /// the Name string changes what clients must call.
        /// </summary>
        [OperationContract(Name = "GetVuemAppsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMApplication> GetVuemAppsList();

        [OperationContract(Name = "GetVuemEnvVariablesList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMEnvVariable> GetVuemEnvVariablesList();

        [OperationContract(Name = "GetVuemExtTasksList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMExtTask> GetVuemExtTasksList();

        [OperationContract(Name = "GetVuemFileAssocsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFileAssoc> GetVuemFileAssocsList();

        [OperationContract(Name = "GetVuemFileSystemOpsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFileSystemOp> GetVuemFileSystemOpsList();

        [OperationContract(Name = "GetVuemIniFilesOpsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMIniFileOp> GetVuemIniFilesOpsList();

        [OperationContract(Name = "GetVuemNetDrivesList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMNetDrive> GetVuemNetDrivesList();

        [OperationContract(Name = "GetVuemPortsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMPort> GetVuemPortsList();

        [OperationContract(Name = "GetVuemPrintersList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMPrinter> GetVuemPrintersList();

        [OperationContract(Name = "GetVuemRegValuesList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMRegValue> GetVuemRegValuesList();

        /// <summary>
        /// The wire name keeps the casing DsNs exactly, and callers must match it.
        /// </summary>
        [OperationContract(Name = "GetVuemUserDsNsList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserDSN> GetVuemUserDsNsList();

        [OperationContract(Name = "GetVuemVirtualDrivesList_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMVirtualDrive> GetVuemVirtualDrivesList();

        #region Task
        /// <summary>
        /// The task operations with a site ID are compile-blocked like the others but stay callable
        /// on the wire under their method names.
        /// </summary>
        [Obsolete("== Drop for wem-113 == Please use new method GetAppliedTask(string agentHardwareId) that doesn't need site ID", true)]
        [OperationContract]
        AppliedTask GetAppliedTask(string agentHardwareId, long siteId);

        [Obsolete("== Drop for wem-113 == Please use new method GetUpdatedTask(string agentHardwareId) that doesn't need site ID", true)]
        [OperationContract]
        AppliedTask GetUpdatedTask(string agentHardwareId, long siteId);

        /// <summary>
        /// The _NoSiteArg name separates this overload from the obsolete two-argument
        /// GetAppliedTask above.
        /// </summary>
        [OperationContract(Name = "GetAppliedTask_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        AppliedTask GetAppliedTask(string agentHardwareId);

        /// <summary>
        /// Unlike GetAppliedTask, which returns one AppliedTask, this returns a list for the same
        /// hardware ID and has no overload, so it keeps its method name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<AppliedTask> GetPendingAppliedTasks(string agentHardwareId);

        [OperationContract(Name = "GetUpdatedTask_NoSiteArg")]
        [FaultContract(typeof(AgentSiteBindingFault))]
        AppliedTask GetUpdatedTask(string agentHardwareId);

        /// <summary>
        /// The caller sends the AppliedTask back together with its ApplyStatus and TaskResult; the
        /// bool gives only success or failure, and no typed fault is declared.
        /// </summary>
        [OperationContract]
        bool SetTaskStatus(string agentHardwareId, AppliedTask appliedTask, ApplyStatus applyStatus, TaskResult taskResult);
        #endregion

        #region Agent monitoring/ux/optimization

        /// <summary>
        /// Unlike the monitoring writes below, this one takes no hardware ID, only the entries.
        /// </summary>
        [OperationContract]
        bool RegisterUserProcesses(IList<LocalProcessEntry> entries);

        /// <summary>
        /// Each monitoring write takes the agent's hardware ID plus a list of local entries of a
        /// kind-specific type and reports the outcome as a bool.
        /// </summary>
        [OperationContract]
        bool RegisterSystemMonitoringData(string agentHardwareId, IList<LocalSystemMonitoringEntry> entries);

        [OperationContract]
        bool RegisterActivityMonitoringData(string agentHardwareId, IList<LocalProcessMonitoringEntry> entries);

        [OperationContract]
        bool RegisterUserExperienceMonitoringData(string agentHardwareId, IList<LocalUxMonitoringEntry> entries);

        [OperationContract]
        bool RegisterResourceOptimizationData(string agentHardwareId, IList<LocalProcessOptimizationEntry> entries);

        #endregion

        #region AppLocker settings and rules

        /// <summary>
        /// AppLocker settings take no argument, while the rules below are requested for a specific
        /// user name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<WemAppLockerSetting> GetAppLockerSettings();

        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<WemAppLockerRule> GetAppLockerRules(string userName);

        #endregion

        #region PrivilegeMgmt settings and rules
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<WemPrivilegeMgmtSetting> GetPrivilegeMgmtSettings();

        /// <summary>
        /// The rule type is written with its full namespace because the usings import the
        /// PrivilegeMgmt Settings namespace but not its Rules namespace.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule> GetPrivilegeMgmtRules();
        #endregion

        #region ProcessHierarchyControl settings and rules

        /// <summary>
        /// Process hierarchy control settings and rules both take no argument and may return an
        /// AgentSiteBindingFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings();

        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules();
        #endregion

        #region Compatibility

        /// <summary>
        /// This registers a CallbackRelayPoint against the given hardware ID and returns a bool; it
        /// declares no typed fault.
        /// </summary>
        [OperationContract]
        bool RecordOrUpdateAgentCallback(CallbackRelayPoint relay, string agentHardwareId);

        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings();

        /// <summary>
        /// Group policy objects are requested by user SID, while AppLocker rules take a user name,
        /// so callers must pass the matching identifier form to each.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<AssignedGroupPolicyObject> GetGroupPolicyObjects(string userSid);

        /// <summary>
        /// Results flow back as a GroupPolicyReport tied to the hardware ID, and only a bool comes
        /// back.
        /// </summary>
        [OperationContract]
        bool ReportGroupPolicyResult(string agentHardwareId, GroupPolicyReport report);

        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<GlobalParameter> GetGlobalParameters();
        #endregion

        /// <summary>
        /// The caller sends its starting version string and whether the request is manual; the
        /// answer arrives as one AgentUpgradeInformation object.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        AgentUpgradeInformation GetAgentUpgradeInformation(string initialVersion, bool isManual);

        #region Reports
        /// <summary>
        /// Unlike the other record operations, this returns a list of bools rather than one and
        /// declares AgentSiteBindingFault; how each bool relates to the input reports is up to the
        /// implementation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<bool> RecordOrUpdateAgentReports(IList<AgentReportData> reports, string agentHardwareId);
        #endregion

        #region Event Triggers
        /// <summary>
        /// Triggers and their associations are fetched by two separate parameterless calls; a
        /// caller that needs both makes two round trips.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<EventTrigger> GetEventTriggers();

        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<EventTriggerAssociation> GetEventTriggerAssociations();
        #endregion

        #region Unified Task Framework
        /// <summary>
        /// This fetches one executable task definition by its numeric ID.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        ExecutableTask GetExecutableTaskDefinitionById(long id);

        /// <summary>
        /// The settings and the task definitions come back together as a two-item Tuple, settings
        /// first and tasks second, so both sides depend on that order.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        Tuple<IList<ExecutableTaskSetting>, IList<ExecutableTask>> GetExecutableTaskSettings();

        #endregion

        #region Criteria Badging
        /// <summary>
        /// The lookup takes an OID together with a directory context string and returns a single
        /// UniversalClaimItem.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        UniversalClaimItem GetUniversalClaimItem(string oid, string directoryContext);
        #endregion
    }
}
