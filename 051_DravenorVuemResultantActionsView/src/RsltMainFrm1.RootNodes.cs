/*
 * Builds and fills the tree views of the ribbon form: applied actions, excluded actions, agent
 * settings and the user's group membership. Each Build*RootNodes method clears its tree and
 * creates a fixed skeleton of category nodes, storing each node in a form field. Separately,
 * per-category lists of child nodes are staged in form fields, cleared by ClearInternalNodeList
 * and ordered by SortInternalNodeList. PopulateActionsTreeview and PopulateSettingsTreeviews then
 * attach those lists under the category nodes, so they need the Build methods to have run first.
 * The rest handles double-click expand and collapse, refresh, confirmed exit, and name lookups in
 * the data repository.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraBars.Ribbon;
using Dravenor.Ui.Elements;
using Dravenor.Utilities;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.ResultantActionsViewer { 
    public partial class RsltMainFrm1 : RibbonForm {
        #region private methods

        /// <summary>
        /// Rebuilds the agent settings tree from scratch: a "Global Agent Settings" root and an
        /// "Agent SQL Settings" root with nine category children, all using image 169 whether
        /// selected or not.
        /// </summary>
        private void BuildAgentSettingsRootNodes() {
            tvAgentSettings.Nodes.Clear();
            // The (text, 1, 0) constructor first sets the image indexes to 1 and 0, and the object
            // initializer then overrides both with 169, so the constructor values never show. Tag
            // is an empty string rather than null.
            _agentGlobalSettings = new TreeNode("Global Agent Settings", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"Global Agent Settings"
            };
            _agentSqlSettings = new TreeNode("Agent SQL Settings", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"Agent SQL Settings"
            };
            _agentSqlSettingsCat1 = new TreeNode("Main Configuration", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"Main Configuration"
            };
            _agentSqlSettingsCat2 = new TreeNode("Cleanup Actions", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"Cleanup Actions"
            };
            _agentSqlSettingsCat3 = new TreeNode("Agent Options", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"Agent Options"
            };
            _agentSqlSettingsCat4 = new TreeNode("Advanced Options", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"Advanced Options"
            };
            _agentSqlSettingsCat5 = new TreeNode("Reconnection Actions", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"Reconnection Actions"
            };
            _agentSqlSettingsCat6 = new TreeNode("Advanced Processing", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"Advanced Processing"
            };
            _agentSqlSettingsCat7 = new TreeNode("UI Agent Personalization", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"UI Agent Personalization"
            };
            _agentSqlSettingsCat8 = new TreeNode("HelpDesk Options", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"HelpDesk Options"
            };
            _agentSqlSettingsCat9 = new TreeNode("Power Settings", 1, 0) {
                ImageIndex = 169, SelectedImageIndex = 169, Tag = @"", Text = @"Power Settings"
            };
            // This array sets the display order of the nine SQL categories.
            // PopulateSettingsTreeviews fills each one from its own _agentSqlSettingsCatNList, so
            // that list must line up with the matching category field, not with its position here.
            _agentSqlSettings.Nodes.AddRange(new[] {
                _agentSqlSettingsCat1, _agentSqlSettingsCat2, _agentSqlSettingsCat3, _agentSqlSettingsCat4,
                _agentSqlSettingsCat5, _agentSqlSettingsCat6, _agentSqlSettingsCat7, _agentSqlSettingsCat8,
                _agentSqlSettingsCat9
            });

            // Only these two roots are added to the tree; the category nodes come in as children
            // of _agentSqlSettings.
            tvAgentSettings.Nodes.AddRange(new[] {
                _agentGlobalSettings, _agentSqlSettings
            });
        }

        /// <summary>
        /// Rebuilds the group membership tree with one root for the current user. _fullUserName is
        /// used as text, key and tag, so it must be set before this runs.
        /// </summary>
        private void BuildUserGroupsRootNodes() {
            tvUserGroupMembership.Nodes.Clear();

            // Image 196 marks the user node; the constructor's image indexes 1 and 0 are
            // overridden here as well.
            _userNode3 = new TreeNode(_fullUserName, 1, 0) {
                ImageIndex = 196, SelectedImageIndex = 196, Tag = _fullUserName, Text = _fullUserName
            };

            tvUserGroupMembership.Nodes.AddRange(new[] { _userNode3 });
        }

        private void BuildExcludedActionsRootNodes() {
            tvExcludedActions.Nodes.Clear();

            // The site node's Tag holds the site's IdSite rather than a string key, unlike the
            // category nodes below. Reading Site.Name and Site.IdSite means
            // _agentSettings.DataRepository.Site must already be loaded.
            _siteNode2 = new TreeNode(_agentSettings.DataRepository.Site.Name, 1, 0) {
                ImageIndex = 249, SelectedImageIndex = 249, Tag = _agentSettings.DataRepository.Site.IdSite,
                Text = _agentSettings.DataRepository.Site.Name
            };
            // The parameterless constructor gives the same result as the other category nodes,
            // because the initializer sets every property that matters. Category nodes show image
            // 246 normally and 247 when selected.
            _agsNode2 = new TreeNode() {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"ActionGroupsRoot", Text = @"Action Groups"
            };
            _appsNode2 = new TreeNode("Applications", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"ApplicationsRoot", Text = @"Applications"
            };
            _printersNode2 = new TreeNode("Printers", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"PrintersRoot", Text = @"Printers"
            };
            _netDrivesNode2 = new TreeNode("Network", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"NetDrivesRoot", Text = @"Network"
            };
            _virtualDrivesNode2 = new TreeNode("Virtual", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"VirtualDrivesRoot", Text = @"Virtual"
            };
            // This constructor overload attaches Network and Virtual as children at creation, so
            // drive items end up two levels below the site node (Site > Drives > Network/Virtual).
            _drivesNode2 = new TreeNode("Drives", 1, 0, new[] {_netDrivesNode2, _virtualDrivesNode2}) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"DrivesRoot", Text = @"Drives"
            };
            _regValuesNode2 = new TreeNode("Registry Entries", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"RegValuesRoot", Text = @"Registry Entries"
            };
            _envVariablesNode2 = new TreeNode("Environment Variables", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"EnvVarRoot", Text = @"Environment Variables"
            };
            _portsNode2 = new TreeNode("Ports", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"PortsRoot", Text = @"Ports"
            };
            _iniFilesOpsNode2 = new TreeNode("Ini Files", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"IniFilesOpsRoot", Text = @"Ini Files"
            };
            _extTasksNode2 = new TreeNode("External Tasks", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"ExtTasksRoot", Text = @"External Tasks"
            };
            _fileSystemOpsNode2 = new TreeNode("Folders and Files", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"FileSystemOpsRoot", Text = @"Folders and Files"
            };
            _userDsnNode2 = new TreeNode("User DSN", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"UserDSNRoot", Text = @"User DSN"
            };
            _fileAssocsNode2 = new TreeNode("File Associations", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"AssocsRoot", Text = @"File Associations"
            };

            // Twelve categories go under the site. This tree has no Group Policy node, so it has
            // no _gposList2 to fill it.
            _siteNode2.Nodes.AddRange(new[] {
                _agsNode2,
                _appsNode2,
                _printersNode2,
                _drivesNode2,
                _regValuesNode2,
                _envVariablesNode2,
                _portsNode2,
                _iniFilesOpsNode2,
                _extTasksNode2,
                _fileSystemOpsNode2,
                _userDsnNode2,
                _fileAssocsNode2
            });

            // The site node is the only top-level node of the excluded actions tree.
            tvExcludedActions.Nodes.AddRange(new[] {
                _siteNode2
            });
        }

        /// <summary>
        /// Rebuilds the applied actions tree. It matches the excluded actions tree, with the same
        /// Tag keys, plus a Group Policy node, and writes the ...Node1 fields that
        /// PopulateActionsTreeview fills.
        /// </summary>
        private void BuildAppliedActionsRootNodes() {
            tvAppliedActions.Nodes.Clear();

            // As in the excluded tree, the site node's Tag holds the numeric site id, taken from
            // the same repository.
            _siteNode1 = new TreeNode(_agentSettings.DataRepository.Site.Name, 1, 0) {
                ImageIndex = 249, SelectedImageIndex = 249, Tag = _agentSettings.DataRepository.Site.IdSite,
                Text = _agentSettings.DataRepository.Site.Name
            };
            _appsNode1 = new TreeNode("Applications", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"ApplicationsRoot", Text = @"Applications"
            };
            _printersNode1 = new TreeNode("Printers", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"PrintersRoot", Text = @"Printers"
            };
            _netDrivesNode1 = new TreeNode("Network", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"NetDrivesRoot", Text = @"Network"
            };
            _virtualDrivesNode1 = new TreeNode("Virtual", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"VirtualDrivesRoot", Text = @"Virtual"
            };
            _drivesNode1 = new TreeNode("Drives", 1, 0, new[] {_netDrivesNode1, _virtualDrivesNode1}) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"DrivesRoot", Text = @"Drives"
            };
            _regValuesNode1 = new TreeNode("Registry Entries", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"RegValuesRoot", Text = @"Registry Entries"
            };
            _envVariablesNode1 = new TreeNode("Environment Variables", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"EnvVarRoot", Text = @"Environment Variables"
            };
            _portsNode1 = new TreeNode("Ports", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"PortsRoot", Text = @"Ports"
            };
            _iniFilesOpsNode1 = new TreeNode("Ini Files", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"IniFilesOpsRoot", Text = @"Ini Files"
            };
            _extTasksNode1 = new TreeNode("External Tasks", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"ExtTasksRoot", Text = @"External Tasks"
            };
            _fileSystemOpsNode1 = new TreeNode("Folders and Files", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"FileSystemOpsRoot", Text = @"Folders and Files"
            };
            _userDsnNode1 = new TreeNode("User DSN", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"UserDSNRoot", Text = @"User DSN"
            };
            _fileAssocsNode1 = new TreeNode("File Associations", 1, 0) {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"AssocsRoot", Text = @"File Associations"
            };
            // Group Policy exists only in the applied tree and is filled from _gposList1.
            _gposNode1 = new TreeNode() {ImageIndex = 246, SelectedImageIndex = 247, Tag = @"GroupPolicyObjectsRoot", Text = @"Group Policy Setting"};
            _agsNode1 = new TreeNode() {
                ImageIndex = 246, SelectedImageIndex = 247, Tag = @"ActionGroupsRoot", Text = @"Action Groups"
            };

            // Thirteen categories, with Action Groups first and Group Policy second, which sets
            // their display order; the rest follow the excluded tree's order.
            _siteNode1.Nodes.AddRange(new[] {
                _agsNode1,
                _gposNode1,
                _appsNode1,
                _printersNode1,
                _drivesNode1,
                _regValuesNode1,
                _envVariablesNode1,
                _portsNode1,
                _iniFilesOpsNode1,
                _extTasksNode1,
                _fileSystemOpsNode1,
                _userDsnNode1,
                _fileAssocsNode1
            });

            tvAppliedActions.Nodes.AddRange(new[] {
                _siteNode1
            });
        }

        #endregion

        #region private events

        /// <summary>
        /// Shared double-click handler for the tree views. It toggles expansion of the selected
        /// node.
        /// </summary>
        private void treeViewEx_DoubleClick(object sender, EventArgs e) {
            // The empty catch swallows every exception from this handler, including one raised if
            // sender is not a TreeViewEx, because the as-cast then yields null before SelectedNode
            // is read.
            try {
                var treeNode = (sender as TreeViewEx).SelectedNode;
                // Returns when nothing is selected, so a double-click on empty space does nothing.
                if (treeNode == null) return;
                // Root nodes toggle whatever their child count is. Any other node toggles only
                // when it has children, so a double-click on a leaf item changes nothing.
                if (IsRootNode(treeNode)) {
                    if (treeNode.IsExpanded)
                        treeNode.Collapse();
                    else
                        treeNode.Expand();
                }
                else if (treeNode.Nodes.Count > 0 && !treeNode.IsExpanded)
                    treeNode.Expand();
                else if (treeNode.Nodes.Count > 0 && treeNode.IsExpanded)
                    treeNode.Collapse();
            }
            catch (Exception) {
            }
        }

        #endregion

        #region form events

        #region buttons events

        /// <summary>
        /// Refresh clears the log memo, then calls InitWaitInterface and then PopulateResults, the
        /// same sequence as the ribbon refresh button.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e) {
            memoEditLogs.ResetText();
            InitWaitInterface();
            PopulateResults();
        }

        /// <summary>
        /// Routes through ExitApplication so the confirmation prompt also applies to the button.
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e) {
            ExitApplication();
        }

        /// <summary>
        /// Asks for confirmation and closes the form only after a Yes answer.
        /// </summary>
        private void ExitApplication() {
            // Any answer other than Yes, including closing the dialog, leaves the form open and
            // _exitAllowed unchanged.
            if (XtraMessageBox.Show(@"Are you sure you want to exit?", @"Exit Application Dialog",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // The flag is set before Close() so it is already true when the closing events raised
            // by Close() run.
            _exitAllowed = true;
            Close();
        }

        #endregion

        #region main menu events

        /// <summary>
        /// Does the same as btnRefresh_Click, so a change to one refresh path should be made to
        /// both.
        /// </summary>
        private void btnRibbonRefresh_ItemClick(object sender, ItemClickEventArgs e) {
            memoEditLogs.ResetText();
            InitWaitInterface();
            PopulateResults();
        }

        /// <summary>
        /// The ribbon exit shares ExitApplication with the exit button.
        /// </summary>
        private void btnRibbonExit_ItemClick(object sender, ItemClickEventArgs e) {
            ExitApplication();
        }

        #endregion

        #endregion

        #region private methods

        /// <summary>
        /// Returns the first USV configuration setting whose Name equals sName, or null when none
        /// does. The == comparison is case-sensitive and ordinal.
        /// </summary>
        private VUEMUSVConfigurationSetting GetUsvSettingFromRepository(String sName) {
            return _agentSettings.DataRepository.UsvConfigurationSettings.FirstOrDefault(p => p.Name == sName);
        }

        /// <summary>
        /// Same lookup for environmental settings: first exact, case-sensitive match, or null.
        /// </summary>
        private VUEMEnvironmentalSetting GetEnvironmentalSettingFromRepository(String sName) {
            return _agentSettings.DataRepository.EnvironmentalSettings.FirstOrDefault(p => p.Name == sName);
        }
       
        /// <summary>
        /// Empties every staging list of child nodes so a new load does not add to the previous
        /// one. Nodes already in the trees stay put, because the trees themselves are cleared by
        /// the Build*RootNodes methods.
        /// </summary>
        private void ClearInternalNodeList() {
            // The ...List1 lists feed the applied actions tree. There are fourteen, including
            // Group Policy and Action Groups.
            _appsList1.Clear();
            _printersList1.Clear();
            _netDrivesList1.Clear();
            _virtualDrivesList1.Clear();
            _regValuesList1.Clear();
            _envVariablesList1.Clear();
            _portsList1.Clear();
            _iniFilesOpsList1.Clear();
            _extTasksList1.Clear();
            _fileSystemOpsList1.Clear();
            _userDsnList1.Clear();
            _fileAssocsList1.Clear();
            _gposList1.Clear();
            _agsList1.Clear();

            // The ...List2 lists feed the excluded actions tree. There are thirteen, with no Group
            // Policy list.
            _appsList2.Clear();
            _printersList2.Clear();
            _netDrivesList2.Clear();
            _virtualDrivesList2.Clear();
            _regValuesList2.Clear();
            _envVariablesList2.Clear();
            _portsList2.Clear();
            _iniFilesOpsList2.Clear();
            _extTasksList2.Clear();
            _fileSystemOpsList2.Clear();
            _userDsnList2.Clear();
            _fileAssocsList2.Clear();
            _agsList2.Clear();

            // Agent settings lists: one global list, nine SQL category lists, six environmental
            // category lists and three USV category lists.
            _agentRegSettingsList.Clear();
            _agentSqlSettingsCat1List.Clear();
            _agentSqlSettingsCat2List.Clear();
            _agentSqlSettingsCat3List.Clear();
            _agentSqlSettingsCat4List.Clear();
            _agentSqlSettingsCat5List.Clear();
            _agentSqlSettingsCat6List.Clear();
            _agentSqlSettingsCat7List.Clear();
            _agentSqlSettingsCat8List.Clear();
            _agentSqlSettingsCat9List.Clear();

            _agentEnvSettingsCat1List.Clear();
            _agentEnvSettingsCat2List.Clear();
            _agentEnvSettingsCat3List.Clear();
            _agentEnvSettingsCat4List.Clear();
            _agentEnvSettingsCat5List.Clear();
            _agentEnvSettingsCat6List.Clear();

            _agentUsvSettingsCat1List.Clear();
            _agentUsvSettingsCat2List.Clear();
            _agentUsvSettingsCat3List.Clear();
        }

        /// <summary>
        /// Sorts the action staging lists by node Text. The settings lists are not sorted, so they
        /// keep the order in which they were filled.
        /// </summary>
        private void SortInternalNodeList() {
            // StringComparison.Ordinal compares character codes, so all uppercase letters sort
            // before lowercase ones. For example "Zeta" (Z = 90) comes before "alpha" (a = 97),
            // and the order is case-sensitive rather than alphabetical.
            _appsList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _printersList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _netDrivesList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _virtualDrivesList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _regValuesList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _envVariablesList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _portsList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _iniFilesOpsList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _extTasksList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _fileSystemOpsList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _userDsnList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _fileAssocsList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _gposList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _agsList1.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));

            // Excluded tree lists get the same ordinal sort, so both trees list matching items in
            // the same order.
            _appsList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _printersList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _netDrivesList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _virtualDrivesList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _regValuesList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _envVariablesList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _portsList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _iniFilesOpsList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _extTasksList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _fileSystemOpsList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _userDsnList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _fileAssocsList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            _agsList2.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
        }

        /// <summary>
        /// Attaches each staged action list under its category node in the applied and excluded
        /// trees. It relies on the ...Node1 and ...Node2 fields created by
        /// BuildAppliedActionsRootNodes and BuildExcludedActionsRootNodes.
        /// </summary>
        private void PopulateActionsTreeview() {
            // ToArray hands AddRange a snapshot, so clearing the staging list afterwards does not
            // remove nodes already in the tree. AddRange appends to existing children, and it is
            // the root rebuild that starts each category empty.
            _appsNode1.Nodes.AddRange(_appsList1.ToArray());
            _printersNode1.Nodes.AddRange(_printersList1.ToArray());
            // Network and Virtual items go under the nested drive nodes, not under Drives itself.
            _netDrivesNode1.Nodes.AddRange(_netDrivesList1.ToArray());
            _virtualDrivesNode1.Nodes.AddRange(_virtualDrivesList1.ToArray());
            _regValuesNode1.Nodes.AddRange(_regValuesList1.ToArray());
            _envVariablesNode1.Nodes.AddRange(_envVariablesList1.ToArray());
            _portsNode1.Nodes.AddRange(_portsList1.ToArray());
            _iniFilesOpsNode1.Nodes.AddRange(_iniFilesOpsList1.ToArray());
            _extTasksNode1.Nodes.AddRange(_extTasksList1.ToArray());
            _fileSystemOpsNode1.Nodes.AddRange(_fileSystemOpsList1.ToArray());
            _userDsnNode1.Nodes.AddRange(_userDsnList1.ToArray());
            _fileAssocsNode1.Nodes.AddRange(_fileAssocsList1.ToArray());
            _gposNode1.Nodes.AddRange(_gposList1.ToArray());
            _agsNode1.Nodes.AddRange(_agsList1.ToArray());

            // Excluded tree categories are filled from the ...List2 lists, and there is no Group
            // Policy category in this tree.
            _appsNode2.Nodes.AddRange(_appsList2.ToArray());
            _printersNode2.Nodes.AddRange(_printersList2.ToArray());
            _netDrivesNode2.Nodes.AddRange(_netDrivesList2.ToArray());
            _virtualDrivesNode2.Nodes.AddRange(_virtualDrivesList2.ToArray());
            _regValuesNode2.Nodes.AddRange(_regValuesList2.ToArray());
            _envVariablesNode2.Nodes.AddRange(_envVariablesList2.ToArray());
            _portsNode2.Nodes.AddRange(_portsList2.ToArray());
            _iniFilesOpsNode2.Nodes.AddRange(_iniFilesOpsList2.ToArray());
            _extTasksNode2.Nodes.AddRange(_extTasksList2.ToArray());
            _fileSystemOpsNode2.Nodes.AddRange(_fileSystemOpsList2.ToArray());
            _userDsnNode2.Nodes.AddRange(_userDsnList2.ToArray());
            _fileAssocsNode2.Nodes.AddRange(_fileAssocsList2.ToArray());
            _agsNode2.Nodes.AddRange(_agsList2.ToArray());
        }

        /// <summary>
        /// Attaches the staged settings lists under their category nodes: one global node, nine SQL
        /// categories, six environmental and three USV categories.
        /// </summary>
        private void PopulateSettingsTreeviews() {
            // The global agent settings node is filled from _agentRegSettingsList.
            // BuildAgentSettingsRootNodes must already have created it.
            _agentGlobalSettings.Nodes.AddRange(_agentRegSettingsList.ToArray());
            _agentSqlSettingsCat1.Nodes.AddRange(_agentSqlSettingsCat1List.ToArray());
            _agentSqlSettingsCat2.Nodes.AddRange(_agentSqlSettingsCat2List.ToArray());
            _agentSqlSettingsCat3.Nodes.AddRange(_agentSqlSettingsCat3List.ToArray());
            _agentSqlSettingsCat4.Nodes.AddRange(_agentSqlSettingsCat4List.ToArray());
            _agentSqlSettingsCat5.Nodes.AddRange(_agentSqlSettingsCat5List.ToArray());
            _agentSqlSettingsCat6.Nodes.AddRange(_agentSqlSettingsCat6List.ToArray());
            _agentSqlSettingsCat7.Nodes.AddRange(_agentSqlSettingsCat7List.ToArray());
            _agentSqlSettingsCat8.Nodes.AddRange(_agentSqlSettingsCat8List.ToArray());
            _agentSqlSettingsCat9.Nodes.AddRange(_agentSqlSettingsCat9List.ToArray());

            // Environmental categories one to six are filled from their matching lists, and the
            // USV categories below follow the same pattern.
            _agentEnvSettingsCat1.Nodes.AddRange(_agentEnvSettingsCat1List.ToArray());
            _agentEnvSettingsCat2.Nodes.AddRange(_agentEnvSettingsCat2List.ToArray());
            _agentEnvSettingsCat3.Nodes.AddRange(_agentEnvSettingsCat3List.ToArray());
            _agentEnvSettingsCat4.Nodes.AddRange(_agentEnvSettingsCat4List.ToArray());
            _agentEnvSettingsCat5.Nodes.AddRange(_agentEnvSettingsCat5List.ToArray());
            _agentEnvSettingsCat6.Nodes.AddRange(_agentEnvSettingsCat6List.ToArray());

            _agentUsvSettingsCat1.Nodes.AddRange(_agentUsvSettingsCat1List.ToArray());
            _agentUsvSettingsCat2.Nodes.AddRange(_agentUsvSettingsCat2List.ToArray());
            _agentUsvSettingsCat3.Nodes.AddRange(_agentUsvSettingsCat3List.ToArray());
        }
        #endregion
    }
}
