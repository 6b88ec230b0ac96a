using System;
using System.Collections.Generic;
using System.ServiceModel;

using Dravenor.Vuem.Common.Libraries;
using Dravenor.Common.Data;

namespace Dravenor.Common.Data.Contracts
{
    using System.Security;

    using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
    using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
    using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
    using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
    using Dravenor.Vuem.Common.Libraries.GroupPolicy;
    using Dravenor.Vuem.Common.Libraries.Report;

    /// <summary>
    /// A proxy to VUEM agent service that a plugin instance would be using to get data from the Agent.
    /// </summary>
    [ServiceContract]
    public interface IAgentProxy 
    {     
        /// <summary>
        /// Get current connectivity state with the broker.
        /// </summary>
        /// <returns>The connectivity state to the broker from the perspective of the Agent.</returns>
        [OperationContract]
        ConnectivityState BrokerConnectivityState();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Indicate whether the agent's cache data is populated or not.
        /// </summary>
        /// <returns>Whether the Agent has populated its cached or not.</returns>
        [OperationContract]
        bool IsCacheReady();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Returns the name of the Broker Service Name that the Agent is configured to use.
        /// </summary>
        [OperationContract]
        string BrokerSvcName();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Returns the name of the Broker Service Port that the Agent is configured to use.
        /// </summary>
        [OperationContract]
        string BrokerSvcPort();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Return the broker channel credentials type the Agent's configured to use.
        /// </summary>
        [OperationContract]
        BrokerChannelCredentialsType BrokerConnectionCredentialsType();  // this function will be referenced by the services clients. So, the name cannot change.

        #region unitily management objects related proxies

        /// <summary>
        /// Get the VUEM site the Agent belongs to.
        /// </summary>
        [OperationContract]
        VUEMSite GetVuemSite();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all n-level filter conditions.
        /// </summary>        
        [OperationContract]
        IList<VUEMFilterCondition> GetVuemFiltersConditionsList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all n-level filter rules.
        /// </summary>        
        [OperationContract]
        IList<VUEMFilterRule> GetVuemFiltersRulesList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM items.
        /// </summary>        
        [OperationContract]
        IList<VUEMItem> GetVuemItemsList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM configuration settings.
        /// </summary>        
        [OperationContract]
        IList<VUEMConfigurationSetting> GetVuemConfigurationSettings();  // this function will be referenced by the services clients. So, the name cannot change.        

        /// <summary>
        /// Get a list of all VUEM agent configuration settings.
        /// </summary>        
        [OperationContract]
        IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings();  // this function will be referenced by the services clients. So, the name cannot change.        

        /// <summary>
        /// Get a list of all VUEM system utilities settings.
        /// </summary>        
        [OperationContract]
        IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings();  // this function will be referenced by the services clients. So, the name cannot change.        

        /// <summary>
        /// Get a list of all VUEM environmental settings.
        /// </summary>        
        [OperationContract]
        IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings();  // this function will be referenced by the services clients. So, the name cannot change.        
        
        /// <summary>
        /// Get a list of kiosk settings.
        /// </summary>        
        [OperationContract]
        IList<VUEMKioskSettings> GetVuemKioskSettings();  // this function will be referenced by the services clients. So, the name cannot change.        
        
        /// <summary>
        /// Get a list of system monitoring settings.
        /// </summary>        
        [OperationContract]
        IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings();  // this function will be referenced by the services clients. So, the name cannot change.        
        
        /// <summary>
        /// Get a list of user store virtualization settings.
        /// </summary>        
        [OperationContract]
        IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings();  // this function will be referenced by the services clients. So, the name cannot change.        
        #endregion unitily management objects related proxies

        #region user assigned objects related proxies

        /// <summary>
        /// Get a list of all VUEM user assigned application actions.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned environment variable actions.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned external tasks.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned file associations.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned file system operations.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned user actions for INI files operations.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned network drive actions .
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned port actions.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user printer actions.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned user actions for registry operations.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned DNS objects which are assigned as user actions.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned disk persistent drive actions.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Record or update statistics for a user.
        /// </summary>
        [OperationContract]
        bool RecordOrUpdateUserStatistic( UserStatistic userStat );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned action groups.
        /// </summary>
        [OperationContract]
        IList<VUEMAssignedActionGroup> GetVuemUserAssignedActionGroupsList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM user assigned action groups.
        /// </summary>
        [OperationContract]
        IList<VUEMAssignedActionGroupProperty> GetVuemUserAssignedActionGroupsPropertiesList( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        #endregion user assigned objects related proxies

        #region basic objects related proxies

        /// <summary>
        /// Get a list of all VUEM applications.
        /// </summary>
        [OperationContract]
        IList<VUEMApplication> GetVuemAppsList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM environment variables.
        /// </summary>
        [OperationContract]
        IList<VUEMEnvVariable> GetVuemEnvVariablesList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM external tasks.
        /// </summary>
        [OperationContract]
        IList<VUEMExtTask> GetVuemExtTasksList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM file associations.
        /// </summary>
        [OperationContract]
        IList<VUEMFileAssoc> GetVuemFileAssocsList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM file system operations.
        /// </summary>
        [OperationContract]
        IList<VUEMFileSystemOp> GetVuemFileSystemOpsList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM authored user actions for INI file operations.
        /// </summary>
        [OperationContract]
        IList<VUEMIniFileOp> GetVuemIniFilesOpsList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM network drive .
        /// </summary>
        [OperationContract]
        IList<VUEMNetDrive> GetVuemNetDrivesList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM port actions.
        /// </summary>
        [OperationContract]
        IList<VUEMPort> GetVuemPortsList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM printer actions.
        /// </summary>
        [OperationContract]
        IList<VUEMPrinter> GetVuemPrintersList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM authored user actions for registry operations.
        /// </summary>
        [OperationContract]
        IList<VUEMRegValue> GetVuemRegValuesList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM authored DNS objects which can be assigned as user actions.
        /// </summary>
        [OperationContract]
        IList<VUEMUserDSN> GetVuemUserDsNsList();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all VUEM disk persistent drive actions.
        /// </summary>
        [OperationContract]
        IList<VUEMVirtualDrive> GetVuemVirtualDrivesList();  // this function will be referenced by the services clients. So, the name cannot change.

        #endregion basic objects related proxies
        
        /// <summary>
        /// Return notice of new user experience monitoring data.
        /// </summary>
        [OperationContract]
        bool RegisterUserExperienceMonitoringData( LocalUxMonitoringEntry ServiceCollectedData );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Perform App locker rules according to the setting if it has been assigned to this agent.
        /// </summary>
        [OperationContract]
        bool ProcessAppLockerRules( bool firstTimeBoot );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all available App locker settings.
        /// </summary>
        [OperationContract]
        IList<WemAppLockerSetting> GetAppLockerSettings();  // this function will be referenced by the services clients. So, the name cannot change.

        #region Privilege Management functions

        /// <summary>
        /// Get a list of all available Elevation Settings.
        /// </summary>
        [OperationContract]
        IList<WemPrivilegeMgmtSetting> GetElevationSettings();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all available Elevation Rules.
        /// </summary>
        /// <param name="id">The Elevation Setting id</param>
        /// <param name="sid">The user sid</param>
        [OperationContract]
        IList<WemPrivilegeMgmtRule> GetElevationRules( uint id, string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        [OperationContract]
        void CreateElevationLog( List<VUEMAgentLogItem> logs );  // this function will be referenced by the services clients. So, the name cannot change.

        #endregion

        #region Process Hierarchy Control Functions

        /// <summary>
        /// Get a list of all available Process Hierarchy Control Setting.
        /// </summary>
        [OperationContract]
        IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings(); // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get a list of all available Process Hierarchy Control Setting Rules.
        /// </summary>
        /// <param name="id">The Elevation Setting id</param>
        /// <param name="sid">The user sid</param>
        [OperationContract]
        IList<ProcessHierarchyControlRule> GetProcessHierarchyControlRules( uint id, string sid ); // this function will be referenced by the services clients. So, the name cannot change.

        #endregion

        #region System Utilities related operations
        /// <summary>
        /// Process environment setting for the machine.
        /// </summary>
        [OperationContract]
        bool ProcessEnvironmentalSetting( string ctxId );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Process the user store virtualization setting for the machine.
        /// </summary>
        [OperationContract]
        bool ProcessUsvSetting( string ctxId );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Process the system utilities setting for the machine.
        /// </summary>
        [OperationContract]
        bool ProcessSystemUtilitiesSetting( string ctxId );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Get the decrypted password for command actions targeting a GPO
        /// </summary>
        /// <param name="sid">The ID of the command action</param>
        [OperationContract]
        string GetDecryptedPassword( string sid );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Process a VUEM registry action for the computer policy
        /// <param name="action">The action to process</param>
        /// <param name="targetUserSid">The user sid to target</param>
        /// <param name="operation">The privileged registry action operation to perform</param>
        /// </summary>
        [OperationContract]
        bool ProcessPolicyRegistryValue( VUEMUserAssignedRegValue action, string targetUserSid, PrivilegedRegistryAction operation );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Process a VUEM File Type Assocation action for the computer policy
        /// <param name="action">The action to process</param>
        /// <param name="targetUserSid">The user sid to target</param>
        /// <param name="operation">The privileged registry action operation to perform</param>
        /// </summary>
        [OperationContract]
        bool ProcessFtaPrivilegedOperation( VUEMUserAssignedFileAssoc action, string targetUserSid, PrivilegedRegistryAction operation );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Process Profile Container Data Transformer policy values
        /// </summary>
        [OperationContract]
        bool ProcessTransformerPolicyRegistryValue(TransformerPolicyAction action);

        #endregion

        #region Group Policy related operations

        /// <summary>
        /// Begins an asynchronous call to retrieve the user's domain membership
        /// </summary>
        /// <param name="callback">The method to call when the retrieval is complete</param>
        /// <param name="state">Any state data used to support this asynchronous call</param>
        [OperationContract( AsyncPattern = true )]
        IAsyncResult BeginRetrieveUserDirectoryServiceGroups( AsyncCallback callback, object state );

        /// <summary>
        /// Completes an asynchronous call to retrieve the user's domain membership
        /// </summary>
        /// <param name="ia">The IAyncResult object representing this asynchronous call</param>
        /// <returns>A list of security group sids as strings for user's domain membership</returns>
        IList<string> EndRetrieveUserDirectoryServiceGroups( IAsyncResult ia );

        /// <summary>
        /// Retrieves the domain type for the user. That is if the user is a domain user, an azure AD user, or not a domain user
        /// </summary>
        [OperationContract]
        DomainType RetrieveDomainType();

        /// <summary>
        /// Retrieve the users associated device and group sids
        /// </summary>
        [OperationContract]
        ( IList<string> tokenSids, string deviceSid ) GetCurrentUserAssociatedIdentities();

        /// <summary>
        /// Retrieve the users associated device and group sids
        /// </summary>
        [OperationContract]
        ( IList<string> tokenSids, string deviceSid ) GetUserAssociatedIdentities( string userSidStr );

        /// <summary>
        /// Gets a list of the Group Policy Global Settings from the cache.
        /// </summary>
        [OperationContract]
        IList<GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings();

        /// <summary>
        /// Process the user's group policy. That is, invoke psLogon.exe to apply the user's group policy until
        /// the user's process is registered with the agent, or the specified amount of time has elapsed
        /// </summary>
        /// <param name="waitBeforeLaunch">The amount of milliseconds to wait before invoking psLogon.exe</param>
        [OperationContract]
        bool ProcessUserGroupPolicies( uint waitBeforeLaunch = 10000 );

        /// <summary>
        /// Gets a list of the assigned Group Policy Objects that the user is apart of
        /// </summary>
        [OperationContract]
        IList<AssignedGroupPolicyObject> GetAssignedGroupPolicyObjects();

        /// <summary>
        /// Get a list of the filtered group policy list for the user.
        /// <param name="userSid">The user sid</param>
        /// </summary>
        [OperationContract]
        IList<AssignedGroupPolicyObject> GetVuemUserAssignedGpoList( string userSid );

        /// <summary>
        /// Gets a list of the user's group policy associated groups
        /// </summary>
        [OperationContract]
        IList<string> GetGroupPolicyAssociatedGroups();

        /// <summary>
        /// Used by VUEM Agent Setup to set the filter result for a GPO
        /// </summary>
        /// <param name="filterResult">A JSON string set to the filter result</param>
        [OperationContract]
        void SetGroupPolicyFilterResult( string filterResult );
        #endregion

        /// <summary>
        /// Downloads and launches Setup from a controlling server
        /// </summary>
        [OperationContract]
        bool ProcessUpgradeRequest();

        /// <summary>
        /// Sends a signal to Setup that the upgrade is complete and that it can proceed with cleanup
        /// </summary>
        [OperationContract]
        bool ClearUpgradeFlag();

        /// <summary>
        /// Processes the logoff Script or defers to the setup window if it is active
        /// </summary>
        /// <param name="sid">The user sid</param>
        [OperationContract]
        bool ProcessLogoffScript( uint sid );

        /// <summary>
        /// Gets a list of encrypted data items from the cache.
        /// </summary>
        [OperationContract]
        IList<EncryptedDataItem> GetEncryptedData();

        /// <summary>
        /// Adds a new Agent report to the queue.
        /// </summary>
        /// <param name="report">The report data to add</param>
        /// <param name="reportSchedule">The schedule reports belongs to</param>
        [OperationContract]
        bool AddNewAgentReport(AgentReportData report, AgentReportUploadSchedule reportSchedule);

        /// <summary>
        /// Gets a list of event trigger definitions from the agent cache
        /// </summary>
        [OperationContract]
        IList<EventTrigger> GetEventTriggers();
        
        /// <summary>
        /// Gets the list of trigger-configured object associations from the agent cache
        /// </summary>
        [OperationContract]
        IList<EventTriggerAssociation> GetEventTriggerAssociations();
    }
}
