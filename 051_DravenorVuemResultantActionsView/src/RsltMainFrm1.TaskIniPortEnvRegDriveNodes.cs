/*
 * Builds TreeNode subtrees for six kinds of assigned actions: external tasks, INI file operations,
 * ports, environment variables, registry values and virtual drives. Each method gives the parent
 * node the action's id as Tag and its name as Text. It then attaches child nodes for the source
 * item, the filter rule's state and name, and the action type, plus either a run-once state or a
 * drive letter. The finished node goes into one of two lists per kind: list 1 when the agent
 * setting for that kind is on and the filter rule passes (and, for run-once kinds, the action was
 * not applied before), list 2 otherwise. Every add is made while holding that list's own locker
 * object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.ResultantActionsViewer
{
   public partial class RsltMainFrm1 : RibbonForm
   {
      /// <summary>
      /// Builds the node for one external task that reached the user through item. item.Key is the
      /// source item: its Type picks the child icon and its Name keys the history lookup.
      /// item.Value is the text shown after "From Item : ". Nothing is returned; the node is
      /// appended to _extTasksList1 or _extTasksList2.
      /// </summary>
      private void ProcessExtTaskNode(VUEMUserAssignedExtTask exttask, KeyValuePair<VUEMItem, string> item)
      {
         // The Tag holds IdExtTask, so code reading the list can map a node back to its task.
         var vgroup1Child = new TreeNode
         {
            ImageIndex = 43,
            SelectedImageIndex = 43,
            Tag = exttask.IdExtTask,
            Text = exttask.Name
         };

         // The four children are filled in turn, and the AddRange below keeps this order: source
         // item, filter, action type, run once.
         var vgroup1Child1 = new TreeNode();
         var vgroup1Child2 = new TreeNode();
         var vgroup1Child3 = new TreeNode();
         var vgroup1Child4 = new TreeNode();

         #region vgroup1Child1 Action Scope
         // The initial true is overwritten by GetFilterRuleState before it is read.
         var filterState = true;
         Font fontm = null;

         // Parent Item of ExtTask
         vgroup1Child1.ImageIndex = vgroup1Child1.SelectedImageIndex = GetUserGroupImageIndex(item.Key.Type);
         vgroup1Child1.Tag = item.Key.Name;
         vgroup1Child1.Text = "From Item : " + item.Value;
         // Each child gets its own new italic 8pt Font instance rather than sharing one.
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child1.NodeFont = fontm;
         #endregion

         #region External Task Filter State
         // filterState is read twice: once to pick this child's image (211 if true, 236 if false)
         // and again to choose the target list.
         filterState = _filterManager.GetFilterRuleState(exttask.IdFilterRule);

         if (filterState)
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 211;
         }
         else
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 236;
         }

         vgroup1Child2.Tag = exttask.IdFilterRule;
         // Looks up the rule's display name by id among the repository's rules and takes the first
         // match.
         var filterRuleName = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == exttask.IdFilterRule).Name;
         vgroup1Child2.Text = "With Filter : " + filterRuleName;

         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child2.NodeFont = fontm;
         #endregion

         #region Action Type

         vgroup1Child3.ImageIndex = vgroup1Child3.SelectedImageIndex = 211;
         // Tag and Text both come from the string form of ActionType. For example, a value
         // printing as 2 gives Tag "ActionType2" and Text "Action Type : 2".
         vgroup1Child3.Tag = ("ActionType" + exttask.ActionType.ToString());
         vgroup1Child3.Text = ("Action Type : " + exttask.ActionType.ToString());
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child3.NodeFont = fontm;

         #endregion

         #region Run Once State

         vgroup1Child4.Text = "Run Once";
         // RunOnce is stored as an int and turned into a bool by MiscUtils.IntToBool.
         var _runOnce = MiscUtils.IntToBool(exttask.RunOnce);
         // This empty list is replaced by whatever the GetTaskHistory call assigns to its out
         // argument.
         var _appliedTasks = new List<VUEMUserAssignedExtTask>();
         // History is fetched per source item name and task kind. A failed fetch is only logged,
         // and building continues with the list the call handed back.
         if (!_vuemAgentHistoryController.GetTaskHistory(VuemAgentTaskType.VuemExtTasks, item.Key.Name, out _appliedTasks))
         {
            _logger.AddException(MiscUtils.GetCodePath(), "Error Retrieving External Tasks Actions History for Item -> " + item.Value);
         }

         // Contains compares with VUEMUserAssignedExtTask's equality, so "applied before" means an
         // equal entry exists in this item's history.
         var isAppliedBefore = _appliedTasks.Contains(exttask);
         // There are three outcomes. Run-once and not yet applied gives image 244 and Tag 1.
         // Run-once and already applied gives image 236 and Tag 2. Not run-once gives image 215
         // and Tag 0. Code reading these Tags depends on this 0/1/2 coding.
         if ((_runOnce) && (!isAppliedBefore))
         {
            vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 244;
            vgroup1Child4.Tag = 1;
         }
         else if (_runOnce)
         {
            vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 236;
            vgroup1Child4.Tag = 2;
         }
         else
         {
            vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 215;
            vgroup1Child4.Tag = 0;
         }

         #endregion

         vgroup1Child.Nodes.AddRange(new[]
         {
             vgroup1Child1,
             vgroup1Child2,
             vgroup1Child3,
             vgroup1Child4
         });

         // The non-short-circuit & on bools yields the same truth value as &&. Worked example:
         // setting on, filter true, run-once true, already applied true gives !(true), which is
         // false, so the node goes to list 2. The same task with run-once false goes to list 1.
         if ((_agentSettings.AgentActions.ProcessVuemExtTasks & filterState) && !(_runOnce & isAppliedBefore))
         {
            // The add is made under _extTasksList1Locker, and list 2 below uses its own locker, so
            // each list is guarded separately.
            lock (_extTasksList1Locker)
            {
               _extTasksList1.Add(vgroup1Child);
            }
         }
         else
         {
            lock (_extTasksList2Locker)
            {
               _extTasksList2.Add(vgroup1Child);
            }
         }
      }
      /// <summary>
      /// Builds the node for one INI file operation, following the same pattern as external tasks.
      /// History is fetched under VuemAgentTaskType.ProcessIniFileOperation, and the node lands in
      /// _iniFilesOpsList1 or _iniFilesOpsList2.
      /// </summary>
      private void ProcessIniFileOpNode(VUEMUserAssignedIniFileOp inifileop, KeyValuePair<VUEMItem, string> item)
      {
         // The parent Tag is IdIniFileOp and the parent image is 44.
         var vgroup1Child = new TreeNode
         {
            ImageIndex = 44,
            SelectedImageIndex = 44,
            Tag = inifileop.IdIniFileOp,
            Text = inifileop.Name
         };

         var vgroup1Child1 = new TreeNode();
         var vgroup1Child2 = new TreeNode();
         var vgroup1Child3 = new TreeNode();
         var vgroup1Child4 = new TreeNode();

         #region vgroup1Child1 Action Scope
         var filterState = true;
         Font fontm = null;

         // Parent Item of IniFileOp
         vgroup1Child1.ImageIndex = vgroup1Child1.SelectedImageIndex = GetUserGroupImageIndex(item.Key.Type);
         vgroup1Child1.Tag = item.Key.Name;
         vgroup1Child1.Text = "From Item : " + item.Value;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child1.NodeFont = fontm;
         #endregion

         #region IniFileOp Filter State
         // The filter result picks image 211 or 236 here and is reused for the list choice below.
         filterState = _filterManager.GetFilterRuleState(inifileop.IdFilterRule);

         if (filterState)
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 211;
         }
         else
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 236;
         }

         vgroup1Child2.Tag = inifileop.IdFilterRule;
         // The filter name is taken from the first repository rule whose IdFilterRule matches.
         var filterRuleName = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == inifileop.IdFilterRule).Name;
         vgroup1Child2.Text = "With Filter : " + filterRuleName;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child2.NodeFont = fontm;
         #endregion

         #region Action Type

         vgroup1Child3.ImageIndex = vgroup1Child3.SelectedImageIndex = 211;
         // ActionType is concatenated without ToString. String concatenation converts it the same
         // way, so Tag and Text match the form used by the other methods.
         vgroup1Child3.Tag = ("ActionType" + inifileop.ActionType);
         vgroup1Child3.Text = ("Action Type : " + inifileop.ActionType);
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child3.NodeFont = fontm;

         #endregion

         #region Run Once State

         vgroup1Child4.Text = "Run Once";
         // The run-once flag comes from an int via MiscUtils.IntToBool.
         var _runOnce = MiscUtils.IntToBool(inifileop.RunOnce);
         var _appliedTasks = new List<VUEMUserAssignedIniFileOp>();
         // A failed history fetch is logged with the item's display text and does not stop the
         // node from being built.
         if (!_vuemAgentHistoryController.GetTaskHistory(VuemAgentTaskType.ProcessIniFileOperation, item.Key.Name, out _appliedTasks))
         {
            _logger.AddException(MiscUtils.GetCodePath(), "Error Retrieving Ini File Operations Actions History for Item -> " + item.Value);
         }

         // "Applied before" means the history list holds an entry equal to inifileop under its
         // type's equality.
         var isAppliedBefore = _appliedTasks.Contains(inifileop);
         // This uses the same three-way coding as the other run-once children: Tag 1 means pending
         // run-once, 2 means run-once already applied, and 0 means not run-once.
         if ((_runOnce) && (!isAppliedBefore))
         {
            vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 244;
            vgroup1Child4.Tag = 1;
         }
         else if (_runOnce)
         {
            vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 236;
            vgroup1Child4.Tag = 2;
         }
         else
         {
            vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 215;
            vgroup1Child4.Tag = 0;
         }

         #endregion

         vgroup1Child.Nodes.AddRange(new[]
         {
             vgroup1Child1,
             vgroup1Child2,
             vgroup1Child3,
             vgroup1Child4
         });

         // The node goes to list 1 only if ProcessVuemIniFilesOps is on, the filter passes, and it
         // is not a run-once operation that was already applied.
         if ((_agentSettings.AgentActions.ProcessVuemIniFilesOps & filterState) && !(_runOnce & isAppliedBefore))
         {
            lock (_iniFilesOpsList1Locker)
            {
               _iniFilesOpsList1.Add(vgroup1Child);
            }
         }
         else
         {
            lock (_iniFilesOpsList2Locker)
            {
               _iniFilesOpsList2.Add(vgroup1Child);
            }

         }
      }
      
      /// <summary>
      /// Builds the node for one port. There is no run-once child and no history lookup, so only
      /// three children are attached. The list is chosen from the setting and the filter result
      /// alone.
      /// </summary>
      private void ProcessPortNode(VUEMUserAssignedPort port, KeyValuePair<VUEMItem, string> item)
      {
         // The parent Tag is IdPort and the parent image is 17.
         var vgroup1Child = new TreeNode
         {
            ImageIndex = 17,
            SelectedImageIndex = 17,
            Tag = port.IdPort,
            Text = port.Name
         };

         var vgroup1Child1 = new TreeNode();
         var vgroup1Child2 = new TreeNode();
         var vgroup1Child3 = new TreeNode();
         var filterState = true;
         Font fontm = null;
         vgroup1Child1.ImageIndex = vgroup1Child1.SelectedImageIndex = GetUserGroupImageIndex(item.Key.Type);
         vgroup1Child1.Tag = item.Key.Name;
         vgroup1Child1.Text = "From Item : " + item.Value;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child1.NodeFont = fontm;

         // The filter result both picks the child image and decides the target list.
         filterState = _filterManager.GetFilterRuleState(port.IdFilterRule);

         if (filterState)
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 211;
         }
         else
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 236;
         }

         vgroup1Child2.Tag = port.IdFilterRule;
         // The filter name comes from the first matching rule in the repository list.
         var filterRuleName = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == port.IdFilterRule).Name;
         vgroup1Child2.Text = "With Filter : " + filterRuleName;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child2.NodeFont = fontm;

         vgroup1Child3.ImageIndex = vgroup1Child3.SelectedImageIndex = 211;
         vgroup1Child3.Tag = ("ActionType" + port.ActionType.ToString());
         vgroup1Child3.Text = ("Action Type : " + port.ActionType.ToString());
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child3.NodeFont = fontm;


         // The children are ordered as source item, filter, then action type.
         vgroup1Child.Nodes.AddRange(new[]
         {
             vgroup1Child1,
             vgroup1Child2,
             vgroup1Child3
         });

         // Ports are never held back by history: setting on and filter passing is enough for list
         // 1.
         if (_agentSettings.AgentActions.ProcessVuemPorts & filterState)
         {
            lock (_portsList1Locker)
            {
               _portsList1.Add(vgroup1Child);
            }
         }
         else
         {
            lock (_portsList2Locker)
            {
               _portsList2.Add(vgroup1Child);
            }
         }
      }
      /// <summary>
      /// Builds the node for one environment variable. It has the same three-child shape as ports
      /// and fills _envVariablesList1 or _envVariablesList2.
      /// </summary>
      private void ProcessEnvVariableNode(VUEMUserAssignedEnvVariable envar, KeyValuePair<VUEMItem, string> item)
      {
         // The parent Tag is IdEnvVariable and the parent image is 45.
         var vgroup1Child = new TreeNode
         {
            ImageIndex = 45,
            SelectedImageIndex = 45,
            Tag = envar.IdEnvVariable,
            Text = envar.Name
         };

         var vgroup1Child1 = new TreeNode();
         var vgroup1Child2 = new TreeNode();
         var vgroup1Child3 = new TreeNode();
         var filterState = true;
         Font fontm = null;
         vgroup1Child1.ImageIndex = vgroup1Child1.SelectedImageIndex = GetUserGroupImageIndex(item.Key.Type);
         vgroup1Child1.Tag = item.Key.Name;
         vgroup1Child1.Text = "From Item : " + item.Value;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child1.NodeFont = fontm;

         // The filter rule state for this variable, used for the image and the list choice.
         filterState = _filterManager.GetFilterRuleState(envar.IdFilterRule);

         if (filterState)
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 211;
         }
         else
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 236;
         }

         vgroup1Child2.Tag = envar.IdFilterRule;
         // The display name of the first rule whose id matches IdFilterRule.
         var filterRuleName = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == envar.IdFilterRule).Name;
         vgroup1Child2.Text = "With Filter : " + filterRuleName;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child2.NodeFont = fontm;

         vgroup1Child3.ImageIndex = vgroup1Child3.SelectedImageIndex = 211;
         vgroup1Child3.Tag = ("ActionType" + envar.ActionType.ToString());
         vgroup1Child3.Text = ("Action Type : " + envar.ActionType.ToString());
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child3.NodeFont = fontm;

         vgroup1Child.Nodes.AddRange(new[]
         {
             vgroup1Child1,
             vgroup1Child2,
             vgroup1Child3
         });

         // The node goes to list 1 when ProcessVuemEnvVariables is on and the filter passes; any
         // other combination goes to list 2.
         if (_agentSettings.AgentActions.ProcessVuemEnvVariables & filterState)
         {
            lock (_envVariablesList1Locker)
            {
               _envVariablesList1.Add(vgroup1Child);
            }
         }
         else
         {
            lock (_envVariablesList2Locker)
            {
               _envVariablesList2.Add(vgroup1Child);
            }
         }

      }
      /// <summary>
      /// Builds the node for one registry value. It follows the four-child run-once pattern, with
      /// history fetched under VuemAgentTaskType.RegistryData, and fills _regValuesList1 or
      /// _regValuesList2.
      /// </summary>
      private void ProcessRegValueNode(VUEMUserAssignedRegValue regval, KeyValuePair<VUEMItem, string> item)
      {
         // The parent Tag is IdRegValue and the parent image is 49.
         var vgroup1Child = new TreeNode
         {
            ImageIndex = 49,
            SelectedImageIndex = 49,
            Tag = regval.IdRegValue,
            Text = regval.Name
         };

         var vgroup1Child1 = new TreeNode();
         var vgroup1Child2 = new TreeNode();
         var vgroup1Child3 = new TreeNode();
         var vgroup1Child4 = new TreeNode();

         #region vgroup1Child1 Action Scope
         var filterState = true;
         Font fontm = null;

         // Parent Item of Registry Value
         vgroup1Child1.ImageIndex = vgroup1Child1.SelectedImageIndex = GetUserGroupImageIndex(item.Key.Type);
         vgroup1Child1.Tag = item.Key.Name;
         vgroup1Child1.Text = "From Item : " + item.Value;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child1.NodeFont = fontm;
         #endregion

         #region Registry Value Filter State
         // This filter state is kept for the list decision at the end of the method.
         filterState = _filterManager.GetFilterRuleState(regval.IdFilterRule);

         if (filterState)
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 211;
         }
         else
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 236;
         }

         vgroup1Child2.Tag = regval.IdFilterRule;
         // The filter name comes from the first repository rule with the same IdFilterRule.
         var filterRuleName = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == regval.IdFilterRule).Name;
         vgroup1Child2.Text = "With Filter : " + filterRuleName;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child2.NodeFont = fontm;
         #endregion

         #region Action Type

         vgroup1Child3.ImageIndex = vgroup1Child3.SelectedImageIndex = 211;
         vgroup1Child3.Tag = ("ActionType" + regval.ActionType.ToString());
         vgroup1Child3.Text = ("Action Type : " + regval.ActionType.ToString());
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child3.NodeFont = fontm;

         #endregion

         #region Run Once State

         vgroup1Child4.Text = "Run Once";
         // The run-once int is converted to bool before the history check.
         var _runOnce = MiscUtils.IntToBool(regval.RunOnce);
         var _appliedTasks = new List<VUEMUserAssignedRegValue>();
         // A failed history fetch is logged only, and the method goes on with the list it
         // received.
         if (!_vuemAgentHistoryController.GetTaskHistory(VuemAgentTaskType.RegistryData, item.Key.Name, out _appliedTasks))
         {
            _logger.AddException(MiscUtils.GetCodePath(), "Error Retrieving Registry Values Actions History for Item -> " + item.Value);
         }

         // Membership uses VUEMUserAssignedRegValue equality against this item's history.
         var isAppliedBefore = _appliedTasks.Contains(regval);
         // This uses the same Tag coding as the other run-once children: 1 pending, 2 already
         // applied, 0 not run-once.
         if ((_runOnce) && (!isAppliedBefore))
         {
            vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 244;
            vgroup1Child4.Tag = 1;
         }
         else if (_runOnce)
         {
            vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 236;
            vgroup1Child4.Tag = 2;
         }
         else
         {
            vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 215;
            vgroup1Child4.Tag = 0;
         }

         #endregion

         vgroup1Child.Nodes.AddRange(new[]
         {
             vgroup1Child1,
             vgroup1Child2,
             vgroup1Child3,
             vgroup1Child4
         });

         // Worked example: setting on, filter true, run-once false gives !(false & x), which is
         // true, so list 1 regardless of history.
         if ((_agentSettings.AgentActions.ProcessVuemRegValues & filterState) && !(_runOnce & isAppliedBefore))
         {
            lock (_regValuesList1Locker)
            {
               _regValuesList1.Add(vgroup1Child);
            }
         }
         else
         {
            lock (_regValuesList2Locker)
            {
               _regValuesList2.Add(vgroup1Child);
            }
         }
      }
      /// <summary>
      /// Builds the node for one virtual drive. The fourth child shows the drive letter instead of
      /// a run-once state, there is no history lookup, and the node fills _virtualDrivesList1 or
      /// _virtualDrivesList2.
      /// </summary>
      private void ProcessVirtualDriveNode(VUEMUserAssignedVirtualDrive virtdrv, KeyValuePair<VUEMItem, string> item)
      {
         // The parent Tag is IdVirtualDrive and the parent image is 26.
         var vgroup1Child = new TreeNode
         {
            ImageIndex = 26,
            SelectedImageIndex = 26,
            Tag = virtdrv.IdVirtualDrive,
            Text = virtdrv.Name
         };

         var vgroup1Child1 = new TreeNode();
         var vgroup1Child2 = new TreeNode();
         var vgroup1Child3 = new TreeNode();
         var vgroup1Child4 = new TreeNode();
         var filterState = true;
         Font fontm = null;
         vgroup1Child1.ImageIndex = vgroup1Child1.SelectedImageIndex = GetUserGroupImageIndex(item.Key.Type);
         vgroup1Child1.Tag = item.Key.Name;
         vgroup1Child1.Text = "From Item : " + item.Value;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child1.NodeFont = fontm;

         // The filter state is read once and used for both the image and the list choice.
         filterState = _filterManager.GetFilterRuleState(virtdrv.IdFilterRule);

         if (filterState)
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 211;
         }
         else
         {
            vgroup1Child2.ImageIndex = vgroup1Child2.SelectedImageIndex = 236;
         }

         vgroup1Child2.Tag = virtdrv.IdFilterRule;
         // The filter name comes from the first repository rule that matches by id.
         var filterRuleName = _agentSettings.DataRepository.FiltersRulesList.FirstOrDefault(param => param.IdFilterRule == virtdrv.IdFilterRule).Name;
         vgroup1Child2.Text = "With Filter : " + filterRuleName;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child2.NodeFont = fontm;

         vgroup1Child3.ImageIndex = vgroup1Child3.SelectedImageIndex = 211;
         vgroup1Child3.Tag = ("ActionType" + virtdrv.ActionType.ToString());
         vgroup1Child3.Text = ("Action Type : " + virtdrv.ActionType.ToString());
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child3.NodeFont = fontm;

         // The drive letter is shown in Text and kept as the Tag, with the same image 211 as the
         // action-type child.
         vgroup1Child4.Text = ("Drive Letter : " + virtdrv.DriveLetter);
         vgroup1Child4.ImageIndex = vgroup1Child4.SelectedImageIndex = 211;
         vgroup1Child4.Tag = virtdrv.DriveLetter;
         fontm = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
         vgroup1Child4.NodeFont = fontm;

         vgroup1Child.Nodes.AddRange(new[]
         {
             vgroup1Child1,
             vgroup1Child2,
             vgroup1Child3,
             vgroup1Child4
         });

         // The node goes to list 1 only when ProcessVuemVirtualDrives is on and the filter passes.
         if (_agentSettings.AgentActions.ProcessVuemVirtualDrives & filterState)
         {
            lock (_virtualDrivesList1Locker)
            {
               _virtualDrivesList1.Add(vgroup1Child);
            }
         }
         else
         {
            lock (_virtualDrivesList2Locker)
            {
               _virtualDrivesList2.Add(vgroup1Child);
            }
         }
      }


   }

}
