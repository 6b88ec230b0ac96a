/*
 * Builds the resultant set of actions for the current user and shows it in the form's treeviews.
 * PopulateResults prepares the agent settings, opens the data connection and reads configuration.
 * It then merges the user's groups with any mapped identities, builds and sorts a working set, and
 * fills the settings trees. Each working-set entry goes to ProcessActionsForItem on
 * Parallel.ForEach worker threads, which walks fourteen action categories in a fixed order; each
 * category fetches its assigned list and passes every entry to a node method. A finally block
 * closes the wait interface and calls NotifyResult, which sets the status bar.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Logging;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Dravenor.Vuem.Common.Ui;
using Dravenor.Vuem.ResultantActionsViewer.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Concurrent.Partitioners;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
// ReSharper disable UnusedMember.Local

namespace Dravenor.Vuem.ResultantActionsViewer
{
    /// <inheritdoc />
    public partial class RsltMainFrm1 : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        #region Action Groups

        /// <summary>
        /// Fetches the action groups assigned to the item's name and passes each one, with the
        /// whole item pair, to ProcessActionGroupNode. If the fetch fails, a message box is shown
        /// and false is returned, which makes ProcessActionsForItem stop for this item. An empty
        /// list is not an error: the loop does nothing and the method returns true.
        /// </summary>
        private bool ProcessActionGroups(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Action Groups Retrieval...");

            // Query Database for Assigned Action Groups for Current Item
            List<VUEMAssignedActionGroup> assignedActionGroups;
            // On failure the out list is empty rather than null, but it is not used because the
            // method returns straight away.
            if (!RetrieveAssignedActionGroups(out assignedActionGroups, item.Key))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Action groups (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned Action Groups
            foreach (VUEMAssignedActionGroup ag in assignedActionGroups)
            {
                // Process Assigned Actions Group
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Action Group : {ag.ActionGroupName} (Id:{ag.IdAssignedActionGroup})");
                ProcessActionGroupNode(item, ag);
            }
            return true;
        }

        #endregion Action Groups
        #region GPOs

        /// <summary>
        /// Same pattern for Group Policy objects: retrieve for the item, return false with a
        /// message on failure, otherwise hand each assigned object to ProcessGroupPolicyObjectNode.
        /// The log line reads Policy.Name and Policy.IdObject, so every returned entry is expected
        /// to carry a Policy.
        /// </summary>
        private bool ProcessGroupPolicyObjects(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Group Policy Objects Retrieval...");

            // Query Database for Assigned Group Policy Objects for Current Item
            List<AssignedGroupPolicyObject> assignedGpos;
            if (!RetrieveAssignedGroupPolicyObjects(out assignedGpos, item.Key))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Group policy objects (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned Group Policy Objects
            foreach (AssignedGroupPolicyObject gpo in assignedGpos)
            {
                // Process Assigned Group Policy Object
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Group Policy object : {gpo.Policy.Name} (Id:{gpo.Policy.IdObject})");
                ProcessGroupPolicyObjectNode(item, gpo);
            }
            return true;
        }

        #endregion GPOs

        /// <summary>
        /// Fetches the file associations for the item and hands each to ProcessFileAssocNode.
        /// Unlike the action group and GPO methods, the node method takes the association first and
        /// the item second.
        /// </summary>
        private bool ProcessFileAssocs(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting File Associations Retrieval...");

            // Query Database for Assigned File Associations for Current Item
            List<VUEMUserAssignedFileAssoc> userFileAssocs;
            if (!RetrieveAssignedFileAssocs(item.Key, out userFileAssocs))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned File Associations (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned File Associations
            foreach (VUEMUserAssignedFileAssoc fileAssoc in userFileAssocs)
            {
                // Process Assigned File Association
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing File Association -> {fileAssoc.Name} (Id:{fileAssoc.IdFileAssoc})");
                ProcessFileAssocNode(fileAssoc, item);
            }

            // Exit function
            return true;
        }

        /// <summary>
        /// Fetches the user DSNs assigned to the item and passes each to ProcessUserDsnNode. A
        /// retrieval failure yields false and a message box.
        /// </summary>
        private bool ProcessUserDsNs(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting User DSNs Retrieval...");

            // Query Database for Assigned UserDSNs for Current Item
            List<VUEMUserAssignedUserDSN> userUserDsNs;
            if (!RetrieveAssignedUserDsNs(item.Key, out userUserDsNs))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned UserDSNs (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned UserDSNs
            foreach (VUEMUserAssignedUserDSN userDsN in userUserDsNs)
            {
                // Process Assigned UserDSN
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing User DSN -> {userDsN.Name} (Id:{userDsN.IdUserDSN})");
                ProcessUserDsnNode(userDsN, item);
            }

            // Exit function
            return true;
        }

        /// <summary>
        /// Fetches the file system operations for the item and passes each to
        /// ProcessFileSystemOpNode, in the order the repository returned them.
        /// </summary>
        private bool ProcessFileSystemOps(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting File System Operations Retrieval...");

            // Query Database for Assigned File System Operations for Current Item
            List<VUEMUserAssignedFileSystemOp> userFileSystemOps;
            if (!RetrieveAssignedFileSystemOps(item.Key, out userFileSystemOps))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned FileSystem Operations (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned FileSystemOps
            foreach (VUEMUserAssignedFileSystemOp fileSystemOp in userFileSystemOps)
            {
                // Process Assigned FileSystemOp
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing File System Operation -> {fileSystemOp.Name} (Id:{fileSystemOp.IdFileSystemOp})");
                ProcessFileSystemOpNode(fileSystemOp, item);
            }
            return true;
        }

        /// <summary>
        /// Fetches the external tasks for the item and passes each to ProcessExtTaskNode. A false
        /// return here skips the file system, DSN, file association, GPO and action group steps for
        /// this item.
        /// </summary>
        private bool ProcessExtTasks(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting External Tasks Retrieval...");

            // Query Database for Assigned External Tasks for Current Item
            List<VUEMUserAssignedExtTask> userExtTasks;
            if (!RetrieveAssignedExtTasks(item.Key, out userExtTasks))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned External Tasks (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned ExtTasks
            foreach (VUEMUserAssignedExtTask extTask in userExtTasks)
            {
                // Process Assigned ExtTask
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing External Task -> {extTask.Name} (Id:{extTask.IdExtTask})");
                ProcessExtTaskNode(extTask, item);
            }
            return true;
        }

        /// <summary>
        /// Fetches the ini file operations for the item and passes each to ProcessIniFileOpNode.
        /// </summary>
        private bool ProcessIniFileOps(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Ini Files Operations Retrieval...");
            // Query Database for Assigned Ini File Operations for Current Item
            List<VUEMUserAssignedIniFileOp> userIniFileOps;
            if (!RetrieveAssignedIniFileOp(item.Key, out userIniFileOps))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Ini Files Operations (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned INIFileOps
            foreach (VUEMUserAssignedIniFileOp iniFileOp in userIniFileOps)
            {
                // Process Assigned IniFileOp
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Ini File Operation -> {iniFileOp.Name} (Id:{iniFileOp.IdIniFileOp})");
                ProcessIniFileOpNode(iniFileOp, item);
            }
            return true;
        }

        /// <summary>
        /// Fetches the ports assigned to the item and passes each to ProcessPortNode.
        /// </summary>
        private bool ProcessPorts(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Ports Retrieval...");

            // Query Database for Assigned Ports for Current Item
            List<VUEMUserAssignedPort> userPorts;
            if (!RetrieveAssignedPorts(item.Key, out userPorts))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Ports (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned Ports
            foreach (VUEMUserAssignedPort port in userPorts)
            {
                // Process Assigned Port
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Port -> {port.Name} (Id:{port.IdPort})");
                ProcessPortNode(port, item);
            }
            return true;
        }

        /// <summary>
        /// Fetches the environment variables assigned to the item and passes each to
        /// ProcessEnvVariableNode.
        /// </summary>
        private bool ProcessEnvVariables(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Environment Variables Retrieval...");

            // Query Database for Assigned Environment Variables for Current Item
            List<VUEMUserAssignedEnvVariable> userEnvVariables;
            if (!RetrieveAssignedEnvVariables(item.Key, out userEnvVariables))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Environment Variables (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned EnvVariables
            foreach (VUEMUserAssignedEnvVariable envVariable in userEnvVariables)
            {
                // Process assigned environment variable
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Environment Variable -> {envVariable.Name} (Id:{envVariable.IdEnvVariable})");
                ProcessEnvVariableNode(envVariable, item);
            }
            return true;
        }

        /// <summary>
        /// Fetches the registry values assigned to the item and passes each to ProcessRegValueNode.
        /// </summary>
        private bool ProcessRegValues(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Registry Values Retrieval...");

            // Query Database for Assigned Registry Values for Current Item
            List<VUEMUserAssignedRegValue> userRegValues;
            if (!RetrieveAssignedRegistryValues(item.Key, out userRegValues))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Registry Values (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned RegValues
            foreach (VUEMUserAssignedRegValue regValue in userRegValues)
            {
                // Process assigned reg value
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Registry Value -> {regValue.Name} (Id:{regValue.IdRegValue})");
                ProcessRegValueNode(regValue, item);
            }
            return true;
        }

        /// <summary>
        /// Fetches the virtual drives assigned to the item and passes each to
        /// ProcessVirtualDriveNode. ExpandPopulatedNodes later opens the virtual drive nodes if any
        /// children were added.
        /// </summary>
        private bool ProcessVirtualDrives(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Virtual Drives Retrieval...");

            // Query Database for Assigned Virtual Drives for Current Item
            List<VUEMUserAssignedVirtualDrive> userVirtualDrives;
            if (!RetrieveAssignedVirtualDrives(item.Key, out userVirtualDrives))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Virtual Drives (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned Virtual Drives
            foreach (VUEMUserAssignedVirtualDrive virtualDrive in userVirtualDrives)
            {
                // Process assigned virtual drive
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Virtual Drive -> {virtualDrive.Name} (Id:{virtualDrive.IdVirtualDrive})");
                ProcessVirtualDriveNode(virtualDrive, item);
            }
            return true;
        }

        /// <summary>
        /// Fetches the network drives assigned to the item and passes each to ProcessNetDriveNode.
        /// ExpandPopulatedNodes later expands the network drive nodes that received children.
        /// </summary>
        private bool ProcessNetDrives(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Network Drives Retrieval...");

            // Query Database for Assigned Network Drives for Current Item
            List<VUEMUserAssignedNetDrive> userNetworkDrives;
            if (!RetrieveAssignedNetworkDrives(item.Key, out userNetworkDrives))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Network Drives (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned Network Drives
            foreach (VUEMUserAssignedNetDrive networkDrive in userNetworkDrives)
            {
                // Process assigned network drive
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Network Drive -> {networkDrive.Name} (Id:{networkDrive.IdNetDrive})");
                ProcessNetDriveNode(networkDrive, item);
            }
            return true;
        }

        /// <summary>
        /// Fetches the printers assigned to the item and passes each to ProcessPrinterNode.
        /// </summary>
        private bool ProcessPrinters(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Printers Retrieval...");

            // Query Database for Assigned Printers for Current Item
            List<VUEMUserAssignedPrinter> userPrinters;
            if (!RetrieveAssignedPrinters(item.Key, out userPrinters))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Printers (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned Printers
            foreach (VUEMUserAssignedPrinter printer in userPrinters)
            {
                // Process printer
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Printer -> {printer.Name} (Id:{printer.IdPrinter})");
                ProcessPrinterNode(printer, item);
            }
            return true;
        }

        /// <summary>
        /// First category run for every item: fetches the applications and passes each to
        /// ProcessApplicationNode. A failure here means none of the other thirteen categories are
        /// processed for that item.
        /// </summary>
        private bool ProcessApplications(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting Applications Retrieval...");

            // Query Database for Assigned Applications for Current Item
            List<VUEMUserAssignedApplication> userApplications;
            if (!RetrieveAssignedApplications(item.Key, out userApplications))
            {
                XtraMessageBox.Show($@"Error while retrieving User's Assigned Applications (item : {item.Key.Name})");
                return false;
            }

            // Process retrieved Assigned Applications
            foreach (VUEMUserAssignedApplication application in userApplications)
            {
                // Process Applications
                _logger.AddEvent(MiscUtils.GetCodePath(), $@"Processing Application -> {application.Name} (Id:{application.IdApplication})");
                ProcessApplicationNode(application, item);
            }
            return true;
        }

        #region Retrieval

        /// <summary>
        /// Queries the repository by item name and converts the result with ToList. If the
        /// repository returns a deferred sequence, it is therefore enumerated inside the try, so
        /// errors raised during enumeration are caught here too. Any exception is swallowed: the
        /// out list becomes an empty list and false is returned, so callers never receive null.
        /// </summary>
        private bool RetrieveAssignedActionGroups(out List<VUEMAssignedActionGroup> ags, VUEMItem item)
        {
            // Query Action Groups For Item
            try
            {
                ags = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();
            }
            catch (Exception)
            {
                ags = new List<VUEMAssignedActionGroup>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same contract as RetrieveAssignedActionGroups: a list and true on success, an empty list
        /// and false on any exception. The exception itself is not logged here; only the caller's
        /// message box reports it.
        /// </summary>
        private bool RetrieveAssignedGroupPolicyObjects(out List<AssignedGroupPolicyObject> gpos, VUEMItem item)
        {
            // Query Group Policies For Item
            try
            {
                gpos = _agentSettings.DataRepository.GetVuemUserAssignedGpoList(item.Name).ToList();
            }
            catch (Exception)
            {
                gpos = new List<AssignedGroupPolicyObject>();
                return false;
            }
            return true;
        }
        #endregion

        #region File Associations

        /// <summary>
        /// Returns the item's assigned file associations, or an empty list and false if the
        /// repository call throws. The out parameter comes after the item here, the reverse of the
        /// two methods above.
        /// </summary>
        private bool RetrieveAssignedFileAssocs(VUEMItem item, out List<VUEMUserAssignedFileAssoc> usrFileAssocs)
        {
            // Query Database for Assigned File Associations for This Item
            try
            {
                usrFileAssocs = _agentSettings.DataRepository.GetVuemUserAssignedFileAssocsList(item.Name).ToList();
            }
            catch (Exception)
            {
                usrFileAssocs = new List<VUEMUserAssignedFileAssoc>();
                return false;
            }
            return true;
        }

        #endregion

        #region User DSN's

        /// <summary>
        /// Returns the item's assigned user DSNs, or an empty list and false when the query throws.
        /// </summary>
        private bool RetrieveAssignedUserDsNs(VUEMItem item, out List<VUEMUserAssignedUserDSN> usrUserDsNs)
        {
            // Query Database for Assigned UserDSNs for This Item
            try
            {
                usrUserDsNs = _agentSettings.DataRepository.GetVuemUserAssignedUserDsnsList(item.Name).ToList();

            }
            catch (Exception)
            {
                usrUserDsNs = new List<VUEMUserAssignedUserDSN>();
                return false;
            }
            return true;
        }

        #endregion

        #region FileSystemOperations

        /// <summary>
        /// Returns the item's assigned file system operations, or an empty list and false when the
        /// query throws.
        /// </summary>
        private bool RetrieveAssignedFileSystemOps(VUEMItem item, out List<VUEMUserAssignedFileSystemOp> usrFileSystemOps)
        {
            // Query Database for Assigned FileSystemOps for This Item
            try
            {
                usrFileSystemOps = _agentSettings.DataRepository.GetVuemUserAssignedFileSystemOpsList(item.Name).ToList();

            }
            catch (Exception)
            {
                usrFileSystemOps = new List<VUEMUserAssignedFileSystemOp>();
                return false;
            }
            return true;
        }

        #endregion

        #region External Tasks

        /// <summary>
        /// Returns the item's assigned external tasks, or an empty list and false when the query
        /// throws.
        /// </summary>
        private bool RetrieveAssignedExtTasks(VUEMItem item, out List<VUEMUserAssignedExtTask> usrExtTasks)
        {
            // Query Database for Assigned Ext Tasks for This Item
            try
            {
                usrExtTasks = _agentSettings.DataRepository.GetVuemUserAssignedExtTasksList(item.Name).ToList();
            }
            catch (Exception)
            {
                usrExtTasks = new List<VUEMUserAssignedExtTask>();
                return false;
            }
            return true;
        }
        #endregion


        #region Populating main Results treeview

        /// <summary>
        /// Runs the whole modelling pass. Every exit, including the early returns inside the try,
        /// goes through the finally block, which re-enables the form and reports the outcome.
        /// buildResult only becomes true on the last line of the try, so any early return ends in
        /// NotifyResult(false). For example, if OpenDataConnection returns false, the method
        /// returns at once and the user sees the error box with the status bar set to Disconnected.
        /// </summary>
        private void PopulateResults()
        {
            // Starts pessimistic so that every path other than full completion is reported as a
            // failure.
            var buildResult = false;
            // Set full username -> DOMAIN\User
            _fullUserName = $@"{Environment.UserDomainName}\{Environment.UserName}";

            // Clear Internal Actions Nodes list
            ClearInternalNodeList();

            // The steps below run in a required order: runtime values first, then the connection,
            // startup configuration, full configuration, user groups, the working set, and
            // filters. Only then are the results built.
            try
            {
                // The components path and RDS session id are stored before any helper call. The
                // SID is looked up with the DOMAIN\User form built above, so the name format must
                // match the keys of the items-names dictionary.
                _agentSettings.RuntimeValues.ComponentsPath = AssemblyDirectory;
                _agentSettings.RuntimeValues.RdsSessionId = RdsHelper.GetCurrentRdsSessionId();
                var sid = _agentSettings.RuntimeValues.GetSidFromItemsNamesDictionary(_fullUserName);
                _agentSettings.RuntimeValues.CurrentUserSid = sid;

                // The debug flag is applied before the init log is created, so the first log steps
                // follow the ribbon checkbox.
                _agentSettings.AgentLogs.AgentDebugMode = cbxRibbonDebugMode.Checked;

                // Create Init Log file
                _agentUtilitiesHelper.CreateInitLogFile(_agentSettings.AgentValues.RsavInitLogFile);

                // Check User membership
                _agentUtilitiesHelper.CheckIfUserAdmin();

                // Connect to VUEM Database
                if (!_agentUtilitiesHelper.OpenDataConnection())
                    return;

                // Read Agent Configuration
                _agentUtilitiesHelper.ReadAgentStartupConfiguration();

                #region Treeviews - Part 1

                // The treeviews are rebuilt after the startup configuration is read but before the
                // full configuration, so they are empty before any results are added.
                RebuildTreeview();

                #endregion

                // Retrieve Agent Configuration
                if (!_agentUtilitiesHelper.ReadAgentConfiguration())
                    return;

                // The checkbox value is applied again after ReadAgentConfiguration, so it is the
                // value in place once the configuration has been read.
                _agentSettings.AgentLogs.AgentDebugMode = cbxRibbonDebugMode.Checked;

                // Are we on Local Host Cache Mode?
                // Check if Offline Mode allowed when Local Host Cache Mode is on
                if ((_agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.UsingLocalHostCache) &&
                    (!_agentSettings.OfflineMode.OfflineModeEnabled))
                {
                    // Offline Mode Disabled
                    _logger.AddException(MiscUtils.GetCodePath(), "Offline Mode not allowed while Offline State Detected -> Exiting");
                    // Returning here leaves buildResult false, so the finally block shows the
                    // error box and sets the Disconnected status.
                    return;
                }

                // Process Agent Initialization Operations
                _agentUtilitiesHelper.ProcessAgentInitOperations(_agentSettings.AgentValues.RsavLogFile);

                // Test Domain membership (if configured)
                if (!_agentUtilitiesHelper.CheckDomainType()) return;

                // Start User Groups Retrieval Thread
                StartUserGroupsRetrievalASync();

                // Retrieve configured items and their details
                if (!_agentUtilitiesHelper.RetrieveConfiguredUsers())
                {
                    // A failed item retrieval is logged as an exception. The finally block then
                    // reports the failure to the user.
                    _logger.AddException(MiscUtils.GetCodePath(), "VUEM Configured Items Retrieval Failed ... Exiting.");
                    return;
                }

                // Retrieve user's mapped identities
                string mappedUser;
                // Group retrieval started above keeps running while the configured items and
                // mapped identities are fetched. The wait below must come before UserGroups is
                // read or changed.
                List<string> mappedItemIds = GetAssociatedIdentities(out mappedUser);

                // Blocks until the asynchronous group retrieval is done, so UserGroups is complete
                // before mapped identities are merged into it.
                WaitForUserGroupsRetrievalASync();

                // Mapped identities are merged only when a mapped user name was returned. Contains
                // is checked first, so an id already in the list is not added twice; for example,
                // groups {A,B} with mapped ids {B,C} give {A,B,C}.
                if (!string.IsNullOrEmpty(mappedUser))
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), $@"Found mapped user identitiy. Associated identity count: {mappedItemIds.Count}; Mapped user: {mappedUser}");
                    _agentSettings.RuntimeValues.MappedUser = mappedUser;
                    foreach (string identityId in mappedItemIds)
                    {
                        if (!UserGroups.Contains(identityId))
                        {
                            UserGroups.Add(identityId);
                        }
                    }
                }
                // The merged list is stored in the settings before CreateWorkingSet and the sort
                // run.
                _agentSettings.UserGroups = UserGroups;

                // Create Configured item Working Set
                _agentUtilitiesHelper.CreateWorkingSet();

                // Sort WorkingSet according to Configured Order
                _agentUtilitiesHelper.SortWorkingSetAccordingToConfiguredPriorities();

                // A local reference to the sorted working set is kept; it is the source the
                // parallel loop iterates.
                _workingSet = _agentSettings.WorkingSet;

                // Retrieve FIlters Rules and Conditions
                if (!_agentUtilitiesHelper.RetrieveFilterRulesandConditions())
                {
                    // Filter rules and conditions must be loaded before any item is processed; if
                    // they are not, the pass ends here and is reported as failed.
                    _logger.AddException(MiscUtils.GetCodePath(), "VUEM Filter Rules / Conditions Retrieval Failed ... Exiting.");
                    return;
                }

                // Read Agent Advanced Settings
                if (!_agentUtilitiesHelper.ReadAgentAdvancedSettings())
                    return;

                // Populate UserGroups Node first level
                ProcessUserGroupsTreeview();

                #region Populate USV/Env variables and Global Settings treeviews first level

                // USV and ENV variables
                ProcessUsvSettingsTreeview();
                ProcessEnvironmentalSettingsTreeview();
                ProcessGlobalSettingsTreeview();
                ProcessAgentSettingsTreeview();

                // The settings trees are populated after the four first-level nodes above have
                // been created.
                PopulateSettingsTreeviews();

                #endregion

                // Populate Resultant Set
                var ppOptions = new ParallelOptions { MaxDegreeOfParallelism = _agentSettings.ExtraFeatures.AgentMaxDegreeOfParallelism };
                // Each working-set pair is processed on a thread-pool worker, with a chunk size of
                // 1 passed to the partitioner. The parallelism cap comes from the agent settings:
                // -1 lets ParallelOptions run without a cap, and 0 is rejected by ParallelOptions
                // with an exception that lands in the outer catch. Because several items run at
                // once, the per-category methods and node methods run concurrently for different
                // items.
                Parallel.ForEach(ChunkPartitioner.Create(_workingSet, 1), ppOptions, item =>
                {
                    try
                    {
                        // Process applications for current item
                        if (!ProcessActionsForItem(item)) buildResult = false;
                    }
                    catch (Exception)
                    {
                        // An exception from one item is logged here and does not stop the loop, so
                        // the other items are still processed.
                        _logger.AddException(MiscUtils.GetCodePath(), $@"Error while Populating Results for Item : {item.Value} ({item.Key.Name}");
                    }
                });

                /* SORT INTERNAL NODES LIST */
                SortInternalNodeList();

                // Populate checkboxes
                PopulateActionsTreeview();

                // Parallel.ForEach returns only after every item has finished. The node list is
                // then sorted and the actions treeview filled before any node is expanded.
                try
                {
                    ExpandPopulatedNodes();
                }
                catch (Exception)
                {
                    _logger.AddException(MiscUtils.GetCodePath(), @"Error while organizing populated results display");
                }

                // Close Data Connection
                _agentUtilitiesHelper.CloseDataConnection();

                // We should be fine..
                buildResult = true;
                // This is the only path that sets buildResult to true; the finally block still
                // runs after this return.
                return;
            }
            catch (ThreadAbortException)
            {
                // A thread abort exits without logging, but the finally block still closes the
                // wait form and reports the result, which is false here.
                return;
            }
            catch (Exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Error while Populating Results ");
                return;
            }
            finally
            {
                // The wait form is closed and the form re-enabled before the result box is shown,
                // so the message is not hidden behind a disabled window.
                StopWaitInterface();
                NotifyResult(buildResult);
            }
        }
        #endregion

        /// <summary>
        /// Sets the status bar item from the outcome of PopulateResults. On failure it shows a
        /// modal error box, the Disconnected caption and the critical icon. On success the caption
        /// depends on the agent type and the connectivity state, and the tips icon is used.
        /// </summary>
        private void NotifyResult(bool result)
        {
            // The failure branch returns early, so the connectivity captions below apply only to a
            // successful build.
            if (!result)
            {
                XtraMessageBox.Show(@"Error while Populating Results", "Resultant Actions Modeling", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                barStaticItem1.Caption = @"Disconnected";
                barStaticItem1.Glyph = Resources.Symbols_Critical_icon;
                return;
            }

            #region Display Connectivity State

            // Cloud agents show no broker details; only the Connected state gets the plain
            // caption.
            if (VuemValues.IsCloudAgent)
            {
                if (_agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Connected)
                {
                    barStaticItem1.Caption = $@"Connected";
                }
                else
                {
                    // Any state other than Connected is shown as a connection to the local host
                    // cache.
                    barStaticItem1.Caption = $@"Connected To : {@"Local Host Cache"}";
                }
                barStaticItem1.Glyph = Resources.Symbols_Tips_icon;
            }
            else
            {
                // On-premises agents show the broker service name and port when connected, for
                // example "Connected To : name (port)".
                if (_agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Connected)
                {
                    barStaticItem1.Caption = $@"Connected To : {_agentSettings.BrokerSvcName} ({_agentSettings.BrokerSvcPort})";
                }
                else
                {
                    barStaticItem1.Caption = $@"Connected To : {@"Local Host Cache"}";
                }
                barStaticItem1.Glyph = Resources.Symbols_Tips_icon;
            }

            #endregion
        }

        /// <summary>
        /// Opens the parts of both result trees that received children, then brings the settings
        /// categories into view. It runs after PopulateActionsTreeview, so the child counts reflect
        /// the finished results. A failure here is caught by the caller and logged without failing
        /// the build.
        /// </summary>
        private void ExpandPopulatedNodes()
        {
            // Expand populated site sub-nodes
            foreach (TreeNode s in _siteNode1.Nodes)
            {
                // Only site sub-nodes that have children and are still collapsed are expanded;
                // empty sub-nodes stay closed.
                if ((s.Nodes.Count > 0) && (!s.IsExpanded))
                {
                    s.Expand();
                }
            }

            // Expand static nodes
            if ((_netDrivesNode1.Nodes.Count > 0) && (!_netDrivesNode1.IsExpanded))
            {
                _netDrivesNode1.Expand();
            }

            if ((_virtualDrivesNode1.Nodes.Count > 0) && (!_virtualDrivesNode1.IsExpanded))
            {
                _virtualDrivesNode1.Expand();
            }

            // TreeNode.EnsureVisible expands the node's parents and scrolls the tree so the site
            // node is on screen.
            _siteNode1.EnsureVisible();

            // Expand populated site sub-nodes
            foreach (TreeNode s in _siteNode2.Nodes)
            {
                if ((s.Nodes.Count > 0) && (!s.IsExpanded))
                {
                    s.Expand();
                }
            }

            // Expand static nodes
            if ((_netDrivesNode2.Nodes.Count > 0) && (!_netDrivesNode2.IsExpanded))
            {
                _netDrivesNode2.Expand();
            }

            if ((_virtualDrivesNode2.Nodes.Count > 0) && (!_virtualDrivesNode2.IsExpanded))
            {
                _virtualDrivesNode2.Expand();
            }
            _siteNode2.EnsureVisible();

            // The settings nodes are made visible and expanded in a fixed sequence; EnsureVisible
            // on a node also opens its parents.
            _agentProcessEnvSettings.EnsureVisible();
            _agentEnvSettingsCat1.Expand();
            _agentProcessUsvSettings.EnsureVisible();
            _agentUsvSettingsCat1.Expand();
            _agentUsvSettingsCat1.EnsureVisible();
            _agentUsvSettingsCat2.Expand();

            _agentGlobalSettings.Expand();
            _agentGlobalSettings.EnsureVisible();
            _agentSqlSettings.EnsureVisible();
            _agentSqlSettings.Expand();
            _agentSqlSettingsCat1.Expand();
        }
        /// <summary>
        /// Asks the process utilities to trim the working set of this process, passing its id as an
        /// unsigned value. Any exception is swallowed, so a failed trim never reaches the caller.
        /// </summary>
        private static void MinimizeUsedMemory()
        {
            try
            {
                // Release as much memory as possible
                ProcessUtilities.EmptyProcessWorkingSetById((uint)Process.GetCurrentProcess().Id);
            }
            catch (Exception)
            {
                // Hide Exception
            }
        }
        /// <summary>
        /// Return Assembly Directory
        /// </summary>
        public static string AssemblyDirectory
        {
            // Computes the folder of the running assembly from its CodeBase URI rather than from a
            // plain path.
            get
            {
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uriBuilder = new UriBuilder(codeBase);
                // UriBuilder.Path keeps escapes such as %20, so it is unescaped here; the example
                // becomes C:/My Dir/app.exe.
                var path = Uri.UnescapeDataString(uriBuilder.Path);
                // Only the directory part is returned, dropping the file name of the assembly.
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Shows the wait form and disables the main form so it takes no input while results are
        /// built. StopWaitInterface undoes both steps.
        /// </summary>
        private void InitWaitInterface()
        {
            splashScreenManager1.ShowWaitForm();
            Enabled = false;
        }

        /// <summary>
        /// Safe to call whether or not the wait form was shown: it is closed only when visible. The
        /// form is re-enabled in every case.
        /// </summary>
        private void StopWaitInterface()
        {
            if (splashScreenManager1.IsSplashFormVisible)
            {
                splashScreenManager1.CloseWaitForm();
            }
            Enabled = true;
        }

        /// <summary>
        /// Runs all fourteen categories for one working-set pair in a fixed order, from
        /// applications to action groups. It stops at the first category that returns false, so the
        /// later categories of that item are skipped. The closing log line is written only when
        /// every category succeeds.
        /// </summary>
        private bool ProcessActionsForItem(KeyValuePair<VUEMItem, string> item)
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), $@"Starting Processing For Working Set Item : {item.Value} ({item.Key.Name})...");

            #region Retrieve Item Applications

            // A false return here comes only from a failed retrieval, since each category method
            // returns true once its list is fetched.
            if (!ProcessApplications(item)) return false;

            #endregion

            #region Retrieve Printers

            if (!ProcessPrinters(item)) return false;

            #endregion

            #region Retrieve Network Drives

            if (!ProcessNetDrives(item)) return false;

            #endregion

            #region Retrieve Virtual Drives

            if (!ProcessVirtualDrives(item)) return false;

            #endregion

            #region Registry Values

            if (!ProcessRegValues(item)) return false;

            #endregion

            #region Env Variables

            if (!ProcessEnvVariables(item)) return false;

            #endregion

            #region Ports

            if (!ProcessPorts(item)) return false;

            #endregion

            #region IniFils

            if (!ProcessIniFileOps(item)) return false;

            #endregion

            #region ExtTasks

            if (!ProcessExtTasks(item)) return false;

            #endregion

            #region FileSystemOps

            if (!ProcessFileSystemOps(item)) return false;

            #endregion

            #region UserDSNs

            if (!ProcessUserDsNs(item)) return false;

            #endregion

            #region FileAssociations

            if (!ProcessFileAssocs(item)) return false;

            #endregion
            #region Group Policy Objects

            if (!ProcessGroupPolicyObjects(item)) return false;

            #endregion

            #region Action Groups

            // Action groups are processed last, after every single-action category for the item.
            if (!ProcessActionGroups(item)) return false;

            #endregion

            // Reaching this line means all fourteen categories succeeded for this item; the method
            // then returns true.
            _logger.AddEvent(MiscUtils.GetCodePath(), $@"End Of Processing for Working Set Item : {item.Value} ({item.Key.Name})");
            return true;
        }
    }
}
