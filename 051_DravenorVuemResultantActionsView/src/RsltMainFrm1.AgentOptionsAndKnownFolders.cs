/*
 * Builds WinForms TreeNode lists that show an agent's configuration as a tree. On/off options
 * become nodes with image index 244 when the option is true and 215 when it is false. Plain values
 * become nodes with image 212, with the value in Text, and image 211 marks a header that holds a
 * value child. Agent options, cleanup actions and main actions come from the _agentSettings
 * object, and environmental options come from GetEnvironmentalSettingFromRepository by string key.
 * Each builder fills a local list and appends it to one form field at the end, and child nodes are
 * built only under options that are switched on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Skins;
using DevExpress.LookAndFeel;
using DevExpress.UserSkins;
using DevExpress.XtraBars.Ribbon;
using System.Linq;
using System.Windows;
using DevExpress.XtraEditors;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Agent.Logging;
using Dravenor.Vuem.Common.Ui;

namespace Dravenor.Vuem.ResultantActionsViewer
{
    public partial class RsltMainFrm1 : RibbonForm
    {
        #region ResultantTreeView TreeNodes creation
        /// <summary>
        /// Builds the agent options group and appends it to _agentSqlSettingsCat3List. The nodes go
        /// in this order: logging, async processing, refresh, offline mode, extra features, four
        /// numeric limits and, last, the connection notification flag. Each call appends a new set
        /// of nodes, and nothing here clears the target list, so calling it twice lists every
        /// option twice.
        /// </summary>
        private void ProcessAgentSettingsAgentOptionsTreeNode()
        {
            // One variable is reused for every top-level node. Each assignment creates a new
            // TreeNode, so nodes already in nodeList are not changed by later assignments.
            TreeNode tempTreeNode;

            // The nodes are collected here and added in one AddRange at the end. If reading a
            // setting throws partway through, none of this group's nodes reach the shared list.
            List<TreeNode> nodeList = new List<TreeNode>();

            //Enable Agent Logging
            tempTreeNode = new TreeNode { Tag = "EnableAgentLogging", Text = @"Enable Agent Logging" };
            // When logging is off the node gets no children at all. The log file name and the
            // debug mode flag are then left out of the tree, not shown as off.
            if (_agentSettings.AgentLogs.EnableAgentLogging) //the actual setting
            {
                // SelectedImageIndex is set to the same value as ImageIndex so the icon does not
                // switch to the TreeView's selection default when the node is clicked. Every node
                // below uses the same pairing.
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;

                // Header node for the log file. Its single child holds the file name in both Tag
                // and Text, so an empty name still produces a child, with blank text.
                var tempTreeNode01 = new TreeNode { ImageIndex = 211, SelectedImageIndex =  211, Tag = "AgentLogFile", Text = "Agent Log File" };
                //agent log file name 
                var tempTreeNode010 = new TreeNode {ImageIndex = 212, SelectedImageIndex =  212, Tag = _agentSettings.AgentLogs.AgentLogFile, Text = _agentSettings.AgentLogs.AgentLogFile };
                // The value goes under its header and the header under the logging node, giving
                // Enable Agent Logging > Agent Log File > file name.
                tempTreeNode01.Nodes.Add(tempTreeNode010);
                tempTreeNode.Nodes.Add(tempTreeNode01);

                //Agent Debug Mode
                var tempTreeNode02 = new TreeNode { Tag = "AgentDebugMode", Text = "Agent Debug Mode" };
                // AgentDebugMode here is a member of the form, compared with the stored flag. The
                // result is image 244 only when the stored flag is true and differs from
                // AgentDebugMode. For example, AgentDebugMode false with stored true gives 244,
                // both true gives 215, and stored false gives 215 either way.
                if (AgentDebugMode != _agentSettings.AgentLogs.AgentDebugMode) //highlight debug mode when it differs from the default
                {
                    // Inside the "differs" branch, the stored flag alone picks the image.
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                    {
                        tempTreeNode02.ImageIndex = 244;
                        tempTreeNode02.SelectedImageIndex = 244;
                    }
                    else
                    {
                        // Reached when the values differ and the stored flag is false, which means
                        // AgentDebugMode is true. The node then looks the same as any option that
                        // is off.
                        tempTreeNode02.ImageIndex = 215;
                        tempTreeNode02.SelectedImageIndex = 215;
                    }
                }
                else
                {
                    // Equal values always give 215, even when both are true, so a debug mode equal
                    // to AgentDebugMode never shows as on.
                    tempTreeNode02.ImageIndex = 215;
                    tempTreeNode02.SelectedImageIndex = 215;
                }
                // Debug mode is added after the log file header, so it is the second child of the
                // logging node.
                tempTreeNode.Nodes.Add(tempTreeNode02);
            }
            else
            {
                // With logging off, the node is a leaf with the off image.
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            // Logging is the first entry in the group, whichever branch ran.
            nodeList.Add(tempTreeNode);


            //aSyncVUEMPrintersProcessing
            tempTreeNode = new TreeNode { Tag = "aSyncVUEMPrintersProcessing", Text = @"Async Printers Processing" };
            // Async printer processing from the ASyncProcessing section. It is a plain leaf with
            // no children, whatever its value.
            if (_agentSettings.ASyncProcessing.ASyncVuemPrintersProcessing) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //aSyncVUEMNetDrivesProcessing
            tempTreeNode = new TreeNode { Tag = "aSyncVUEMNetDrivesProcessing)", Text = @"Async Network Drives Processing" };
            // Async network drive processing from the same section. Like the printer flag, it is a
            // leaf.
            if (_agentSettings.ASyncProcessing.ASyncVuemNetDrivesProcessing) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            // The two async flags stay side by side in the list, in this order.
            nodeList.Add(tempTreeNode);

            //RefreshEnvironmentSettings
            tempTreeNode = new TreeNode { Tag = "RefreshEnvironmentSettings", Text = @"Refresh Environment Settings" };
            // The Refresh section supplies the next five flags, each a leaf: environment, system,
            // desktop, appearance and refresh on environmental change.
            if (_agentSettings.Refresh.RefreshEnvironmentSettings) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //RefreshSystemSettings
            tempTreeNode = new TreeNode { Tag = "RefreshSystemSettings", Text = @"Refresh System Settings" };
            // System refresh is read separately from environment refresh; the two are not nested
            // under each other.
            if (_agentSettings.Refresh.RefreshSystemSettings) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //RefreshDesktop
            tempTreeNode = new TreeNode { Tag = "RefreshDesktop", Text = @"Refresh Desktop" };
            // Desktop refresh flag, shown independently of the other refresh flags.
            if (_agentSettings.Refresh.RefreshDesktop) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //RefreshAppearance
            tempTreeNode = new TreeNode { Tag = "RefreshAppearance", Text = @"Refresh Appearance" };
            // Appearance refresh flag, the fourth of the Refresh entries.
            if (_agentSettings.Refresh.RefreshAppearance) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //RefreshOnEnvironmentalSettingChange
            tempTreeNode = new TreeNode { Tag = "RefreshOnEnvironmentalSettingChange", Text = @"Refresh On Environmental Setting Change" };
            // The last Refresh flag. It is not placed under Refresh Environment Settings, so it
            // shows even when that flag is off.
            if (_agentSettings.Refresh.RefreshOnEnvironmentalSettingChange) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //OfflineModeEnabled
            tempTreeNode = new TreeNode { Tag = "OfflineModeEnabled", Text = @"Offline Mode Enabled" };
            // Start of the offline mode section. UseCacheEvenIfOnline and
            // UseCacheForActionsProcessing below are not nested under this node, so they appear
            // whatever OfflineModeEnabled is.
            if (_agentSettings.OfflineMode.OfflineModeEnabled) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //UseCacheEvenIfOnline
            tempTreeNode = new TreeNode { Tag = "UseCacheEvenIfOnline", Text = @"Use Cache Even If Online" };
            // The cache flag is read from the OfflineMode section but shown at the same level as
            // the offline flag.
            if (_agentSettings.OfflineMode.UseCacheEvenIfOnline) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //UseCacheForActionsProcessing
            tempTreeNode = new TreeNode { Tag = "UseCacheForActionsProcessing", Text = @"Use Cache For Actions Processing" };
            // Third and last offline mode flag.
            if (_agentSettings.OfflineMode.UseCacheForActionsProcessing) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //InitialEnvironmentCleanUp
            tempTreeNode = new TreeNode { Tag = "InitialEnvironmentCleanUp", Text = @"Initial Environment Cleanup" };
            // The ExtraFeatures section starts here. Its first five entries are on/off flags; the
            // numeric values after them use the value image instead.
            if (_agentSettings.ExtraFeatures.InitialEnvironmentCleanUp) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //InitialDesktopUiCleaning
            tempTreeNode = new TreeNode { Tag = "InitialDesktopUICleaning", Text = @"Initial Desktop UI Cleanup" };
            // Desktop UI cleanup is independent of the environment cleanup flag above.
            if (_agentSettings.ExtraFeatures.InitialDesktopUiCleaning) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //CheckAppShortcutExistence
            tempTreeNode = new TreeNode { Tag = "checkAppShortcutExistence", Text = @"Check Application Shortcut Existence" };
            // Shortcut existence check. It is shown as a leaf, with no dependency on any cleanup
            // flag.
            if (_agentSettings.ExtraFeatures.CheckAppShortcutExistence) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //AppShortcutExpandEnvironmentVariables
            tempTreeNode = new TreeNode { Tag = "appShortcutExpandEnvironmentVariables", Text = @"Application Shortcut Expand Environment Variable" };
            // Expansion of environment variables in shortcuts. It is not nested under the
            // existence check above.
            if (_agentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //AgentEnableCrossDomainsUserGroupsSearch
            tempTreeNode = new TreeNode { Tag = "AgentEnableCrossDomainsUserGroupsSearch", Text = @"Enable Cross Domains User Groups Search" };
            // Cross-domain group search, the last on/off flag before the numeric values.
            if (_agentSettings.ExtraFeatures.AgentEnableCrossDomainsUserGroupsSearch) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //AgentDirectoryServiceTimeoutValue
            tempTreeNode = new TreeNode { Tag = "AgentDirectoryServiceTimeoutValue", Text = $"Directory Services Timeout  (ms) : {_agentSettings.ExtraFeatures.AgentDirectoryServiceTimeoutValue}", ImageIndex = 212, SelectedImageIndex = 212 };
            // Numeric settings are shown inline as "label : value" in Text, with image 212 and no
            // children. The value uses its own string form, so a timeout of 5000 reads "Directory
            // Services Timeout  (ms) : 5000".
            nodeList.Add(tempTreeNode);
            
            //Broker Service Timeout
            tempTreeNode = new TreeNode { Tag = "AgentBrokerServiceTimeoutValue", Text = $"Broker Service Timeout  (ms) : {VuemValues.AgentBrokerServiceTimeoutValue}", ImageIndex = 212, SelectedImageIndex = 212 };
            // Unlike the values around it, this one is read from VuemValues, not from
            // _agentSettings.ExtraFeatures.
            nodeList.Add(tempTreeNode);

            //AgentNetworkResourceCheckTimeoutValue
            tempTreeNode = new TreeNode { Tag = "AgentNetworkResourceCheckTimeoutValue", Text = $"Network Resource Check Timeout  (ms) : {_agentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue}", ImageIndex = 212, SelectedImageIndex = 212 };
            // The network check timeout is shown as stored. No range check is made, so 0 is
            // displayed as 0.
            nodeList.Add(tempTreeNode);

            //AgentMaxDegreeOfParallelism
            tempTreeNode = new TreeNode { Tag = "AgentMaxDegreeOfParallelism", Text = $"Agent Max Degree Of Parallelism : {_agentSettings.ExtraFeatures.AgentMaxDegreeOfParallelism}", ImageIndex = 212, SelectedImageIndex = 212 };
            // The degree of parallelism is also displayed as stored. A value such as -1 or 0
            // appears unchanged in the text.
            nodeList.Add(tempTreeNode);

            //ConnectionStateChangeNotificationEnabled
            tempTreeNode = new TreeNode { Tag = "ConnectionStateChangeNotificationEnabled", Text = @"Connection State Change Notification Enabled" };
            // The connection notification flag is read from its own settings section and becomes
            // the last node in the group.
            if (_agentSettings.ConnectionStateChangeNotification.ConnectionStateChangeNotificationEnabled) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // The whole group is appended in one step, in the order built above.
            _agentSqlSettingsCat3List.AddRange(nodeList);
        }

        /// <summary>
        /// Builds the cleanup actions group and appends it to _agentSqlSettingsCat2List. Six
        /// deletion flags are plain leaves. The network printers flag is the only node with
        /// children, up to four levels deep when specific printers are preserved.
        /// </summary>
        private void ProcessAgentSettingsCleanupActionsTreeNode()
        {
            TreeNode tempTreeNode;

            List<TreeNode> nodeList = new List<TreeNode>();

            //DeleteDesktopShortcuts
            tempTreeNode = new TreeNode { Tag = "DeleteDesktopShortcuts", Text = @"Delete Desktop Shortcuts" };
            // Desktop shortcut deletion, a leaf in every case.
            if (_agentSettings.CleanupActions.DeleteDesktopShortcuts) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //DeleteStartMenuShortcuts
            tempTreeNode = new TreeNode { Tag = "DeleteStartMenuShortcuts", Text = @"Delete StartMenu Shortcuts" };
            // Start menu shortcut deletion. It is separate from pinned start menu shortcuts, which
            // have their own node below.
            if (_agentSettings.CleanupActions.DeleteStartMenuShortcuts) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //DeleteQuickLaunchShortcuts
            tempTreeNode = new TreeNode { Tag = "DeleteQuickLaunchShortcuts", Text = @"Delete QuickLaunch Shortcuts" };
            // Quick launch shortcut deletion, a leaf.
            if (_agentSettings.CleanupActions.DeleteQuickLaunchShortcuts) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //DeleteTaskBarPinnedShortcuts
            tempTreeNode = new TreeNode { Tag = "DeleteTaskBarPinnedShortcuts", Text = @"Delete TaskBar Pinned Shortcuts" };
            // Taskbar pinned shortcut deletion, a leaf.
            if (_agentSettings.CleanupActions.DeleteTaskBarPinnedShortcuts) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //DeleteStartMenuPinnedShortcuts
            tempTreeNode = new TreeNode { Tag = "DeleteStartMenuPinnedShortcuts", Text = @"Delete Start Menu Pinned Shortcuts" };
            // Start menu pinned shortcut deletion, the last of the shortcut flags.
            if (_agentSettings.CleanupActions.DeleteStartMenuPinnedShortcuts) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //DeleteNetworkDrives
            tempTreeNode = new TreeNode { Tag = "DeleteNetworkDrives", Text = @"Delete Network Drives" };
            // Network drive deletion. Unlike printers, it has no preserve options beneath it.
            if (_agentSettings.CleanupActions.DeleteNetworkDrives) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);



            //DeleteNetworkPrinters
            tempTreeNode = new TreeNode { Tag = "DeleteNetworkPrinters", Text = @"Delete Network Printers" };
            // The preserve options are built only when printer deletion is on. Preserve
            // Autocreated Printers becomes the first child and Preserve Specific Printers the
            // second.
            if (_agentSettings.CleanupActions.DeleteNetworkPrinters) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;

                //PreserveAutocreatedPrinters
                var tempTreeNode1 = new TreeNode { Tag = "PreserveAutocreatedPrinters", Text = @"Preserve Autocreated Printers" };
                // The autocreated flag is a leaf whatever its value.
                if (_agentSettings.CleanupActions.PreserveAutocreatedPrinters) //the actual setting
                {
                    tempTreeNode1.ImageIndex = 244;
                    tempTreeNode1.SelectedImageIndex = 244;
                }
                else
                {
                    tempTreeNode1.ImageIndex = 215;
                    tempTreeNode1.SelectedImageIndex = 215;
                }
                // It is added before the specific printers node, which fixes the order of the two
                // children.
                tempTreeNode.Nodes.Add(tempTreeNode1);


                //PreserveSpecificPrinters
                var tempTreeNode2 = new TreeNode { Tag = "PreserveSpecificPrinters", Text = @"Preserve Specific Printers" };
                // The list of printer names is attached only when specific printers are preserved.
                // Otherwise this node is a leaf with the off image.
                if (_agentSettings.CleanupActions.PreserveSpecificPrinters) //the actual setting
                {
                    tempTreeNode2.ImageIndex = 244;
                    tempTreeNode2.SelectedImageIndex = 244;

                    //SpecificPreservedPrinters
                    var tempTreeNode3 = new TreeNode { ImageIndex = 211, SelectedImageIndex = 211, Tag = "SpecificPreservedPrinters", Text = "Specific Preserved Printers" };

                    // One value node per printer name, with the name in both Tag and Text, in the
                    // collection's enumeration order. An empty collection leaves the header with
                    // no children, and duplicate names give duplicate nodes. The collection must
                    // not be null, because foreach over null throws NullReferenceException.
                    foreach (string printername in _agentSettings.CleanupActions.SpecificPreservedPrinters)
                    {
                        var tempTreeNode4 = new TreeNode { ImageIndex = 212, SelectedImageIndex = 212, Tag = printername, Text = printername };
                        tempTreeNode3.Nodes.Add(tempTreeNode4);
                    }

                    // The header is attached even when it has no printer children.
                    tempTreeNode2.Nodes.Add(tempTreeNode3);
                }
                else
                {
                    tempTreeNode2.ImageIndex = 215;
                    tempTreeNode2.SelectedImageIndex = 215;
                }
                // Preserve Specific Printers is attached in both branches; only its image and
                // children differ.
                tempTreeNode.Nodes.Add(tempTreeNode2);
            }
            else
            {
                // With printer deletion off, neither preserve option is shown.
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            // Network printers is the last node in the cleanup group.
            nodeList.Add(tempTreeNode);

            // The group is appended to the list in the order built.
            _agentSqlSettingsCat2List.AddRange(nodeList);
        }

        /// <summary>
        /// Builds the main configuration group: twelve on/off leaves, one per flag in the
        /// AgentActions section, appended to _agentSqlSettingsCat1List. No node in this group has
        /// children.
        /// </summary>
        private void ProcessAgentSettingsMainConfigurationTreeNode()
        {
            TreeNode tempTreeNode;

            List<TreeNode> nodeList = new List<TreeNode>();


            //processVUEMApps
            tempTreeNode = new TreeNode { Tag = "processVUEMApps", Text = @"Process Applications" };
            // Applications processing, the first entry in the group.
            if (_agentSettings.AgentActions.ProcessVuemApps) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMPrinters
            tempTreeNode = new TreeNode { Tag = "processVUEMPrinters", Text = @"Process Printers" };
            // Printer processing. It is separate from the async printer flag shown in the agent
            // options group.
            if (_agentSettings.AgentActions.ProcessVuemPrinters) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMNetDrives
            tempTreeNode = new TreeNode { Tag = "processVUEMNetDrives", Text = @"Process Network Drives" };
            // Network drive processing, separate from its async flag elsewhere.
            if (_agentSettings.AgentActions.ProcessVuemNetDrives) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMVirtualDrives
            tempTreeNode = new TreeNode { Tag = "processVUEMVirtualDrives", Text = @"Process Virtual Drives" };
            if (_agentSettings.AgentActions.ProcessVuemVirtualDrives) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMRegValues
            tempTreeNode = new TreeNode { Tag = "processVUEMRegValues", Text = @"Process Registry Values" };
            // Registry value processing, a leaf.
            if (_agentSettings.AgentActions.ProcessVuemRegValues) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMEnvVariables
            tempTreeNode = new TreeNode { Tag = "processVUEMEnvVariables", Text = @"Process Environment Variables" };
            if (_agentSettings.AgentActions.ProcessVuemEnvVariables) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMPorts
            tempTreeNode = new TreeNode { Tag = "processVUEMPorts", Text = @"Process Ports" };
            // Port processing, a leaf.
            if (_agentSettings.AgentActions.ProcessVuemPorts) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMIniFilesOps
            tempTreeNode = new TreeNode { Tag = "processVUEMIniFilesOps", Text = @"Process Ini Files Operations" };
            if (_agentSettings.AgentActions.ProcessVuemIniFilesOps) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMExtTasks
            tempTreeNode = new TreeNode { Tag = "processVUEMExtTasks", Text = @"Process External Tasks" };
            // External task processing, a leaf.
            if (_agentSettings.AgentActions.ProcessVuemExtTasks) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMFileSystemOps
            tempTreeNode = new TreeNode { Tag = "processVUEMFileSystemOps", Text = @"Process File System Operations" };
            if (_agentSettings.AgentActions.ProcessVuemFileSystemOps) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMUserDSNs
            tempTreeNode = new TreeNode { Tag = "processVUEMUserDSNs", Text = @"Process User DSNs" };
            // User DSN processing, a leaf.
            if (_agentSettings.AgentActions.ProcessVuemUserDsns) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            //processVUEMFileAssocs
            tempTreeNode = new TreeNode { Tag = "processVUEMFileAssocs", Text = @"Process File Associations" };
            // File association processing, the last node in the group.
            if (_agentSettings.AgentActions.ProcessVuemFileAssocs) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // Appended in one step, so a failure above adds nothing.
            _agentSqlSettingsCat1List.AddRange(nodeList);
        }

        /// <summary>
        /// Builds the global settings group: broker server, broker port, site and connection state.
        /// The group is appended to _agentRegSettingsList.
        /// </summary>
        private void ProcessGlobalSettingsTreeview()
        {
            TreeNode tempTreeNode;

            List<TreeNode> nodeList = new List<TreeNode>();


            // String concatenation treats a null BrokerSvcName as empty. The node then reads
            // "Broker Service Server : " with nothing after it.
            tempTreeNode = new TreeNode { Tag = "BrokerSvcName", Text = "Broker Service Server : " + _agentSettings.BrokerSvcName, ImageIndex = 212, SelectedImageIndex = 212 };
            nodeList.Add(tempTreeNode);

            // The port is joined through its string form, so a port of 8286 reads "Broker Service
            // Port : 8286".
            tempTreeNode = new TreeNode { Tag = "BrokerSvcPort", Text = "Broker Service Port : " + _agentSettings.BrokerSvcPort, ImageIndex = 212, SelectedImageIndex = 212 };
            nodeList.Add(tempTreeNode);

            //SiteName
            tempTreeNode = new TreeNode { Tag = "SiteName", Text = $"Site Name : {_agentSettings.RuntimeValues.SiteName} (Id:{_agentSettings.RuntimeValues.SiteId})", ImageIndex = 212, SelectedImageIndex = 212 };
            // Site name and numeric Id share one line of text. For example, a site named "Default"
            // with Id 1 reads "Site Name : Default (Id:1)".
            nodeList.Add(tempTreeNode);

            //ConnectionState
            tempTreeNode = new TreeNode { Tag = "ConnectivityState", Text = @"Connection State" };
            // Only ConnectivityState.Connected gives 244. Every other state gives 215, so the node
            // shows no difference between the non-connected states.
            if (_agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Connected) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);
            // The four global nodes are appended in the order built.
            _agentRegSettingsList.AddRange(nodeList);
        }

        /// <summary>
        /// Runs seven environmental builders in a fixed order. Nothing here catches exceptions, so
        /// if one builder throws, for example on a value int.Parse cannot read, the builders after
        /// it do not run.
        /// </summary>
        private void ProcessEnvironmentalSettingsTreeview()
        {
            ProcessGlobalEnvironmentalSettingsOptionsTreeNodes();
            ProcessEnvSettingsStartMenuTreenode();
            ProcessEnvSettingsDesktopTreenode();
            ProcessEnvSettingsWindowsExplorerTreenode();
            ProcessEnvSettingsControlPanelTreenode();
            // The last two builders in the sequence fill _agentEnvSettingsCat4List and
            // _agentEnvSettingsCat3List.
            ProcessEnvSettingsKnownFoldersTreenode();
            ProcessEnvSettingsSbchvdTreenode();
        }

        /// <summary>
        /// Builds eight environmental option nodes from repository values and appends them to
        /// _agentEnvSettingsCat3List. The first four are plain flags. The last four each carry a
        /// header and value child when switched on.
        /// </summary>
        private void ProcessEnvSettingsSbchvdTreenode()
        {
            TreeNode tempTreeNode;

            List<TreeNode> nodeList = new List<TreeNode>();


            tempTreeNode = new TreeNode { Tag = "DisableDragFullWindows", Text = @"Disable Drag Full Windows" };
            // The stored value is a string. int.Parse turns it into an integer, and
            // MiscUtils.IntToBool then decides on or off. Text that is not an integer, such as ""
            // or "true", makes int.Parse throw FormatException. That exits before AddRange, so no
            // node of this group is added.
            if (MiscUtils.IntToBool(int.Parse(
                GetEnvironmentalSettingFromRepository("DisableDragFullWindows").Value))) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // Smooth scroll flag, read and parsed the same way as the one above.
            tempTreeNode = new TreeNode { Tag = "DisableSmoothScroll", Text = @"Disable SmoothScroll" };
            if (MiscUtils.IntToBool(int.Parse(
                GetEnvironmentalSettingFromRepository("DisableSmoothScroll").Value))) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // Cursor blink flag. It is independent of Set Cursor Blink Rate further down, which
            // has its own key.
            tempTreeNode = new TreeNode { Tag = "DisableCursorBlink", Text = @"Disable Cursor Blink" };
            if (MiscUtils.IntToBool(int.Parse(
                GetEnvironmentalSettingFromRepository("DisableCursorBlink").Value))) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // Minimize animation flag, the last plain flag before the flags that carry values.
            tempTreeNode = new TreeNode { Tag = "DisableMinAnimate", Text = @"Disable MinAnimate" };
            if (MiscUtils.IntToBool(int.Parse(
                GetEnvironmentalSettingFromRepository("DisableMinAnimate").Value))) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);


            // The first of four options that carry a value. When on, it gets a header with one
            // child holding the raw InteractiveDelayValue string.
            tempTreeNode = new TreeNode { Tag = "SetInteractiveDelay", Text = @"Set Interactive Delay" };
            if (MiscUtils.IntToBool(int.Parse(
                GetEnvironmentalSettingFromRepository("SetInteractiveDelay").Value))) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;

                // The header's Tag is the key name, while the child's Tag is the value itself.
                var tempTreeNodeParValue = new TreeNode { ImageIndex = 211, SelectedImageIndex = 211, Tag = "InteractiveDelayValue", Text = "Interactive Delay Value" };

                // The repository is queried twice with the same key, once for Tag and once for
                // Text. The value is shown as stored, without parsing, so non-numeric text here
                // does not throw.
                var tempTreeNodeValue = new TreeNode { ImageIndex = 212, SelectedImageIndex = 212, Tag = GetEnvironmentalSettingFromRepository("InteractiveDelayValue").Value, Text = GetEnvironmentalSettingFromRepository("InteractiveDelayValue").Value };

                tempTreeNodeParValue.Nodes.Add(tempTreeNodeValue);
                // The nesting is option > value header > value, three levels.
                tempTreeNode.Nodes.Add(tempTreeNodeParValue);

            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // When AutoEndTasks is on, the wait timeout value is shown beneath it.
            tempTreeNode = new TreeNode { Tag = "EnableAutoEndTasks", Text = @"Enable AutoEndTasks" };
            if (MiscUtils.IntToBool(int.Parse(
                GetEnvironmentalSettingFromRepository("EnableAutoEndTasks").Value))) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;

                var tempTreeNodeParValue = new TreeNode {ImageIndex = 211, SelectedImageIndex =  211, Tag = "WaitToKillAppTimeout", Text = "WaitToKillApp Timeout" };

                 // The timeout is displayed as raw text, with no unit added.
                 var tempTreeNodeValue = new TreeNode { ImageIndex = 212, SelectedImageIndex = 212, Tag = GetEnvironmentalSettingFromRepository("WaitToKillAppTimeout").Value, Text = GetEnvironmentalSettingFromRepository("WaitToKillAppTimeout").Value };

                tempTreeNodeParValue.Nodes.Add(tempTreeNodeValue);
                tempTreeNode.Nodes.Add(tempTreeNodeParValue);
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // Its value child is built only when Set Cursor Blink Rate is on. Disable Cursor Blink
            // above has no effect on it.
            tempTreeNode = new TreeNode { Tag = "SetCursorBlinkRate", Text = @"Set Cursor Blink Rate" };
            if (MiscUtils.IntToBool(int.Parse(
                GetEnvironmentalSettingFromRepository("SetCursorBlinkRate").Value))) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;

                var tempTreeNodeParValue = new TreeNode { ImageIndex = 211, SelectedImageIndex = 211, Tag = "CursorBlinkRateValue", Text = "Cursor Blink Rate Value" };

                // Blink rate text is shown as stored, for example "530" appears as 530.
                var tempTreeNodeValue = new TreeNode { ImageIndex = 212, SelectedImageIndex = 212, Tag = GetEnvironmentalSettingFromRepository("CursorBlinkRateValue").Value, Text = GetEnvironmentalSettingFromRepository("CursorBlinkRateValue").Value };

                tempTreeNodeParValue.Nodes.Add(tempTreeNodeValue);
                tempTreeNode.Nodes.Add(tempTreeNodeParValue);
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // The last option in the group. The menu delay value is shown only when it is switched
            // on.
            tempTreeNode = new TreeNode { Tag = "SetMenuShowDelay", Text = @"Set Menu Show Delay" };
            if (MiscUtils.IntToBool(int.Parse(
                GetEnvironmentalSettingFromRepository("SetMenuShowDelay").Value))) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;

                var tempTreeNodeParValue = new TreeNode { ImageIndex = 211, SelectedImageIndex = 211, Tag = "MenuShowDelayValue", Text = "Menu Show Delay Value" };

                // Read twice by key, like the other value children.
                var tempTreeNodeValue = new TreeNode { ImageIndex = 212, SelectedImageIndex = 212, Tag = GetEnvironmentalSettingFromRepository("MenuShowDelayValue").Value, Text = GetEnvironmentalSettingFromRepository("MenuShowDelayValue").Value };

                tempTreeNodeParValue.Nodes.Add(tempTreeNodeValue);
                tempTreeNode.Nodes.Add(tempTreeNodeParValue);
            }
            else
            {
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // All eight nodes are appended together, in the order built.
            _agentEnvSettingsCat3List.AddRange(nodeList);
        }

        /// <summary>
        /// Builds the single Disable Specified Known Folders node and appends it to
        /// _agentEnvSettingsCat4List.
        /// </summary>
        private void ProcessEnvSettingsKnownFoldersTreenode()
        {
            TreeNode tempTreeNode;

            List<TreeNode> nodeList = new List<TreeNode>();

            tempTreeNode = new TreeNode { Tag = "DisableSpecifiedKnownFolders", Text = @"Disable Specified Known Folders" };
            // Parsed with int.Parse like the other environmental flags, so non-integer text throws
            // before the list is changed.
            if (MiscUtils.IntToBool(int.Parse(
                GetEnvironmentalSettingFromRepository("DisableSpecifiedKnownFolders").Value))) //the actual setting
            {
                tempTreeNode.ImageIndex = 244;
                tempTreeNode.SelectedImageIndex = 244;

                var tempTreeNodeParValue = new TreeNode { ImageIndex = 211, SelectedImageIndex = 211, Tag = "DisabledKnownFolders", Text = "Disabled Known Folders" };

                // The whole DisabledKnownFolders value becomes one child node as a single string.
                // It is not split per folder, so a list stored in one value shows on one line.
                var tempTreeNodeValue = new TreeNode { ImageIndex = 212, SelectedImageIndex = 212, Tag = GetEnvironmentalSettingFromRepository("DisabledKnownFolders").Value, Text = GetEnvironmentalSettingFromRepository("DisabledKnownFolders").Value };

                tempTreeNodeParValue.Nodes.Add(tempTreeNodeValue);
                tempTreeNode.Nodes.Add(tempTreeNodeParValue);
            }
            else
            {
                // When off, the folder list is not shown at all.
                tempTreeNode.ImageIndex = 215;
                tempTreeNode.SelectedImageIndex = 215;
            }
            nodeList.Add(tempTreeNode);

            // The list receives one top-level node per call.
            _agentEnvSettingsCat4List.AddRange(nodeList);
        }

        #endregion
    }
}
