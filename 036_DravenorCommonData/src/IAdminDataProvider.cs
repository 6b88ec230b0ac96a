/*
 * Declares the contract for an administration data store as one interface. It covers reads,
 * existence checks, creates, updates and deletes for action records and their assignments to
 * action groups and users, plus sites, filters, settings, monitoring, reports, rules, policy
 * objects and tasks. Most mutators return only a bool, so a caller that needs the stored state or
 * a generated id reads it back through a Get member. Site scope comes in two forms: many members
 * take a long siteId, while SetCurrentSite takes a site id and several settings getters take no
 * site argument at all. Record ids cross the interface both as strings and as longs, so callers
 * convert between the two forms.
 */
#region Using namespace.

using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;


#endregion Using namespace.

namespace Dravenor.Common.Data
{
    /// <summary>
    /// Members are grouped under comment markers that name the record type they handle. Inside most
    /// groups the same order recurs: a list getter, existence checks, then Create, Update and
    /// Delete. A change to one group's signature pattern usually needs the matching change in every
    /// implementing class.
    /// </summary>
    public interface IAdminDataProvider
    {
        // [IN] Common

        void CloseIfNeeded();
        /// <summary>
        /// Get-only, so the interface lets callers read the connection state but not set it.
        /// </summary>
        bool IsConnectionOk { get; }

        // [IN] VUEMActionGroup

        IList<VUEMActionGroup> GetVuemActionGroups();
        /// <summary>
        /// The lookup is keyed by the pair of name and siteId, so the same group name has to be
        /// resolved separately for each site it is used in.
        /// </summary>
        long GetVuemActionGroupIdByName(string actionGroupName, long siteId);
        /// <summary>
        /// Takes the id as a string, while the by-name lookup above returns a long. Chaining the
        /// two needs a conversion: a returned 42L is passed here as "42".
        /// </summary>
        string GetVuemActionGroupNameById(string actionGroupId);
        /// <summary>
        /// Action groups have only this two-argument existence check, with no overload that also
        /// takes an item id, unlike the action types further down.
        /// </summary>
        bool IsVuemActionGroupExists(string actionGroupName, long siteId);
        /// <summary>
        /// The member name is plural, but it takes one VUEMActionGroup and reports success as a
        /// bool. Any id the store assigns has to be read back through GetVuemActionGroups or
        /// GetVuemActionGroupIdByName.
        /// </summary>
        bool CreateVuemActionGroups(VUEMActionGroup actionGroup);
        bool UpdateVuemActionGroups(VUEMActionGroup actionGroup);
        /// <summary>
        /// Deletes by string id. Whether the group is still assigned can be checked first through
        /// DoActionGroupAssigned, which takes the same string id.
        /// </summary>
        bool DeleteVuemActionGroups(string actionGroupId);
        /// <summary>
        /// Returns every template, while the next member narrows the result to the one action group
        /// whose string id is passed.
        /// </summary>
        IList<VUEMActionGroupTemplate> GetActionsTemplatesList();
        IList<VUEMActionGroupTemplate> GetActionsTemplatesListByActionGroupId(string actionGroupId);
        /// <summary>
        /// The result is a string, not a typed object. One action inside the group is selected by
        /// the int actionType together with the long idAction, so both values have to match the
        /// same action.
        /// </summary>
        string GetActionProperties(string actionGroupId, int actionType, long idAction);
        /// <summary>
        /// The twelve ById getters from here down share one string action group id and return one
        /// typed list per action kind. Collecting everything in a group therefore takes twelve
        /// calls. The same twelve kinds come back for assigned action groups in the getters keyed
        /// by assignedActionGroupId.
        /// </summary>
        IList<VUEMApplication> GetVuemAppsByActionGroupId(string actionGroupId);
        IList<VUEMPrinter> GetVuemPrintersByActionGroupId(string actionGroupId);
        IList<VUEMNetDrive> GetVuemNetDrivesByActionGroupId(string actionGroupId);
        IList<VUEMVirtualDrive> GetVuemVirtualDrivesByActionGroupId(string actionGroupId);
        IList<VUEMRegValue> GetVuemRegValuesByActionGroupId(string actionGroupId);
        IList<VUEMEnvVariable> GetVuemEnvVariablesByActionGroupId(string actionGroupId);
        IList<VUEMPort> GetVuemPortsByActionGroupId(string actionGroupId);
        IList<VUEMIniFileOp> GetVuemIniFileOpsByActionGroupId(string actionGroupId);
        IList<VUEMExtTask> GetVuemExtTasksByActionGroupId(string actionGroupId);
        IList<VUEMFileSystemOp> GetVuemFileSystemOpsByActionGroupId(string actionGroupId);
        IList<VUEMUserDSN> GetVuemUserDsnsByActionGroupId(string actionGroupId);
        IList<VUEMFileAssoc> GetVuemFileAssocsByActionGroupId(string actionGroupId);
        /// <summary>
        /// Takes the same string id as DeleteVuemActionGroups and answers with a bool.
        /// </summary>
        bool DoActionGroupAssigned(string actionGroupId);

        /// <summary>
        /// Template create, update and delete all take the whole VUEMActionGroupTemplate object.
        /// DeleteVuemActionGroups, by contrast, takes only a string id.
        /// </summary>
        bool CreateVuemActionGroupsTemplates(VUEMActionGroupTemplate actionGroupTemplateItem);
        bool UpdateVuemActionGroupsTemplates(VUEMActionGroupTemplate actionGroupTemplateItem);
        bool DeleteVuemActionGroupsTemplates(VUEMActionGroupTemplate actionGroupTemplateItem);

        // [IN] VUEMApplication

        IList<VUEMApplication> GetVuemApplications();
        /// <summary>
        /// Each action type from here down has two existence overloads. This form checks a name
        /// within one site. The three-argument form adds a long itemId, so a caller that holds a
        /// record id can pass it as well. Both forms return bool.
        /// </summary>
        bool IsVuemApplicationExists(string applicationName, long siteId);
        /// <summary>
        /// The overloads differ only by the trailing long itemId, so the compiler picks the form by
        /// argument count alone.
        /// </summary>
        bool IsVuemApplicationExists(string applicationName, long siteId, long itemId);
        /// <summary>
        /// Create and Update take the full VUEMApplication and return only success. Delete takes
        /// the id as a string, so a numeric id read from a stored object has to be converted first.
        /// </summary>
        bool CreateVuemApplication(VUEMApplication application);
        bool UpdateVuemApplication(VUEMApplication application);
        /// <summary>
        /// Whether the application is still assigned to a user can be checked first through
        /// IsVuemApplicationAssigned, which also takes a string id.
        /// </summary>
        bool DeleteVuemApplication(string applicationId);

        // [IN] VUEMEnvVariable

        IList<VUEMEnvVariable> GetVuemEnvironmentVariables();
        bool IsVuemEnvironmentVariableExists(string environmentVariableName, long siteId);
        bool IsVuemEnvironmentVariableExists(string environmentVariableName, long siteId, long itemId);
        /// <summary>
        /// Follows the same bool-returning create, update and string-id delete shape as the other
        /// action types.
        /// </summary>
        bool CreateVuemEnvironmentVariable(VUEMEnvVariable environmentVariable);
        bool UpdateVuemEnvironmentVariable(VUEMEnvVariable environmentVariable);
        bool DeleteVuemEnvironmentVariable(string environmentVariableId);

        // [IN] VUEMExtTask

        IList<VUEMExtTask> GetVuemExternalTasks();
        /// <summary>
        /// By-name lookup returns a long and the by-id getter below takes a long, so these two
        /// chain without conversion. DeleteVuemExternalTask still takes a string id.
        /// </summary>
        long GetVuemExtTaskIdByName(string actionName, long siteId);
        /// <summary>
        /// External tasks are the only action type in these groups with a single-record getter
        /// keyed by a long id.
        /// </summary>
        VUEMExtTask GetVuemExtTaskById(long externalTaskId);
        /// <summary>
        /// Same two-overload existence pattern as the other action types: name and site, or name,
        /// site and a long itemId.
        /// </summary>
        bool IsVuemExternalTaskExists(string externalTaskName, long siteId);
        bool IsVuemExternalTaskExists(string externalTaskName, long siteId, long itemId);
        bool CreateVuemExternalTask(VUEMExtTask externalTask);
        bool UpdateVuemExternalTask(VUEMExtTask externalTask);
        bool DeleteVuemExternalTask(string externalTaskId);

        // [IN] VUEMFileAssoc

        IList<VUEMFileAssoc> GetVuemFileAssociations();
        bool IsVuemFileAssociationExists(string fileAssociationName, long siteId);
        bool IsVuemFileAssociationExists(string fileAssociationName, long siteId, long itemId);
        /// <summary>
        /// Success is reported as a bool. The stored record has to be fetched again through the
        /// list getter if the caller needs it.
        /// </summary>
        bool CreateVuemFileAssociation(VUEMFileAssoc fileAssociation);
        bool UpdateVuemFileAssociation(VUEMFileAssoc fileAssociation);
        /// <summary>
        /// The id is a string, matching the string id taken by IsVuemFileAssociationAssigned.
        /// </summary>
        bool DeleteVuemFileAssociation(string fileAssociationId);

        // [IN] VUEMFileSystemOp

        IList<VUEMFileSystemOp> GetVuemFileSystemOperations();
        bool IsVuemFileSystemOperationExists(string fileSystemOperationName, long siteId);
        bool IsVuemFileSystemOperationExists(string fileSystemOperationName, long siteId, long itemId);
        bool CreateVuemFileSystemOperation(VUEMFileSystemOp fileSystemOperation);
        bool UpdateVuemFileSystemOperation(VUEMFileSystemOp fileSystemOperation);
        /// <summary>
        /// Deletes by string id, like the other action types.
        /// </summary>
        bool DeleteVuemFileSystemOperation(string fileSystemOperationId);

        // [IN] VUEMIniFileOp

        IList<VUEMIniFileOp> GetVuemIniFileOperations();
        bool IsVuemIniFileOperationExists(string iniFileOperationName, long siteId);
        bool IsVuemIniFileOperationExists(string iniFileOperationName, long siteId, long itemId);
        bool CreateVuemIniFileOperation(VUEMIniFileOp iniFileOperation);
        bool UpdateVuemIniFileOperation(VUEMIniFileOp iniFileOperation);
        /// <summary>
        /// Takes a string id, matching IsVuemIniFileOperationAssigned.
        /// </summary>
        bool DeleteVuemIniFileOperation(string iniFileOperationId);

        // [IN] VUEMNetDrive

        IList<VUEMNetDrive> GetVuemNetworkDrives();
        bool IsVuemNetworkDriveExists(string networkDriveName, long siteId);
        bool IsVuemNetworkDriveExists(string networkDriveName, long siteId, long itemId);
        /// <summary>
        /// Returns only success. A drive letter already in use for a group can be checked through
        /// IsDriverLetterBeAssignedInUsersActionGroupOrActions.
        /// </summary>
        bool CreateVuemNetworkDrive(VUEMNetDrive networkDrive);
        bool UpdateVuemNetworkDrive(VUEMNetDrive networkDrive);
        /// <summary>
        /// The string id here matches the one taken by IsVuemNetworkDriveAssigned.
        /// </summary>
        bool DeleteVuemNetworkDrive(string networkDriveId);

        // [IN] VUEMPort

        IList<VUEMPort> GetVuemPorts();
        bool IsVuemPortExists(string portName, long siteId);
        bool IsVuemPortExists(string portName, long siteId, long itemId);
        bool CreateVuemPort(VUEMPort port);
        bool UpdateVuemPort(VUEMPort port);
        /// <summary>
        /// Deletes by string id.
        /// </summary>
        bool DeleteVuemPort(string portId);

        // [IN] VUEMPrinter

        IList<VUEMPrinter> GetVuemPrinters();
        bool IsVuemPrinterExists(string printerName, long siteId);
        bool IsVuemPrinterExists(string printerName, long siteId, long itemId);
        bool CreateVuemPrinter(VUEMPrinter printer);
        bool UpdateVuemPrinter(VUEMPrinter printer);
        /// <summary>
        /// Deletes by string id, matching IsVuemPrinterAssigned.
        /// </summary>
        bool DeleteVuemPrinter(string printerId);

        // [IN] VUEMRegValue

        IList<VUEMRegValue> GetVuemRegistryValues();
        bool IsVuemRegistryValueExists(string registryValueName, long siteId);
        bool IsVuemRegistryValueExists(string registryValueName, long siteId, long itemId);
        bool CreateVuemRegistryValue(VUEMRegValue registryValue);
        bool UpdateVuemRegistryValue(VUEMRegValue registryValue);
        /// <summary>
        /// Deletes by string id.
        /// </summary>
        bool DeleteVuemRegistryValue(string registryValueId);

        // [IN] VUEMUserDSN

        IList<VUEMUserDSN> GetVuemUserDsns();
        bool IsVuemUserDsnExists(string userDsnName, long siteId);
        bool IsVuemUserDsnExists(string userDsnName, long siteId, long itemId);
        bool CreateVuemUserDsn(VUEMUserDSN userDsn);
        bool UpdateVuemUserDsn(VUEMUserDSN userDsn);
        /// <summary>
        /// Deletes by string id.
        /// </summary>
        bool DeleteVuemUserDsn(string userDsnId);

        // [IN] VUEMVirtualDrive

        IList<VUEMVirtualDrive> GetVuemVirtualDrives();
        bool IsVuemVirtualDriveExists(string virtualDriveName, long siteId);
        /// <summary>
        /// The parameter is spelled virtualDiveName, so a caller using named arguments must write
        /// that spelling, not the one used by the two-argument overload above.
        /// </summary>
        bool IsVuemVirtualDriveExists(string virtualDiveName, long siteId, long itemId);
        bool CreateVuemVirtualDrive(VUEMVirtualDrive virtualDrive);
        bool UpdateVuemVirtualDrive(VUEMVirtualDrive virtualDrive);
        /// <summary>
        /// Deletes by string id, matching IsVuemVirtualDriveAssigned.
        /// </summary>
        bool DeleteVuemVirtualDrive(string virtualDriveId);

        // [IN] VUEMAdministrator

        IList<VUEMAdministrator> GetVuemAdministrators();

        /// <summary>
        /// Administrator existence takes a name only, with no siteId, unlike the action types. The
        /// overload further down adds only a long itemId.
        /// </summary>
        bool IsVuemAdministratorExists(string administratorName);

        /// <summary>
        /// Returns nothing, so any result of the access check is not available to the caller as a
        /// value.
        /// </summary>
        void ValidateAdminAccess();

        /// <summary>
        /// The three global checks take no arguments, so the administrator they answer for is not
        /// chosen by the caller.
        /// </summary>
        bool GetVuemAdministratorIsGlobalAdmin();
        bool GetVuemAdministratorIsGlobalFullAccessAdmin();
        bool GetVuemAdministratorIsGlobalReadOnlyAdmin();

        /// <summary>
        /// This overload sits apart from the name-only form above but differs from it only by the
        /// long itemId.
        /// </summary>
        bool IsVuemAdministratorExists(string administratorName, long itemId);
        /// <summary>
        /// Administrator mutators follow the common pattern: the full object for create and update,
        /// and a string id for delete.
        /// </summary>
        bool CreateVuemAdministrator(VUEMAdministrator administrator);
        bool UpdateVuemAdministrator(VUEMAdministrator administrator);
        bool DeleteVuemAdministrator(string administratorId);

        /// <summary>
        /// Returns the level as a VUEMAdminAuthorization with no arguments. The next member returns
        /// the same type for the global level, so a caller that needs both makes two calls.
        /// </summary>
        VUEMAdminAuthorization GetVuemAdministratorAuthorizationLevel();
        VUEMAdminAuthorization GetVuemAdministratorGlobalAuthorizationLevel();

        // [IN] VUEMAgentConfigurationSetting

        bool SetCurrentSite(long siteId);
        /// <summary>
        /// No site parameter, unlike most list getters with siteId in the groups above.
        /// </summary>
        IList<VUEMAgentConfigurationSetting> GetVuemAgentConfigurationSettings();
        bool UpdateVuemAgentConfigurationSettings(VUEMAgentConfigurationSetting agentConfigurationSettings);

        // [IN] VUEMAssignedActionGroup

        IList<VUEMAssignedActionGroup> GetVuemAssignedActionGroups();
        IList<VUEMAssignedActionGroup> GetVuemAssignedActionGroups(string assignedUserId);
        /// <summary>
        /// Properties are keyed by the string id of an assigned action group, not by the action
        /// group's own id.
        /// </summary>
        IList<VUEMAssignedActionGroupProperty> GetVuemAssignedActionGroupsProperties(string assignedActionGroupId); 
        /// <summary>
        /// The twelve getters from here mirror the by-action-group ones above, returning the same
        /// types but keyed by assignedActionGroupId.
        /// </summary>
        IList<VUEMApplication> GetVuemAppsByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMPrinter> GetVuemPrintersByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMNetDrive> GetVuemNetDrivesByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMVirtualDrive> GetVuemVirtualDrivesByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMRegValue> GetVuemRegValuesByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMEnvVariable> GetVuemEnvVariablesByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMPort> GetVuemPortsByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMIniFileOp> GetVuemIniFileOpsByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMExtTask> GetVuemExtTasksByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMFileSystemOp> GetVuemFileSystemOpsByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMUserDSN> GetVuemUserDsnsByAssignedActionGroupId(string assignedActionGroupId);
        IList<VUEMFileAssoc> GetVuemFileAssocsByAssignedActionGroupId(string assignedActionGroupId);

        /// <summary>
        /// Assigned action groups and their properties are created, updated and deleted by passing
        /// whole objects. Even the Delete members take an object rather than an id.
        /// </summary>
        bool CreateVuemAssignedActionGroup(VUEMAssignedActionGroup assignedActionGroup);
        bool CreateVuemAssignedActionGroupProperty(VUEMAssignedActionGroupProperty assignedActionGroupProperty);
        bool UpdateVuemAssignedActionGroup(VUEMAssignedActionGroup assignedActionGroup);
        bool UpdateVuemAssignedActionGroupProperty(VUEMAssignedActionGroupProperty assignedActionGroupProperty);
        /// <summary>
        /// Deletes by object, unlike the per-action assignment deletes below, which take two string
        /// ids.
        /// </summary>
        bool DeleteVuemAssignedActionGroup(VUEMAssignedActionGroup assignedActionGroup);
        bool DeleteVuemAssignedActionGroupProperty(VUEMAssignedActionGroupProperty assignedActionGroupProperty);
        /// <summary>
        /// Takes the action group id as a string and the site and item ids as longs. All three are
        /// needed, with no shorter overload.
        /// </summary>
        bool IsVuemAssignedActionGroupExists(string actionGroupId, long siteId, long itemId);

        /// <summary>
        /// The action group id is a long here, while the other action group members take a string.
        /// Its parameters are capitalised, so named-argument callers write DriverLetter and
        /// ActionGroupId.
        /// </summary>
        bool IsDriverLetterBeAssignedInUsersActionGroupOrActions(string DriverLetter, long ActionGroupId);

        // [IN] Actions

        // VUEMAssignedApplication

        IList<VUEMAssignedApplication> GetVuemAssignedApplications(string assignedUserId);
        /// <summary>
        /// The per-user list takes a long idSite on top of the string user id and returns
        /// VUEMUserAssignedApplication items, not the VUEMAssignedApplication type of the getter
        /// above.
        /// </summary>
        IList<VUEMUserAssignedApplication> GetVuemUserAssignedAppsList(string assignedUserId, long idSite);
        bool CreateVuemAssignedApplication(VUEMAssignedApplication assignedApplication);
        bool UpdateVuemAssignedApplication(VUEMAssignedApplication assignedApplication);
        /// <summary>
        /// A single assignment is found by the pair of string ids. Passing only the action id is
        /// not offered.
        /// </summary>
        VUEMAssignedApplication GetVuemAssignedApplicationById(string assignedApplicationId, string assignedUserId);
        /// <summary>
        /// Takes the same pair as the getter above, so a caller can test for presence before
        /// fetching.
        /// </summary>
        bool IsVuemAssignedApplicationExists(string assignedApplicationId, string assignedUserId);
        /// <summary>
        /// Resolves the pair of string ids to a long. The filter rule lookup below takes the same
        /// pair and also returns a long.
        /// </summary>
        long GetVuemAssignedApplicationId(string assignedApplicationId, string assignedUserId);
        /// <summary>
        /// The filter rule id comes back as a long, while GetVuemFilterRuleNameById takes a long,
        /// so the two chain without conversion.
        /// </summary>
        long GetVuemAssignedApplicationFilterRuleId(string assignedApplicationId, string assignedUserId);
        /// <summary>
        /// Removes the one assignment named by the pair of string ids.
        /// </summary>
        bool DeleteVuemAssignedApplication(string assignedApplicationId, string assignedUserId);
        /// <summary>
        /// Takes a single string id with no user, so it answers for the action across all users'
        /// assignments it covers.
        /// </summary>
        bool IsVuemApplicationAssigned(string actionId);

        // VUEMAssignedEnvVariable

        IList<VUEMAssignedEnvVariable> GetVuemAssignedEnvironmentVariables(string assignedUserId);
        /// <summary>
        /// Returns VUEMUserAssignedEnvVariable items and takes a long idSite alongside the string
        /// user id.
        /// </summary>
        IList<VUEMUserAssignedEnvVariable> GetVuemUserAssignedEnvVariablesList(string assignedUserId, long idSite);
        bool CreateVuemAssignedEnvironmentVariable(VUEMAssignedEnvVariable assignedEnvironmentVariable);
        bool UpdateVuemAssignedEnvironmentVariable(VUEMAssignedEnvVariable assignedEnvironmentVariable);
        VUEMAssignedEnvVariable GetVuemAssignedEnvironmentVariableById(string assignedEnvironmentVariableId, string assignedUserId);
        bool IsVuemAssignedEnvironmentVariableExists(string assignedEnvironmentVariableId, string assignedUserId);
        /// <summary>
        /// Returns a long for the assignment named by the two string ids.
        /// </summary>
        long GetVuemAssignedEnvironmentVariableId(string assignedEnvironmentVariableId, string assignedUserId);
        long GetVuemAssignedEnvironmentVariableFilterRuleId(string assignedEnvironmentVariableId, string assignedUserId);
        bool DeleteVuemAssignedEnvironmentVariable(string assignedEnvironmentVariableId, string assignedUserId);
        /// <summary>
        /// One string id, no user argument.
        /// </summary>
        bool IsVuemEnvironmentVariableAssigned(string actionId);

        // VUEMAssignedExtTask

        IList<VUEMAssignedExtTask> GetVuemAssignedExternalTasks(string assignedUserId);
        IList<VUEMUserAssignedExtTask> GetVuemUserAssignedExtTasksList(string assignedUserId, long idSite);
        bool CreateVuemAssignedExternalTask(VUEMAssignedExtTask assignedExternalTask);
        bool UpdateVuemAssignedExternalTask(VUEMAssignedExtTask assignedExternalTask);
        /// <summary>
        /// The single getter needs both the external task assignment id and the user id.
        /// </summary>
        VUEMAssignedExtTask GetVuemAssignedExternalTaskById(string assignedExternalTaskId, string assignedUserId);
        bool IsVuemAssignedExternalTaskExists(string assignedExternalTaskId, string assignedUserId);
        long GetVuemAssignedExternalTaskId(string assignedExternalTaskId, string assignedUserId);
        long GetVuemAssignedExternalTaskFilterRuleId(string assignedExternalTaskId, string assignedUserId);
        bool DeleteVuemAssignedExternalTask(string assignedExternalTaskId, string assignedUserId);
        /// <summary>
        /// One string id, no user argument.
        /// </summary>
        bool IsVuemExternalTaskAssigned(string actionId);

        // VUEMAssignedFileAssoc

        IList<VUEMAssignedFileAssoc> GetVuemAssignedFileAssociations(string assignedUserId);
        IList<VUEMUserAssignedFileAssoc> GetVuemUserAssignedFileAssocsList(string assignedUserId, long idSite);
        bool CreateVuemAssignedFileAssociation(VUEMAssignedFileAssoc assignedFileAssociation);
        bool UpdateVuemAssignedFileAssociation(VUEMAssignedFileAssoc assignedFileAssociation);
        VUEMAssignedFileAssoc GetVuemAssignedFileAssociationById(string assignedFileAssociationId, string assignedUserId);
        bool IsVuemAssignedFileAssociationExists(string assignedFileAssociationId, string assignedUserId);
        long GetVuemAssignedFileAssociationId(string assignedFileAssociationId, string assignedUserId);
        /// <summary>
        /// The filter rule id comes back as a long for the pair of string ids.
        /// </summary>
        long GetVuemAssignedFileAssociationFilterRuleId(string assignedFileAssociationId, string assignedUserId);
        bool DeleteVuemAssignedFileAssociation(string assignedFileAssociationId, string assignedUserId);
        /// <summary>
        /// One string id, no user argument.
        /// </summary>
        bool IsVuemFileAssociationAssigned(string actionId);

        // VUEMAssignedFileSystemOp

        IList<VUEMAssignedFileSystemOp> GetVuemAssignedFileSystemOperations(string assignedUserId);
        IList<VUEMUserAssignedFileSystemOp> GetVuemUserAssignedFileSystemOpsList(string assignedUserId, long idSite);
        /// <summary>
        /// The parameter is spelled assignedFileSusyemOperation, so named-argument callers must use
        /// that spelling. The update below spells it in full.
        /// </summary>
        bool CreateVuemAssignedFileSystemOperation(VUEMAssignedFileSystemOp assignedFileSusyemOperation);
        bool UpdateVuemAssignedFileSystemOperation(VUEMAssignedFileSystemOp assignedFileSystemOperation);
        VUEMAssignedFileSystemOp GetVuemAssignedFileSystemOperationById(string assignedFileSystemOperationId, string assignedUserId);
        bool IsVuemAssignedFileSystemOperationExists(string assignedFileSystemOperationId, string assignedUserId);
        long GetVuemAssignedFileSystemOperationId(string assignedFileSystemOperationId, string assignedUserId);
        long GetVuemAssignedFileSystemOperationFilterRuleId(string assignedFileSystemOperationId, string assignedUserId);
        bool DeleteVuemAssignedFileSystemOperation(string assignedFileSystemOperationId, string assignedUserId);
        /// <summary>
        /// One string id, no user argument.
        /// </summary>
        bool IsVuemFileSystemOperationAssigned(string actionId);

        // VUEMAssignedIniFileOp

        IList<VUEMAssignedIniFileOp> GetVuemAssignedIniFileOperations(string assignedUserId);
        /// <summary>
        /// Named IniFilesOps, with Files in the plural, unlike the other per-user list getters.
        /// </summary>
        IList<VUEMUserAssignedIniFileOp> GetVuemUserAssignedIniFilesOpsList(string assignedUserId, long idSite);
        bool CreateVuemAssignedIniFileOperation(VUEMAssignedIniFileOp assignedIniFileOperation);
        bool UpdateVuemAssignedIniFileOperation(VUEMAssignedIniFileOp assignedIniFileOperation);
        VUEMAssignedIniFileOp GetVuemAssignedIniFileOperationById(string assignedIniFileOperationId, string assignedUserId);
        bool IsVuemAssignedIniFileOperationExists(string assignedIniFileOperationId, string assignedUserId);
        long GetVuemAssignedIniFileOperationId(string assignedIniFileOperationId, string assignedUserId);
        long GetVuemAssignedIniFileOperationFilterRuleId(string assignedIniFileOperationId, string assignedUserId);
        /// <summary>
        /// Deletes by the pair of string ids.
        /// </summary>
        bool DeleteVuemAssignedIniFileOperation(string assignedIniFileOperationId, string assignedUserId);
        bool IsVuemIniFileOperationAssigned(string actionId);

        // VUEMAssignedNetDrive

        IList<VUEMAssignedNetDrive> GetVuemAssignedNetworkDrives(string assignedUserId);
        /// <summary>
        /// Returns VUEMUserAssignedNetDrive items for one user and one long site id.
        /// </summary>
        IList<VUEMUserAssignedNetDrive> GetVuemUserAssignedNetDrivesList(string assignedUserId, long idSite);
        bool CreateVuemAssignedNetworkDrive(VUEMAssignedNetDrive assignedNetworkDrive);
        bool UpdateVuemAssignedNetworkDrive(VUEMAssignedNetDrive assignedNetworkDrive);
        VUEMAssignedNetDrive GetVuemAssignedNetworkDriveById(string assignedNetworkDriveId, string assignedUserId);
        bool IsVuemAssignedNetworkDriveExists(string assignedNetworkDriveId, string assignedUserId);
        long GetVuemAssignedNetworkDriveId(string assignedNetworkDriveId, string assignedUserId);
        long GetVuemAssignedNetworkDriveFilterRuleId(string assignedNetworkDriveId, string assignedUserId);
        bool DeleteVuemAssignedNetworkDrive(string assignedNetworkDriveId, string assignedUserId);
        /// <summary>
        /// One string id, no user argument.
        /// </summary>
        bool IsVuemNetworkDriveAssigned(string actionId);

        // VUEMAssignedPort

        IList<VUEMAssignedPort> GetVuemAssignedPorts(string assignedUserId);
        IList<VUEMUserAssignedPort> GetVuemUserAssignedPortsList(string assignedUserId, long idSite);
        bool CreateVuemAssignedPort(VUEMAssignedPort assignedPort);
        bool UpdateVuemAssignedPort(VUEMAssignedPort assignedPort);
        VUEMAssignedPort GetVuemAssignedPortById(string assignedPortId, string assignedUserId);
        bool IsVuemAssignedPortExists(string assignedPortId, string assignedUserId);
        /// <summary>
        /// Returns a long for the pair of string ids.
        /// </summary>
        long GetVuemAssignedPortId(string assignedPortId, string assignedUserId);
        long GetVuemAssignedPortFilterRuleId(string assignedPortId, string assignedUserId);
        bool DeleteVuemAssignedPort(string assignedPortId, string assignedUserId);
        bool IsVuemPortAssigned(string actionId);

        // VUEMAssignedPrinter

        IList<VUEMAssignedPrinter> GetVuemAssignedPrinters(string assignedUserId);
        IList<VUEMUserAssignedPrinter> GetVuemUserAssignedPrintersList(string assignedUserId, long idSite);
        bool CreateVuemAssignedPrinter(VUEMAssignedPrinter assignedPrinter);
        bool UpdateVuemAssignedPrinter(VUEMAssignedPrinter assignedPrinter);
        VUEMAssignedPrinter GetVuemAssignedPrinterById(string assignedPrinterId, string assignedUserId);
        bool IsVuemAssignedPrinterExists(string assignedPrinterId, string assignedUserId);
        long GetVuemAssignedPrinterId(string assignedPrinterId, string assignedUserId);
        /// <summary>
        /// Returns a long filter rule id for the pair of string ids.
        /// </summary>
        long GetVuemAssignedPrinterFilterRuleId(string assignedPrinterId, string assignedUserId);
        bool DeleteVuemAssignedPrinter(string assignedPrinterId, string assignedUserId);
        bool IsVuemPrinterAssigned(string actionId);

        // VUEMAssignedRegValue

        IList<VUEMAssignedRegValue> GetVuemAssignedRegistryValues(string assignedUserId);
        IList<VUEMUserAssignedRegValue> GetVuemUserAssignedRegValuesList(string assignedUserId, long idSite);
        bool CreateVuemAssignedRegistryValue(VUEMAssignedRegValue assignedRegistryValue);
        bool UpdateVuemAssignedRegistryValue(VUEMAssignedRegValue assignedRegistryValue);
        /// <summary>
        /// Named without Assigned, but it takes the assignment and user ids and returns
        /// VUEMAssignedRegValue like the other assignment getters.
        /// </summary>
        VUEMAssignedRegValue GetVuemRegistryValueById(string assignedRegistryValueId, string assignedUserId);
        bool IsVuemAssignedRegistryValueExists(string assignedRegistryValueId, string assignedUserId);
        long GetVuemAssignedRegistryValueId(string assignedRegistryValueId, string assignedUserId);
        long GetVuemAssignedRegistryValueFilterRuleId(string assignedRegistryValueId, string assignedUserId);
        bool DeleteVuemAssignedRegistryValue(string assignedRegistryValueId, string assignedUserId);
        /// <summary>
        /// One string id, no user argument.
        /// </summary>
        bool IsVuemRegistryValueAssigned(string actionId);

        // VUEMAssignedUserDSN

        IList<VUEMAssignedUserDSN> GetVuemAssignedUserDsns(string assignedUserId);
        IList<VUEMUserAssignedUserDSN> GetVuemUserAssignedUserDsnsList(string assignedUserId, long idSite);
        bool CreateVuemAssignedUserDsn(VUEMAssignedUserDSN assignedUserDsn);
        bool UpdateVuemAssignedUserDsn(VUEMAssignedUserDSN assignedUserDsn);
        VUEMAssignedUserDSN GetVuemAssignedUserDsnById(string assignedUserDsnId, string assignedUserId);
        bool IsVuemAssignedUserDsnExists(string assignedUserDsnId, string assignedUserId);
        long GetVuemAssignedUserDsnId(string assignedUserDsnId, string assignedUserId);
        long GetVuemAssignedUserDsnFilterRuleId(string assignedUserDsnId, string assignedUserId);
        /// <summary>
        /// Deletes by the pair of string ids.
        /// </summary>
        bool DeleteVuemAssignedUserDsn(string assignedUserDsnId, string assignedUserId);
        bool IsVuemUserDsnAssigned(string actionId);

        // VUEMAssignedVirtualDrive

        IList<VUEMAssignedVirtualDrive> GetVuemAssignedVirtualDrives(string assignedUserId);
        IList<VUEMUserAssignedVirtualDrive> GetVuemUserAssignedVirtualDrivesList(string assignedUserId, long idSite);
        bool CreateVuemAssignedVirtualDrive(VUEMAssignedVirtualDrive assignedVirtualDrive);
        bool UpdateVuemAssignedVirtualDrive(VUEMAssignedVirtualDrive assignedVirtualDrive);
        VUEMAssignedVirtualDrive GetVuemAssignedVirtualDriveById(string assignedVirtualDriveId, string assignedUserId);
        bool IsVuemAssignedVirtualDriveExists(string assignedVirtualDriveId, string assignedUserId);
        long GetVuemAssignedVirtualDriveId(string assignedVirtualDriveId, string assignedUserId);
        long GetVuemAssignedVirtualDriveFilterRuleId(string assignedVirtualDriveId, string assignedUserId);
        /// <summary>
        /// Deletes by the pair of string ids.
        /// </summary>
        bool DeleteVuemAssignedVirtualDrive(string assignedVirtualDriveId, string assignedUserId);
        bool IsVuemVirtualDriveAssigned(string actionId);

        // [IN] VUEMConfigurationSetting

        IList<VUEMConfigurationSetting> GetVuemConfigurationSettings();
        bool UpdateVuemConfigurationSetting(VUEMConfigurationSetting configurationSetting);
        /// <summary>
        /// Returns a System.Version, so versions compare field by field. For example, 2.1 is
        /// greater than 2.0.5 because the minor part 1 beats 0 before the build part is looked at.
        /// </summary>
        Version GetVuemDatabaseVersion();

        // [IN] VUEMEnvironmentalSetting

        IList<VUEMEnvironmentalSetting> GetVuemEnvironmentSettings();
        bool UpdateVuemEnvironmentSetting(VUEMEnvironmentalSetting environmentSetting);

        // [IN] VUEMFilterCondition

        IList<VUEMFilterCondition> GetVuemFilterConditions();
        /// <summary>
        /// Filter conditions use the same two existence overloads as the action types.
        /// </summary>
        bool IsVuemFilterConditionExists(string filterName, long siteId);
        bool IsVuemFilterConditionExists(string filterName, long siteId, long itemId);
        bool CreateVuemFilterCondition(VUEMFilterCondition filterCondition);
        bool UpdateVuemFilterCondition(VUEMFilterCondition filterCondition);
        /// <summary>
        /// Deletes by string id. The two usage checks below take the same string id, so a caller
        /// can test both before deleting.
        /// </summary>
        bool DeleteVuemFilterCondition(string filterConditionId);
        /// <summary>
        /// Takes a long condition id plus a long siteId, while DeleteVuemFilterCondition takes a
        /// string id.
        /// </summary>
        string GetVuemFilterConditionNameById(long filterConditionId, long siteId);
        bool IsFilterConditionInUse(string filterConditionId);
        /// <summary>
        /// A narrower check than IsFilterConditionInUse: it asks only about active filter rules, so
        /// it can be false while the wider check is true.
        /// </summary>
        bool IsFilterConditionUsedInActiveFilterRule(string filterConditionId);
        // [IN] VUEMFilterRule

        IList<VUEMFilterRule> GetVuemFilterRules();
        /// <summary>
        /// Filter rules use the same two existence overloads.
        /// </summary>
        bool IsVuemFilterRuleExists(string filterRuleName, long siteId);
        bool IsVuemFilterRuleExists(string filterRuleName, long siteId, long itemId);
        bool CreateVuemFilterRule(VUEMFilterRule filterRule);
        bool UpdateVuemFilterRule(VUEMFilterRule filterRule);
        bool DeleteVuemFilterRule(string filterRuleId);
        /// <summary>
        /// Returns a long id for the name-and-site pair, which GetVuemFilterRuleNameById takes back
        /// without conversion.
        /// </summary>
        long GetVuemFilterRuleIdByName(string filterRuleName, long siteId);
        /// <summary>
        /// Unlike the condition name lookup, this takes no siteId.
        /// </summary>
        string GetVuemFilterRuleNameById(long filterRuleId);
        /// <summary>
        /// Takes the rule id as a string, like DeleteVuemFilterRule.
        /// </summary>
        bool IsFilterRuleInUse(string filterRuleId);

        // [IN] VUEMItem

        IList<VUEMItem> GetVuemItems();
        IList<VUEMItem> GetVuemItems(long siteId);
        bool IsVuemItemExists(string itemName, long siteId);
        bool IsVuemItemExists(string itemName, long siteId, long itemId);
        bool CreateVuemItem(VUEMItem item);
        bool UpdateVuemItem(VUEMItem item);
        /// <summary>
        /// Deletes by string id, matching HasItemAssignedVuemAction.
        /// </summary>
        bool DeleteVuemItem(string itemId);
        bool HasItemAssignedVuemAction(string itemId);

        // [IN] VUEMKioskSettings

        IList<VUEMKioskSettings> GetVuemKioskSettings();
        bool UpdateVuemKioskSettings(VUEMKioskSettings kioskSettings);

        #region Vuem Storefront Setting
        /// <summary>
        /// Create a new Storefront Setting item
        /// </summary>
        /// <param name="sfItem">The item to be added into DB</param>
        /// <returns>whether operation successfully</returns>
        bool CreateVuemStorefrontSettings(VUEMStorefrontItem sfItem);

        /// <summary>
        /// Update a Storefront Setting item
        /// </summary>
        /// <param name="sfItem">The item to be updated</param>
        /// <returns>whether operation successfully</returns>
        bool UpdateVuemStorefrontSettings(VUEMStorefrontItem sfItem);

        /// <summary>
        /// Delete a Storefront Setting item
        /// </summary>
        /// <param name="sfdObjectId">The Object Id of the item to be deleted</param>
        /// <returns>whether operation successfully</returns>
        bool DeleteVuemStorefrontSettings(long sfdObjectId);

        /// <summary>
        /// Get the Storefront Setting items from DB
        /// </summary>
        /// <returns>the storefront setting items</returns>
        IList<VUEMStorefrontItem> GetVuemStorefrontSettings();
        #endregion Vuem Storefront Setting

        // [IN] VUEMSite

        IList<VUEMSite> GetVuemSites();
        /// <summary>
        /// Site existence is checked by name only, with no site id. The overload adds a long
        /// itemId.
        /// </summary>
        bool IsVuemSiteExists(string siteName);
        bool IsVuemSiteExists(string siteName, long itemId);
        /// <summary>
        /// Returns the long site id that the site-scoped members throughout the interface expect.
        /// </summary>
        long GetVuemSiteIdByName(string siteName);
        bool CreateVuemSite(VUEMSite site);
        bool UpdateVuemSite(VUEMSite site);
        /// <summary>
        /// Sites are deleted by long id, unlike most action records, which are deleted by string
        /// id.
        /// </summary>
        bool DeleteVuemSite(long siteId);
        /// <summary>
        /// A second existence check, keyed by the long id rather than by name as the
        /// IsVuemSiteExists overloads are.
        /// </summary>
        bool DoesVuemSiteExist(long siteId);
        /// <summary>
        /// Takes the same long id as DeleteVuemSite and reports success as a bool.
        /// </summary>
        bool ResetSite(long siteId);

        // [IN] VUEMADObject

        IList<VUEMADObject> GetVuemADObjects();
        /// <summary>
        /// AD object existence takes a name only.
        /// </summary>
        bool IsVuemADObjectExists(string adObjectName);
        /// <summary>
        /// The parameter is named site, though its type is VUEMADObject. Named-argument callers
        /// must write site.
        /// </summary>
        bool CreateVuemADObject(VUEMADObject site);
        bool UpdateVuemADObject(VUEMADObject adObject);
        /// <summary>
        /// Deletes by long id.
        /// </summary>
        bool DeleteVuemADObject(long adObjectId);

        // [IN] VUEMSystemUtilitiesSetting

        IList<VUEMSystemUtilitiesSetting> GetVuemSystemUtilitiesSettings();
        bool UpdateVuemSystemUtilitiesSetting(VUEMSystemUtilitiesSetting systemUtilitiesSetting);

        // [IN] VUEMObrotroOptimizerConfiguration

        IList<VUEMObrotroOptimizerConfiguration> GetVuemObrotroOptimizerConfigurationsList();
        /// <summary>
        /// Named with Do rather than Is, but it returns bool like the other existence checks.
        /// </summary>
        bool DoVuemObrotroOptimizerConfigurationExists(string configurationName, long siteId);

        bool CreateVuemObrotroOptimizerConfiguration(VUEMObrotroOptimizerConfiguration actionItem);
        bool UpdateVuemObrotroOptimizerConfiguration(VUEMObrotroOptimizerConfiguration actionItem);
        /// <summary>
        /// Deletes by a string id named actionId.
        /// </summary>
        bool DeleteVuemObrotroOptimizerConfiguration(string actionId);

        // [IN] VUEMObrotroOptimizerTemplate

        IList<VUEMObrotroOptimizerTemplate> GetVuemObrotroOptimizerTemplatesList();
        /// <summary>
        /// Templates are identified by a hash string. The content is then reached through the
        /// content id returned by GetVuemObrotroOptimizerContentIdByTemplateHash.
        /// </summary>
        bool DoVuemObrotroOptimizerTemplateExists(string templateHash);
        /// <summary>
        /// The long it returns has to become a string for the content getter below; for example 17L
        /// is passed as "17".
        /// </summary>
        long GetVuemObrotroOptimizerContentIdByTemplateHash(string templateHash);
        /// <summary>
        /// The content id is passed as a string, while
        /// GetVuemObrotroOptimizerContentIdByTemplateHash returns a long. Callers convert between
        /// them.
        /// </summary>
        string GetVuemObrotroOptimizerTemplateContentByContentId(string contentId);
        /// <summary>
        /// Success is reported as a bool. The template is later found again through its hash with
        /// the existence and id lookups above.
        /// </summary>
        bool CreateVuemObrotroOptimizerTemplate(VUEMObrotroOptimizerTemplate actionItem);

        // [IN] VUEMSystemMonitoringSetting

        IList<VUEMSystemMonitoringSetting> GetVuemSystemMonitoringSettings();
        bool UpdateVuemSystemMonitoringSetting(VUEMSystemMonitoringSetting systemMonitoringSetting);

        // UPM Settings

        IList<VUEMUPMConfigurationSetting> GetVuemUpmConfigurationSettings();
        bool UpdateVuemUpmConfigurationSetting(VUEMUPMConfigurationSetting upmConfigurationSetting);

        // UPM Credentials

        bool IsUpmCredentialExists(string combinationName, long siteId);

        /// <summary>
        /// Credentials are created and updated by whole object, listed without a site argument, and
        /// deleted by string id.
        /// </summary>
        bool CreateUpmCredential(UPMCredentialEntry upmCredential);
        IList<UPMCredentialEntry> GetAllUpmCredentials();
        bool DeleteUpmCredential(string upmCredentialId);
        bool UpdateUpmCredential(UPMCredentialEntry upmCredential);

        // [IN] VUEMPersonaConfigurationSetting

        IList<VUEMPersonaConfigurationSetting> GetVuemPersonaConfigurationSettings();
        bool UpdateVuemPersonaConfigurationSetting(VUEMPersonaConfigurationSetting personaConfigurationSetting);

        // [IN] Monitoring Channel

        // AgentInformation

        IList<AgentInformation> GetVuemAgentInformations(long siteId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Get a list of agent with server provided search query filter
        /// </summary>
        /// <param name="queryFilter">Query request</param>
        /// <returns>The result agent list with the total count</returns>
        Tuple<IList<AgentInformation>, int> GetVuemAgentInfo(AgentInformationQueryFilter queryFilter);

        /// <summary>
        /// siteId is a long?, so a call can pass null instead of a site. GetVuemAgentInformations,
        /// by contrast, requires one.
        /// </summary>
        AgentInformationCount GetAgentCount(long? siteId, QueryCountProperties queryCountProperties);

        /// <summary>
        /// Takes no arguments, so the expiry threshold is not supplied by the caller.
        /// </summary>
        bool DeleteExpiredAgentInfomation();

        /// <summary>
        /// Removes one agent's information by long id. The statistics and user data tied to that
        /// agent have their own delete members below.
        /// </summary>
        bool DeleteVuemAgentInformation(long agentId);

        IList<NonDomainJoinedAgentInfo> GetRemainingNonDomainJoinedAgentInformation();

        /// <summary>
        /// Single lookup by the same long agent id used by the delete members.
        /// </summary>
        AgentInformation GetAgentInformationById(long agentId);

        // AgentStatistic

        IList<AgentStatistic> GetVuemAgentStatistics(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Deletes statistics for one long agent id.
        /// </summary>
        bool DeleteVuemAgentStatistics(long agentId);

        /// <summary>
        /// Returns VUEMAgentLogItem entries, the same type as the agent log getter further down.
        /// </summary>
        IList<VUEMAgentLogItem> GetVuemAgentRegistrations();

        //Report 

        Tuple<IList<Dravenor.Vuem.Common.Libraries.Report.AgentReportItem>, long> GetAgentReports(Dravenor.Vuem.Common.Libraries.Report.AgentReportQueryFilter queryFilter);

        /// <summary>
        /// Takes the same filter type as GetAgentReports, so the rows a filter selects for reading
        /// are the ones it names for deletion.
        /// </summary>
        bool DeleteAgentReports(Dravenor.Vuem.Common.Libraries.Report.AgentReportQueryFilter queryFilter);

        /// <summary>
        /// Returns a Guid rather than report data. days is an int and siteId is nullable, as in the
        /// count queries.
        /// </summary>
        Guid GetUsageReportResult(long? siteId, int days, UsageReportProperty property);

        /// <summary>
        /// One member both adds and updates, chosen inside the implementation and reported as a
        /// bool.
        /// </summary>
        bool RecordOrUpdateAgentReportItem(Dravenor.Vuem.Common.Libraries.Report.AgentReportItem item);

        /// <summary>
        /// Item1 holds the matched user rows and Item2 the int count, the same shape as
        /// GetVuemAgentInfo.
        /// </summary>
        Tuple<IList<UserInformation>, int> GetVuemUserInfo(UserInformationQueryFilter queryFilter);

        // UserInformation

        UserInformationCount GetUserCount(long? siteId, QueryUserCountProperties queryCountProperties);
        bool DeleteExpiredUserInfomation();

        /// <summary>
        /// Requires a site, an agent and a date range.
        /// </summary>
        IList<UserInformation> GetVuemUserInformations(long siteId, long agentId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Deletes one user's information by long id.
        /// </summary>
        bool DeleteVuemUserInformation(long idUser);

        /// <summary>
        /// Deletes user information by agent id rather than by user id.
        /// </summary>
        bool DeleteAgentRelatedVuemUserInformation(long idAgent);

        // UserStatistic

        IList<UserStatistic> GetVuemUserSessionStatistics(long siteId, long userId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Session statistics can be removed per agent here or per user below.
        /// </summary>
        bool DeleteVuemUserSessionStatisticByAgent(long idAgent);

        bool DeleteVuemUserSessionStatisticByUser(long idUser);

        // [IN] VUEMUSVConfigurationSetting

        IList<VUEMUSVConfigurationSetting> GetVuemUsvConfigurationSettings();
        bool UpdateVuemUsvConfigurationSetting(VUEMUSVConfigurationSetting usvConfigurationSetting);

        // [IN] VUEMLogItem

        IList<VUEMChangeLogItem> GetVuemChangeLog(long siteId, DateTime startDate, DateTime endDate);
        /// <summary>
        /// Clears by site only, with no date range, unlike the read above.
        /// </summary>
        bool ClearVuemChangeLog(long siteId);

        // [IN] Agent Log

        IList<VUEMAgentLogItem> GetVuemAgentLog(long siteId, DateTime startDate, DateTime endDate, AgentLogAction action, long agentId);

        /// <summary>
        /// Clears by site only, with no date range or action filter.
        /// </summary>
        bool ClearVuemAgentLog(long siteId);

        // [IN] Agent Tasks

        IList<long> AssignAgentCallbackTasks(IList<AgentTaskItem> tasks);

        /// <summary>
        /// Accepts a list of ids, so several assigned tasks can be polled in one call.
        /// </summary>
        IList<AgentTaskHistoryItem> GetAgentCallbackTaskStatus(IList<long> assignedTaskIds);

        /// <summary>
        /// Apply a remote task to current agents
        /// </summary>
        /// <param name="taskId">Remote task id</param>
        /// <param name="taskRevisionId">Remote task revision id</param>
        /// <param name="agents">Agents objects</param>
        /// <returns>True if success queued, false otherwise</returns>
        bool ApplyAgentHostsTask(long taskId, long taskRevisionId, List<AgentInformation> agents);

        /// <summary>
        /// Apply a remote task to one agent
        /// </summary>
        /// <param name="taskId">Remote task id</param>
        /// <param name="taskRevisionId">Remote task revision id</param>
        /// <param name="agent">Agent object</param>
        /// <param name="taskParam">Remote task parameter</param>
        /// <returns>True if success queued, false otherwise</returns>
        bool ApplyAgentHostTask(long taskId, long taskRevisionId, AgentInformation agent, string taskParam = null);

        /// <summary>
        /// Get various task status
        /// </summary>
        /// <param name="assignedTaskId">Remote task item id</param>
        /// <returns>Task status</returns>
        VUEMTaskStatus GetTaskStatus(long assignedTaskId);

        /// <summary>
        /// Takes a List of long agent ids and returns one WoLAssignedTasks entry list.
        /// </summary>
        IList<Tasks.WoLAssignedTasks> WakeUpAgents(List<long> targetAgentsId);

        // [IN] Real Time Data 

        IList<LocalSystemMonitoringEntry> GetLocalSystemMonitoringEntries(AgentInformation agent, DateTime startDate, DateTime endDate);
        /// <summary>
        /// Process and user entries take no date range, unlike the monitoring entries around them.
        /// </summary>
        IList<LocalProcessEntry> GetLocalProcessEntries(AgentInformation agent);
        IList<LocalUserEntry> GetLocalUserEntries(AgentInformation agent);
        /// <summary>
        /// Takes the agent plus a date range, like the system monitoring getter.
        /// </summary>
        IList<LocalProcessMonitoringEntry> GetLocalProcessMonitoringEntries(AgentInformation agent, DateTime startDate, DateTime endDate);
        IList<LocalProcessOptimizationEntry> GetLocalProcessOptimizationEntries(AgentInformation agent, DateTime startDate, DateTime endDate);
        IList<LocalUxMonitoringEntry> GetLocalUxMonitoringEntries(AgentInformation agent, DateTime startDate, DateTime endDate);
        #region Agent Operational Log

        /// <summary>
        /// Takes a single lower bound on the change date, with no upper bound.
        /// </summary>
        IList<VuemEntityType> GetVuemChangesByDate(DateTime changesFrom);
        /// <summary>
        /// Both the service name and the port are passed as strings.
        /// </summary>
        void InitializeReportBroker(string svcName, string svcPort);

        /// <summary>
        /// List to float value just sampling data.
        /// </summary>
        Common.Data.ReportItems.BaseFloatReportItem GetAverageCpuUsage(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// List to float value just sampling data.
        /// </summary>
        Common.Data.ReportItems.BaseFloatReportItem GetAverageFreeMemory(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// List to float value just sampling data.
        /// </summary>
        Common.Data.ReportItems.BaseFloatReportItem GetAverageDiskQueue(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Adds a userId to the arguments the CPU, memory and disk averages take.
        /// </summary>
        Common.Data.ReportItems.BaseFloatReportItem GetAverageUserExperience(long siteId, long userId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// List sample data to float data, unit is hours.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenUsedApplicationsHours(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Takes the same eight filters as the top-ten usage queries: site, user, agent, process,
        /// session, instance and a date range.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseFloatReportItem> GetTopTenMostCpuOptimizedApplications(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// List float value, daily average cpu.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseFloatReportItem> GetDailyCpuAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// List float value, daily average memory.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseFloatReportItem> GetDailyMemoryAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// List float value, daily average disk queue.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseFloatReportItem> GetDailyDiskQueueAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// List float value, daily average context switches.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseFloatReportItem> GetDailyContextSwitchesAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Daily session CPU and memory averages take the eight-filter set and return application
        /// usage items.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseApplicationUsageReportItem> GetDailySessionCpuAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseApplicationUsageReportItem> GetDailySessionMemoryAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Takes site, user, agent, instance Guid and a date range, and returns login and boot
        /// items.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseLoginBootReportItem> GetDailyLoginTimeAverages(long siteId, long userId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Returns BaseLongReportItem entries, not the float items of the other daily averages.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseLongReportItem> GetDailyUxGlobalExecutionAverages(long siteId, long userId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Top-ten queries from here take the same eight filters, with sessionId as an int.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenUsedApplicationsUsers(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Same filter set as the other top-ten queries.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenApplicationsCpu(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Same filter set as the other top-ten queries.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenApplicationsMemory(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);
        /// <summary>
        /// Get input output Read and write rate TopTen applications list.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseApplicationUsageReportItem> GetTopTenApplicationsIoTotal(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Daily Max Read Application Transfer Count
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseApplicationUsageReportItem> GetDailyApplicationsReadTransferCountAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Daily Max Write Application Transfer Count
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseApplicationUsageReportItem> GetDailyApplicationsWriteTransferCountAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Takes only a site and a date range, with no user or device.
        /// </summary>
        Common.Data.ReportItems.BaseDailyLoginBootReportItem GetDailyLoginForReport(long siteId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Takes the same arguments as the daily login report above.
        /// </summary>
        Common.Data.ReportItems.BaseDailyLoginBootReportItem GetDailyBootForReport(long siteId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Narrows to one long userId.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseLoginBootReportItem> GetUserLoginDurationForReport(long siteId, long userId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Narrows to one long deviceId.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseLoginBootReportItem> GetDeviceBootDurationForReport(long siteId, long deviceId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// The caller supplies the access flag. Its name joins the two results that
        /// GetVuemAdministratorIsGlobalFullAccessAdmin and
        /// GetVuemAdministratorIsGlobalReadOnlyAdmin return.
        /// </summary>
        Common.Data.ReportItems.BaseLoginBootTrendsReportItem GetLoginTrendsForReport(long siteId, DateTime dateFrom, DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);

        /// <summary>
        /// Takes the same access flag as the login trends report.
        /// </summary>
        Common.Data.ReportItems.BaseLoginBootTrendsReportItem GetBootTrendsForReport(long siteId, DateTime dateFrom, DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);
        /// <summary>
        /// Takes the same access flag as the login trends report.
        /// </summary>
        Common.Data.ReportItems.BaseDevicesTypeReportItem GetDevicesTypeForReport(long siteId, DateTime dateFrom, DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);

        /// <summary>
        /// Narrows to one site, one user and a date range.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.ReportItems.BaseUserSessionReportItem> GetUserSession(long siteId, long userId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// The counter is an ActivityMonitoringCounter and the session is identified by a Guid.
        /// </summary>
        Common.Data.ReportItems.BaseFloatRessourceReportItem GetResourceOverallAverageByUserSession(Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, Guid sessionGuid, string appName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Device averages take a SystemMonitoringCounter and a device name string.
        /// </summary>
        Common.Data.ReportItems.BaseFloatRessourceReportItem GetResourceOverallAverageByDevice(Common.Data.Monitoring.SystemMonitoringCounter systemMonitoringCounter, string deviceName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// App averages need both the app name and the device name.
        /// </summary>
        Common.Data.ReportItems.BaseFloatRessourceReportItem GetResourceOverallAverageByApp(Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, string appName, string deviceName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// This overload identifies the session by Guid and the next one by string sid. A null
        /// literal can only bind to the string form, because Guid cannot be null.
        /// </summary>
        Common.Data.ReportItems.BaseFloatRessourceReportItem GetDetailedResourceAverageByUserSession(Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, Guid sessionGuid, string appName, DateTime dateFrom, DateTime dateTo);

        Common.Data.ReportItems.BaseFloatRessourceReportItem GetDetailedResourceAverageByUserSession(Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, string sid, string appName, DateTime dateFrom, DateTime dateTo);
        
        /// <summary>
        /// The detailed device average uses the same argument list as the overall device average.
        /// </summary>
        Common.Data.ReportItems.BaseFloatRessourceReportItem GetDetailedResourceAverageByDevice(Common.Data.Monitoring.SystemMonitoringCounter systemMonitoringCounter, string deviceName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// The detailed app average uses the same argument list as the overall app average.
        /// </summary>
        Common.Data.ReportItems.BaseFloatRessourceReportItem GetDetailedResourceAverageByApp(Common.Data.Monitoring.ActivityMonitoringCounter activityMonitoringCounter, string appName, string deviceName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Takes no arguments, so no site or time filter is applied through this call.
        /// </summary>
        System.Collections.Generic.IList<Common.Data.Monitoring.UserProcess> GetUserProcesses();

        #endregion Agent Operational Log

        // [5.9 R1 Extend feature]
        LicensingState LicenseState();

        #region Applock Feature 

        /// <summary>
        /// The getter returns a list of settings, but the update takes one setting in a parameter
        /// named collection.
        /// </summary>
        IList<Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings.WemAppLockerSetting> GetAppLockerSettings();
        bool UpdateAppLockerSetting( Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings.WemAppLockerSetting collection);

        IList<Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules.WemAppLockerRule> GetAllAppLockerRules();
        /// <summary>
        /// Rules can be updated singly or as an IEnumerable, and deleted by one long id, by a set
        /// of ids, or by site.
        /// </summary>
        bool CreateAppLockerRule(Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules.WemAppLockerRule rule);
        bool UpdateAppLockerRule(Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules.WemAppLockerRule rule);
        bool UpdateAppLockerRules(IEnumerable<Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules.WemAppLockerRule> rules);
        bool DeleteAppLockerRule(long idRule);
        bool DeleteAppLockerRules(IEnumerable<long> ruleIds);
        /// <summary>
        /// Scoped by long site id rather than by a rule list.
        /// </summary>
        bool DeleteAllAppLockerRules(long idSite);

        #endregion Applock Feature

        #region Privilege Managment Feature

        /// <summary>
        /// The getter returns a list, but the update takes one setting in a parameter named
        /// collection.
        /// </summary>
        IList<Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings.WemPrivilegeMgmtSetting> GetPrivilegeMgmtSettings();
        bool UpdatePrivilegeMgmtSetting(Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings.WemPrivilegeMgmtSetting collection);

        /// <summary>
        /// Rule create takes no User in its name, while update and delete do. All of them use the
        /// same WemPrivilegeMgmtRule type and long ids.
        /// </summary>
        IList<Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule> GetAllUserPrivilegeMgmtRules();
        bool CreatePrivilegeMgmtRule(Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule rule);
        bool UpdateUserPrivilegeMgmtRule(Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules.WemPrivilegeMgmtRule rule);
        bool DeleteUserPrivilegeMgmtRule(long idRule);
        bool DeleteUserPrivilegeMgmtRules(IEnumerable<long> ruleIds);
        /// <summary>
        /// Removes rules by site id.
        /// </summary>
        bool DeleteAllUserPrivilegeMgmtRules(long idSite);
        /// <summary>
        /// A separate delete, also keyed by site id, for the control panel subset of rules.
        /// </summary>
        bool DeleteControlPanelUserPrivilegeMgmtRules(long idSite);

        #endregion Privilege Managment Feature

        #region [5.9 R1 Extend feature] Group Policy Login Script

        /// <summary>
        /// Two results come back: the bool return and alreadyRegistered. A caller checks both to
        /// tell a fresh registration apart from an existing one.
        /// </summary>
        bool RegisterEndpointManagementService(EndpointManagementServiceInfo serviceInfo, out bool alreadyRegistered);

        /// <summary>
        /// Takes no arguments, so the registration it returns is not chosen by the caller.
        /// </summary>
        EndpointManagementServiceInfo GetRegisteredEndpointManagementService();

        /// <summary>
        /// Takes no arguments and reports success as a bool.
        /// </summary>
        bool UnregisterEndpointManagementService();

        /// <summary>
        /// Get all group policy global setting
        /// </summary>
        IList<Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyGlobalSetting> GetGroupPolicyGlobalSettings();

        /// <summary>
        /// Update group policy global setting
        /// </summary>
        bool UpdateGroupPolicyGlobalSetting(Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyGlobalSetting item);

        /// <summary>
        /// Get all group policy objects
        /// </summary>
        /// <param name="getRegOperations">Indicate whether to retrieve the GPO registry operations</param>
        IList<Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject> GetAllGroupPolicyObjects(bool getRegOperations = false);

        /// <summary>
        /// Get group policy objects by site
        /// </summary>
        /// <param name="getRegOperations">Indicate whether to retrieve the GPO registry operations</param>
        IList<Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject> GetGroupPolicyObjectsBySite(long siteId, bool getRegOperations = false);

        /// <summary>
        /// Get group policy object by id
        /// </summary>
        Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject GetGroupPolicyObject(long objectId);

        /// <summary>
        /// Get group policy object by guid
        /// </summary>
        /// <param name="guid">GUID of the GPO</param>
        Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject GetGroupPolicyObjectByGuid(Guid guid);

        /// <summary>
        /// Create a new group policy object
        ///  <param name="policy">The group policy object to be created</param>
        ///  <param name="result">The group policy object created successfully</param>
        /// </summary>
        /// <returns>True if it's created successful; false means the group policy object's GUID is already exists</returns>
        bool CreateGroupPolicyObject(Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject policy, out Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject result);

        /// <summary>
        /// Update a group policy object
        /// </summary>
        bool UpdateGroupPolicyObject(Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject policy);

        /// <summary>
        /// Update a group policy object by its GUID. GUID of the input is required.
        /// </summary>
        /// <param name="policy">Input GroupPolicyObject with a GUID</param>
        /// <returns>True if success, false if failed. Failure might because of that: 1. The input GUID's record doesn't exist; 2. Agent can't update this GPO</returns>
        bool UpdateGroupPolicyObjectByGuid(Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyObject policy);

        /// <summary>
        /// Delete a group policy object
        /// </summary>
        bool DeleteGroupPolicyObject(long objectId);

        /// <summary>
        /// Delete a group policy object. Can be also GPO not owned by Agent.
        /// </summary>
        /// <param name="guid">GUID of the GPO</param>
        /// <returns>True if success, false if failed. Potential failure reasons: 1.GUID is wrong so the GPO is not existed in the WEM database; 2.GPO exists in the WEM database but no Agent/Console can delete it right now. Resolution: Please try again later or just delete the GPO from AD DC.</returns>
        bool DeleteGroupPolicyObjectByGuid(Guid guid);

        /// <summary>
        /// Get group policy assignment from WEM DB by site id
        /// </summary>
        IList<Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment> GetGroupPolicyAssignmentsBySite(long siteId);

        /// <summary>
        /// Get group policy assignment from WEM DB by object id
        /// </summary>
        IList<Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment> GetGroupPolicyAssignmentsByObject(long objectId);

        /// <summary>
        /// Get group policy assignment from WEM DB by guid
        /// </summary>
        IList<Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment> GetGroupPolicyAssignmentsByGuid(Guid guid);

        /// <summary>
        /// Get group policy assignment from WEM DB by item id
        /// </summary>
        IList<Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment> GetGroupPolicyAssignmentsByItem(long itemId);

        /// <summary>
        /// Get group policy assignment from WEM DB by assignment id
        /// </summary>
        Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment GetGroupPolicyAssignment(long assignmentId);

        /// <summary>
        /// Delete group policy assignments by site id
        /// </summary>
        bool DeleteGroupPolicyAssignmentsBySite(long siteId);

        /// <summary>
        /// Delete group policy assignments by object id
        /// </summary>
        bool DeleteGroupPolicyAssignmentsByObject(long objectId);

        /// <summary>
        /// Delete group policy assignments by policy object GUID
        /// </summary>
        bool DeleteGroupPolicyAssignmentsByGuid(Guid guid);

        /// <summary>
        /// Delete group policy assignments by item id
        /// </summary>
        bool DeleteGroupPolicyAssignmentsByItem(long itemId);

        /// <summary>
        /// Delete group policy assignment by assignment id
        /// </summary>
        bool DeleteGroupPolicyAssignment(long assignmentId);

        /// <summary>
        /// Create new group policy assignment
        /// </summary>
        Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment CreateGroupPolicyAssignment(Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment assignment);

        /// <summary>
        /// Create new group policy assignment and generate policy object GUID automatically.
        /// Although this function can be called directly, the new policy object's name is not guaranteed to be unique; it's generated automatically.
        /// </summary>
        Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment CreateGroupPolicyAssignmentWithGuid(Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment assignment);

        /// <summary>
        /// Update group policy assignment
        /// </summary>
        bool UpdateGroupPolicyAssignment(Dravenor.Vuem.Common.Libraries.GroupPolicy.GroupPolicyAssignment assignment);
        #endregion [5.9 R1 Extend feature] Group Policy Login Script

        #region PHC Drag and drop featurea
        /// <summary>
        /// Settings are listed and updated one entry at a time.
        /// </summary>
        IList<ProcessHierarchyControlSetting> GetProcessHierarchyControlSettings();
        bool UpdateProcessHierarchyControlSetting(ProcessHierarchyControlSetting setting);

        IList<ProcessHierarchyControlRule> GetAllProcessHierarchyControlRules();
        /// <summary>
        /// Rules are created and updated one at a time and return bool.
        /// </summary>
        bool CreateProcessHierarchyControlRule(ProcessHierarchyControlRule rule);
        bool UpdateProcessHierarchyControlRule(ProcessHierarchyControlRule rule);
        bool DeleteProcessHierarchyControlRule(long idRule);
        /// <summary>
        /// Despite the All in its name, this deletes only the rules whose long ids are passed. The
        /// next member removes the rules of one site.
        /// </summary>
        bool DeleteAllProcessHierarchyControlRules(IEnumerable<long> ruleIds);
        /// <summary>
        /// Scoped by long site id.
        /// </summary>
        bool DeleteSiteProcessHierarchyControlRules(long idSite);
        #endregion PHC Drag and drop featurea

        #region Event Trigger

        /// <summary>
        /// Triggers are listed all at once or fetched by long id.
        /// </summary>
        IList<EventTrigger> GetAllEventTriggers();
        EventTrigger GetEventTriggerById(long id);
        /// <summary>
        /// Returns an EventTrigger instead of a bool, unlike most Create members, so the caller
        /// receives the stored object.
        /// </summary>
        EventTrigger CreateEventTrigger(EventTrigger eventTrigger);
        bool UpdateEventTrigger(EventTrigger eventTrigger);
        /// <summary>
        /// Deletes by long id.
        /// </summary>
        bool DeleteEventTriggerById(long id);

        IList<EventTriggerAssociation> GetAllEventTriggerAssociations();
        /// <summary>
        /// Each result pairs an association with its trigger, so one call gives both sides. Action
        /// type is a string and action id a long.
        /// </summary>
        IList<Tuple<EventTriggerAssociation, EventTrigger>> GetEventTriggerAssociations(string actionType, long actionId);
        EventTriggerAssociation GetEventTriggerAssociationById(long id);
        /// <summary>
        /// Returns the association object rather than a bool.
        /// </summary>
        EventTriggerAssociation CreateEventTriggerAssociation(EventTriggerAssociation association);
        bool DeleteEventTriggerAssociationById(long id);
        #endregion Event Trigger

        #region [20.2.0] Framework optimization

        /// <summary>
        /// Returns a string, while GetVuemDatabaseVersion returns a Version. Comparing the two
        /// needs a parse step such as Version.Parse("1.2.3").
        /// </summary>
        string GetDatabaseCompatibleVersion();
        /// <summary>
        /// Global parameters are listed and updated one entry at a time.
        /// </summary>
        IList<GlobalParameter> GetGlobalParameters();
        bool UpdateGlobalParameters(GlobalParameter parameter);

        /// <summary>
        /// directoryContext defaults to null, so a call can pass only the oid.
        /// </summary>
        UniversalClaimItem GetUniversalClaim(string oid, DirectoryContext directoryContext = null);
        bool UpdateUniversalClaim(UniversalClaimItem universalClaim);
        /// <summary>
        /// Claims can be updated singly above or as an IEnumerable here, both returning bool.
        /// </summary>
        bool UpdateUniversalClaims(IEnumerable<UniversalClaimItem> universalClaims);

        /// <summary>
        /// External service settings are listed and updated one entry at a time.
        /// </summary>
        IList<VUEMExternalServiceSetting> GetExternalServiceSettings();
        bool UpdateExternalServiceSetting(VUEMExternalServiceSetting parameter);

        #endregion [20.2.0] Framework optimization

        #region External Task Execution Report

        #region Can be deprecated since the scheduled task is resgitered from WEM v2008

        /// <summary>
        /// One member covers both adding and updating, keyed by the item and read back by Guid
        /// below.
        /// </summary>
        bool AddOrUpdateUITaskItem(UITaskItem item);
        UITaskItem GetUITaskItemByGuid(Guid guid);

        #endregion Can be deprecated since the scheduled task is resgitered from WEM v2008

        /// <summary>
        /// needContent is a required bool and decides whether the content is loaded with the tasks.
        /// </summary>
        IList<ExecutableTask> GetExecutableTasks(bool needContent);
        /// <summary>
        /// Tasks are fetched and deleted by long id, and created and updated by whole object.
        /// </summary>
        ExecutableTask GetExecutableTaskById(long IdExecutableTask);
        bool CreateExecutableTask(ExecutableTask item);
        bool UpdateExecutableTask(ExecutableTask item);
        bool DeleteExecutableTaskById(long Id);

        /// <summary>
        /// Task settings are listed without a site argument.
        /// </summary>
        IList<ExecutableTaskSetting> GetExecutableTaskSettings();
        bool CreateExecutableTaskSetting(ExecutableTaskSetting item);
        bool UpdateExecutableTaskSetting(ExecutableTaskSetting item);
        /// <summary>
        /// Both keys are strings here, including siteId, which is a long elsewhere; for example
        /// site 5 is passed as "5".
        /// </summary>
        bool DeleteExecutableTaskSettingBySiteIdAndTaskDefinitionId(string taskDefinitionId, string siteId);

        #endregion External Task Execution Report

        #region [20.2.0.20 New] Get Machine Identity name and resourece type

        /// <summary>
        /// Get basic information about an object in Effective Rights.
        /// </summary>
        /// <param name="uid">
        /// The UID of the object. Both vaild account and AD object are supported. It could also be "user@domain.local" or simply "user".
        /// </param>
        /// <param name="option">
        /// Optional parameters to customize the query and command, please see <see cref="MachineIdentityQueryOptions"/>.
        /// </param>
        /// <returns>
        /// The basic information of an object, please see <see cref="MachineIdentityItem"/>.
        /// Please note that although the return value indicates the object name and AD immediate domain SID, it's not guaranteed that the return value is the real SamAccountName or AD immediate domain SID of the input object; for example, to get information from the local DB, the local DB's DomainSid (unchanged) is always returned for AD computers.
        /// </returns>
        MachineIdentityItem GetMachineIdentity(string uid, MachineIdentityQueryOptions option = null);

        /// <summary>
        /// Update Machine Identity
        /// </summary>
        bool UpdateMachineIdentity(MachineIdentityItem machineIdentity);

        /// <summary>
        /// Update Machine Identities
        /// </summary>
        bool UpdateMachineIdentities(IEnumerable<MachineIdentityItem> machineIdentities);

        #endregion [20.2.0.20 New] Get Machine Identity name and resourece type
    }
}
