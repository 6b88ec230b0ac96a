/*
 * Session-required WCF contract through which a client reads broker connection state, site
 * configuration and assigned objects from the service, and asks it to carry out privileged or
 * policy work. Most operations declare AgentSiteBindingFault, so their failures can arrive as a
 * typed FaultException<AgentSiteBindingFault>; calls without that declaration cannot send that
 * typed fault. Object lists come in two forms: per-group calls keyed by a group name, and
 * site-wide calls with no argument. No operation is one-way, so even void calls wait for the
 * service's reply, and the Begin/End pair is exposed as a single asynchronous operation.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Common.Data.Faults;
using Dravenor.Vuem.Common.Libraries.Report;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;

namespace Dravenor.Common.Data.Contracts
{
    /// <summary>
    /// Because the session is required, a binding without session support is rejected, and all
    /// calls made on one proxy instance share one session.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    [StandardFaults]
    public interface IAgentProxy
    {
        /// <summary>
        /// These broker queries declare no AgentSiteBindingFault, so a caller cannot catch that
        /// typed fault from them.
        /// </summary>
        [OperationContract]
        ConnectivityState BrokerConnectivityState();
        /// <summary>
        /// A plain bool reply, so false is an ordinary answer rather than a fault.
        /// </summary>
        [OperationContract]
        bool IsCacheReady();
        [OperationContract]
        string BrokerSvcName();
        /// <summary>
        /// The port comes back as a string, not a number, so any numeric use has to parse it on the
        /// caller's side.
        /// </summary>
        [OperationContract]
        string BrokerSvcPort();
        /// <summary>
        /// The reply carries a BrokerChannelCredentialsType enum value, so both sides must know the
        /// same enum members for it to deserialize.
        /// </summary>
        [OperationContract]
        BrokerChannelCredentialsType BrokerConnectionCredentialsType();

        // Site Settings calls
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        VUEMSite GetVuemSite();
        /// <summary>
        /// Filter conditions and filter rules come from two separate calls, so a caller that needs
        /// both makes two round trips within the same session.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFilterCondition> GetVuemFiltersConditionsList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFilterRule> GetVuemFiltersRulesList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMItem> GetVuemItemsList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMConfigurationSetting> GetVuemConfigurationSettings();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMKioskSettings> GetVuemKioskSettings();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings();
        /// <summary>
        /// This is the last of the site settings lists; each of them takes no argument and returns
        /// the whole list for the bound site.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings();

        // Assigned objects calls
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string groupName);
        /// <summary>
        /// This is one of the per-group calls: each takes a group name as its only argument and
        /// returns a list of the matching UserAssigned element type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string groupName);
        /// <summary>
        /// This ends the per-group object lists; per-group action groups are fetched separately
        /// further down.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string groupName);


        // Statistic and reporting calls
        [OperationContract]
        bool RecordOrUpdateUserStatistic(UserStatistic userStatistic);
        /// <summary>
        /// Action groups and their properties are fetched by two separate per-group calls, so a
        /// caller needs both replies to pair each group with its properties.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList(string groupName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList(string groupName);
        /// <summary>
        /// From here the site-wide lists mirror the per-group ones above, taking no arguments and
        /// using element types without the UserAssigned prefix.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMApplication> GetVuemAppsList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMEnvVariable> GetVuemEnvVariablesList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMExtTask> GetVuemExtTasksList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFileAssoc> GetVuemFileAssocsList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMFileSystemOp> GetVuemFileSystemOpsList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMIniFileOp> GetVuemIniFilesOpsList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMNetDrive> GetVuemNetDrivesList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMPort> GetVuemPortsList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMPrinter> GetVuemPrintersList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMRegValue> GetVuemRegValuesList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMUserDSN> GetVuemUserDsNsList();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<VUEMVirtualDrive> GetVuemVirtualDrivesList();
        /// <summary>
        /// Monitoring entries are sent one per call and acknowledged with a bool; no typed
        /// site-binding fault is declared here.
        /// </summary>
        [OperationContract]
        bool RegisterUserExperienceMonitoringData(LocalUxMonitoringEntry entry);

        // single setting processing
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessAppLockerRules(bool overridMode);
        /// <summary>
        /// AppLocker settings are read as a list, separately from the rule processing triggered
        /// just above.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<WemAppLockerSetting> GetAppLockerSettings();
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<WemPrivilegeMgmtSetting> GetElevationSettings();
        /// <summary>
        /// Unlike the settings call above, rules are requested per session id and SID, so each user
        /// session makes its own request.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<WemPrivilegeMgmtRule> GetElevationRules(uint sessionId, string sid);
        /// <summary>
        /// Although it returns nothing, this call is request-reply, so the caller blocks until the
        /// service answers and a site-binding fault can still reach it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        void CreateElevationLog(List<VUEMAgentLogItem> logs);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings();
        /// <summary>
        /// Takes the same session id and SID pair as GetElevationRules, keeping rules per user
        /// session while the settings call above stays site-wide.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules(uint sessionId, string sid);

        /// <summary>
        /// Each of the three Process...Setting calls names one setting by string and reports the
        /// outcome as a bool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessEnvironmentalSetting(string settingName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessUsvSetting(string settingName);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessSystemUtilitiesSetting(string settingName);
        /// <summary>
        /// Takes the encrypted text and returns the decrypted result in the reply; no typed
        /// site-binding fault is declared for this call.
        /// </summary>
        [OperationContract]
        string GetDecryptedPassword(string encryptedPwd);
        /// <summary>
        /// Registry and file-association changes pass the setting itself, the id of the user it is
        /// assigned to, and a PrivilegedRegistryAction that selects the operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessPolicyRegistryValue(VUEMUserAssignedRegValue setting, string assignedUserId, PrivilegedRegistryAction action);
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessFtaPrivilegedOperation(VUEMUserAssignedFileAssoc setting, string assignedUserId, PrivilegedRegistryAction action);
        /// <summary>
        /// Takes a single TransformerPolicyAction rather than a setting and user id pair like the
        /// two calls above.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessTransformerPolicyRegistryValue(TransformerPolicyAction policyAction); 


        //User Directory Service operations
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRetrieveUserDirectoryServiceGroups(AsyncCallback callback, object state);
        /// <summary>
        /// With AsyncPattern set on Begin, WCF treats this Begin/End pair as one operation, and End
        /// carries no OperationContract of its own. The caller must pass the IAsyncResult from
        /// Begin to End to get the group list, and a fault from the service surfaces when End is
        /// called.
        /// </summary>
        IList<string> EndRetrieveUserDirectoryServiceGroups(IAsyncResult result);

        // User Detection operations
        [OperationContract]
        DomainType RetrieveDomainType();
        /// <summary>
        /// Tuple element names exist only at compile time, so callers on the other side see sidList
        /// and cloudUserId only by position.
        /// </summary>
        [OperationContract]
        (IList<string> sidList, string cloudUserId) GetCurrentUserAssociatedIdentities();
        /// <summary>
        /// Returns the same tuple shape as the call above, but for the given local account SID
        /// rather than the current user.
        /// </summary>
        [OperationContract]
        (IList<string> sidList, string cloudUserId) GetUserAssociatedIdentities(string localAccountSid);


        //Group Policy
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings();
        /// <summary>
        /// Takes the session id to act on and declares the site-binding fault; the group policy
        /// reads that follow declare none.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessUserGroupPolicies(uint sessionId);
        [OperationContract]
        IList<AssignedGroupPolicyObject> GetAssignedGroupPolicyObjects();
        [OperationContract]
        IList<string> GetGroupPolicyAssociatedGroups();
        /// <summary>
        /// Returns void but is still request-reply, so the caller waits for the service to accept
        /// the result string.
        /// </summary>
        [OperationContract]
        void SetGroupPolicyFilterResult(string result);
        /// <summary>
        /// Returns the same AssignedGroupPolicyObject type as GetAssignedGroupPolicyObjects,
        /// narrowed by group name and without a typed site-binding fault.
        /// </summary>
        [OperationContract]
        IList<AssignedGroupPolicyObject> GetVuemUserAssignedGpoList(string groupName);

        //Logoff Script    
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessLogoffScript(uint sessionId);

        //Agent self upgrade
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ProcessUpgradeRequest();
        /// <summary>
        /// Pairs with ProcessUpgradeRequest; both report their outcome as a bool and declare the
        /// site-binding fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        bool ClearUpgradeFlag();

        //Encrypted LM data sink for generic feature
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<EncryptedDataItem> GetEncryptedData();

        //Agent report
        [OperationContract]
        bool AddNewAgentReport(AgentReportData report, AgentReportUploadSchedule schedule);

        //Event Triggers
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<EventTrigger> GetEventTriggers();
        /// <summary>
        /// Associations are read apart from GetEventTriggers, so a caller needing both makes two
        /// calls within the same session.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AgentSiteBindingFault))]
        IList<EventTriggerAssociation> GetEventTriggerAssociations();
    }
}
