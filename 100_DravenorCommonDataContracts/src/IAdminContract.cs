/*
 * Declares the WCF service contract a management client uses to read and change administrators,
 * sites, filters, action definitions, per-user assignments, settings, agent and user data,
 * reports, agent tasks and several rule and policy stores. The contract fixes names, argument
 * types and result types and holds no logic, so the implementing class decides how ids, sites and
 * failures are handled. Most entity groups repeat one shape: a list read, existence checks by name
 * or by name plus id, then create, update and delete calls that answer with a bool. Every call
 * through one client channel shares one session, and this contract enforces no call order.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Dravenor.Common.Data.Faults;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Common.Data.Contracts
{
    /// <summary>
    /// SessionMode.Required makes WCF refuse, when the host or channel opens, any binding that
    /// cannot carry a session. Endpoints for this contract therefore need a sessionful binding,
    /// such as TCP or HTTP with reliable sessions. No operation sets IsOneWay, so every call waits
    /// for a reply, including the void ones, and a fault reaches the caller as an exception.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    [StandardFaults]
    public interface IAdminContract
    {
        //---- Administrator --------------------------------------------------------------------
        [OperationContract]
        VUEMAdminAuthorization GetVuemAdministratorAuthorizationLevel();
        /// <summary>
        /// Returns the same VUEMAdminAuthorization type as the call above, so the two levels can be
        /// compared without conversion.
        /// </summary>
        [OperationContract]
        VUEMAdminAuthorization GetVuemAdministratorGlobalAuthorizationLevel();
        [OperationContract]
        bool GetVuemAdministratorIsGlobalAdmin();
        /// <summary>
        /// The full-access and read-only global queries are separate round trips. A caller that
        /// needs both answers makes two calls.
        /// </summary>
        [OperationContract]
        bool GetVuemAdministratorIsFullAccessGlobalAdmin();
        [OperationContract]
        bool GetVuemAdministratorIsReadOnlyGlobalAdmin();
        /// <summary>
        /// Takes a long site id and returns nothing, so success shows only as the absence of a
        /// fault. Any effect on later calls can only be tied to the session of the channel it was
        /// sent on. A new channel starts a new session, so a caller that relies on that effect must
        /// call this again.
        /// </summary>
        [OperationContract]
        void SetCurrentSite(long siteId);

        //---- Administrators --------------------------------------------------------------------
        [OperationContract]
        void ValidateAdminAccess();
        /// <summary>
        /// System.Version compares component by component, so 4.10 ranks above 4.9. An ordinal
        /// compare of the strings "4.10" and "4.9" says the opposite. GetDatabaseCompatibleVersion,
        /// in the global parameters group, returns a plain string and must be parsed before such a
        /// comparison. ValidateAdminAccess above is void, so any denial can only arrive as a fault.
        /// </summary>
        [OperationContract]
        System.Version GetVuemDatabaseVersion();
        /// <summary>
        /// Takes no arguments. A false answer arrives as a normal reply, while a failure inside the
        /// service arrives as a fault, so callers handle the two separately.
        /// </summary>
        [OperationContract]
        bool IsBrokerDatabaseOnline();
        [OperationContract]
        IList<VUEMAdministrator> GetVuemAdministratorsList();
        /// <summary>
        /// Checks by name only, with no site argument. Administrator names are not scoped to a site
        /// in this signature, unlike filter, item and action names further down.
        /// </summary>
        [OperationContract]
        bool DoVuemAdministratorNameExists(string administratorName);
        /// <summary>
        /// Adds a long id to the name-only check above. The same pairing of a name-only check and a
        /// name-plus-id check recurs for sites, filter conditions, filter rules, items and each
        /// action kind. A change in meaning for one pair usually belongs in all of them.
        /// </summary>
        [OperationContract]
        bool DoVuemAdministratorExists(string administratorName, long idAdmin);
        /// <summary>
        /// Create returns a bool rather than the new record or its id. A caller that needs the
        /// stored id reads the list again or, for sites, uses GetVuemSiteIdByName.
        /// </summary>
        [OperationContract]
        bool CreateVuemAdministrator(VUEMAdministrator admin);
        [OperationContract]
        bool UpdateVuemAdministrator(VUEMAdministrator admin);
        /// <summary>
        /// Takes the administrator id as a string, while DoVuemAdministratorExists above takes a
        /// long idAdmin. A caller holding one form converts it to the other before deleting.
        /// </summary>
        [OperationContract]
        bool DeleteVuemAdministrator(string administratorId);

        //---- Sites --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMSite> GetVuemSitesList();
        [OperationContract]
        bool DoVuemSiteNameExists(string siteName);
        [OperationContract]
        bool DoVuemSiteExists(string siteName, long idItem);
        /// <summary>
        /// Resolves a site name to the long id taken by DeleteVuemSite, DoesVuemSiteIdExist,
        /// ResetSite, SetCurrentSite and the many siteId arguments below. The signature defines no
        /// sentinel for an unknown name, so that case is whatever the service returns or faults
        /// with.
        /// </summary>
        [OperationContract]
        long GetVuemSiteIdByName(string siteName);
        [OperationContract]
        bool CreateVuemSite(VUEMSite siteItem);
        [OperationContract]
        bool UpdateVuemSite(VUEMSite siteItem);
        /// <summary>
        /// Unlike most deletes in this contract, which take a string id, sites are deleted by their
        /// long id.
        /// </summary>
        [OperationContract]
        bool DeleteVuemSite(long siteId);
        /// <summary>
        /// Looks a site up by id alone, whereas DoVuemSiteExists above also needs the name.
        /// </summary>
        [OperationContract]
        bool DoesVuemSiteIdExist(long siteId);
        /// <summary>
        /// Takes the same long id as DeleteVuemSite and answers with a bool. The signature does not
        /// say what the reset clears.
        /// </summary>
        [OperationContract]
        bool ResetSite(long siteId);

        //---- ADObject --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMADObject> GetVuemADObjects();
        /// <summary>
        /// Takes a single string and no site id. This check cannot be narrowed to one site, unlike
        /// the name checks for filter conditions and actions.
        /// </summary>
        [OperationContract]
        bool DoVuemADObjectNameExists(string adObjectId);
        [OperationContract]
        bool CreateVuemADObject(VUEMADObject adObjectItem);
        [OperationContract]
        bool UpdateVuemADObject(VUEMADObject asObjectItem);
        /// <summary>
        /// Deletes by long id, as sites do, rather than by string.
        /// </summary>
        [OperationContract]
        bool DeleteVuemADObject(long adObjectId);

        //---- Filter Conditions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMFilterCondition> GetVuemFiltersConditionsList();
        /// <summary>
        /// The answer holds for the given site only. True for the name "Weekdays" in site 1 says
        /// nothing about site 2, which needs its own call.
        /// </summary>
        [OperationContract]
        bool DoVuemFilterConditionNameExists(string filterConditionName, long siteId);
        [OperationContract]
        bool DoVuemFilterConditionExists(string filterConditionName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemFilterCondition(VUEMFilterCondition filterConditionItem);
        [OperationContract]
        bool UpdateVuemFilterCondition(VUEMFilterCondition filterConditionItem);
        /// <summary>
        /// Deletes by string id, while the name lookup below takes a long filterConditionId. Both
        /// forms of the id are in use in this group.
        /// </summary>
        [OperationContract]
        bool DeleteVuemFilterCondition(string filterConditionId);
        /// <summary>
        /// Needs the site id as well as the condition id, unlike GetVuemFilterRuleNameById in the
        /// next group, which takes the id alone.
        /// </summary>
        [OperationContract]
        string GetVuemFilterConditionNamebyid(long filterConditionId, long siteId);
        /// <summary>
        /// Both usage checks take the same string id as the delete above and can be called in
        /// either order. Each is its own round trip, so another session can change the answer
        /// between a check and a later delete.
        /// </summary>
        [OperationContract]
        bool IsFilterConditionInUse(string filterConditionId);
        [OperationContract]
        bool IsFilterConditionUsedInActiveFilterRule(string filterConditionId);

        //---- Filter Rules --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMFilterRule> GetVuemFiltersRulesList();
        [OperationContract]
        bool DoVuemFilterRuleNameExists(string filterRuleName, long siteId);
        [OperationContract]
        bool DoVuemFilterRuleExists(string filterRuleName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemFilterRule(VUEMFilterRule filterRuleItem);
        [OperationContract]
        bool UpdateVuemFilterRule(VUEMFilterRule filterRuleItem);
        [OperationContract]
        bool DeleteVuemFilterRule(string filterRuleId);
        /// <summary>
        /// Returns a long id from a name and a site. The reverse lookup below takes only that long
        /// id. The delete and in-use calls take the same id as a string.
        /// </summary>
        [OperationContract]
        long GetVuemFilterRuleIdByName(string filterRuleName, long siteId);
        [OperationContract]
        string GetVuemFilterRuleNameById(long filterRuleId);
        [OperationContract]
        bool IsFilterRuleInUse(string filterRuleId);

        //---- Items --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMItem> GetVuemItemsList();
        /// <summary>
        /// One of the few list reads here with an explicit site argument. The parameterless lists
        /// take no site at all, so the service decides which records they return.
        /// </summary>
        [OperationContract]
        IList<VUEMItem> GetVuemItemsListBySiteId(long siteId);
        [OperationContract]
        bool DoVuemItemNameExists(string itemName, long siteId);
        [OperationContract]
        bool DoVuemItemExists(string itemName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemItem(VUEMItem itemItem);
        [OperationContract]
        bool UpdateVuemItem(VUEMItem itemItem);
        [OperationContract]
        bool DeleteVuemItem(string itemId);
        /// <summary>
        /// Takes the item id as a string, the same form DeleteVuemItem takes. The contract does not
        /// link this check to a later delete; the two are independent calls.
        /// </summary>
        [OperationContract]
        bool HasItemAssignedVuemAction(string itemId);

        //---- Configuration Settings --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMConfigurationSetting> GetVuemConfigurationSettings();
        /// <summary>
        /// This settings group shares one shape with the agent, system utilities, environmental,
        /// kiosk, monitoring, USV, UPM and persona groups below. Each has a list read with no
        /// arguments and an update that takes one setting object and answers with a bool. Changing
        /// several settings therefore takes one update call per setting.
        /// </summary>
        [OperationContract]
        bool UpdateVuemConfigurationSetting(VUEMConfigurationSetting configurationSettingItem);

        //---- Agent Configuration Settings --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings();
        [OperationContract]
        bool UpdateVuemAgentConfigurationSetting(VUEMAgentConfigurationSetting agentConfigurationSettingItem);

        //---- System Utilities --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings();
        [OperationContract]
        bool UpdateVuemSystemUtilitiesSetting(VUEMSystemUtilitiesSetting configuredSetting);

        //---- Obrotro Optimizer Configurations --------------------------------------------------
        [OperationContract]
        IList<VUEMObrotroOptimizerConfiguration> GetVuemObrotroOptimizerConfigurationsList();
        /// <summary>
        /// Checks by name and site only. This group has no name-plus-id variant.
        /// </summary>
        [OperationContract]
        bool DoVuemObrotroOptimizerConfigurationExists(string configurationName, long siteId);
        [OperationContract]
        bool CreateVuemObrotroOptimizerConfiguration(VUEMObrotroOptimizerConfiguration actionItem);
        [OperationContract]
        bool UpdateVuemObrotroOptimizerConfiguration(VUEMObrotroOptimizerConfiguration actionItem);
        [OperationContract]
        bool DeleteVuemObrotroOptimizerConfiguration(string actionId);

        //---- Obrotro Optimizer Templates --------------------------------------------------
        [OperationContract]
        IList<VUEMObrotroOptimizerTemplate> GetVuemObrotroOptimizerTemplatesList();
        /// <summary>
        /// Keyed by the hash string alone, with no site argument and no name.
        /// </summary>
        [OperationContract]
        bool DoVuemObrotroOptimizerTemplateExists(string templateHash);
        /// <summary>
        /// The content id comes back as a long here but is passed as a string to
        /// GetVuemObrotroOptimizerTemplateContentByContentId. Callers convert between the two.
        /// </summary>
        [OperationContract]
        long GetVuemObrotroOptimizerContentIdByTemplateHash(string templateHash);
        /// <summary>
        /// Reading a template's content from its hash takes two round trips: the content id lookup
        /// above, then this call with that id.
        /// </summary>
        [OperationContract]
        string GetVuemObrotroOptimizerTemplateContentByContentId(string contentId);
        /// <summary>
        /// Takes the whole template object and answers with a bool. Checking
        /// DoVuemObrotroOptimizerTemplateExists first is a separate call the caller makes.
        /// </summary>
        [OperationContract]
        bool CreateVuemObrotroOptimizerTemplate(VUEMObrotroOptimizerTemplate actionItem);

        //---- Environmental settings --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMEnvironmentalSetting> GetVuemEnvironmentalSettings();
        [OperationContract]
        bool UpdateVuemEnvironmentalSetting(VUEMEnvironmentalSetting environmentalSettingItem);

        //---- Kiosk Mode Settings --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMKioskSettings> GetVuemKioskSettings();
        [OperationContract]
        bool UpdateVuemKioskSetting(VUEMKioskSettings kioskSettingItem);

        //---- System and network monitoring --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings();
        [OperationContract]
        bool UpdateVuemSystemMonitoringSetting(VUEMSystemMonitoringSetting agentConfigurationSettingItem);

        //---- User Streamning --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings();
        [OperationContract]
        bool UpdateVuemUsvConfigurationSetting(VUEMUSVConfigurationSetting usvConfigurationSettingItem);

        //---- User Profile Management --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings();
        [OperationContract]
        bool UpdateVuemUpmConfigurationSetting(VUEMUPMConfigurationSetting upmConfigurationSettingItem);

        /// <summary>
        /// UPM credentials are checked by a combination name within one site, the same
        /// name-and-site shape used by the action kinds.
        /// </summary>
        [OperationContract]
        bool DoUpmCredentialExists(string combinationName, long siteId);
        [OperationContract]
        bool CreateUpmCredential(UPMCredentialEntry upmCredential);
        /// <summary>
        /// Returns every credential with no site argument, unlike the site-scoped existence check
        /// above.
        /// </summary>
        [OperationContract]
        IList<UPMCredentialEntry> GetAllUpmCredentials();
        /// <summary>
        /// Deletes by string id, while create and update take the whole entry.
        /// </summary>
        [OperationContract]
        bool DeleteUpmCredential(string itemId);
        /// <summary>
        /// By default WCF derives the operation name, and the SOAP action from it, from the method
        /// name. This name as spelled is what clients bind to. Renaming the method changes the wire
        /// contract and breaks clients built against the old name.
        /// </summary>
        [OperationContract]
        bool UpdateUpmCredetial(UPMCredentialEntry upmCredential);

        //---- User Personalization --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings();
        [OperationContract]
        bool UpdateVuemPersonaConfigurationSetting(VUEMPersonaConfigurationSetting personaConfigurationSettingItem);

        //---- Application Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMApplication> GetVuemAppsList();
        /// <summary>
        /// Application actions and the eleven action kinds after them share one shape. Each has a
        /// parameterless list, a site-scoped name check, a name-plus-id check, create and update
        /// taking the whole object, and delete by string id.
        /// </summary>
        [OperationContract]
        bool DoVuemAppNameExists(string appName, long siteId);
        [OperationContract]
        bool DoVuemAppExists(string appName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemApp(VUEMApplication appItem);
        [OperationContract]
        bool UpdateVuemApp(VUEMApplication appItem);
        [OperationContract]
        bool DeleteVuemApp(string appId);

        //---- Environment Variable Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMEnvVariable> GetVuemEnvVariablesList();
        [OperationContract]
        bool DoVuemEnvVariableNameExists(string envVariableName, long siteId);
        [OperationContract]
        bool DoVuemEnvVariableExists(string envVariableName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemEnvVariable(VUEMEnvVariable envVariableItem);
        [OperationContract]
        bool UpdateVuemEnvVariable(VUEMEnvVariable envVariableItem);
        [OperationContract]
        bool DeleteVuemEnvVariable(string envVariableId);

        //---- External Task Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMExtTask> GetVuemExtTasksList();
        /// <summary>
        /// External tasks, alone among the action kinds, add two lookups: from name and site to a
        /// long id, and from that id to the full task object.
        /// </summary>
        [OperationContract]
        long GetVuemExtTaskIdByName(string actionName, long siteId);
        /// <summary>
        /// Takes the long id returned by the name lookup above, while DeleteVuemExtTask takes the
        /// id as a string.
        /// </summary>
        [OperationContract]
        VUEMExtTask GetVuemExtTaskById(long externalTaskId);
        [OperationContract]
        bool DoVuemExtTaskNameExists(string extTaskName, long siteId);
        [OperationContract]
        bool DoVuemExtTaskExists(string extTaskName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemExtTask(VUEMExtTask extTaskItem);
        [OperationContract]
        bool UpdateVuemExtTask(VUEMExtTask extTaskItem);
        [OperationContract]
        bool DeleteVuemExtTask(string extTaskId);

        //---- File Association Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMFileAssoc> GetVuemFileAssocsList();
        [OperationContract]
        bool DoVuemFileAssocNameExists(string fileAssocName, long siteId);
        [OperationContract]
        bool DoVuemFileAssocExists(string fileAssocName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemFileAssoc(VUEMFileAssoc fileAssocItem);
        [OperationContract]
        bool UpdateVuemFileAssoc(VUEMFileAssoc fileAssocItem);
        [OperationContract]
        bool DeleteVuemFileAssoc(string fileAssocId);

        //---- File System Operation Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMFileSystemOp> GetVuemFileSystemOpsList();
        [OperationContract]
        bool DoVuemFileSystemOpNameExists(string fileSystemOpName, long siteId);
        [OperationContract]
        bool DoVuemFileSystemOpExists(string fileSystemOpName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemFileSystemOp(VUEMFileSystemOp fileSystemOpItem);
        [OperationContract]
        bool UpdateVuemFileSystemOp(VUEMFileSystemOp fileSystemOpItem);
        [OperationContract]
        bool DeleteVuemFileSystemOp(string fileSystemOpId);

        //---- Ini File Operation Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMIniFileOp> GetVuemIniFilesOpsList();
        /// <summary>
        /// The list call above spells IniFilesOps while the rest of the group uses IniFileOp. Each
        /// spelling is a distinct operation name on the wire, so callers must match it exactly.
        /// </summary>
        [OperationContract]
        bool DoVuemIniFileOpNameExists(string iniFileOpName, long siteId);
        [OperationContract]
        bool DoVuemIniFileOpExists(string iniFileOpName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemIniFileOp(VUEMIniFileOp iniFileOpItem);
        [OperationContract]
        bool UpdateVuemIniFileOp(VUEMIniFileOp iniFileOpItem);
        [OperationContract]
        bool DeleteVuemIniFileOp(string iniFileOpId);

        //---- Network Drive Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMNetDrive> GetVuemNetDrivesList();
        [OperationContract]
        bool DoVuemNetDriveNameExists(string netDriveName, long siteId);
        [OperationContract]
        bool DoVuemNetDriveExists(string netDriveName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemNetDrive(VUEMNetDrive netDriveItem);
        [OperationContract]
        bool UpdateVuemNetDrive(VUEMNetDrive netDriveItem);
        [OperationContract]
        bool DeleteVuemNetDrive(string netDriveId);

        //---- Port Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMPort> GetVuemPortsList();
        [OperationContract]
        bool DoVuemPortNameExists(string portName, long siteId);
        [OperationContract]
        bool DoVuemPortExists(string portName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemPort(VUEMPort portItem);
        [OperationContract]
        bool UpdateVuemPort(VUEMPort portItem);
        [OperationContract]
        bool DeleteVuemPort(string portId);

        //---- Printer Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMPrinter> GetVuemPrintersList();
        [OperationContract]
        bool DoVuemPrinterNameExists(string printerName, long siteId);
        [OperationContract]
        bool DoVuemPrinterExists(string printerName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemPrinter(VUEMPrinter printerItem);
        [OperationContract]
        bool UpdateVuemPrinter(VUEMPrinter printerItem);
        [OperationContract]
        bool DeleteVuemPrinter(string printerId);

        //---- Registry Values Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMRegValue> GetVuemRegValuesList();
        [OperationContract]
        bool DoVuemRegValueNameExists(string regValueName, long siteId);
        [OperationContract]
        bool DoVuemRegValueExists(string regValueName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemRegValue(VUEMRegValue regValueItem);
        [OperationContract]
        bool UpdateVuemRegValue(VUEMRegValue regValueItem);
        [OperationContract]
        bool DeleteVuemRegValue(string regValueId);

        //---- User DSN Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMUserDSN> GetVuemUserDsnsList();
        [OperationContract]
        bool DoVuemUserDsnNameExists(string userDsnName, long siteId);
        [OperationContract]
        bool DoVuemUserDsnExists(string userDsnName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemUserDsn(VUEMUserDSN userDsnItem);
        [OperationContract]
        bool UpdateVuemUserDsn(VUEMUserDSN userDsnItem);
        [OperationContract]
        bool DeleteVuemUserDsn(string userDsnId);

        //---- Virtual Drive Actions --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMVirtualDrive> GetVuemVirtualDrivesList();
        [OperationContract]
        bool DoVuemVirtualDriveNameExists(string virtualDriveName, long siteId);
        [OperationContract]
        bool DoVuemVirtualDriveExists(string virtualDriveName, long siteId, long idItem);
        [OperationContract]
        bool CreateVuemVirtualDrive(VUEMVirtualDrive virtualDriveItem);
        [OperationContract]
        bool UpdateVuemVirtualDrive(VUEMVirtualDrive virtualDriveItem);
        [OperationContract]
        bool DeleteVuemVirtualDrive(string virtualDriveId);

        //---- Assigned Applications --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedApplication> GetVuemAssignedAppsList(string assignedUserId);
        /// <summary>
        /// Adds a long site id and returns VUEMUserAssignedApplication instead of the type the list
        /// above returns; that list is keyed by the user id alone. Every assigned-action group
        /// below pairs its two list reads the same way.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string assignedUserId, long idSite);
        /// <summary>
        /// Create and update take the whole assignment object. The reads, checks and delete that
        /// follow address an assignment by a pair of string ids instead.
        /// </summary>
        [OperationContract]
        bool CreateVuemAssignedApp(VUEMAssignedApplication assignedAppItem);
        [OperationContract]
        bool UpdateVuemAssignedApp(VUEMAssignedApplication assignedAppItem);
        /// <summary>
        /// An assignment is addressed by two strings: the action id first and the assigned user id
        /// second, for example ("7", "3"). Swapping them addresses a different pair, and the
        /// compiler cannot catch the swap because both are strings.
        /// </summary>
        [OperationContract]
        VUEMAssignedApplication GetVuemAssignedAppByIds(string assignedAppId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedAppExists(string assignedAppId, string assignedUserId);
        /// <summary>
        /// Maps the string pair to the assignment's own long id, a third identifier separate from
        /// both inputs.
        /// </summary>
        [OperationContract]
        long GetVuemAssignedAppId(string assignedAppId, string assignedUserId);
        /// <summary>
        /// The long filter rule id returned here is the type GetVuemFilterRuleNameById takes, so
        /// one more call gives the rule's name.
        /// </summary>
        [OperationContract]
        long GetVuemAssignedAppFilterRuleId(string assignedAppId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedApp(string assignedAppId, string assignedUserId);
        /// <summary>
        /// Takes only the action id with no user argument, unlike DoVuemAssignedAppExists above,
        /// which also names a user.
        /// </summary>
        [OperationContract]
        bool IsVuemApplicationAssigned(string actionId);

        //---- Assigned Environment Variables --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedEnvVariable> GetVuemAssignedEnvVariablesList(string assignedUserId);
        /// <summary>
        /// Each of the eleven assigned-action groups from here on repeats the ten operations of
        /// assigned applications. They keep the same argument order: assigned action id first,
        /// assigned user id second.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedEnvVariable(VUEMAssignedEnvVariable assignedEnvVariableItem);
        [OperationContract]
        bool UpdateVuemAssignedEnvVariable(VUEMAssignedEnvVariable assignedEnvVariableItem);
        [OperationContract]
        VUEMAssignedEnvVariable GetVuemAssignedEnvVariableByIds(string assignedEnvVariableId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedEnvVariableExists(string assignedEnvVariableId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedEnvVariableId(string assignedEnvVariableId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedEnvVariableFilterRuleId(string assignedEnvVariableId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedEnvVariable(string assignedEnvVariableId, string assignedUserId);
        [OperationContract]
        bool IsVuemEnvironmentVariableAssigned(string actionId);

        //---- Assigned External Tasks --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedExtTask> GetVuemAssignedExtTasksList(string assignedUserId);
        [OperationContract]
        IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedExtTask(VUEMAssignedExtTask assignedExtTaskItem);
        [OperationContract]
        bool UpdateVuemAssignedExtTask(VUEMAssignedExtTask assignedExtTaskItem);
        [OperationContract]
        VUEMAssignedExtTask GetVuemAssignedExtTaskByIds(string assignedExtTaskId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedExtTaskExists(string assignedExtTaskId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedExtTaskId(string assignedExtTaskId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedExtTaskFilterRuleId(string assignedExtTaskId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedExtTask(string assignedExtTaskId, string assignedUserId);
        [OperationContract]
        bool IsVuemExternalTaskAssigned(string actionId);

        //---- Assigned File Associations --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedFileAssoc> GetVuemAssignedFileAssocsList(string assignedUserId);
        [OperationContract]
        IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedFileAssoc(VUEMAssignedFileAssoc assignedFileAssocItem);
        [OperationContract]
        bool UpdateVuemAssignedFileAssoc(VUEMAssignedFileAssoc assignedFileAssocItem);
        [OperationContract]
        VUEMAssignedFileAssoc GetVuemAssignedFileAssocByIds(string assignedFileAssocId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedFileAssocExists(string assignedFileAssocId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedFileAssocId(string assignedFileAssocId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedFileAssocFilterRuleId(string assignedFileAssocId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedFileAssoc(string assignedFileAssocId, string assignedUserId);
        [OperationContract]
        bool IsVuemFileAssociationAssigned(string actionId);

        //---- Assigned File System Operations --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedFileSystemOp> GetVuemAssignedFileSystemOpsList(string assignedUserId);
        [OperationContract]
        IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedFileSystemOp(VUEMAssignedFileSystemOp assignedFileSystemOpItem);
        [OperationContract]
        bool UpdateVuemAssignedFileSystemOp(VUEMAssignedFileSystemOp assignedFileSystemOpItem);
        [OperationContract]
        VUEMAssignedFileSystemOp GetVuemAssignedFileSystemOpByIds(string assignedFileSystemOpId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedFileSystemOpExists(string assignedFileSystemOpId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedFileSystemOpId(string assignedFileSystemOpId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedFileSystemOpFilterRuleId(string assignedFileSystemOpId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedFileSystemOp(string assignedFileSystemOpId, string assignedUserId);
        [OperationContract]
        bool IsVuemFileSystemOperationAssigned(string actionId);

        //---- Assigned Ini File Operations --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedIniFileOp> GetVuemAssignedIniFileOpsList(string assignedUserId);
        /// <summary>
        /// The user list here spells IniFilesOps while the plain list above spells IniFileOps. Each
        /// is its own operation name, so callers must match each spelling.
        /// </summary>
        [OperationContract]
        IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedIniFileOp(VUEMAssignedIniFileOp assignedIniFileOpItem);
        [OperationContract]
        bool UpdateVuemAssignedIniFileOp(VUEMAssignedIniFileOp assignedIniFileOpItem);
        [OperationContract]
        VUEMAssignedIniFileOp GetVuemAssignedIniFileOpByIds(string assignedIniFileOpId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedIniFileOpExists(string assignedIniFileOpId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedIniFileOpId(string assignedIniFileOpId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedIniFileOpFilterRuleId(string assignedIniFileOpId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedIniFileOp(string assignedIniFileOpId, string assignedUserId);
        [OperationContract]
        bool IsVuemIniFileOperationAssigned(string actionId);

        //---- Assigned Network Drives --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedNetDrive> GetVuemAssignedNetDrivesList(string assignedUserId);
        [OperationContract]
        IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedNetDrive(VUEMAssignedNetDrive assignedNetDriveItem);
        [OperationContract]
        bool UpdateVuemAssignedNetDrive(VUEMAssignedNetDrive assignedNetDriveItem);
        [OperationContract]
        VUEMAssignedNetDrive GetVuemAssignedNetDriveByIds(string assignedNetDriveId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedNetDriveExists(string assignedNetDriveId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedNetDriveId(string assignedNetDriveId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedNetDriveFilterRuleId(string assignedNetDriveId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedNetDrive(string assignedNetDriveId, string assignedUserId);
        [OperationContract]
        bool IsVuemNetworkDriveAssigned(string actionId);

        //---- Assigned Ports --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedPort> GetVuemAssignedPortsList(string assignedUserId);
        [OperationContract]
        IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedPort(VUEMAssignedPort assignedPortItem);
        [OperationContract]
        bool UpdateVuemAssignedPort(VUEMAssignedPort assignedPortItem);
        [OperationContract]
        VUEMAssignedPort GetVuemAssignedPortByIds(string assignedPortId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedPortExists(string assignedPortId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedPortId(string assignedPortId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedPortFilterRuleId(string assignedPortId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedPort(string assignedPortId, string assignedUserId);
        [OperationContract]
        bool IsVuemPortAssigned(string actionId);

        //---- Assigned Printers --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedPrinter> GetVuemAssignedPrintersList(string assignedUserId);
        [OperationContract]
        IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedPrinter(VUEMAssignedPrinter assignedPrinterItem);
        [OperationContract]
        bool UpdateVuemAssignedPrinter(VUEMAssignedPrinter assignedPrinterItem);
        [OperationContract]
        VUEMAssignedPrinter GetVuemAssignedPrinterByIds(string assignedPrinterId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedPrinterExists(string assignedPrinterId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedPrinterId(string assignedPrinterId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedPrinterFilterRuleId(string assignedPrinterId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedPrinter(string assignedPrinterId, string assignedUserId);
        [OperationContract]
        bool IsVuemPrinterAssigned(string actionId);

        //---- Assigned Registry Values --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedRegValue> GetVuemAssignedRegValuesList(string assignedUserId);
        [OperationContract]
        IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedRegValue(VUEMAssignedRegValue assignedRegValueItem);
        [OperationContract]
        bool UpdateVuemAssignedRegValue(VUEMAssignedRegValue assignedRegValueItem);
        [OperationContract]
        VUEMAssignedRegValue GetVuemAssignedRegValueByIds(string assignedRegValueId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedRegValueExists(string assignedRegValueId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedRegValueId(string assignedRegValueId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedRegValueFilterRuleId(string assignedRegValueId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedRegValue(string assignedRegValueId, string assignedUserId);
        [OperationContract]
        bool IsVuemRegistryValueAssigned(string actionId);

        //---- Assigned User DSNs --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedUserDSN> GetVuemAssignedUserDsnsList(string assignedUserId);
        [OperationContract]
        IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedUserDsn(VUEMAssignedUserDSN assignedUserDsnItem);
        [OperationContract]
        bool UpdateVuemAssignedUserDsn(VUEMAssignedUserDSN assignedUserDsnItem);
        [OperationContract]
        VUEMAssignedUserDSN GetVuemAssignedUserDsnByIds(string assignedUserDsnId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedUserDsnExists(string assignedUserDsnId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedUserDsnId(string assignedUserDsnId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedUserDsnFilterRuleId(string assignedUserDsnId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedUserDsn(string assignedUserDsnId, string assignedUserId);
        [OperationContract]
        bool IsVuemUserDsnAssigned(string actionId);

        //---- Assigned Virtual Drives --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedVirtualDrive> GetVuemAssignedVirtualDrivesList(string assignedUserId);
        [OperationContract]
        IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string assignedUserId, long idSite);
        [OperationContract]
        bool CreateVuemAssignedVirtualDrive(VUEMAssignedVirtualDrive assignedVirtualDriveItem);
        [OperationContract]
        bool UpdateVuemAssignedVirtualDrive(VUEMAssignedVirtualDrive assignedVirtualDriveItem);
        [OperationContract]
        VUEMAssignedVirtualDrive GetVuemAssignedVirtualDriveByIds(string assignedVirtualDriveId, string assignedUserId);
        [OperationContract]
        bool DoVuemAssignedVirtualDriveExists(string assignedVirtualDriveId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedVirtualDriveId(string assignedVirtualDriveId, string assignedUserId);
        [OperationContract]
        long GetVuemAssignedVirtualDriveFilterRuleId(string assignedVirtualDriveId, string assignedUserId);
        [OperationContract]
        bool DeleteVuemAssignedVirtualDrive(string assignedVirtualDriveId, string assignedUserId);
        [OperationContract]
        bool IsVuemVirtualDriveAssigned(string actionId);

        //---- Available agents --------------------------------------------------------------------
        [OperationContract]
        IList<AgentInformation> GetVuemAgentInformations(long siteId, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// Returns the agents and an int together in one System.Tuple, read as Item1 and Item2. The
        /// agent report query further down pairs its list with a long instead.
        /// </summary>
        [OperationContract]
        System.Tuple<IList<AgentInformation>, int> GetVuemAgentInfo(AgentInformationQueryFilter queryFilter);
        /// <summary>
        /// siteId is a nullable long here, unlike the plain long site ids elsewhere, so null is a
        /// legal value on the wire. What null selects is decided by the service.
        /// </summary>
        [OperationContract]
        AgentInformationCount GetAgentCount(long? siteId, QueryCountProperties queryCountProperties);
        /// <summary>
        /// Takes no arguments, so the caller does not choose what counts as expired. The bool is
        /// the service's answer.
        /// </summary>
        [OperationContract]
        bool DeleteExpiredAgentInfomation();
        /// <summary>
        /// Deletes one agent record by long id. The contract also offers separate deletes for agent
        /// statistics, agent-related user information and session statistics by agent, each taking
        /// the same agent id. A caller clearing all of an agent's data therefore issues several
        /// calls, unless the service removes that data on its own.
        /// </summary>
        [OperationContract]
        bool DeleteVuemAgentInformation(long agentId);
        [OperationContract]
        AgentInformation GetVuemAgentInformationById(long agentId);
        /// <summary>
        /// A second single-agent lookup, keyed by device name instead of the long id used by the
        /// call above.
        /// </summary>
        [OperationContract]
        AgentInformation GetVuemAgentInformationByDeviceName(string deviceName);
        [OperationContract]
        IList<NonDomainJoinedAgentInfo> GetRemainingNonDomainJoinedAgentInformation();
        /// <summary>
        /// siteId and agentId are adjacent longs, so swapping them compiles without complaint. The
        /// Guid and the two DateTime values follow in that order.
        /// </summary>
        [OperationContract]
        IList<AgentStatistic> GetVuemAgentStatistics(long siteId, long agentId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        bool DeleteVuemAgentStatistics(long agentId);
        /// <summary>
        /// Returns VUEMAgentLogItem, the same element type as GetAgentLog in the registration log
        /// group, but takes no site, date, action or agent filter.
        /// </summary>
        [OperationContract]
        IList<VUEMAgentLogItem> GetVuemAgentRegistrations();

        //---- Available user --------------------------------------------------------------------
        [OperationContract]
        System.Tuple<IList<UserInformation>, int> GetVuemUserInfo(UserInformationQueryFilter queryFilter);
        /// <summary>
        /// Takes a nullable site id, like GetAgentCount. GetVuemUserInfo above returns its users
        /// with an int in a System.Tuple, the same way GetVuemAgentInfo does.
        /// </summary>
        [OperationContract]
        UserInformationCount GetUserCount(long? siteId, QueryUserCountProperties queryCountProperties);
        [OperationContract]
        bool DeleteExpiredUserInfomation();
        /// <summary>
        /// Every date range in this contract passes the start before the end, as dateFrom and
        /// dateTo do here.
        /// </summary>
        [OperationContract]
        IList<UserInformation> GetVuemUserInformations(long siteId, long agentId,
            System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        bool DeleteVuemUserInformation(long idUser);
        [OperationContract]
        bool DeleteAgentRelatedVuemUserInformation(long idAgent);
        /// <summary>
        /// Takes three longs in a row (siteId, userId, agentId), so a swap between them compiles.
        /// The session Guid and the date range follow.
        /// </summary>
        [OperationContract]
        IList<UserStatistic> GetVuemUserSessionStatistics(long siteId,
            long userId, long agentId, System.Guid sessionGuid, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// Session statistics are deleted either by agent or by user, each through its own call
        /// taking one long id. No single call takes both.
        /// </summary>
        [OperationContract]
        bool DeleteVuemUserSessionStatisticByAgent(long idAgent);
        [OperationContract]
        bool DeleteVuemUserSessionStatisticByUser(long idUser);

        //---- Report -----------------------------------------------------------------------
        [OperationContract]
        System.Tuple<IList<Vuem.Common.Libraries.Report.AgentReportItem>, long> GetAgentReports(Vuem.Common.Libraries.Report.AgentReportQueryFilter queryFilter);
        /// <summary>
        /// Takes the same filter type as GetAgentReports above, so a filter built for viewing can
        /// be passed here unchanged. GetAgentReports pairs its items with a long rather than the
        /// int used by the agent and user info tuples, so storing that value in an int needs a
        /// narrowing cast.
        /// </summary>
        [OperationContract]
        bool DeleteAgentReports(Vuem.Common.Libraries.Report.AgentReportQueryFilter queryFilter);
        /// <summary>
        /// Returns a Guid rather than report data. The site id is nullable, and the window is a
        /// count of days, for example 30, instead of a pair of dates.
        /// </summary>
        [OperationContract]
        System.Guid GetUsageReportResult(long? siteId, int days, UsageReportProperty property);
        /// <summary>
        /// Recording and updating a single report item share one operation, which answers with a
        /// bool.
        /// </summary>
        [OperationContract]
        bool RecordOrUpdateAgentReportItem(Vuem.Common.Libraries.Report.AgentReportItem item);

        //---- Action Groups --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMActionGroup> GetVuemActionGroupsList();
        /// <summary>
        /// The name-to-id lookup returns a long, while the reverse lookup below and the delete take
        /// the id as a string.
        /// </summary>
        [OperationContract]
        long GetVuemActionGroupIdByName(string actionGroupName, long siteId);
        [OperationContract]
        string GetVuemActionGroupNameById(string actionGroupId);
        [OperationContract]
        bool DoVuemActionGroupNameExists(string actionGroupName, long siteId);

        /// <summary>
        /// Despite the plural in their names, create, update and delete each take a single group
        /// object or a single string id.
        /// </summary>
        [OperationContract]
        bool CreateVuemActionGroups(VUEMActionGroup actionGroupItem);
        [OperationContract]
        bool UpdateVuemActionGroups(VUEMActionGroup actionGroupItem);
        [OperationContract]
        bool DeleteVuemActionGroups(string actionGroupId);

        //--- Action Group Templates -----------------------------
        [OperationContract]
        IList<VUEMActionGroupTemplate> GetActionsTemplatesList();
        /// <summary>
        /// Lists templates for one action group by its string id. The properties call below adds an
        /// int action type and a long action id to that string id and returns a string.
        /// </summary>
        [OperationContract]
        IList<VUEMActionGroupTemplate> GetActionsTemplatesListByActionGroupId(string actionGroupId);

        /// <summary>
        /// Mixes three id forms: the group as a string, the action type as an int and the action as
        /// a long, for example ("5", 2, 40). GetEventTriggerAssociations takes the action type as a
        /// string instead.
        /// </summary>
        [OperationContract]
        string GetActionProperties(string actionGroupId, int actionType, long idAction);
        /// <summary>
        /// Twelve per-kind reads follow, one for each action kind defined above. Each takes the
        /// same string action group id and returns that kind's list type.
        /// </summary>
        [OperationContract]
        IList<VUEMApplication> GetVuemAppsByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMPrinter> GetVuemPrintersByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMNetDrive> GetVuemNetDrivesByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMVirtualDrive> GetVuemVirtualDrivesByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMRegValue> GetVuemRegValuesByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMEnvVariable> GetVuemEnvVariablesByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMPort> GetVuemPortsByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMIniFileOp> GetVuemIniFileOpsByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMExtTask> GetVuemExtTasksByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMFileSystemOp> GetVuemFileSystemOpsByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMUserDSN> GetVuemUserDsnsByActionGroupId(string actionGroupId);
        [OperationContract]
        IList<VUEMFileAssoc> GetVuemFileAssocsByActionGroupId(string actionGroupId);
        /// <summary>
        /// Checks the group by its string id only. No site or user argument is taken.
        /// </summary>
        [OperationContract]
        bool DoActionGroupAssigned(string actionGroupId);
        [OperationContract]
        bool CreateVuemActionGroupsTemplates(VUEMActionGroupTemplate actionGroupTemplateItem);
        [OperationContract]
        bool UpdateVuemActionGroupsTemplates(VUEMActionGroupTemplate actionGroupTemplateItem);
        /// <summary>
        /// Deletes by passing the whole template object rather than an id, so the caller must hold
        /// the object first, for example from GetActionsTemplatesListByActionGroupId.
        /// </summary>
        [OperationContract]
        bool DeleteVuemActionGroupsTemplates(VUEMActionGroupTemplate actionGroupTemplateItem);

        //----Assigned Action Groups ---------------------------------------------------
        [OperationContract]
        IList<VUEMAssignedActionGroup> GetVuemAssignedActionGroupsList();
        /// <summary>
        /// Narrows the assigned groups to one user by a string id, while the call above takes no
        /// filter.
        /// </summary>
        [OperationContract]
        IList<VUEMAssignedActionGroup> GetVuemAssignedActionGroupsListByUserId(string assignedUserId);

        /// <summary>
        /// Properties are listed per assigned action group id, a string, so each property belongs
        /// to one assigned group.
        /// </summary>
        [OperationContract]
        IList<VUEMAssignedActionGroupProperty> GetVuemAssignedActionGroupsPropertiesList(string assignedActionGroupId);

        /// <summary>
        /// These twelve per-kind reads mirror the action group reads above but take an assigned
        /// action group id. Both ids are strings, so passing the wrong one compiles.
        /// </summary>
        [OperationContract]
        IList<VUEMApplication> GetVuemAppsByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMPrinter> GetVuemPrintersByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMNetDrive> GetVuemNetDrivesByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMVirtualDrive> GetVuemVirtualDrivesByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMRegValue> GetVuemRegValuesByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMEnvVariable> GetVuemEnvVariablesByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMPort> GetVuemPortsByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMIniFileOp> GetVuemIniFileOpsByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMExtTask> GetVuemExtTasksByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMFileSystemOp> GetVuemFileSystemOpsByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMUserDSN> GetVuemUserDsnsByAssignedActionGroupId(string assignedActionGroupId);
        [OperationContract]
        IList<VUEMFileAssoc> GetVuemFileAssocsByAssignedActionGroupId(string assignedActionGroupId);

        /// <summary>
        /// Groups and their properties are written by separate calls, and the contract declares no
        /// transaction flow. If the second call fails, the first call's change stays in effect.
        /// </summary>
        [OperationContract]
        bool CreateVuemAssignedActionGroup(VUEMAssignedActionGroup assignedActionGroupItem);
        [OperationContract]
        bool CreateVuemAssignedActionGroupProperty(VUEMAssignedActionGroupProperty assignedActionGroupPropertyItem);

        [OperationContract]
        bool UpdateVuemAssignedActionGroup(VUEMAssignedActionGroup assignedActionGroupItem);
        [OperationContract]
        bool UpdateVuemAssignedActionGroupProperty(VUEMAssignedActionGroupProperty assignedActionGroupPropertyItem);

        /// <summary>
        /// Deletes take the whole object for both groups and properties, as the template delete
        /// does.
        /// </summary>
        [OperationContract]
        bool DeleteVuemAssignedActionGroup(VUEMAssignedActionGroup assignedActionGroupItem);
        [OperationContract]
        bool DeleteVuemAssignedActionGroupProperty(VUEMAssignedActionGroupProperty assignedActionGroupPropertyItem);

        /// <summary>
        /// Takes the action group id as a string, together with a long site id and a long item id.
        /// </summary>
        [OperationContract]
        bool IsVuemAssignedActionGroupExists(string actionGroupId, long siteId, long itemId);
        /// <summary>
        /// Takes the drive letter as a string and the action group id as a long, whereas the other
        /// action group calls take that id as a string.
        /// </summary>
        [OperationContract]
        bool IsDriverLetterBeAssignedInUsersActionGroupOrActions(string DriverLetter, long ActionGroupId);

        //---- User Change log --------------------------------------------------------------------
        [OperationContract]
        IList<VUEMChangeLogItem> GetChangesLog(long siteId, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// Clears one site's log by long id. The read above needs a date range but the clear does
        /// not, so the clear is not limited to the range last viewed.
        /// </summary>
        [OperationContract]
        bool ClearChangesLog(long siteId);

        //---- Agent Registration Log -------------------------------------------------------------
        [OperationContract]
        IList<VUEMAgentLogItem> GetAgentLog(long siteId, System.DateTime dateFrom,
            System.DateTime dateTo, AgentLogAction action, long agentId);
        /// <summary>
        /// Takes only a site id, while GetAgentLog above also filters by dates, AgentLogAction and
        /// agent id. The clear cannot be narrowed by any of those.
        /// </summary>
        [OperationContract]
        bool ClearAgentLog(long siteId);

        //---- Wake Up -------------------------------------------------------------
        [OperationContract]
        IList<long> AssignAgentCallbackTasks(System.Collections.Generic.IList<AgentTaskItem> tasks);
        /// <summary>
        /// Takes a list of long ids, the same type AssignAgentCallbackTasks above returns, so its
        /// result can be passed straight through to read the task history.
        /// </summary>
        [OperationContract]
        IList<AgentTaskHistoryItem> GetAgentCallbackTaskStatus(System.Collections.Generic.IList<long> assignedTaskIds);
        /// <summary>
        /// Takes a concrete List&lt;AgentInformation&gt; rather than an IList, unlike the other
        /// collection parameters in this contract.
        /// </summary>
        [OperationContract]
        bool ApplyAgentHostsTask(long taskId, long taskRevisionId, List<AgentInformation> agents);
        /// <summary>
        /// The optional taskParam default of null is filled in by the C# compiler at each call site
        /// compiled against this interface. It is not part of the service description, so clients
        /// generated from metadata must pass it explicitly.
        /// </summary>
        [OperationContract]
        bool ApplyAgentHostTask(long taskId, long taskRevisionId,
            AgentInformation agent, string taskParam = null);
        /// <summary>
        /// Reads one task's status by a long assigned task id, where GetAgentCallbackTaskStatus
        /// above reads many at once.
        /// </summary>
        [OperationContract]
        VUEMTaskStatus GetTaskStatus(long assignedTaskId);
        /// <summary>
        /// Takes the target agents as long ids, while the apply calls above take AgentInformation
        /// objects.
        /// </summary>
        [OperationContract]
        System.Collections.Generic.IList<Common.Data.Tasks.WoLAssignedTasks> WakeUpAgents(
            System.Collections.Generic.IList<long> targetAgents);

        //---- Agent monitoring -----------------------------------------------------------------
        [OperationContract]
        System.Collections.Generic.IList<LocalSystemMonitoringEntry> GetLocalSystemMonitoringEntries(
            AgentInformation agent, System.DateTime startDate , System.DateTime endDate);
        /// <summary>
        /// Process and user entries are read for one agent with no date range. The system, process,
        /// optimization and UX monitoring reads take a start and an end date.
        /// </summary>
        [OperationContract]
        System.Collections.Generic.IList<LocalProcessEntry> GetLocalProcessEntries(AgentInformation agent);
        [OperationContract]
        System.Collections.Generic.IList<LocalUserEntry> GetLocalUserEntries(AgentInformation agent);
        [OperationContract]
        System.Collections.Generic.IList<LocalProcessMonitoringEntry> GetLocalProcessMonitoringEntries(
            AgentInformation agent, System.DateTime startDate , System.DateTime endDate);
        [OperationContract]
        System.Collections.Generic.IList<LocalProcessOptimizationEntry> GetLocalProcessOptimizationEntries(
            AgentInformation agent, System.DateTime startDate , System.DateTime endDate);
        [OperationContract]
        System.Collections.Generic.IList<LocalUxMonitoringEntry> GetLocalUxMonitoringEntries(
            AgentInformation agent, System.DateTime startDate , System.DateTime endDate);

        //---- Analytics Report -----------------------------------------------------------
        [OperationContract]
        void InitializeReportBroker(string svcName, string svcPort);

        /// <summary>
        /// These averages take site, agent, a Guid and a date range. GetAverageUserExperience adds
        /// a user id between site and agent, so the long arguments do not line up the same way
        /// across these calls.
        /// </summary>
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatReportItem GetAverageCpuUsage(
            long siteId, long agentId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatReportItem GetAverageFreeMemory(
            long siteId, long agentId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatReportItem GetAverageDiskQueue(
            long siteId, long agentId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatReportItem GetAverageUserExperience(
            long siteId, long userId, long agentId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// The application reads add a long processId and an int sessionId after the three long
        /// ids. Passing a long into the int sessionId slot fails to compile, but an int fits the
        /// long processId slot silently.
        /// </summary>
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenUsedApplicationsHours(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseFloatReportItem> GetTopTenMostCpuOptimizedApplications(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// The daily CPU, memory, disk queue and context switch reads name their Guid sessionGuid,
        /// where the single averages above name it instanceGuid. In both cases the Guid sits right
        /// after agentId.
        /// </summary>
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseFloatReportItem> GetDailyCpuAverages(
            long siteId, long agentId, System.Guid sessionGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseFloatReportItem> GetDailyMemoryAverages(
            long siteId, long agentId, System.Guid sessionGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseFloatReportItem> GetDailyDiskQueueAverages(
            long siteId, long agentId, System.Guid sessionGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseFloatReportItem> GetDailyContextSwitchesAverages(
            long siteId, long agentId, System.Guid sessionGuid, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// Returns BaseLongReportItem entries, where the daily system averages above return
        /// BaseFloatReportItem, so callers handle the two as different item types.
        /// </summary>
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseLongReportItem> GetDailyUxGlobalExecutionAverages(
            long siteId, long userId, long agentId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseLoginBootReportItem> GetDailyLoginTimeAverages(
            long siteId, long userId, long agentId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseApplicationUsageReportItem> GetDailySessionCpuAverages(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseApplicationUsageReportItem> GetDailySessionMemoryAverages(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenUsedApplicationsUsers(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenApplicationsCpu(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenApplicationsMemory(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenApplicationsIoTotal(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseApplicationUsageReportItem> GetDailyApplicationsReadTransferCountAverages(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseApplicationUsageReportItem> GetDailyApplicationsWriteTransferCountAverages(
            long siteId, long userId, long agentId, long processId, int sessionId, System.Guid instanceGuid, System.DateTime dateFrom, System.DateTime dateTo);

        /// <summary>
        /// The daily login and boot reads take only a site and a date range, with no agent or user
        /// id.
        /// </summary>
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseDailyLoginBootReportItem GetDailyLoginForReport(
            long siteId, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseDailyLoginBootReportItem GetDailyBootForReport(
            long siteId, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// Takes a user id where the device read below takes a device id. Both are longs placed
        /// between the site and the dates.
        /// </summary>
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseLoginBootReportItem> GetUserLoginDurationForReport(
            long siteId, long userId, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseLoginBootReportItem> GetDeviceBootDurationForReport(
            long siteId, long deviceId, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// The trend and device-type reads take a bool the caller passes on each call. One way to
        /// derive it within this contract is to set it true when either global-admin query at the
        /// top returned true; for example, false and true give true.
        /// </summary>
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseLoginBootTrendsReportItem GetLoginTrendsForReport(
            long siteId, System.DateTime dateFrom, System.DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseLoginBootTrendsReportItem GetBootTrendsForReport(
            long siteId, System.DateTime dateFrom, System.DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseDevicesTypeReportItem GetDevicesTypeForReport(
            long siteId, System.DateTime dateFrom, System.DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);
        [OperationContract]
        System.Collections.Generic.IList<Dravenor.Common.Data.ReportItems.BaseUserSessionReportItem> GetUserSession(
            long siteId, long userId, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// The resource reads come in by-session, by-device and by-app forms. The session and app
        /// forms take an ActivityMonitoringCounter, while the device forms take a
        /// SystemMonitoringCounter.
        /// </summary>
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatRessourceReportItem GetResourceOverallAverageByUserSession(
            Dravenor.Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, System.Guid sessionGuid, string appName, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatRessourceReportItem GetResourceOverallAverageByDevice(
            Dravenor.Common.Data.Monitoring.SystemMonitoringCounter systemMonitoringCounter, string deviceName, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatRessourceReportItem GetResourceOverallAverageByApp(
            Dravenor.Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, string appName, string deviceName, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatRessourceReportItem GetDetailedResourceAverageByUserSession(
            Dravenor.Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, System.Guid sessionGuid, string appName, System.DateTime dateFrom, System.DateTime dateTo);
        /// <summary>
        /// Same arguments as the call above, except that a string sid replaces the session Guid.
        /// The two need distinct names because WCF does not allow overloaded operations within one
        /// contract.
        /// </summary>
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatRessourceReportItem GetDetailedResourceAverageByUserSessionWithSid(
            Dravenor.Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, string sid, string appName, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatRessourceReportItem GetDetailedResourceAverageByDevice(
            Dravenor.Common.Data.Monitoring.SystemMonitoringCounter systemMonitoringCounter, string deviceName, System.DateTime dateFrom, System.DateTime dateTo);
        [OperationContract]
        Dravenor.Common.Data.ReportItems.BaseFloatRessourceReportItem GetDetailedResourceAverageByApp(
            Dravenor.Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, string appName, string deviceName, System.DateTime dateFrom, System.DateTime dateTo);

        /// <summary>
        /// Takes no arguments, so the service, not the caller, decides which processes it returns.
        /// </summary>
        [OperationContract]
        System.Collections.Generic.IList<Common.Data.Monitoring.UserProcess> GetUserProcesses();

        // --- Others ---
        [OperationContract]
        LicensingState LicenseState();

        // -- App Locker --
        [OperationContract]
        IList<Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings.WemAppLockerSetting> GetAppLockerSettings();
        /// <summary>
        /// Settings are read as a list and written one setting object per call.
        /// </summary>
        [OperationContract]
        bool UpdateAppLockerSetting(Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings.WemAppLockerSetting collection);
        [OperationContract]
        IList<Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules.WemAppLockerRule> GetAllAppLockerRules();
        /// <summary>
        /// Rules can be created singly or as an IEnumerable batch. The batch call answers with one
        /// bool for the whole set, so a false does not say which rule failed.
        /// </summary>
        [OperationContract]
        bool CreateAppLockerRule(Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules.WemAppLockerRule rule);
        [OperationContract]
        bool CreateAppLockerRules(IEnumerable<Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules.WemAppLockerRule> rules);
        [OperationContract]
        bool UpdateAppLockerRule(Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules.WemAppLockerRule rule);
        [OperationContract]
        bool UpdateAppLockerRules(IEnumerable<Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules.WemAppLockerRule> rules);
        /// <summary>
        /// Rules are deleted by one long id, by a set of ids, or by site; DeleteAllAppLockerRules
        /// takes only a site id and no rule ids.
        /// </summary>
        [OperationContract]
        bool DeleteAppLockerRule(long idRule);
        [OperationContract]
        bool DeleteAppLockerRules(IEnumerable<long> ruleIds);
        [OperationContract]
        bool DeleteAllAppLockerRules(long idSite);

        // -- Privilege Management --
        [OperationContract]
        IList<Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings.WemPrivilegeMgmtSetting> GetPrivilegeMgmtSettings();
        [OperationContract]
        bool UpdatePrivilegeMgmtSetting(Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings.WemPrivilegeMgmtSetting collection);
        [OperationContract]
        IList<Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule> GetAllUserPrivilegeMgmtRules();
        /// <summary>
        /// Unlike AppLocker rules, privilege management rules are created and updated one at a time
        /// only. Deletes still come singly, batched or by site.
        /// </summary>
        [OperationContract]
        bool CreatePrivilegeMgmtRule(Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule rule);
        [OperationContract]
        bool UpdateUserPrivilegeMgmtRule(Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule rule);
        [OperationContract]
        bool DeleteUserPrivilegeMgmtRule(long idRule);
        [OperationContract]
        bool DeleteUserPrivilegeMgmtRules(IEnumerable<long> ruleIds);
        [OperationContract]
        bool DeleteAllUserPrivilegeMgmtRules(long idSite);
        /// <summary>
        /// A second delete keyed only by site id, separate from DeleteAllUserPrivilegeMgmtRules
        /// above. Both take the same long, so choosing the wrong one compiles.
        /// </summary>
        [OperationContract]
        bool DeleteControlPanelUserPrivilegeMgmtRules(long idSite);

        // --- Generic Change Retrieval ---
        [OperationContract]
        IList<VuemEntityType> GetVuemChangesByDate(DateTime lastUpdateTime);

        // --- StoreFront Settings ---
        [OperationContract]
        bool CreateVuemStorefrontSettings(VUEMStorefrontItem sfItem);

        [OperationContract]
        bool UpdateVuemStorefrontSettings(VUEMStorefrontItem sfItem);

        /// <summary>
        /// Deletes storefront settings by long id, unlike the string ids most action deletes take.
        /// </summary>
        [OperationContract]
        bool DeleteVuemStorefrontSettings(long sfdObjectId);

        [OperationContract]
        IList<VUEMStorefrontItem> GetVuemStorefrontSettings();

        /// <summary>
        /// Besides the bool result, reports through an out bool whether a service was already
        /// registered. WCF returns out parameters in the reply message, so both values arrive
        /// together.
        /// </summary>
        [OperationContract]
        bool RegisterEndpointManagementService(Vuem.Common.Libraries.EndpointManagementServiceInfo serviceInfo, out bool alreadyRegistered);

        /// <summary>
        /// Takes no id and returns a single registration rather than a list.
        /// </summary>
        [OperationContract]
        Vuem.Common.Libraries.EndpointManagementServiceInfo GetRegisteredEndpointManagementService();

        /// <summary>
        /// Takes no arguments, matching the single-registration read above.
        /// </summary>
        [OperationContract]
        bool UnregisterEndpointManagementService();

        // ---- Group Policy ----------------------------

        [OperationContract]
        IList<Vuem.Common.Libraries.GroupPolicy.GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings();

        [OperationContract]
        bool UpdateGroupPolicyGlobalSetting(Vuem.Common.Libraries.GroupPolicy.GroupPolicyGlobalSetting setting);

        /// <summary>
        /// The getRegOperations default of false applies only to callers compiled against this
        /// interface. Clients built from service metadata do not see the default and must pass the
        /// flag.
        /// </summary>
        [OperationContract]
        IList<Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject> GetAllGroupPolicyObjects(bool getRegOperations = false);

        [OperationContract]
        IList<Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject> GetGroupPolicyObjectsBySite(long siteId, bool getRegOperations = false);

        /// <summary>
        /// Policy objects are addressed either by long id or by Guid. Reads, updates, deletes and
        /// assignment queries each have both forms, and each form is a separately named operation.
        /// </summary>
        [OperationContract]
        Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject GetGroupPolicyObject(long objectId);

        [OperationContract]
        Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject GetGroupPolicyObjectByGuid(Guid guid);

        /// <summary>
        /// Returns a bool and hands back the object the service produces through an out parameter,
        /// so the caller gets it without a second read.
        /// </summary>
        [OperationContract]
        bool CreateGroupPolicyObject(Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject policy, out Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject result);

        [OperationContract]
        bool UpdateGroupPolicyObject(Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject policy);

        /// <summary>
        /// Takes the same object type as the update by id above; only the operation name selects
        /// the Guid form.
        /// </summary>
        [OperationContract]
        bool UpdateGroupPolicyObjectByGuid(Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject policy);

        [OperationContract]
        bool DeleteGroupPolicyObject(long objectId);

        [OperationContract]
        bool DeleteGroupPolicyObjectByGuid(Guid guid);

        /// <summary>
        /// Assignments can be listed by site, by object id, by object Guid or by item id, each
        /// through its own call.
        /// </summary>
        [OperationContract]
        IList<Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment> GetGroupPolicyAssignmentsBySite(long siteId);

        [OperationContract]
        IList<Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment> GetGroupPolicyAssignmentsByObject(long objectId);

        [OperationContract]
        IList<Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment> GetGroupPolicyAssignmentsByGuid(Guid guid);

        [OperationContract]
        IList<Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment> GetGroupPolicyAssignmentsByItem(long itemId);

        [OperationContract]
        Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment GetGroupPolicyAssignment(long assignmentId);

        /// <summary>
        /// The deletes mirror the four list keys, plus a single delete by assignment id. Each
        /// answers with a bool.
        /// </summary>
        [OperationContract]
        bool DeleteGroupPolicyAssignmentsBySite(long siteId);

        [OperationContract]
        bool DeleteGroupPolicyAssignmentsByObject(long objectId);

        [OperationContract]
        bool DeleteGroupPolicyAssignmentsByGuid(Guid guid);

        [OperationContract]
        bool DeleteGroupPolicyAssignmentsByItem(long itemId);

        [OperationContract]
        bool DeleteGroupPolicyAssignment(long assignmentId);

        /// <summary>
        /// Unlike most creates in this contract, this one and the Guid form below return the
        /// assignment object rather than a bool.
        /// </summary>
        [OperationContract]
        Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment CreateGroupPolicyAssignment(Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment assignment);

        [OperationContract]
        Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment CreateGroupPolicyAssignmentWithGuid(Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment assignment);


        [OperationContract]
        bool UpdateGroupPolicyAssignment(Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment assignment);

        // --- Process Hierarchy Control ---
        [OperationContract]
        IList<Vuem.Common.Libraries.ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings();

        [OperationContract]
        bool UpdateProcessHierarchyControlSetting(Vuem.Common.Libraries.ProcessHierarchyControlSetting settting);

        [OperationContract]
        IList<Vuem.Common.Libraries.ProcessHierarchyControlRule> GetAllProcessHierarchyControlRules();

        [OperationContract]
        bool CreateProcessHierarchyControlRule(Vuem.Common.Libraries.ProcessHierarchyControlRule rule);

        [OperationContract]
        bool UpdateProcessHierarchyControlRule(Vuem.Common.Libraries.ProcessHierarchyControlRule rule);

        [OperationContract]
        bool DeleteProcessHierarchyControlRule(long idRule);

        /// <summary>
        /// Takes a set of rule ids, unlike DeleteAllAppLockerRules, which takes a site id. The call
        /// keyed by site id alone is DeleteSiteProcessHierarchyControlRules below.
        /// </summary>
        [OperationContract]
        bool DeleteAllProcessHierarchyControlRules(IEnumerable<long> ruleIds);

        [OperationContract]
        bool DeleteSiteProcessHierarchyControlRules(long siteId);

        // --- Global Parameters ---
        [OperationContract]
        string GetDatabaseCompatibleVersion();

        /// <summary>
        /// Parameters are read as a list and updated one parameter object per call. The version
        /// string above is a separate call.
        /// </summary>
        [OperationContract]
        IList<Vuem.Common.Libraries.GlobalParameter> GetGlobalParameters();

        [OperationContract]
        bool UpdateGlobalParameters(Vuem.Common.Libraries.GlobalParameter parameter);

        // --- Universal Claims ---
        [OperationContract]
        Vuem.Common.Libraries.UniversalClaimItem GetUniversalClaim(string oid, Vuem.Common.Libraries.DirectoryContext directoryContext = null);

        /// <summary>
        /// Claims are read one at a time by oid, with an optional DirectoryContext that defaults to
        /// null for callers compiled against this interface. Claims are written singly here or as a
        /// batch below; the batch answers with one bool for all items.
        /// </summary>
        [OperationContract]
        bool UpdateUniversalClaim(Vuem.Common.Libraries.UniversalClaimItem universalClaim);

        [OperationContract]
        bool UpdateUniversalClaims(IEnumerable<Vuem.Common.Libraries.UniversalClaimItem> universalClaims);

        // --- Machine Identities ---
        [OperationContract]
        Vuem.Common.Libraries.MachineIdentityItem GetMachineIdentity(string sid, Vuem.Common.Libraries.MachineIdentityQueryOptions option = null);

        /// <summary>
        /// Machine identities follow the claims pattern: a single read by sid with an optional
        /// options object that defaults to null, then single and batch updates.
        /// </summary>
        [OperationContract]
        bool UpdateMachineIdentity(Vuem.Common.Libraries.MachineIdentityItem machineIdentity);

        [OperationContract]
        bool UpdateMachineIdentities(IEnumerable<Vuem.Common.Libraries.MachineIdentityItem> machineIdentities);

        // --- Event Triggers ---
        
        // Create or Delete Event Triggers
        [OperationContract]
        Vuem.Common.Libraries.EventTrigger CreateEventTrigger(Vuem.Common.Libraries.EventTrigger eventTrigger);
        /// <summary>
        /// CreateEventTrigger above returns the trigger object. Reads take a long id, and update
        /// and delete answer with a bool.
        /// </summary>
        [OperationContract]
        Vuem.Common.Libraries.EventTrigger GetEventTriggerById(long id);
        [OperationContract]
        IList<Vuem.Common.Libraries.EventTrigger> GetAllEventTriggers();
        [OperationContract]
        bool UpdateEventTrigger(Vuem.Common.Libraries.EventTrigger eventTrigger);
        [OperationContract]
        bool DeleteEventTriggerById(long id);

        // Create or Delete Event Trigger Association
        [OperationContract]
        IList<Vuem.Common.Libraries.EventTriggerAssociation> GetAllEventTriggerAssociations();
        /// <summary>
        /// For one action, chosen by a string action type and a long id, returns each association
        /// paired with its trigger in a System.Tuple, read as Item1 and Item2.
        /// </summary>
        [OperationContract]
        IList<Tuple<Vuem.Common.Libraries.EventTriggerAssociation, Vuem.Common.Libraries.EventTrigger>> GetEventTriggerAssociations(string actionType, long actionId);
        [OperationContract]
        Vuem.Common.Libraries.EventTriggerAssociation GetEventTriggerAssociationById(long id);
        /// <summary>
        /// Returns the stored association, as CreateEventTrigger returns the trigger. Associations
        /// and triggers are deleted by their own long ids through separate calls.
        /// </summary>
        [OperationContract]
        Vuem.Common.Libraries.EventTriggerAssociation CreateEventTriggerAssociation(
            Vuem.Common.Libraries.EventTriggerAssociation association);
        [OperationContract]
        bool DeleteEventTriggerAssociationById(long id);

        // --- External Service Settings ---
        [OperationContract]
        IList<Vuem.Common.Libraries.VUEMExternalServiceSetting> GetExternalServiceSettings();

        [OperationContract]
        bool UpdateExternalServiceSetting(Vuem.Common.Libraries.VUEMExternalServiceSetting parameter);

        /// <summary>
        /// Adds or updates in one call, and the item is read back by Guid rather than by long id.
        /// </summary>
        [OperationContract]
        bool AddOrUpdateUITaskItem(Vuem.Common.Libraries.UITaskItem item);

        [OperationContract]
        Vuem.Common.Libraries.UITaskItem GetUITaskItemByGuid(Guid guid);

        /// <summary>
        /// needContent selects, per call, whether content is requested. The single read by id below
        /// takes no such flag.
        /// </summary>
        [OperationContract]
        IList<Vuem.Common.Libraries.ExecutableTask> GetExecutableTasks(bool needContent);

        [OperationContract]
        Vuem.Common.Libraries.ExecutableTask GetExecutableTaskById(long IdExecutableTask);

        [OperationContract]
        bool CreateExecutableTask(Vuem.Common.Libraries.ExecutableTask item);

        [OperationContract]
        bool UpdateExecutableTask(Vuem.Common.Libraries.ExecutableTask item);

        [OperationContract]
        bool DeleteExecutableTaskById(long Id);

        [OperationContract]
        IList<Vuem.Common.Libraries.ExecutableTaskSetting> GetExecutableTaskSettings();

        [OperationContract]
        bool CreateExecutableTaskSetting(Vuem.Common.Libraries.ExecutableTaskSetting item);

        [OperationContract]
        bool UpdateExecutableTaskSetting(Vuem.Common.Libraries.ExecutableTaskSetting item);

        /// <summary>
        /// Takes both the task definition id and the site id as strings, in that order, although
        /// the name lists the site first. Every other site id in this contract is a long or
        /// nullable long, so a long site id must be converted to a string. Swapping the two string
        /// arguments compiles without complaint.
        /// </summary>
        [OperationContract]
        bool DeleteExecutableTaskSettingBySiteIdAndTaskDefinitionId(string taskDefinitionId, string siteId);

    }
}
