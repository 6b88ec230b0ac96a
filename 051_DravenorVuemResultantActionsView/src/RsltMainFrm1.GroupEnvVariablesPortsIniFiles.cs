/*
 * Builds tree nodes for three kinds of action (environment variables, ports and INI file
 * operations) that reach a user or group item through an assigned action group. The three methods
 * share one pipeline. Each loads the full catalogue for its kind and the item's assigned
 * action-group properties of that type, then keeps one property per action id. It resolves each id
 * against the catalogue and copies the entry into a user-assigned record stamped with the group's
 * filter rule and revision. The records are sorted by name and each becomes a node with
 * descriptive children. Nodes go into one of two shared lists chosen by isApplied, each list
 * guarded by its own locker object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.ResultantActionsViewer 
{
    public partial class RsltMainFrm1 : RibbonForm
    {
        /// <summary>
        /// Adds one node per distinct environment variable assigned to the item to either the
        /// applied or the other environment variable list; it returns nothing, and its only effect
        /// is on those shared lists.
        /// </summary>
        private void DoEnvVariablesLstInGroup(VUEMAssignedActionGroup actionGroupItem,
            KeyValuePair<VUEMItem, string> item, bool isApplied)
        {
            // The whole catalogue is materialised once per call, so the lookups inside the loop
            // below search this in-memory list.
            var variablesListAll = _agentSettings.DataRepository.GetVuemEnvVariablesList().ToList();
            // Properties are fetched by the item's key name and narrowed only by action type, not
            // by actionGroupItem; the group supplies the filter rule, revision, id and name
            // stamped onto the results.
            var fromList = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name)
                .Where(t => t.ActionType == (int)VuemValues.ActionType.EnvVariables).ToList();
            var idsList = new List<VUEMAssignedActionGroupProperty>();

            // Keeps the first property seen for each IdAction, in input order; for ids 7, 3, 7 the
            // list becomes 7, 3.
            foreach (var temp in fromList)
            {
                if (idsList.Any(t => t.IdAction == temp.IdAction)) continue;
                idsList.Add(temp);
            }
            var resList = new List<VUEMUserAssignedEnvVariable>();
            foreach (var agProperty in idsList)
            {
                // First throws InvalidOperationException when no catalogue entry has this id, so
                // every assigned IdAction must exist in the catalogue.
                var ii = variablesListAll.First(t => t.IdEnvVariable == agProperty.IdAction);
                // Catalogue fields are copied as they are, State is set to 1, and IdFilterRule and
                // RevisionId come from the action group rather than the catalogue entry.
                var newAddedAction = new VUEMUserAssignedEnvVariable()
                {
                    IdSite = ii.IdSite,
                    IdEnvVariable = ii.IdEnvVariable,
                    ActionType = ii.ActionType,
                    Description = ii.Description,
                    Name = ii.Name,
                    State = 1,
                    Reserved01 = ii.Reserved01,
                    VariableName = ii.VariableName,
                    VariableValue = ii.VariableValue,
                    VariableType = ii.VariableType,
                    IdFilterRule = actionGroupItem.IdFilterRule,
                    RevisionId = actionGroupItem.RevisionId
                };

                // Adds the record only if no record with the same IdEnvVariable is already in the
                // result list.
                if (!resList.Any(t => t.IdEnvVariable == newAddedAction.IdEnvVariable))
                {
                    resList.Add(newAddedAction);
                }
            }
            // Ordinal comparison orders by character code, so "Zeta" sorts before "alpha" and case
            // and culture play no part.
            resList.Sort((s1, s2) => String.CompareOrdinal(s1.Name, s2.Name));
            foreach (var ii in resList)
            {
                // Name and Text both hold the action name, and Tag holds the action id for later
                // lookups.
                var treeNode = new TreeNode()
                {
                    Name = ii.Name,
                    Text = ii.Name,
                    Tag = ii.IdEnvVariable,
                    ImageIndex = 45,
                    SelectedImageIndex = 45

                };
                var treeNodeSup4 = new TreeNode();
                var treeNodeSup44 = new TreeNode();
                
                var treeNodeSup6 = new TreeNode()
                {
                    Tag = actionGroupItem.IdActionGroup,
                    Text = "From Action Group :" + actionGroupItem.ActionGroupName,
                    ImageIndex = 254,
                    SelectedImageIndex = 254
                };
                Font fontSup = null;
                // The item child's image depends on the item's type through
                // GetUserGroupImageIndex, and the same index is used for the selected state.
                treeNodeSup4.SelectedImageIndex =
                    treeNodeSup4.ImageIndex = GetUserGroupImageIndex(item.Key.Type);

                // Tag keeps the item's key name, while the text shows the display string paired
                // with it.
                treeNodeSup4.Tag = item.Key.Name;
                treeNodeSup4.Text = "From Item : " + item.Value;
                fontSup = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                treeNodeSup4.NodeFont = fontSup;

                treeNodeSup44.ImageIndex = 211;
                treeNodeSup44.SelectedImageIndex = 211;
                // For ActionType 2 the tag is "ActionType2" and the text is "Action Type : 2".
                treeNodeSup44.Tag = $"ActionType{ii.ActionType}";
                treeNodeSup44.Text = $"Action Type : {ii.ActionType}";
                fontSup = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                treeNodeSup44.NodeFont = fontSup;

                // Children always appear in this order: source item, source action group, action
                // type.
                treeNode.Nodes.AddRange(new[]
                {
                    treeNodeSup4, treeNodeSup6, treeNodeSup44
                });

                // isApplied chooses list 1 or list 2; the add runs inside the lock for that list,
                // so other code taking the same locker never sees a partial add.
                if (isApplied)
                {
                    lock (_envVariablesList1Locker)
                    {
                        _envVariablesList1.Add(treeNode);
                    }
                }
                else
                {
                    lock (_envVariablesList2Locker)
                    {
                        _envVariablesList2.Add(treeNode);
                    }
                }
            }
        }

        /// <summary>
        /// Works like the environment variable method, but reads the ports catalogue, matches on
        /// IdPort, copies TargetPath and PortName, and writes into the ports lists.
        /// </summary>
        private void DoPortsLstInGroup(VUEMAssignedActionGroup actionGroupItem,
            KeyValuePair<VUEMItem, string> item, bool isApplied)
        {
            var variablesListAll = _agentSettings.DataRepository.GetVuemPortsList().ToList();
            // The same property source as above is filtered here to the Ports action type.
            var fromList = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name)
                .Where(t => t.ActionType == (int)VuemValues.ActionType.Ports).ToList();
            var idsList = new List<VUEMAssignedActionGroupProperty>();
            foreach (var temp in fromList)
            {
                if (idsList.Any(t => t.IdAction == temp.IdAction)) continue;
                idsList.Add(temp);
            }
            var resList = new List<VUEMUserAssignedPort>();
            foreach (var agProperty in idsList)
            {
                // Throws InvalidOperationException if an assigned id has no matching port in the
                // catalogue.
                var ii = variablesListAll.First(t => t.IdPort == agProperty.IdAction);
                var newAddedAction = new VUEMUserAssignedPort()
                {
                    IdSite = ii.IdSite,
                    IdPort = ii.IdPort,
                    ActionType = ii.ActionType,
                    Description = ii.Description,
                    Name = ii.Name,
                    State = 1,
                    TargetPath = ii.TargetPath,
                    PortName = ii.PortName,
                    Reserved01 = ii.Reserved01,
                    IdFilterRule = actionGroupItem.IdFilterRule,
                    RevisionId = actionGroupItem.RevisionId
                };

                // Keeps one record per IdPort in the result list.
                if (!resList.Any(t => t.IdPort == newAddedAction.IdPort))
                {
                    resList.Add(newAddedAction);
                }
            }
            // Sorts by ordinal name order before any node is built, so nodes are added in that
            // order.
            resList.Sort((s1, s2) => String.CompareOrdinal(s1.Name, s2.Name));
            foreach (var ii in resList)
            {
                var treeNode = new TreeNode()
                {
                    Name = ii.Name,
                    Text = ii.Name,
                    Tag = ii.IdPort,
                    ImageIndex = 17,
                    SelectedImageIndex = 17

                };
                var treeNodeSup4 = new TreeNode();
                var treeNodeSup44 = new TreeNode();
                
                var treeNodeSup6 = new TreeNode()
                {
                    Tag = actionGroupItem.IdActionGroup,
                    Text = "From Action Group :" + actionGroupItem.ActionGroupName,
                    ImageIndex = 254,
                    SelectedImageIndex = 254
                };
                Font fontSup = null;
                treeNodeSup4.SelectedImageIndex =
                    treeNodeSup4.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
                // Tag holds the item key name, and the text shows the paired display string.
                treeNodeSup4.Tag = item.Key.Name;
                treeNodeSup4.Text = "From Item : " + item.Value;
                fontSup = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                treeNodeSup4.NodeFont = fontSup;

                treeNodeSup44.ImageIndex = 211;
                treeNodeSup44.SelectedImageIndex = 211;
                treeNodeSup44.Tag = $"ActionType{ii.ActionType}";
                treeNodeSup44.Text = $"Action Type : {ii.ActionType}";
                fontSup = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                treeNodeSup44.NodeFont = fontSup;

                treeNode.Nodes.AddRange(new[]
                {
                    treeNodeSup4, treeNodeSup6, treeNodeSup44
                });
                
                // Appends under the locker that matches the chosen ports list.
                if (isApplied)
                {
                    lock (_portsList1Locker)
                    {
                        _portsList1.Add(treeNode);
                    }
                }
                else
                {
                    lock (_portsList2Locker)
                    {
                        _portsList2.Add(treeNode);
                    }
                }
            }
        }
        /// <summary>
        /// Works like the other two methods, but copies RunOnce and the target path, section, value
        /// name and value, and adds a fourth Run Once child to each node.
        /// </summary>
        private void DoIniFileOpsLstInGroup(VUEMAssignedActionGroup actionGroupItem,
            KeyValuePair<VUEMItem, string> item, bool isApplied)
        {
            var variablesListAll = _agentSettings.DataRepository.GetVuemIniFilesOpsList().ToList();
            var fromList = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name)
                .Where(t => t.ActionType == (int)VuemValues.ActionType.IniFilesOps).ToList();
            var idsList = new List<VUEMAssignedActionGroupProperty>();
            foreach (var temp in fromList)
            {
                if (idsList.Any(t => t.IdAction == temp.IdAction)) continue;
                idsList.Add(temp);
            }
            var resList = new List<VUEMUserAssignedIniFileOp>();
            foreach (var agProperty in idsList)
            {
                // Throws InvalidOperationException if an assigned id has no matching INI file
                // operation in the catalogue.
                var ii = variablesListAll.First(t => t.IdIniFileOp == agProperty.IdAction);
                var newAddedAction = new VUEMUserAssignedIniFileOp()
                {
                    IdSite = ii.IdSite,
                    IdIniFileOp = ii.IdIniFileOp,
                    ActionType = ii.ActionType,
                    Description = ii.Description,
                    Name = ii.Name,
                    State = 1,
                    RunOnce = ii.RunOnce,
                    TargetPath = ii.TargetPath,
                    TargetSectionName = ii.TargetSectionName,
                    TargetValueName = ii.TargetValueName,
                    TargetValue = ii.TargetValue,
                    Reserved01 = ii.Reserved01,
                    IdFilterRule = actionGroupItem.IdFilterRule,
                    RevisionId = actionGroupItem.RevisionId
                };
                // Keeps one record per IdIniFileOp in the result list.
                if (!resList.Any(t => t.IdIniFileOp == newAddedAction.IdIniFileOp))
                {
                    resList.Add(newAddedAction);
                }
            }
            // Ordinal name order, as in the other two methods.
            resList.Sort((s1, s2) => String.CompareOrdinal(s1.Name, s2.Name));
            foreach (var ii in resList)
            {
                var treeNode = new TreeNode()
                {
                    Name = ii.Name,
                    Text = ii.Name,
                    Tag = ii.IdIniFileOp,
                    ImageIndex = 44,
                    SelectedImageIndex = 44

                };
                var treeNodeSup4 = new TreeNode();
                
                var treeNodeSup42 = new TreeNode();
                var treeNodeSup6 = new TreeNode()
                {
                    Tag = actionGroupItem.IdActionGroup,
                    Text = "From Action Group :" + actionGroupItem.ActionGroupName,
                    ImageIndex = 254,
                    SelectedImageIndex = 254
                };
                Font fontSup = null;
                treeNodeSup4.SelectedImageIndex =
                    treeNodeSup4.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
                treeNodeSup4.Tag = item.Key.Name;
                treeNodeSup4.Text = "From Item : " + item.Value;
                fontSup = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                treeNodeSup4.NodeFont = fontSup;

                treeNodeSup42.ImageIndex = 211;
                treeNodeSup42.SelectedImageIndex = 211;
                treeNodeSup42.Tag = $"ActionType{ii.ActionType}";
                treeNodeSup42.Text = $"Action Type : {ii.ActionType}";
                fontSup = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                treeNodeSup42.NodeFont = fontSup;

                // The Run Once child's Tag and image come from MiscUtils.IntToBool applied to
                // RunOnce. With RunOnce true and alreadyRan false the Tag is 1; with RunOnce false
                // it is 0.
                var treeNodeSup52 = new TreeNode();
                treeNodeSup52.Text = "Run Once";
                var alreadyRan = false;
                if (MiscUtils.IntToBool(ii.RunOnce) && !alreadyRan)
                {
                    treeNodeSup52.ImageIndex = 244;
                    treeNodeSup52.SelectedImageIndex = 244;
                    treeNodeSup52.Tag = 1;
                }
                else if (MiscUtils.IntToBool(ii.RunOnce))
                {
                    treeNodeSup52.ImageIndex = 236;
                    treeNodeSup52.SelectedImageIndex = 236;
                    treeNodeSup52.Tag = 2;
                }
                else
                {
                    treeNodeSup52.ImageIndex = 215;
                    treeNodeSup52.SelectedImageIndex = 215;
                    treeNodeSup52.Tag = 0;
                }

                // Children here are the source item, source action group, action type and Run
                // Once, in that order.
                treeNode.Nodes.AddRange(new[]
                {
                    treeNodeSup4, treeNodeSup6, treeNodeSup42, treeNodeSup52
                });

                // isApplied picks the INI file operations list, and each list is only added to
                // inside its own lock.
                if (isApplied)
                {
                    lock (_iniFilesOpsList1Locker)
                    {
                        _iniFilesOpsList1.Add(treeNode);
                    }
                }
                else
                {
                    lock (_iniFilesOpsList2Locker)
                    {
                        _iniFilesOpsList2.Add(treeNode);
                    }
                }
            }
        }
    }
}
