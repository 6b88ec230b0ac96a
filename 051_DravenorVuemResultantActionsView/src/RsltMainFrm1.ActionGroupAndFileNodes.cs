/*
 * Builds the tree nodes a resultant-actions view shows for one source item: file associations
 * reached through an action group, action groups, group policy objects, file associations, user
 * DSNs and file system operations. Each builder adds a parent node with detail children, such as
 * the source item, filter, action type, priority or run-once. It then files the parent into a
 * shared applied list (the ...List1 fields) or a not-applied list (the ...List2 fields). Each list
 * has its own locker object, and every add takes that lock. ProcessActionGroupNode evaluates the
 * group's filter once and passes the result to every per-type group builder as its applied flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;

namespace Dravenor.Vuem.ResultantActionsViewer
{
    public partial class RsltMainFrm1 : RibbonForm
    {
        /// <summary>
        /// Expands one assigned action group into file-association nodes for the given item. Each
        /// node goes to _fileAssocsList1 when isApplied is true and to _fileAssocsList2 otherwise.
        /// The nodes are not attached under any action-group node.
        /// </summary>
        private void DoFileAssocsLstInGroup(
          VUEMAssignedActionGroup actionGroupItem,
          KeyValuePair<VUEMItem, string> item,
          bool isApplied)
        {
            // Every property read below must match an entry in this list, because the lookup uses
            // First.
            List<VUEMFileAssoc> fileAssocs = _agentSettings.DataRepository.GetVuemFileAssocsList().ToList();
            // This filters the item's assigned action-group properties only by the
            // file-association action type. It does not filter by actionGroupItem.
            List<VUEMAssignedActionGroupProperty> fileAssocProperties = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name).Where(t => t.ActionType == (int)VuemValues.ActionType.FileAssocs).ToList();
            List<VUEMAssignedActionGroupProperty> actionGroupPropertyList = new List<VUEMAssignedActionGroupProperty>();
            // Keeps the first property for each IdAction. For example, IdActions 5, 7, 5 become 5,
            // 7, so an association reached twice yields a single node.
            foreach (VUEMAssignedActionGroupProperty temp in fileAssocProperties)
            {
                if (!actionGroupPropertyList.Any(t => t.IdAction == temp.IdAction))
                    actionGroupPropertyList.Add(temp);
            }
            List<VUEMUserAssignedFileAssoc> userAssignedFileAssocList = new List<VUEMUserAssignedFileAssoc>();
            foreach (VUEMAssignedActionGroupProperty actionGroupProperty in actionGroupPropertyList)
            {
                // First throws InvalidOperationException when no file association has this id, so
                // a property must never point at a missing association.
                VUEMFileAssoc vuemFileAssoc = fileAssocs.First(t => t.IdFileAssoc == actionGroupProperty.IdAction);
                // Copies the association's own fields, but State is always 1. IdFilterRule and
                // RevisionId come from the action group rather than from the association.
                VUEMUserAssignedFileAssoc newAddedAction = new VUEMUserAssignedFileAssoc()
                {
                    IdSite = vuemFileAssoc.IdSite,
                    IdFileAssoc = vuemFileAssoc.IdFileAssoc,
                    ActionType = vuemFileAssoc.ActionType,
                    Description = vuemFileAssoc.Description,
                    Name = vuemFileAssoc.Name,
                    State = 1,
                    isDefault = vuemFileAssoc.isDefault,
                    TargetOverWrite = vuemFileAssoc.TargetOverWrite,
                    RunOnce = vuemFileAssoc.RunOnce,
                    FileExt = vuemFileAssoc.FileExt,
                    ProgId = vuemFileAssoc.ProgId,
                    Action = vuemFileAssoc.Action,
                    TargetPath = vuemFileAssoc.TargetPath,
                    TargetCommand = vuemFileAssoc.TargetCommand,
                    Reserved01 = vuemFileAssoc.Reserved01,
                    IdFilterRule = actionGroupItem.IdFilterRule,
                    RevisionId = actionGroupItem.RevisionId
                };
                if (!userAssignedFileAssocList.Any(t => t.IdFileAssoc == newAddedAction.IdFileAssoc))
                    userAssignedFileAssocList.Add(newAddedAction);
            }
            // Ordinal comparison orders by character code, so "Zip" sorts before "avi" ('Z' is 90,
            // 'a' is 97). The tree shows nodes in this order.
            userAssignedFileAssocList.Sort((VUEMUserAssignedFileAssoc s1, VUEMUserAssignedFileAssoc s2) => string.Compare(s1.Name, s2.Name, StringComparison.Ordinal));
            foreach (VUEMUserAssignedFileAssoc userAssignedFileAssoc in userAssignedFileAssocList)
            {
                // Tag holds the association id, the same Tag that ProcessFileAssocNode gives its
                // nodes.
                TreeNode fileAssocNode = new TreeNode()
                {
                    Name = userAssignedFileAssoc.Name,
                    Text = userAssignedFileAssoc.Name,
                    Tag = userAssignedFileAssoc.IdFileAssoc,
                    ImageIndex = 62,
                    SelectedImageIndex = 62
                };
                // The child nodes are sourceItemNode for the source item, actionGroupNode for the action group,
                // actionTypeNode for the action type, and runOnceNode for run-once. AddRange below adds
                // them in that order.
                TreeNode sourceItemNode = new TreeNode();
                TreeNode actionTypeNode = new TreeNode();
                TreeNode runOnceNode = new TreeNode();
                // This child's Tag is the group's IdActionGroup, while ProcessActionGroupNode tags
                // its group node with IdAssignedActionGroup.
                TreeNode actionGroupNode = new TreeNode()
                {
                    Tag = actionGroupItem.IdActionGroup,
                    Text = "From Action Group :" + actionGroupItem.ActionGroupName,
                    ImageIndex = 254
                };
                actionGroupNode.SelectedImageIndex = 254;
                // The source-item child's icon depends on the item's type, through
                // GetUserGroupImageIndex.
                int userGroupImageIndex = this.GetUserGroupImageIndex(item.Key.Type);
                sourceItemNode.SelectedImageIndex = userGroupImageIndex;
                sourceItemNode.ImageIndex = userGroupImageIndex;
                sourceItemNode.Tag = item.Key.Name;
                sourceItemNode.Text = "From Item : " + item.Value;
                sourceItemNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
                actionTypeNode.ImageIndex = 211;
                actionTypeNode.SelectedImageIndex = 211;
                // Tag and text carry the raw action type number. For example, ActionType 2 gives
                // the Tag "ActionType2" and the text "Action Type : 2".
                actionTypeNode.Tag = "ActionType" + userAssignedFileAssoc.ActionType;
                actionTypeNode.Text = "Action Type : " + userAssignedFileAssoc.ActionType;
                actionTypeNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
                runOnceNode.Text = "Run Once";
                bool runOnce = MiscUtils.IntToBool(userAssignedFileAssoc.RunOnce);
                bool alreadyRun = false;
                // The run-once child's Tag codes are the same as in the Process*Node methods: 0
                // means not run-once, 1 means run-once not yet run, and 2 means run-once already
                // run. Icons 215, 244 and 236 match those codes.
                if (runOnce && !alreadyRun)
                {
                    runOnceNode.ImageIndex = 244;
                    runOnceNode.SelectedImageIndex = 244;
                    runOnceNode.Tag = 1;
                }
                else if (runOnce)
                {
                    runOnceNode.ImageIndex = 236;
                    runOnceNode.SelectedImageIndex = 236;
                    runOnceNode.Tag = 2;
                }
                else
                {
                    runOnceNode.ImageIndex = 215;
                    runOnceNode.SelectedImageIndex = 215;
                    runOnceNode.Tag = 0;
                }
                fileAssocNode.Nodes.AddRange(new TreeNode[4]
                {
          sourceItemNode,
          actionGroupNode,
          actionTypeNode,
          runOnceNode
                });
                // isApplied is the action group's filter state, so every association in a group
                // whose filter fails lands in the not-applied list.
                if (isApplied)
                {
                    object fileAssocsList1Locker = _fileAssocsList1Locker;
                    bool lockTaken = false;
                    try
                    {
                        // With the ref lockTaken form, lockTaken turns true only once the monitor
                        // is held. The finally block therefore releases only a lock actually
                        // taken, which is the same as a C# lock statement.
                        Monitor.Enter(fileAssocsList1Locker, ref lockTaken);
                        _fileAssocsList1.Add(fileAssocNode);
                        // A continue inside try still runs the finally block, so the lock is
                        // released before the next association.
                        continue;
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(fileAssocsList1Locker);
                    }
                }
                else
                {
                    object fileAssocsList2Locker = _fileAssocsList2Locker;
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(fileAssocsList2Locker, ref lockTaken);
                        _fileAssocsList2.Add(fileAssocNode);
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(fileAssocsList2Locker);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the node for one assigned action group, with a single filter child. It then
        /// expands every action type of the group through the Do*LstInGroup methods and files the
        /// group node by filter state.
        /// </summary>
        private void ProcessActionGroupNode(
          KeyValuePair<VUEMItem, string> item,
          VUEMAssignedActionGroup ag)
        {
            TreeNode actionGroupNode = new TreeNode()
            {
                ImageIndex = 254,
                SelectedImageIndex = 254,
                Tag = ag.IdAssignedActionGroup,
                Text = ag.ActionGroupName
            };
            TreeNode filterNode = new TreeNode();
            bool filterState = true;
            // The filter rule is evaluated once here. The same result picks the icon, is passed as
            // the applied flag to all twelve group builders, and decides the list for the group
            // node.
            filterState = _filterManager.GetFilterRuleState(ag.IdFilterRule);
            if (filterState)
            {
                // Icon 211 marks a passing filter and 236 a failing one, the same pair used by
                // every builder in this class.
                filterNode.ImageIndex = 211;
                filterNode.SelectedImageIndex = 211;
            }
            else
            {
                filterNode.ImageIndex = 236;
                filterNode.SelectedImageIndex = 236;
            }
            filterNode.Tag = ag.IdFilterRule;
            // A rule with this id must be in FiltersRulesList. Otherwise FirstOrDefault returns
            // null and reading Name throws NullReferenceException.
            string name = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == ag.IdFilterRule).Name;
            filterNode.Text = "With Filter : " + name;
            actionGroupNode.Nodes.AddRange(new TreeNode[1]
            {
        filterNode
            });
            // The builders run one after another on this thread, each with the same filterState.
            // The group node is added to its list only after all of them return.
            DoApplictionListInGroup(ag, item, filterState);
            DoPrintersLstInGroup(ag, item, filterState);
            DoNetDevicesLstInGroup(ag, item, filterState);
            DoVirtualDevicesLstInGroup(ag, item, filterState);
            DoRegValuesLstInGroup(ag, item, filterState);
            DoEnvVariablesLstInGroup(ag, item, filterState);
            DoPortsLstInGroup(ag, item, filterState);
            DoIniFileOpsLstInGroup(ag, item, filterState);
            DoExtTasksLstInGroup(ag, item, filterState);
            DoFileSystemOpsLstInGroup(ag, item, filterState);
            DoUserDsNsLstInGroup(ag, item, filterState);
            DoFileAssocsLstInGroup(ag, item, filterState);
            // A passing group goes to _agsList1 and a failing one to _agsList2, each under its own
            // locker.
            if (filterState)
            {
                object actionGroupsList1Locker = _agsList1Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(actionGroupsList1Locker, ref lockTaken);
                    _agsList1.Add(actionGroupNode);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(actionGroupsList1Locker);
                }
            }
            else
            {
                object actionGroupsList2Locker = _agsList2Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(actionGroupsList2Locker, ref lockTaken);
                    _agsList2.Add(actionGroupNode);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(actionGroupsList2Locker);
                }
            }
        }

        /// <summary>
        /// Builds a node for one assigned group policy object, with a filter child and a priority
        /// child. The node is kept only when its filter passes.
        /// </summary>
        private void ProcessGroupPolicyObjectNode(
          KeyValuePair<VUEMItem, string> item,
          AssignedGroupPolicyObject gpo)
        {
            TreeNode gpoNode = new TreeNode()
            {
                ImageIndex = 252,
                SelectedImageIndex = 252,
                Tag = gpo.Policy.IdObject,
                Text = gpo.Policy.Name
            };
            TreeNode filterNode = new TreeNode();
            TreeNode priorityNode = new TreeNode();
            bool filterState = true;
            // The assignment's filter rule decides both the filter icon and whether the node is
            // kept.
            filterState = _filterManager.GetFilterRuleState(gpo.Assignment.IdFilterRule);
            if (filterState)
            {
                filterNode.ImageIndex = 211;
                filterNode.SelectedImageIndex = 211;
            }
            else
            {
                filterNode.ImageIndex = 236;
                filterNode.SelectedImageIndex = 236;
            }
            filterNode.Tag = gpo.Assignment.IdFilterRule;
            // As with action groups, the assignment's IdFilterRule must exist in FiltersRulesList,
            // or reading Name throws.
            string name = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == gpo.Assignment.IdFilterRule).Name;
            filterNode.Text = "With Filter : " + name;
            priorityNode.ImageIndex = 220;
            priorityNode.SelectedImageIndex = 220;
            priorityNode.Tag = gpo.Assignment.Priority;
            // Shows the raw priority value. For example, priority 3 gives the text "Priority : 3"
            // and the Tag 3.
            priorityNode.Text = "Priority : " + gpo.Assignment.Priority;
            gpoNode.Nodes.AddRange(new TreeNode[2]
            {
        filterNode,
        priorityNode
            });
            // There is no not-applied GPO list: when the filter fails, the finished node is simply
            // not added anywhere.
            if (!filterState)
                return;
            // The lock statement takes and releases _gpoList1Locker in the same way as the
            // Monitor.Enter/Exit blocks in the other methods.
            lock (_gpoList1Locker)
                _gposList1.Add(gpoNode);
        }

        /// <summary>
        /// Builds the node for one directly assigned file association. It marks run-once state from
        /// the item's task history and files the node as applied or not applied.
        /// </summary>
        private void ProcessFileAssocNode(
          VUEMUserAssignedFileAssoc fileassoc,
          KeyValuePair<VUEMItem, string> item)
        {
            TreeNode fileAssocNode = new TreeNode()
            {
                ImageIndex = 62,
                SelectedImageIndex = 62,
                Tag = fileassoc.IdFileAssoc,
                Text = fileassoc.Name
            };
            TreeNode sourceItemNode = new TreeNode();
            TreeNode filterNode = new TreeNode();
            TreeNode actionTypeNode = new TreeNode();
            TreeNode runOnceNode = new TreeNode();
            bool filterState = true;
            // The source-item child shows the item's display value and keeps the item name in Tag.
            int userGroupImageIndex = this.GetUserGroupImageIndex(item.Key.Type);
            sourceItemNode.SelectedImageIndex = userGroupImageIndex;
            sourceItemNode.ImageIndex = userGroupImageIndex;
            sourceItemNode.Tag = item.Key.Name;
            sourceItemNode.Text = "From Item : " + item.Value;
            sourceItemNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            // The true set at the declaration is replaced here, so the filter manager alone
            // decides filterState.
            filterState = _filterManager.GetFilterRuleState(fileassoc.IdFilterRule);
            if (filterState)
            {
                filterNode.ImageIndex = 211;
                filterNode.SelectedImageIndex = 211;
            }
            else
            {
                filterNode.ImageIndex = 236;
                filterNode.SelectedImageIndex = 236;
            }
            filterNode.Tag = fileassoc.IdFilterRule;
            // FiltersRulesList must hold the association's IdFilterRule, or reading Name throws
            // NullReferenceException.
            string filterRuleName = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == fileassoc.IdFilterRule).Name;
            filterNode.Text = "With Filter : " + filterRuleName;
            filterNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            actionTypeNode.ImageIndex = 211;
            actionTypeNode.SelectedImageIndex = 211;
            actionTypeNode.Tag = "ActionType" + fileassoc.ActionType;
            actionTypeNode.Text = "Action Type : " + fileassoc.ActionType;
            actionTypeNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            runOnceNode.Text = "Run Once";
            // RunOnce is stored as an integer and converted with MiscUtils.IntToBool before the
            // history check.
            bool runOnce = MiscUtils.IntToBool(fileassoc.RunOnce);
            List<VUEMUserAssignedFileAssoc> historyEntries = new List<VUEMUserAssignedFileAssoc>();
            // When the history cannot be read, the failure is only logged and processing goes on.
            // The code assumes historyEntries is still a usable list. If it is empty, a run-once
            // association counts as not yet run, and so as applied.
            if (!_vuemAgentHistoryController.GetTaskHistory<VUEMUserAssignedFileAssoc>(VuemAgentTaskType.FileAssociation, item.Key.Name, out historyEntries))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Error Retrieving File Associations Actions History for Item -> " + item.Value);
            }
            // List.Contains matches through the element type's Equals. Whether a history entry
            // counts as this association depends on how VUEMUserAssignedFileAssoc defines
            // equality.
            bool isAppliedBefore = historyEntries.Contains(fileassoc);
            // Tag 1 means run-once but not yet in history, Tag 2 means run-once and already in
            // history, and Tag 0 means not run-once.
            if (runOnce && !isAppliedBefore)
            {
                runOnceNode.ImageIndex = 244;
                runOnceNode.SelectedImageIndex = 244;
                runOnceNode.Tag = 1;
            }
            else if (runOnce)
            {
                runOnceNode.ImageIndex = 236;
                runOnceNode.SelectedImageIndex = 236;
                runOnceNode.Tag = 2;
            }
            else
            {
                runOnceNode.ImageIndex = 215;
                runOnceNode.SelectedImageIndex = 215;
                runOnceNode.Tag = 0;
            }
            fileAssocNode.Nodes.AddRange(new TreeNode[4]
            {
        sourceItemNode,
        filterNode,
        actionTypeNode,
        runOnceNode
            });
            // Applied needs all of these: file-association processing turned on, a passing filter,
            // and either not run-once or not yet run. For example, with processing on and the
            // filter passing, a run-once association found in history goes to list 2, while a
            // non-run-once one goes to list 1 whatever the history holds.
            if (_agentSettings.AgentActions.ProcessVuemFileAssocs && filterState && (!runOnce || !isAppliedBefore))
            {
                object fileAssocsList1Locker = _fileAssocsList1Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(fileAssocsList1Locker, ref lockTaken);
                    _fileAssocsList1.Add(fileAssocNode);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(fileAssocsList1Locker);
                }
            }
            else
            {
                object fileAssocsList2Locker = _fileAssocsList2Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(fileAssocsList2Locker, ref lockTaken);
                    _fileAssocsList2.Add(fileAssocNode);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(fileAssocsList2Locker);
                }
            }
        }

        /// <summary>
        /// Builds the node for one user DSN the same way as ProcessFileAssocNode. It differs in the
        /// history task type (VuemUserDsn), the settings flag (ProcessVuemUserDsns) and the target
        /// lists (_userDsnList1 and _userDsnList2).
        /// </summary>
        private void ProcessUserDsnNode(
          VUEMUserAssignedUserDSN usrdsn,
          KeyValuePair<VUEMItem, string> item)
        {
            TreeNode userDsnNode = new TreeNode()
            {
                ImageIndex = 37,
                SelectedImageIndex = 37,
                Tag = usrdsn.IdUserDSN,
                Text = usrdsn.Name
            };
            TreeNode sourceItemNode = new TreeNode();
            TreeNode filterNode = new TreeNode();
            TreeNode actionTypeNode = new TreeNode();
            TreeNode runOnceNode = new TreeNode();
            bool filterState = true;
            // Child nodes are added in the order source item, filter, action type, run-once, the
            // same order as for file associations.
            int userGroupImageIndex = this.GetUserGroupImageIndex(item.Key.Type);
            sourceItemNode.SelectedImageIndex = userGroupImageIndex;
            sourceItemNode.ImageIndex = userGroupImageIndex;
            sourceItemNode.Tag = item.Key.Name;
            sourceItemNode.Text = "From Item : " + item.Value;
            sourceItemNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            filterState = _filterManager.GetFilterRuleState(usrdsn.IdFilterRule);
            if (filterState)
            {
                filterNode.ImageIndex = 211;
                filterNode.SelectedImageIndex = 211;
            }
            else
            {
                filterNode.ImageIndex = 236;
                filterNode.SelectedImageIndex = 236;
            }
            filterNode.Tag = usrdsn.IdFilterRule;
            // The DSN's IdFilterRule must be present in FiltersRulesList, or reading Name throws.
            string filterRuleName = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == usrdsn.IdFilterRule).Name;
            filterNode.Text = "With Filter : " + filterRuleName;
            filterNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            actionTypeNode.ImageIndex = 211;
            actionTypeNode.SelectedImageIndex = 211;
            actionTypeNode.Tag = "ActionType" + usrdsn.ActionType;
            actionTypeNode.Text = "Action Type : " + usrdsn.ActionType;
            actionTypeNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            runOnceNode.Text = "Run Once";
            bool runOnce = MiscUtils.IntToBool(usrdsn.RunOnce);
            List<VUEMUserAssignedUserDSN> historyEntries = new List<VUEMUserAssignedUserDSN>();
            // If reading the history fails, it is only logged. The DSN is then treated according
            // to whatever historyEntries holds after the call.
            if (!_vuemAgentHistoryController.GetTaskHistory<VUEMUserAssignedUserDSN>(VuemAgentTaskType.VuemUserDsn, item.Key.Name, out historyEntries))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Error Retrieving User DSNs Actions History for Item -> " + item.Value);
            }
            // Whether the DSN was applied before depends on the equality that
            // VUEMUserAssignedUserDSN defines, through List.Contains.
            bool isAppliedBefore = historyEntries.Contains(usrdsn);
            if (runOnce && !isAppliedBefore)
            {
                runOnceNode.ImageIndex = 244;
                runOnceNode.SelectedImageIndex = 244;
                runOnceNode.Tag = 1;
            }
            else if (runOnce)
            {
                runOnceNode.ImageIndex = 236;
                runOnceNode.SelectedImageIndex = 236;
                runOnceNode.Tag = 2;
            }
            else
            {
                runOnceNode.ImageIndex = 215;
                runOnceNode.SelectedImageIndex = 215;
                runOnceNode.Tag = 0;
            }
            userDsnNode.Nodes.AddRange(new TreeNode[4]
            {
        sourceItemNode,
        filterNode,
        actionTypeNode,
        runOnceNode
            });
            // Same decision as for file associations. Turning off ProcessVuemUserDsns sends every
            // DSN node to _userDsnList2, whatever its filter or history.
            if (_agentSettings.AgentActions.ProcessVuemUserDsns && filterState && (!runOnce || !isAppliedBefore))
            {
                object userDsnList1Locker = _userDsnList1Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(userDsnList1Locker, ref lockTaken);
                    _userDsnList1.Add(userDsnNode);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(userDsnList1Locker);
                }
            }
            else
            {
                object userDsnList2Locker = _userDsnList2Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(userDsnList2Locker, ref lockTaken);
                    _userDsnList2.Add(userDsnNode);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(userDsnList2Locker);
                }
            }
        }

        /// <summary>
        /// Builds the node for one file system operation with the same steps as the DSN and
        /// file-association builders. History is read under the DirectoryOperation task type, and
        /// the node is gated by ProcessVuemFileSystemOps.
        /// </summary>
        private void ProcessFileSystemOpNode(
          VUEMUserAssignedFileSystemOp filesysop,
          KeyValuePair<VUEMItem, string> item)
        {
            TreeNode fileSystemOpNode = new TreeNode()
            {
                ImageIndex = 2,
                SelectedImageIndex = 2,
                Tag = filesysop.IdFileSystemOp,
                Text = filesysop.Name
            };
            TreeNode sourceItemNode = new TreeNode();
            TreeNode filterNode = new TreeNode();
            TreeNode actionTypeNode = new TreeNode();
            TreeNode runOnceNode = new TreeNode();
            bool filterState = true;
            // The source-item icon comes from the item type, the same as in the other builders.
            int userGroupImageIndex = this.GetUserGroupImageIndex(item.Key.Type);
            sourceItemNode.SelectedImageIndex = userGroupImageIndex;
            sourceItemNode.ImageIndex = userGroupImageIndex;
            sourceItemNode.Tag = item.Key.Name;
            sourceItemNode.Text = "From Item : " + item.Value;
            sourceItemNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            filterState = _filterManager.GetFilterRuleState(filesysop.IdFilterRule);
            if (filterState)
            {
                filterNode.ImageIndex = 211;
                filterNode.SelectedImageIndex = 211;
            }
            else
            {
                filterNode.ImageIndex = 236;
                filterNode.SelectedImageIndex = 236;
            }
            filterNode.Tag = filesysop.IdFilterRule;
            // A missing filter rule id in FiltersRulesList makes reading Name throw here as well.
            string filterRuleName = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == filesysop.IdFilterRule).Name;
            filterNode.Text = "With Filter : " + filterRuleName;
            filterNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            actionTypeNode.ImageIndex = 211;
            actionTypeNode.SelectedImageIndex = 211;
            actionTypeNode.Tag = "ActionType" + filesysop.ActionType;
            actionTypeNode.Text = "Action Type : " + filesysop.ActionType;
            actionTypeNode.NodeFont = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            runOnceNode.Text = "Run Once";
            bool runOnce = MiscUtils.IntToBool(filesysop.RunOnce);
            List<VUEMUserAssignedFileSystemOp> historyEntries = new List<VUEMUserAssignedFileSystemOp>();
            // If reading the history fails, it is only logged. Matching then relies on whatever
            // historyEntries holds after the call.
            if (!_vuemAgentHistoryController.GetTaskHistory<VUEMUserAssignedFileSystemOp>(VuemAgentTaskType.DirectoryOperation, item.Key.Name, out historyEntries))
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Error Retrieving File System Operations Actions History for Item -> " + item.Value);
            }
            // A run-once operation found in history gets Tag 2 below and is treated as not
            // applied.
            bool isAppliedBefore = historyEntries.Contains(filesysop);
            if (runOnce && !isAppliedBefore)
            {
                runOnceNode.ImageIndex = 244;
                runOnceNode.SelectedImageIndex = 244;
                runOnceNode.Tag = 1;
            }
            else if (runOnce)
            {
                runOnceNode.ImageIndex = 236;
                runOnceNode.SelectedImageIndex = 236;
                runOnceNode.Tag = 2;
            }
            else
            {
                runOnceNode.ImageIndex = 215;
                runOnceNode.SelectedImageIndex = 215;
                runOnceNode.Tag = 0;
            }
            fileSystemOpNode.Nodes.AddRange(new TreeNode[4]
            {
        sourceItemNode,
        filterNode,
        actionTypeNode,
        runOnceNode
            });
            // The node goes to _fileSystemOpsList1 only when processing is on, the filter passes,
            // and the operation is not a run-once that already ran. Any other case sends it to
            // _fileSystemOpsList2.
            if (_agentSettings.AgentActions.ProcessVuemFileSystemOps && filterState && (!runOnce || !isAppliedBefore))
            {
                object systemOpsList1Locker = _fileSystemOpsList1Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(systemOpsList1Locker, ref lockTaken);
                    _fileSystemOpsList1.Add(fileSystemOpNode);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(systemOpsList1Locker);
                }
            }
            else
            {
                object systemOpsList2Locker = _fileSystemOpsList2Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(systemOpsList2Locker, ref lockTaken);
                    _fileSystemOpsList2.Add(fileSystemOpNode);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(systemOpsList2Locker);
                }
            }
        }
    }
}
