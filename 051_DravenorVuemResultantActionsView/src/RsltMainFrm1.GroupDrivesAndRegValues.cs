/*
 * Turns the action-group assignments of one user or group item into tree nodes for three kinds of
 * action: network drives, virtual drives and registry values. Each method follows the same steps.
 * It reads the full catalog of its action kind and the item's action-group properties from the
 * agent data repository. It keeps the first property per action id, builds an assigned-action
 * record from the matching catalog entry and sorts those records by name. Then it builds one
 * parent node per record with four child nodes. Each parent goes into one of two form-level lists
 * chosen by isApplied, and each add is made under that list's own lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Common.Libraries;
using DevExpress.XtraBars;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Ui;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Logging;
using System.Drawing;
using static Dravenor.Vuem.ResultantActionsViewer.UiResourceImagesManager;

namespace Dravenor.Vuem.ResultantActionsViewer
{
    public partial class RsltMainFrm1 : RibbonForm
    {
        /// <summary>
        /// Builds network-drive nodes for item, the item key paired with its display text, as
        /// reached through actionGroupItem; isApplied picks _netDrivesList1 (true) or
        /// _netDrivesList2 (false) as the destination.
        /// </summary>
        private void DoNetDevicesLstInGroup(VUEMAssignedActionGroup actionGroupItem, KeyValuePair<VUEMItem, string> item, bool isApplied)
        {
            // The whole network-drive catalog is read on every call and later searched by id for
            // each assigned property.
            var netdevicesList = _agentSettings.DataRepository.GetVuemNetDrivesList().ToList();

            // Properties are looked up only by the item's Key.Name and kept when their ActionType
            // is NetDrives; actionGroupItem does not narrow this query and only supplies the
            // filter rule, revision and group node below.
            var agProperties = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name)
                                                        .Where(t => t.ActionType == (int)VuemValues.ActionType.NetDrives).ToList();

            // Keeps only the first property seen for each IdAction, so its Properties value wins.
            // For example, properties with IdAction 5, 5, 7 leave two entries: the first 5 and the
            // 7.
            var filterAgProperties = new List<VUEMAssignedActionGroupProperty>();
            foreach (var temp in agProperties)
            {
                if (!filterAgProperties.Any(t => t.IdAction == temp.IdAction))
                {
                    filterAgProperties.Add(temp);
                }
            }
            var addedActions = new List<VUEMUserAssignedNetDrive>();
            foreach (var agProperty in filterAgProperties)
            {
                // First throws InvalidOperationException when no catalog drive has this id. No
                // node has been added to the shared lists at this point, so such a failure leaves
                // them untouched.
                var netdevice = netdevicesList.First(t => t.IdNetDrive == agProperty.IdAction);
                // Catalog fields are copied as they are, except that State is forced to Enabled,
                // DriveLetter comes from the property's Properties string, and IdFilterRule and
                // RevisionId come from the action group.
                var newAddedAction = new VUEMUserAssignedNetDrive
                {
                    IdSite = netdevice.IdSite,
                    IdNetDrive = netdevice.IdNetDrive,
                    ActionType = netdevice.ActionType,
                    Description = netdevice.Description,
                    Name = netdevice.Name,
                    DisplayName = netdevice.DisplayName,
                    State = (int)VUEMActionState.Enabled,
                    UseExtCredentials = netdevice.UseExtCredentials,
                    TargetPath = netdevice.TargetPath,
                    ExtLogin = netdevice.ExtLogin,
                    ExtPassword = netdevice.ExtPassword,
                    Reserved01 = netdevice.Reserved01,
                    DriveLetter = agProperty.Properties,
                    IdFilterRule = actionGroupItem.IdFilterRule,
                    RevisionId = actionGroupItem.RevisionId
                };
                if (!addedActions.Any(t => t.IdNetDrive == newAddedAction.IdNetDrive))
                {
                    addedActions.Add(newAddedAction);
                }
            }
            // Ordinal comparison is case-sensitive and culture-free, so "Zeta" sorts before
            // "alpha" because uppercase code points are lower.
            addedActions.Sort(delegate(VUEMUserAssignedNetDrive s1, VUEMUserAssignedNetDrive s2)
                { return string.Compare(s1.Name, s2.Name, StringComparison.Ordinal); });
            foreach (var s in addedActions)
            {
                // The parent node's Tag carries the drive id and its Text carries the drive name.
                var newNode = new TreeNode
                {
                    ImageIndex = (int)VUEMResourceImage.IMG_Adap_NetDrive,
                    SelectedImageIndex = (int)VUEMResourceImage.IMG_Adap_NetDrive,
                    Tag = s.IdNetDrive,
                    Text = s.Name
                };
                var netDrives11 = new TreeNode();
                var netDrives21 = new TreeNode();
                var netDrives31 = new TreeNode();
                // The action-group child node is tagged with IdActionGroup and keeps the default
                // tree font, unlike the three italic children.
                var netDrives41 = new TreeNode { Tag = actionGroupItem.IdActionGroup, Text = "From Action Group :" + actionGroupItem.ActionGroupName, ImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Icon, SelectedImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Icon };
                Font font = null;
                // The icon of the "From Item" node depends on the item's Type, through
                // GetUserGroupImageIndex, and its Tag holds the item's Name.
                netDrives11.SelectedImageIndex = netDrives11.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
                netDrives11.Tag = item.Key.Name;
                netDrives11.Text = "From Item : " + item.Value;
                // Each italic child gets its own new 8-point Font instance.
                font = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
                netDrives11.NodeFont = font;

                netDrives21.ImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Command_Arrow;
                netDrives21.SelectedImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Command_Arrow;
                // The tag is a string, so an ActionType of 3 gives the tag "ActionType3" and the
                // text "Action Type : 3".
                netDrives21.Tag = "ActionType" + s.ActionType;
                netDrives21.Text = "Action Type : " + s.ActionType;
                font = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
                netDrives21.NodeFont = font;
                netDrives31.Text = @"Drive Letter : " + s.DriveLetter;
                netDrives31.ImageIndex = (int)VUEMResourceImage.IMG_Command_Arrow;
                netDrives31.SelectedImageIndex = (int)VUEMResourceImage.IMG_Command_Arrow;
                // The drive-letter node stores the raw Properties string from the assignment in
                // both Text and Tag.
                netDrives31.Tag = s.DriveLetter;
                font = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
                netDrives31.NodeFont = font;
                // Children appear in this fixed order under the drive: item, action group, action
                // type, drive letter.
                newNode.Nodes.AddRange(new[] { netDrives11, netDrives41, netDrives21, netDrives31 });
                // The lock around each add keeps concurrent callers from appending to the same
                // list at once. The applied and the other list have separate lockers, so adds to
                // one never wait on the other.
                if (isApplied)
                {
                    lock (_netDrivesList1Locker)
                    {
                        _netDrivesList1.Add(newNode);
                    }
                }
                else
                {
                    lock (_netDrivesList2Locker)
                    {
                        _netDrivesList2.Add(newNode);
                    }
                }
            }//foreach
        }

        /// <summary>
        /// Same pipeline as the network-drive method, applied to virtual drives, with results going
        /// into _virtualDrivesList1 or _virtualDrivesList2.
        /// </summary>
        private void DoVirtualDevicesLstInGroup(VUEMAssignedActionGroup actionGroupItem, KeyValuePair<VUEMItem, string> item, bool isApplied)
        {
            var vDrivesList = _agentSettings.DataRepository.GetVuemVirtualDrivesList().ToList();

            // Only properties whose ActionType is VirtualDrives are kept; as with network drives,
            // the lookup uses just the item's Name.
            var agProperties = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name)
                                                        .Where(t => t.ActionType == (int)VuemValues.ActionType.VirtualDrives).ToList();

            var filterAgProperties = new List<VUEMAssignedActionGroupProperty>();
            foreach (var temp in agProperties)
            {
                if (!filterAgProperties.Any(t => t.IdAction == temp.IdAction))
                {
                    filterAgProperties.Add(temp);
                }
            }
            var addedActions = new List<VUEMUserAssignedVirtualDrive>();
            foreach (var agProperty in filterAgProperties)
            {
                // Throws if a property's IdAction matches no virtual drive in the catalog; nothing
                // has been added to the shared lists yet.
                var vdrive = vDrivesList.First(t => t.IdVirtualDrive == agProperty.IdAction);
                // Fewer fields are copied than for network drives: there are no credentials and no
                // display name. DriveLetter again comes from the assignment's Properties string.
                var newAddedAction = new VUEMUserAssignedVirtualDrive()
                {
                    IdSite = vdrive.IdSite,
                    IdVirtualDrive = vdrive.IdVirtualDrive,
                    ActionType = vdrive.ActionType,
                    Description = vdrive.Description,
                    Name = vdrive.Name,
                    State = (int)VUEMActionState.Enabled,
                    TargetPath = vdrive.TargetPath,
                    Reserved01 = vdrive.Reserved01,
                    DriveLetter = agProperty.Properties,
                    IdFilterRule = actionGroupItem.IdFilterRule,
                    RevisionId = actionGroupItem.RevisionId
                };
                if (!addedActions.Any(t => t.IdVirtualDrive == newAddedAction.IdVirtualDrive))
                {
                    addedActions.Add(newAddedAction);
                }
            }
            // Ordinal, case-sensitive ordering by Name, as for network drives.
            addedActions.Sort(delegate(VUEMUserAssignedVirtualDrive s1, VUEMUserAssignedVirtualDrive s2)
            { return string.Compare(s1.Name, s2.Name, StringComparison.Ordinal); });
            foreach (var s in addedActions)
            {
                // The parent is tagged with the virtual drive id and uses the virtual-drive icon.
                var newNode = new TreeNode
                {
                    ImageIndex = (int)VUEMResourceImage.IMG_Adap_VDrive,
                    SelectedImageIndex = (int)VUEMResourceImage.IMG_Adap_VDrive,
                    Tag = s.IdVirtualDrive,
                    Text = s.Name
                };
                var netDrives11 = new TreeNode();
                var netDrives21 = new TreeNode();
                var netDrives31 = new TreeNode();
                // The action-group child is tagged with IdActionGroup and keeps the default font.
                var netDrives41 = new TreeNode { Tag = actionGroupItem.IdActionGroup, Text = "From Action Group :" + actionGroupItem.ActionGroupName, ImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Icon, SelectedImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Icon };
                Font font = null;
                netDrives11.SelectedImageIndex = netDrives11.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
                netDrives11.Tag = item.Key.Name;
                netDrives11.Text = "From Item : " + item.Value;
                font = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
                netDrives11.NodeFont = font;

                netDrives21.ImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Command_Arrow;
                netDrives21.SelectedImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Command_Arrow;
                netDrives21.Tag = "ActionType" + s.ActionType;
                netDrives21.Text = "Action Type : " + s.ActionType;
                font = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
                netDrives21.NodeFont = font;
                netDrives31.Text = @"Drive Letter : " + s.DriveLetter;
                netDrives31.ImageIndex = (int)VUEMResourceImage.IMG_Command_Arrow;
                netDrives31.SelectedImageIndex = (int)VUEMResourceImage.IMG_Command_Arrow;
                netDrives31.Tag = s.DriveLetter;
                font = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
                netDrives31.NodeFont = font;
                newNode.Nodes.AddRange(new[] { netDrives11, netDrives41, netDrives21, netDrives31 });
                // isApplied routes the node to _virtualDrivesList1 when true and to
                // _virtualDrivesList2 when false, each under its own locker.
                if (isApplied)
                {
                    lock (_virtualDrivesList1Locker)
                    {
                        _virtualDrivesList1.Add(newNode);
                    }
                }
                else
                {
                    lock (_virtualDrivesList2Locker)
                    {
                        _virtualDrivesList2.Add(newNode);
                    }
                }
            }//foreach
        }

        /// <summary>
        /// Builds registry-value nodes the same way, but the fourth child shows run-once status
        /// instead of a drive letter; results go into _regValuesList1 or _regValuesList2.
        /// </summary>
        private void DoRegValuesLstInGroup(VUEMAssignedActionGroup actionGroupItem, KeyValuePair<VUEMItem, string> item, bool isApplied)
        {
            var regValuesList = _agentSettings.DataRepository.GetVuemRegValuesList().ToList();
            var agProperties = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name).Where(t => t.ActionType == (int)VuemValues.ActionType.RegValues).ToList();

            // First property per IdAction wins; its Properties value is not read later in this
            // method.
            var filterAgProperties = new List<VUEMAssignedActionGroupProperty>();
            foreach (var temp in agProperties)
            {
                if (!filterAgProperties.Any(t => t.IdAction == temp.IdAction))
                {
                    filterAgProperties.Add(temp);
                }
            }

            var addedActions = new List<VUEMUserAssignedRegValue>();
            foreach (var agProperty in filterAgProperties)
            {
                // First throws when the catalog has no registry value with this id, and the whole
                // call fails before any node is stored.
                var regValue = regValuesList.First(t => t.IdRegValue == agProperty.IdAction);
                // Copies the registry target (root, path, name, type, value) and RunOnce from the
                // catalog entry. State is forced to Enabled, and the filter rule and revision are
                // taken from the action group.
                var newAddedAction = new VUEMUserAssignedRegValue()
                {
                    IdSite = regValue.IdSite,
                    IdRegValue = regValue.IdRegValue,
                    ActionType = regValue.ActionType,
                    Description = regValue.Description,
                    Name = regValue.Name,
                    State = (int)VUEMActionState.Enabled,
                    RunOnce = regValue.RunOnce,
                    TargetPath = regValue.TargetPath,
                    TargetRoot = regValue.TargetRoot,
                    TargetName = regValue.TargetName,
                    TargetType = regValue.TargetType,
                    TargetValue = regValue.TargetValue,
                    Reserved01 = regValue.Reserved01,
                    IdFilterRule = actionGroupItem.IdFilterRule,
                    RevisionId = actionGroupItem.RevisionId
                };
                if (!addedActions.Any(t => t.IdRegValue == newAddedAction.IdRegValue))
                {
                    addedActions.Add(newAddedAction);
                }
            }
            addedActions.Sort(delegate(VUEMUserAssignedRegValue s1, VUEMUserAssignedRegValue s2)
            { return string.Compare(s1.Name, s2.Name, StringComparison.Ordinal); });
            foreach (var s in addedActions)
            {
                // Unlike the drive nodes, this parent also sets Name, which TreeNodeCollection
                // uses as the key for lookups by key.
                var newNode = new TreeNode
                {
                    Name = s.Name,
                    Text = s.Name,
                    Tag = s.IdRegValue,
                    ImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Reg_Key,
                    SelectedImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Reg_Key
                };
                var netDrives11 = new TreeNode();
                var netDrives21 = new TreeNode();
                var netDrives31 = new TreeNode();
                var netDrives41 = new TreeNode { Tag = actionGroupItem.IdActionGroup, Text = "From Action Group :" + actionGroupItem.ActionGroupName, ImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Icon, SelectedImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Icon };
                Font font;
                netDrives11.SelectedImageIndex = netDrives11.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
                netDrives11.Tag = item.Key.Name;
                netDrives11.Text = "From Item : " + item.Value;
                font = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
                netDrives11.NodeFont = font;

                netDrives21.ImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Command_Arrow;
                netDrives21.SelectedImageIndex = (int)UiResourceImagesManager.VUEMResourceImage.IMG_Command_Arrow;
                netDrives21.Tag = "ActionType" + s.ActionType;
                netDrives21.Text = "Action Type : " + s.ActionType;
                font = new Font("Microsoft Sans Serif", 8F, FontStyle.Italic);
                netDrives21.NodeFont = font;
                // The text reads "Run Once" in both cases; only the icon and the Tag differ.
                netDrives31.Text = @"Run Once";
                // The RunOnce integer is turned into a bool by MiscUtils.IntToBool, and that
                // result alone chooses the branch below.
                var runOnce = MiscUtils.IntToBool(s.RunOnce);
                if (runOnce)
                {
                    netDrives31.ImageIndex = (int)VUEMResourceImage.IMG_RunOnce;
                    netDrives31.SelectedImageIndex = (int)VUEMResourceImage.IMG_RunOnce;
                    // Tag is set to 1 only on the run-once branch; otherwise it stays null. Code
                    // reading this node can therefore test the Tag to tell the two cases apart.
                    netDrives31.Tag = 1;
                }
                else
                {
                    netDrives31.ImageIndex = (int)VUEMResourceImage.IMG_DontRunOnce;
                    netDrives31.SelectedImageIndex = (int)VUEMResourceImage.IMG_DontRunOnce;
                }
                // The run-once child has no italic font assigned, so it uses the tree's default
                // font like the action-group child.
                newNode.Nodes.AddRange(new[] { netDrives11, netDrives41, netDrives21, netDrives31 });
                // The applied flag selects _regValuesList1 or _regValuesList2, each add being made
                // under that list's own locker.
                if (isApplied)
                {
                    lock (_regValuesList1Locker)
                    {
                        _regValuesList1.Add(newNode);
                    }
                }
                else
                {
                    lock (_regValuesList2Locker)
                    {
                        _regValuesList2.Add(newNode);
                    }
                }
            }//foreach
        }
    }
}
