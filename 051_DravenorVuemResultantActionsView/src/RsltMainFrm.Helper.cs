/*
 * Builds tree nodes that show which external tasks, file system operations and user DSNs an
 * assigned action group gives to an item, for a resultant-actions view. Each routine reads the
 * full catalogue for one action kind and the item's action-group properties of that kind from the
 * agent's data repository. It keeps one entry per action id, copies the catalogue entry into a
 * user-assigned record carrying the group's filter rule and revision, sorts the records by name,
 * and builds one node per record with four detail children. Each node is added, under that list's
 * own lock, to either the applied list or the second list for its kind, chosen by isApplied.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.ResultantActionsViewer
{
  public partial class RsltMainFrm1 : DevExpress.XtraBars.Ribbon.RibbonForm
  {
    #region 标准设置相关

    #region VUEM_EXETASK

    /// <summary>
    ///   设置标准应用环节
    /// </summary>
    /// <param name="actionGroupItem">操作组</param>
    /// <param name="item">项目</param>
    /// <param name="isApplied">是否是应用的</param>
    private void DoExtTasksLstInGroup(VUEMAssignedActionGroup actionGroupItem, KeyValuePair<VUEMItem, string> item,
      bool isApplied)
    {
      // The whole external task catalogue is loaded once per call, so each property below is
      // matched by a linear search in memory rather than a repository query.
      var extTasks = _agentSettings.DataRepository.GetVuemExtTasksList().ToList();
      // Properties are fetched by the item's name, not the group id, and then filtered to
      // external-task actions only.
      var agpList = _agentSettings.DataRepository
        .GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name)
        .Where(t => t.ActionType == (int)VuemValues.ActionType.ExtTasks).ToList();
      var ioaglst = new List<VUEMAssignedActionGroupProperty>();
      // Where is evaluated lazily, so each predicate check sees entries added earlier in this
      // loop; this keeps only the first property per IdAction (ids 5, 7, 5 give 5, 7).
      foreach (var temp in agpList.Where(temp => ioaglst.All(t => t.IdAction != temp.IdAction)))
        ioaglst.Add(temp);

      var newOpsList = new List<VUEMUserAssignedExtTask>();
      foreach (var agProperty in ioaglst)
      {
        // First throws InvalidOperationException if no catalogue task has this IdAction, which
        // ends the whole call before any node is added.
        var x = extTasks.First(t => t.IdExtTask == agProperty.IdAction);
        // Task settings come from the catalogue entry, while IdFilterRule and RevisionId come from
        // the action group being shown.
        var newAddedAction = new VUEMUserAssignedExtTask
        {
          IdSite = x.IdSite,
          IdExtTask = x.IdExtTask,
          ActionType = x.ActionType,
          Description = x.Description,
          Name = x.Name,
          RunHidden = x.RunHidden,
          State = 1,
          WaitforFinish = x.WaitforFinish,
          TimeOut = x.TimeOut,
          ExecOrder = x.ExecOrder,
          RunOnce = x.RunOnce,
          TargetPath = x.TargetPath,
          TargetArgs = x.TargetArgs,
          Reserved01 = x.Reserved01,
          IdFilterRule = actionGroupItem.IdFilterRule,
          RevisionId = actionGroupItem.RevisionId
        };
        // Keeps only the first record for a given task id.
        if (!newOpsList.Any(t => t.IdExtTask == newAddedAction.IdExtTask))
          newOpsList.Add(newAddedAction);
      }
      // Ordinal comparison sorts by character code, so "Zeta" comes before "alpha" and the order
      // does not depend on the current culture.
      newOpsList.Sort((s1, s2) => string.Compare(s1.Name, s2.Name, StringComparison.Ordinal));
      foreach (var x in newOpsList)
      {
        #region 准备数据

        // The top node's Tag holds the task id, and its Name and Text hold the task name.
        var node = new TreeNode
        {
          Name = x.Name,
          Text = x.Name,
          Tag = x.IdExtTask,
          ImageIndex = 43, //extask
          SelectedImageIndex = 43
        };

        var node2 = new TreeNode();

        var node3 = new TreeNode();

        var node4 = new TreeNode();

        // This child's Tag holds the action group id, so the group can be looked up from the node
        // later.
        var node5 = new TreeNode
        {
          Tag = actionGroupItem.IdActionGroup,
          Text = "From Action Group :" + actionGroupItem.ActionGroupName,
          ImageIndex = 254, //From Action Group
          SelectedImageIndex = 254
        };

        Font font;
        // The image depends on the item's Type, and the Tag keeps the item name while the Text
        // shows the item's display value from the pair.
        node2.SelectedImageIndex = node2.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
        node2.Tag = item.Key.Name;
        node2.Text = "From Item : " + item.Value;
        font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
        node2.NodeFont = font;

        node3.ImageIndex = 211; //string
        node3.SelectedImageIndex = 211;
        // The Tag and Text carry the raw ActionType value, so ActionType 2 gives Tag "ActionType2"
        // and Text "Action Type : 2".
        node3.Tag = "ActionType" + x.ActionType;
        node3.Text = "Action Type : " + x.ActionType;
        font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
        node3.NodeFont = font;

        node4.Text = "Run Once";
        // With runonce fixed at false, a true RunOnce takes the first branch (image 244, Tag 1)
        // and a false one takes the last (image 215, Tag 0).
        var type = MiscUtils.IntToBool(x.RunOnce);
        var runonce = false;
        if (type && !runonce)
        {
          node4.ImageIndex = 244; //true
          node4.SelectedImageIndex = 244;
          node4.Tag = 1;
        }
        else if (type)
        {
          node4.ImageIndex = 236;
          node4.SelectedImageIndex = 236;
          node4.Tag = 2;
        }
        else
        {
          node4.ImageIndex = 215; //false
          node4.SelectedImageIndex = 215;
          node4.Tag = 0;
        }

        // The children always appear in this order: source item, source action group, action type,
        // run once.
        node.Nodes.AddRange(new[]
        {
          node2,
          node5,
          node3,
          node4
        });

        #endregion 准备数据

        // Adds happen one at a time under the list's lock object, so the nodes follow the sorted
        // name order only among the nodes this call adds.
        if (isApplied)
        {
          lock (_extTasksList1Locker)
            _extTasksList1.Add(node);
        }
        else
        {
          lock (_extTasksList2Locker)
            _extTasksList2.Add(node);
        }
      }
    }

    #endregion VUEM_EXETASK

    #region VUEM_FILESYSTEM_OPS

    /// <summary>
    /// Works like the external-task routine, but for file system operations, matching catalogue
    /// entries on IdFileSystemOp and filling nodes for the file system lists.
    /// </summary>
    private void DoFileSystemOpsLstInGroup(VUEMAssignedActionGroup actionGroupItem,
      KeyValuePair<VUEMItem, string> item, bool isApplied)
    {
      var fileSystemOps = _agentSettings.DataRepository.GetVuemFileSystemOpsList().ToList();
      var agpList = _agentSettings.DataRepository
        .GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name)
        .Where(t => t.ActionType == (int)VuemValues.ActionType.FileSystemOps).ToList();
      var ioaglst = new List<VUEMAssignedActionGroupProperty>();
      // Lazy evaluation means earlier additions hide later properties with the same IdAction.
      foreach (var temp in agpList.Where(temp => ioaglst.All(t => t.IdAction != temp.IdAction)))
        ioaglst.Add(temp);

      var newOpsList = new List<VUEMUserAssignedFileSystemOp>();
      foreach (var agProperty in ioaglst)
      {
        // Throws InvalidOperationException if a property's IdAction has no file system operation
        // in the catalogue.
        var x = fileSystemOps.First(t => t.IdFileSystemOp == agProperty.IdAction);
        // Source and target paths and the overwrite flag are copied from the catalogue, while the
        // filter rule and revision come from the action group.
        var newAddedAction = new VUEMUserAssignedFileSystemOp
        {
          IdSite = x.IdSite,
          IdFileSystemOp = x.IdFileSystemOp,
          ActionType = x.ActionType,
          Description = x.Description,
          Name = x.Name,
          State = 1,
          TargetOverwrite = x.TargetOverwrite,
          RunOnce = x.RunOnce,
          TargetPath = x.TargetPath,
          SourcePath = x.SourcePath,
          Reserved01 = x.Reserved01,
          IdFilterRule = actionGroupItem.IdFilterRule,
          RevisionId = actionGroupItem.RevisionId
        };
        if (!newOpsList.Any(t => t.IdFileSystemOp == newAddedAction.IdFileSystemOp))
          newOpsList.Add(newAddedAction);
      }
      // Ordinal name sort, so uppercase names come before lowercase ones.
      newOpsList.Sort((s1, s2) => string.Compare(s1.Name, s2.Name, StringComparison.Ordinal));

      foreach (var x in newOpsList)
      {
        #region 准备数据

        // Image 2 marks a file system operation, and the Tag holds its id.
        var node = new TreeNode
        {
          Name = x.Name,
          Text = x.Name,
          Tag = x.IdFileSystemOp,
          ImageIndex = 2, //filesops
          SelectedImageIndex = 2
        };

        var node2 = new TreeNode();

        var node3 = new TreeNode();

        var node4 = new TreeNode();

        var node5 = new TreeNode
        {
          Tag = actionGroupItem.IdActionGroup,
          Text = "From Action Group :" + actionGroupItem.ActionGroupName,
          ImageIndex = 254, //From Action Group
          SelectedImageIndex = 254
        };

        Font font;
        node2.SelectedImageIndex = node2.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
        node2.Tag = item.Key.Name;
        node2.Text = "From Item : " + item.Value;
        font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
        node2.NodeFont = font;

        node3.ImageIndex = 211; //string
        node3.SelectedImageIndex = 211;
        node3.Tag = "ActionType" + x.ActionType;
        node3.Text = "Action Type : " + x.ActionType;
        font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
        node3.NodeFont = font;

        node4.Text = "Run Once";
        var type = MiscUtils.IntToBool(x.RunOnce);
        var runonce = false;
        // The same two paths as in the other routines apply: Tag 1 for a true RunOnce and Tag 0
        // otherwise.
        if (type && !runonce)
        {
          node4.ImageIndex = 244; //true
          node4.SelectedImageIndex = 244;
          node4.Tag = 1;
        }
        else if (type)
        {
          node4.ImageIndex = 236;
          node4.SelectedImageIndex = 236;
          node4.Tag = 2;
        }
        else
        {
          node4.ImageIndex = 215; //false
          node4.SelectedImageIndex = 215;
          node4.Tag = 0;
        }

        node.Nodes.AddRange(new[]
        {
          node2,
          node5,
          node3,
          node4
        });

        #endregion 准备数据

        // The node goes into the first list when isApplied is true and into the second otherwise,
        // each under its own lock.
        if (isApplied)
        {
          lock (_fileSystemOpsList1Locker)
            _fileSystemOpsList1.Add(node);
        }
        else
        {
          lock (_fileSystemOpsList2Locker)
            _fileSystemOpsList2.Add(node);
        }
      }
    }

    #endregion VUEM_FILESYSTEM_OPS

    #region VUEM_USERDSN

    /// <summary>
    ///   设置用户DSN应用程序
    /// </summary>
    /// <param name="actionGroupItem">操作组</param>
    /// <param name="item">项目</param>
    private void DoUserDsNsLstInGroup(VUEMAssignedActionGroup actionGroupItem, KeyValuePair<VUEMItem, string> item,
      bool isApplied)
    {
      // Loads the user DSN catalogue and the item's UserDSNs properties, then follows the same
      // dedupe, copy, sort and node-building steps as the other routines.
      var userDsns = _agentSettings.DataRepository.GetVuemUserDsNsList().ToList();
      var agpList = _agentSettings.DataRepository
        .GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name)
        .Where(t => t.ActionType == (int)VuemValues.ActionType.UserDSNs).ToList();
      var ioaglst = new List<VUEMAssignedActionGroupProperty>();
      foreach (var temp in agpList.Where(temp => ioaglst.All(t => t.IdAction != temp.IdAction)))
        ioaglst.Add(temp);

      var newOpsList = new List<VUEMUserAssignedUserDSN>();
      foreach (var agProperty in ioaglst)
      {
        // Throws InvalidOperationException if no catalogue DSN has this IdAction.
        var x = userDsns.First(t => t.IdUserDSN == agProperty.IdAction);
        // Besides the driver, server and database target fields, the external login and password
        // are copied into the record, although the nodes built below display only the name, action
        // type, source and run-once flag.
        var newAddedAction = new VUEMUserAssignedUserDSN
        {
          IdSite = x.IdSite,
          IdUserDSN = x.IdUserDSN,
          ActionType = x.ActionType,
          Description = x.Description,
          Name = x.Name,
          RunOnce = x.RunOnce,
          State = 1,
          UseExtCredentials = x.UseExtCredentials,
          TargetName = x.TargetName,
          TargetDriverName = x.TargetDriverName,
          TargetServerName = x.TargetServerName,
          TargetDatabaseName = x.TargetDatabaseName,
          ExtLogin = x.ExtLogin,
          ExtPassword = x.ExtPassword,
          Reserved01 = x.Reserved01,
          IdFilterRule = actionGroupItem.IdFilterRule,
          RevisionId = actionGroupItem.RevisionId
        };
        // Keeps only the first record for each IdUserDSN.
        if (!newOpsList.Any(t => t.IdUserDSN == newAddedAction.IdUserDSN))
          newOpsList.Add(newAddedAction);
      }
      newOpsList.Sort((s1, s2) => string.Compare(s1.Name, s2.Name, StringComparison.Ordinal));

      foreach (var x in newOpsList)
      {
        #region 准备数据

        // Image 37 marks a DSN, and the Tag holds the DSN id.
        var node = new TreeNode
        {
          Name = x.Name,
          Text = x.Name,
          Tag = x.IdUserDSN,
          ImageIndex = 37, //dsn
          SelectedImageIndex = 37
        };

        var node2 = new TreeNode();

        var node3 = new TreeNode();

        var node4 = new TreeNode();

        var node5 = new TreeNode
        {
          Tag = actionGroupItem.IdActionGroup,
          Text = "From Action Group :" + actionGroupItem.ActionGroupName,
          ImageIndex = 254, //From Action Group
          SelectedImageIndex = 254
        };

        Font font;
        node2.SelectedImageIndex = node2.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
        node2.Tag = item.Key.Name;
        node2.Text = "From Item : " + item.Value;
        font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
        node2.NodeFont = font;

        node3.ImageIndex = 211; //string
        node3.SelectedImageIndex = 211;
        node3.Tag = "ActionType" + x.ActionType;
        node3.Text = "Action Type : " + x.ActionType;
        font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
        node3.NodeFont = font;

        node4.Text = "Run Once";
        var type = MiscUtils.IntToBool(x.RunOnce);
        var runonce = false;
        if (type && !runonce)
        {
          node4.ImageIndex = 244; //true
          node4.SelectedImageIndex = 244;
          node4.Tag = 1;
        }
        else if (type)
        {
          node4.ImageIndex = 236;
          node4.SelectedImageIndex = 236;
          node4.Tag = 2;
        }
        else
        {
          node4.ImageIndex = 215; //false
          node4.SelectedImageIndex = 215;
          node4.Tag = 0;
        }

        node.Nodes.AddRange(new[]
        {
          node2,
          node5,
          node3,
          node4
        });

        #endregion 准备数据

        // Decides whether the DSN node goes into the applied list or the second list.
        if (isApplied)
        {
          lock (_userDsnList1Locker)
            _userDsnList1.Add(node);
        }
        else
        {
          lock (_userDsnList2Locker)
            _userDsnList2.Add(node);
        }
      }
    }

    #endregion VUEM_USERDSN

    #endregion 标准设置相关
  }
}
