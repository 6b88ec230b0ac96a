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
        /// Lists the file associations that reach the user through one action group and files each
        /// one as applied or not applied. The caller decides isApplied from the group's filter
        /// rule, so every association in the group follows that one result. This method takes no
        /// account of the agent's settings or of run-once history.
        /// </summary>
        private void DoFileAssocsLstInGroup(
          VUEMAssignedActionGroup actionGroupItem,
          KeyValuePair<VUEMItem, string> item,
          bool isApplied)
        {
            List<VUEMFileAssoc> list1 = _agentSettings.DataRepository.GetVuemFileAssocsList().ToList<VUEMFileAssoc>();
            // Only properties with ActionType 11 are kept. This method treats their IdAction as an
            // IdFileAssoc, so the other action types of the group are dealt with by the sibling
            // Do...LstInGroup methods.
            List<VUEMAssignedActionGroupProperty> list2 = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name).Where<VUEMAssignedActionGroupProperty>((Func<VUEMAssignedActionGroupProperty, bool>)(t => t.ActionType == 11)).ToList<VUEMAssignedActionGroupProperty>();
            List<VUEMAssignedActionGroupProperty> actionGroupPropertyList = new List<VUEMAssignedActionGroupProperty>();
            // Keeps the first property for each IdAction. If the group lists the same association
            // twice, for example IdAction 7 twice, one node is built rather than two.
            foreach (VUEMAssignedActionGroupProperty temp in list2)
            {
                if (!actionGroupPropertyList.Any<VUEMAssignedActionGroupProperty>((Func<VUEMAssignedActionGroupProperty, bool>)(t => t.IdAction == temp.IdAction)))
                    actionGroupPropertyList.Add(temp);
            }
            List<VUEMUserAssignedFileAssoc> userAssignedFileAssocList = new List<VUEMUserAssignedFileAssoc>();
            foreach (VUEMAssignedActionGroupProperty actionGroupProperty in actionGroupPropertyList)
            {
                // First throws InvalidOperationException when no file association has this
                // IdAction. A group that points at an association missing from the repository
                // therefore stops the whole method, and none of the group's remaining associations
                // get listed.
                VUEMFileAssoc vuemFileAssoc = list1.First<VUEMFileAssoc>((Func<VUEMFileAssoc, bool>)(t => t.IdFileAssoc == actionGroupProperty.IdAction));
                // The filter rule and revision come from the action group, not from the
                // association, because the group's assignment is what delivers it to the user.
                // State is always set to 1 here.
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
                // This second duplicate check works on IdFileAssoc after the lookup. It makes sure
                // each association is listed only once in this group.
                if (!userAssignedFileAssocList.Any<VUEMUserAssignedFileAssoc>((Func<VUEMUserAssignedFileAssoc, bool>)(t => t.IdFileAssoc == newAddedAction.IdFileAssoc)))
                    userAssignedFileAssocList.Add(newAddedAction);
            }
            // An ordinal compare sorts by character code, so "Zeta" comes before "alpha". The
            // order of the nodes added to the shared list follows this sort only within one group.
            userAssignedFileAssocList.Sort((VUEMUserAssignedFileAssoc s1, VUEMUserAssignedFileAssoc s2) => string.Compare(s1.Name, s2.Name, StringComparison.Ordinal));
            foreach (VUEMUserAssignedFileAssoc userAssignedFileAssoc in userAssignedFileAssocList)
            {
                TreeNode treeNode1 = new TreeNode()
                {
                    Name = userAssignedFileAssoc.Name,
                    Text = userAssignedFileAssoc.Name,
                    Tag = (object)userAssignedFileAssoc.IdFileAssoc,
                    ImageIndex = 62,
                    SelectedImageIndex = 62
                };
                // The child nodes are treeNode2 for the source item, node for the action group,
                // treeNode3 for the action type, and treeNode4 for run-once. AddRange below adds
                // them in that order.
                TreeNode treeNode2 = new TreeNode();
                TreeNode treeNode3 = new TreeNode();
                TreeNode treeNode4 = new TreeNode();
                TreeNode node = new TreeNode()
                {
                    Tag = (object)actionGroupItem.IdActionGroup,
                    Text = "From Action Group :" + actionGroupItem.ActionGroupName,
                    ImageIndex = 254
                };
                node.SelectedImageIndex = 254;
                // treeNode5, treeNode6 and treeNode7 are only other names for treeNode2. Every
                // assignment through them sets the source-item child.
                TreeNode treeNode5 = treeNode2;
                TreeNode treeNode6 = treeNode2;
                VUEMItem key = item.Key;
                int userGroupImageIndex1 = this.GetUserGroupImageIndex(key.Type);
                int userGroupImageIndex2 = userGroupImageIndex1;
                treeNode6.SelectedImageIndex = userGroupImageIndex1;
                int num1 = userGroupImageIndex2;
                treeNode5.ImageIndex = num1;
                TreeNode treeNode7 = treeNode2;
                key = item.Key;
                string name = key.Name;
                treeNode7.Tag = (object)name;
                treeNode2.Text = "From Item : " + item.Value;
                Font font1 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
                treeNode2.NodeFont = font1;
                treeNode3.ImageIndex = 211;
                treeNode3.SelectedImageIndex = 211;
                // The tag takes the form "ActionType" followed by the number, for example
                // "ActionType3". ProcessFileAssocNode uses the same form.
                treeNode3.Tag = (object)("ActionType" + (object)userAssignedFileAssoc.ActionType);
                treeNode3.Text = "Action Type : " + (object)userAssignedFileAssoc.ActionType;
                Font font2 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
                treeNode3.NodeFont = font2;
                treeNode4.Text = "Run Once";
                bool boolean = MiscUtils.IntToBool(userAssignedFileAssoc.RunOnce);
                // alreadyRun is always false here because no history is looked up for grouped
                // actions. As a result, a run-once association always gets image 244 with tag 1,
                // and the branch with tag 2 is never reached in this method.
                bool alreadyRun = false;
                // The tag values mean 1 for run-once not yet run, 2 for run-once already run, and
                // 0 for not run-once. These match the tags used in the standalone Process...Node
                // methods.
                if (boolean && !alreadyRun)
                {
                    treeNode4.ImageIndex = 244;
                    treeNode4.SelectedImageIndex = 244;
                    treeNode4.Tag = (object)1;
                }
                else if (boolean)
                {
                    treeNode4.ImageIndex = 236;
                    treeNode4.SelectedImageIndex = 236;
                    treeNode4.Tag = (object)2;
                }
                else
                {
                    treeNode4.ImageIndex = 215;
                    treeNode4.SelectedImageIndex = 215;
                    treeNode4.Tag = (object)0;
                }
                treeNode1.Nodes.AddRange(new TreeNode[4]
                {
          treeNode2,
          node,
          treeNode3,
          treeNode4
                });
                // The shared result lists can be filled from more than one thread, so each Add is
                // made while holding that list's lock object. The lock is taken with
                // Monitor.Enter(ref lockTaken) so that finally releases it only when it was really
                // acquired.
                if (isApplied)
                {
                    object fileAssocsList1Locker = _fileAssocsList1Locker;
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(fileAssocsList1Locker, ref lockTaken);
                        _fileAssocsList1.Add(treeNode1);
                        // This continue moves on to the next association after finally has
                        // released the lock. Removing it changes nothing, since the if/else
                        // already ends the loop body.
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
                        _fileAssocsList2.Add(treeNode1);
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
        /// Builds the tree node for one assigned action group and lists every kind of action it
        /// contains. The group and all its actions are treated as applied exactly when the group's
        /// filter rule currently holds.
        /// </summary>
        private void ProcessActionGroupNode(
          KeyValuePair<VUEMItem, string> item,
          VUEMAssignedActionGroup ag)
        {
            TreeNode treeNode1 = new TreeNode()
            {
                ImageIndex = 254,
                SelectedImageIndex = 254,
                Tag = (object)ag.IdAssignedActionGroup,
                Text = ag.ActionGroupName
            };
            TreeNode treeNode2 = new TreeNode();
            bool flag = true;
            // The true set just above is overwritten straight away, so only the filter manager
            // decides applied or not.
            flag = _filterManager.GetFilterRuleState(ag.IdFilterRule);
            if (flag)
            {
                treeNode2.ImageIndex = 211;
                treeNode2.SelectedImageIndex = 211;
            }
            else
            {
                treeNode2.ImageIndex = 236;
                treeNode2.SelectedImageIndex = 236;
            }
            treeNode2.Tag = (object)ag.IdFilterRule;
            // FirstOrDefault returns null when no filter rule has this id. Reading .Name then
            // throws NullReferenceException, so every IdFilterRule used here must exist in
            // FiltersRulesList.
            string name = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault<VUEMFilterRule>((Func<VUEMFilterRule, bool>)(param => param.IdFilterRule == ag.IdFilterRule)).Name;
            treeNode2.Text = "With Filter : " + name;
            treeNode1.Nodes.AddRange(new TreeNode[1]
            {
        treeNode2
            });
            // Each call files the group's actions into its own applied or not-applied list using
            // the same flag. They run before the group node is added, so all member actions are
            // listed by the time the group appears.
            DoApplictionListInGroup(ag, item, flag);
            DoPrintersLstInGroup(ag, item, flag);
            DoNetDevicesLstInGroup(ag, item, flag);
            DoVirtualDevicesLstInGroup(ag, item, flag);
            DoRegValuesLstInGroup(ag, item, flag);
            DoEnvVariablesLstInGroup(ag, item, flag);
            DoPortsLstInGroup(ag, item, flag);
            DoIniFileOpsLstInGroup(ag, item, flag);
            DoExtTasksLstInGroup(ag, item, flag);
            DoFileSystemOpsLstInGroup(ag, item, flag);
            DoUserDsNsLstInGroup(ag, item, flag);
            DoFileAssocsLstInGroup(ag, item, flag);
            if (flag)
            {
                object actionGroupsList1Locker = _agsList1Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(actionGroupsList1Locker, ref lockTaken);
                    _agsList1.Add(treeNode1);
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
                    _agsList2.Add(treeNode1);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(actionGroupsList2Locker);
                }
            }
        }

        /// <summary>
        /// Builds the node for one assigned group policy object, with its filter and its priority
        /// as child nodes. Unlike the other Process methods, this one adds the node only when the
        /// filter rule holds. A policy whose filter fails appears in no list at all.
        /// </summary>
        private void ProcessGroupPolicyObjectNode(
          KeyValuePair<VUEMItem, string> item,
          AssignedGroupPolicyObject gpo)
        {
            TreeNode treeNode1 = new TreeNode()
            {
                ImageIndex = 252,
                SelectedImageIndex = 252,
                Tag = (object)gpo.Policy.IdObject,
                Text = gpo.Policy.Name
            };
            TreeNode treeNode2 = new TreeNode();
            TreeNode treeNode3 = new TreeNode();
            bool flag = true;
            flag = _filterManager.GetFilterRuleState(gpo.Assignment.IdFilterRule);
            if (flag)
            {
                treeNode2.ImageIndex = 211;
                treeNode2.SelectedImageIndex = 211;
            }
            else
            {
                treeNode2.ImageIndex = 236;
                treeNode2.SelectedImageIndex = 236;
            }
            treeNode2.Tag = (object)gpo.Assignment.IdFilterRule;
            // This throws when the assignment's IdFilterRule has no match in FiltersRulesList,
            // just as in ProcessActionGroupNode.
            string name = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault<VUEMFilterRule>((Func<VUEMFilterRule, bool>)(param => param.IdFilterRule == gpo.Assignment.IdFilterRule)).Name;
            treeNode2.Text = "With Filter : " + name;
            treeNode3.ImageIndex = 220;
            treeNode3.SelectedImageIndex = 220;
            treeNode3.Tag = (object)gpo.Assignment.Priority;
            treeNode3.Text = "Priority : " + (object)gpo.Assignment.Priority;
            treeNode1.Nodes.AddRange(new TreeNode[2]
            {
        treeNode2,
        treeNode3
            });
            if (!flag)
                return;
            // Only the applied list gets this node. No not-applied list is written here.
            lock (_gpoList1Locker)
                _gposList1.Add(treeNode1);
        }

        /// <summary>
        /// Builds the node for a file association assigned directly to an item. It counts as
        /// applied only when all three of these hold: the agent processes file associations, its
        /// filter rule holds, and it is either not run-once or not yet found in the item's run
        /// history.
        /// </summary>
        private void ProcessFileAssocNode(
          VUEMUserAssignedFileAssoc fileassoc,
          KeyValuePair<VUEMItem, string> item)
        {
            TreeNode treeNode1 = new TreeNode()
            {
                ImageIndex = 62,
                SelectedImageIndex = 62,
                Tag = (object)fileassoc.IdFileAssoc,
                Text = fileassoc.Name
            };
            TreeNode treeNode2 = new TreeNode();
            TreeNode treeNode3 = new TreeNode();
            TreeNode treeNode4 = new TreeNode();
            TreeNode treeNode5 = new TreeNode();
            bool flag1 = true;
            TreeNode treeNode6 = treeNode2;
            TreeNode treeNode7 = treeNode2;
            VUEMItem key = item.Key;
            int userGroupImageIndex1 = this.GetUserGroupImageIndex(key.Type);
            int userGroupImageIndex2 = userGroupImageIndex1;
            treeNode7.SelectedImageIndex = userGroupImageIndex1;
            int num1 = userGroupImageIndex2;
            treeNode6.ImageIndex = num1;
            TreeNode treeNode8 = treeNode2;
            key = item.Key;
            string name1 = key.Name;
            treeNode8.Tag = (object)name1;
            treeNode2.Text = "From Item : " + item.Value;
            Font font1 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            treeNode2.NodeFont = font1;
            // The true set at the declaration is replaced here, so the filter manager alone
            // decides flag1.
            flag1 = _filterManager.GetFilterRuleState(fileassoc.IdFilterRule);
            if (flag1)
            {
                treeNode3.ImageIndex = 211;
                treeNode3.SelectedImageIndex = 211;
            }
            else
            {
                treeNode3.ImageIndex = 236;
                treeNode3.SelectedImageIndex = 236;
            }
            treeNode3.Tag = (object)fileassoc.IdFilterRule;
            // This throws NullReferenceException when fileassoc.IdFilterRule is not in
            // FiltersRulesList.
            string name2 = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault<VUEMFilterRule>((Func<VUEMFilterRule, bool>)(param => param.IdFilterRule == fileassoc.IdFilterRule)).Name;
            treeNode3.Text = "With Filter : " + name2;
            Font font2 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            treeNode3.NodeFont = font2;
            treeNode4.ImageIndex = 211;
            treeNode4.SelectedImageIndex = 211;
            treeNode4.Tag = (object)("ActionType" + (object)fileassoc.ActionType);
            treeNode4.Text = "Action Type : " + (object)fileassoc.ActionType;
            Font font3 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            treeNode4.NodeFont = font3;
            treeNode5.Text = "Run Once";
            bool boolean = MiscUtils.IntToBool(fileassoc.RunOnce);
            List<VUEMUserAssignedFileAssoc> objects = new List<VUEMUserAssignedFileAssoc>();
            VuemAgentHistoryController historyController = _vuemAgentHistoryController;
            VuemAgentTaskType type = VuemAgentTaskType.FileAssociation;
            key = item.Key;
            string itemName1 = key.Name;
            // When the history cannot be read, the failure is only logged and processing goes on.
            // The code assumes objects is still a usable list. If it is empty, a run-once
            // association counts as not yet run, and so as applied.
            if (!historyController.GetTaskHistory<VUEMUserAssignedFileAssoc>(type, itemName1, out objects))
            {
                ILogger logger = _logger;
                string codePath = MiscUtils.GetCodePath();
                string str = "Error Retrieving File Associations Actions History for Item -> " + item.Value;
                logger.AddException(codePath, str);
            }
            // Contains uses the type's Equals method. Which history entries count as this same
            // association depends on how VUEMUserAssignedFileAssoc defines equality.
            bool flag2 = objects.Contains(fileassoc);
            if (boolean && !flag2)
            {
                treeNode5.ImageIndex = 244;
                treeNode5.SelectedImageIndex = 244;
                treeNode5.Tag = (object)1;
            }
            else if (boolean)
            {
                treeNode5.ImageIndex = 236;
                treeNode5.SelectedImageIndex = 236;
                treeNode5.Tag = (object)2;
            }
            else
            {
                treeNode5.ImageIndex = 215;
                treeNode5.SelectedImageIndex = 215;
                treeNode5.Tag = (object)0;
            }
            treeNode1.Nodes.AddRange(new TreeNode[4]
            {
        treeNode2,
        treeNode3,
        treeNode4,
        treeNode5
            });
            // Example: ProcessVuemFileAssocs is true, the filter holds, RunOnce is 1 and the
            // association is in history. The result is not applied, because it has already run
            // once. The same association with RunOnce 0 is applied.
            if (_agentSettings.AgentActions.ProcessVuemFileAssocs && flag1 && (!boolean || !flag2))
            {
                object fileAssocsList1Locker = _fileAssocsList1Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(fileAssocsList1Locker, ref lockTaken);
                    _fileAssocsList1.Add(treeNode1);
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
                    _fileAssocsList2.Add(treeNode1);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(fileAssocsList2Locker);
                }
            }
        }

        /// <summary>
        /// Builds the node for a user DSN assigned directly to an item. The rules for applied are
        /// the same as for file associations, but they use ProcessVuemUserDsns and the VuemUserDsns
        /// history.
        /// </summary>
        private void ProcessUserDsnNode(
          VUEMUserAssignedUserDSN usrdsn,
          KeyValuePair<VUEMItem, string> item)
        {
            TreeNode treeNode1 = new TreeNode()
            {
                ImageIndex = 37,
                SelectedImageIndex = 37,
                Tag = (object)usrdsn.IdUserDSN,
                Text = usrdsn.Name
            };
            TreeNode treeNode2 = new TreeNode();
            TreeNode treeNode3 = new TreeNode();
            TreeNode treeNode4 = new TreeNode();
            TreeNode treeNode5 = new TreeNode();
            bool flag1 = true;
            TreeNode treeNode6 = treeNode2;
            TreeNode treeNode7 = treeNode2;
            VUEMItem key = item.Key;
            int userGroupImageIndex1 = this.GetUserGroupImageIndex(key.Type);
            int userGroupImageIndex2 = userGroupImageIndex1;
            treeNode7.SelectedImageIndex = userGroupImageIndex1;
            int num1 = userGroupImageIndex2;
            treeNode6.ImageIndex = num1;
            TreeNode treeNode8 = treeNode2;
            key = item.Key;
            string name1 = key.Name;
            treeNode8.Tag = (object)name1;
            treeNode2.Text = "From Item : " + item.Value;
            Font font1 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            treeNode2.NodeFont = font1;
            flag1 = _filterManager.GetFilterRuleState(usrdsn.IdFilterRule);
            if (flag1)
            {
                treeNode3.ImageIndex = 211;
                treeNode3.SelectedImageIndex = 211;
            }
            else
            {
                treeNode3.ImageIndex = 236;
                treeNode3.SelectedImageIndex = 236;
            }
            treeNode3.Tag = (object)usrdsn.IdFilterRule;
            // This throws NullReferenceException when usrdsn.IdFilterRule is not in
            // FiltersRulesList.
            string name2 = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault<VUEMFilterRule>((Func<VUEMFilterRule, bool>)(param => param.IdFilterRule == usrdsn.IdFilterRule)).Name;
            treeNode3.Text = "With Filter : " + name2;
            Font font2 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            treeNode3.NodeFont = font2;
            treeNode4.ImageIndex = 211;
            treeNode4.SelectedImageIndex = 211;
            treeNode4.Tag = (object)("ActionType" + (object)usrdsn.ActionType);
            treeNode4.Text = "Action Type : " + (object)usrdsn.ActionType;
            Font font3 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            treeNode4.NodeFont = font3;
            treeNode5.Text = "Run Once";
            bool boolean = MiscUtils.IntToBool(usrdsn.RunOnce);
            List<VUEMUserAssignedUserDSN> objects = new List<VUEMUserAssignedUserDSN>();
            VuemAgentHistoryController historyController = _vuemAgentHistoryController;
            VuemAgentTaskType type = VuemAgentTaskType.VuemUserDsn;
            key = item.Key;
            string itemName1 = key.Name;
            // If reading the history fails, it is only logged. The DSN is then treated according
            // to whatever objects holds after the call.
            if (!historyController.GetTaskHistory<VUEMUserAssignedUserDSN>(type, itemName1, out objects))
            {
                ILogger logger = _logger;
                string codePath = MiscUtils.GetCodePath();
                string str = "Error Retrieving User DSNs Actions History for Item -> " + item.Value;
                logger.AddException(codePath, str);
            }
            // Whether a history entry matches this DSN depends on how VUEMUserAssignedUserDSN
            // defines Equals.
            bool flag2 = objects.Contains(usrdsn);
            if (boolean && !flag2)
            {
                treeNode5.ImageIndex = 244;
                treeNode5.SelectedImageIndex = 244;
                treeNode5.Tag = (object)1;
            }
            else if (boolean)
            {
                treeNode5.ImageIndex = 236;
                treeNode5.SelectedImageIndex = 236;
                treeNode5.Tag = (object)2;
            }
            else
            {
                treeNode5.ImageIndex = 215;
                treeNode5.SelectedImageIndex = 215;
                treeNode5.Tag = (object)0;
            }
            treeNode1.Nodes.AddRange(new TreeNode[4]
            {
        treeNode2,
        treeNode3,
        treeNode4,
        treeNode5
            });
            // Applied requires three things: the agent processes user DSNs, the filter holds, and
            // the DSN is not a run-once that has already run. Anything else goes to the
            // not-applied list.
            if (_agentSettings.AgentActions.ProcessVuemUserDsns && flag1 && (!boolean || !flag2))
            {
                object userDsnList1Locker = _userDsnList1Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(userDsnList1Locker, ref lockTaken);
                    _userDsnList1.Add(treeNode1);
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
                    _userDsnList2.Add(treeNode1);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(userDsnList2Locker);
                }
            }
        }

        /// <summary>
        /// Builds the node for a file system operation assigned directly to an item. The rules for
        /// applied are the same as above, but they use ProcessVuemFileSystemOps and the
        /// VuemFileSystemOps history.
        /// </summary>
        private void ProcessFileSystemOpNode(
          VUEMUserAssignedFileSystemOp filesysop,
          KeyValuePair<VUEMItem, string> item)
        {
            TreeNode treeNode1 = new TreeNode()
            {
                ImageIndex = 2,
                SelectedImageIndex = 2,
                Tag = (object)filesysop.IdFileSystemOp,
                Text = filesysop.Name
            };
            TreeNode treeNode2 = new TreeNode();
            TreeNode treeNode3 = new TreeNode();
            TreeNode treeNode4 = new TreeNode();
            TreeNode treeNode5 = new TreeNode();
            bool flag1 = true;
            TreeNode treeNode6 = treeNode2;
            TreeNode treeNode7 = treeNode2;
            VUEMItem key = item.Key;
            int userGroupImageIndex1 = this.GetUserGroupImageIndex(key.Type);
            int userGroupImageIndex2 = userGroupImageIndex1;
            treeNode7.SelectedImageIndex = userGroupImageIndex1;
            int num1 = userGroupImageIndex2;
            treeNode6.ImageIndex = num1;
            TreeNode treeNode8 = treeNode2;
            key = item.Key;
            string name1 = key.Name;
            treeNode8.Tag = (object)name1;
            treeNode2.Text = "From Item : " + item.Value;
            Font font1 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            treeNode2.NodeFont = font1;
            flag1 = _filterManager.GetFilterRuleState(filesysop.IdFilterRule);
            if (flag1)
            {
                treeNode3.ImageIndex = 211;
                treeNode3.SelectedImageIndex = 211;
            }
            else
            {
                treeNode3.ImageIndex = 236;
                treeNode3.SelectedImageIndex = 236;
            }
            treeNode3.Tag = (object)filesysop.IdFilterRule;
            // This throws NullReferenceException when filesysop.IdFilterRule is not in
            // FiltersRulesList.
            string name2 = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault<VUEMFilterRule>((Func<VUEMFilterRule, bool>)(param => param.IdFilterRule == filesysop.IdFilterRule)).Name;
            treeNode3.Text = "With Filter : " + name2;
            Font font2 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            treeNode3.NodeFont = font2;
            treeNode4.ImageIndex = 211;
            treeNode4.SelectedImageIndex = 211;
            treeNode4.Tag = (object)("ActionType" + (object)filesysop.ActionType);
            treeNode4.Text = "Action Type : " + (object)filesysop.ActionType;
            Font font3 = new Font("Microsoft Sans Serif", 8f, FontStyle.Italic);
            treeNode4.NodeFont = font3;
            treeNode5.Text = "Run Once";
            bool boolean = MiscUtils.IntToBool(filesysop.RunOnce);
            List<VUEMUserAssignedFileSystemOp> objects = new List<VUEMUserAssignedFileSystemOp>();
            VuemAgentHistoryController historyController = _vuemAgentHistoryController;
            VuemAgentTaskType type = VuemAgentTaskType.DirectoryOperation;
            key = item.Key;
            string itemName1 = key.Name;
            // If reading the history fails, it is only logged. Matching then relies on whatever
            // objects holds after the call.
            if (!historyController.GetTaskHistory<VUEMUserAssignedFileSystemOp>(type, itemName1, out objects))
            {
                ILogger logger = _logger;
                string codePath = MiscUtils.GetCodePath();
                string str = "Error Retrieving File System Operations Actions History for Item -> " + item.Value;
                logger.AddException(codePath, str);
            }
            bool flag2 = objects.Contains(filesysop);
            if (boolean && !flag2)
            {
                treeNode5.ImageIndex = 244;
                treeNode5.SelectedImageIndex = 244;
                treeNode5.Tag = (object)1;
            }
            else if (boolean)
            {
                treeNode5.ImageIndex = 236;
                treeNode5.SelectedImageIndex = 236;
                treeNode5.Tag = (object)2;
            }
            else
            {
                treeNode5.ImageIndex = 215;
                treeNode5.SelectedImageIndex = 215;
                treeNode5.Tag = (object)0;
            }
            treeNode1.Nodes.AddRange(new TreeNode[4]
            {
        treeNode2,
        treeNode3,
        treeNode4,
        treeNode5
            });
            // Applied requires three things: file system operations are enabled in the agent
            // actions, the filter holds, and the operation is not a run-once that has already run.
            if (_agentSettings.AgentActions.ProcessVuemFileSystemOps && flag1 && (!boolean || !flag2))
            {
                object systemOpsList1Locker = _fileSystemOpsList1Locker;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(systemOpsList1Locker, ref lockTaken);
                    _fileSystemOpsList1.Add(treeNode1);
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
                    _fileSystemOpsList2.Add(treeNode1);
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
