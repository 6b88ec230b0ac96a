/*
 * Builds the WinForms tree nodes that show a user's resolved network drives, printers and
 * applications, and the agent's UI, branding and assistance settings. Each item builder takes one
 * assigned item plus the source item and its label, hangs fixed-order detail nodes under a parent
 * node, asks _filterManager whether the item's filter rule holds, and appends the subtree to one
 * of two shared lists. List 1 receives it only when the agent processes that kind of item and the
 * rule holds; list 2 receives everything else. ProcessAgentSettingsTreeview runs the
 * settings-category builders in a fixed order. The personalization builder fills
 * _agentSqlSettingsCat7List and then _agentSqlSettingsCat8List.
 */
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Dravenor.Vuem.ResultantActionsViewer
{
    public partial class RsltMainFrm1
    {
        /// <summary>
        /// Builds one network drive subtree from netdrv and from item, whose Key is the source user
        /// or group and whose Value is the label shown for it. Nothing is returned: the subtree is
        /// added to _netDrivesList1 or _netDrivesList2, each under its own lock object.
        /// </summary>
        private void ProcessNetDriveNode(VUEMUserAssignedNetDrive netdrv, KeyValuePair<VUEMItem, string> item)
        {
            // The parent node's Tag holds the drive id and its Text holds the drive name. The
            // detail nodes below it carry the values shown for this drive.
            var networkDriveNode = new TreeNode
            {
                ImageIndex = 24,
                SelectedImageIndex = 24,
                Tag = netdrv.IdNetDrive,
                Text = netdrv.Name,
            };

            // Four child nodes are created up front and filled in turn: the source item, the
            // filter rule, the action type and the drive letter.
            var sourceItemNode = new TreeNode();
            var targetNetworkDriveNode = new TreeNode();
            var actionTypeNode = new TreeNode();
            var driveLetterNode = new TreeNode();

            bool isConditionTrue = true;
            Font nodeFont = null;
            // The chained assignment gives both image indexes the value GetUserGroupImageIndex
            // picks for the source item's Type. The Tag keeps the item's Name, while the visible
            // text uses item.Value, so the two can differ.
            sourceItemNode.ImageIndex = sourceItemNode.SelectedImageIndex = GetUserGroupImageIndex(item.Key.Type);
            sourceItemNode.Tag = item.Key.Name;
            sourceItemNode.Text = "From Item : " + item.Value;
            // Each detail node gets its own new 8-point italic font object, built with the same
            // settings every time.
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            sourceItemNode.NodeFont = nodeFont;

            // The rule state decides two things: the image on the filter node here, and which list
            // the whole subtree goes to at the end.
            isConditionTrue = _filterManager.GetFilterRuleState(netdrv.IdFilterRule);
            if (isConditionTrue)
            {
                targetNetworkDriveNode.ImageIndex = 211;
                targetNetworkDriveNode.SelectedImageIndex = 211;
            }
            else
            {
                targetNetworkDriveNode.ImageIndex = 236;
                targetNetworkDriveNode.SelectedImageIndex = 236;
            }
            // The Tag keeps the raw filter rule id. The text shows the rule's name, looked up in
            // the data repository.
            targetNetworkDriveNode.Tag = netdrv.IdFilterRule;
            // Requires a rule with this id in FiltersRulesList. With none, FirstOrDefault returns
            // null and reading Name throws NullReferenceException.
            targetNetworkDriveNode.Text = "With Filter : " + _agentSettings.DataRepository.FiltersRulesList
                .FirstOrDefault(param => param.IdFilterRule == netdrv.IdFilterRule).Name;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            targetNetworkDriveNode.NodeFont = nodeFont;

            actionTypeNode.ImageIndex = 211;
            actionTypeNode.SelectedImageIndex = 211;
            // The Tag joins a fixed prefix and the value; for example, an ActionType of 1 gives
            // the tag "ActionType1".
            actionTypeNode.Tag = "ActionType" + netdrv.ActionType;
            actionTypeNode.Text = "Action Type : " + netdrv.ActionType;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            actionTypeNode.NodeFont = nodeFont;

            // Both the Text and the Tag come from the drive letter.
            driveLetterNode.Text = "Drive Letter : " + netdrv.DriveLetter;
            driveLetterNode.ImageIndex = 211;
            driveLetterNode.SelectedImageIndex = 211;
            driveLetterNode.Tag = netdrv.DriveLetter;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            driveLetterNode.NodeFont = nodeFont;

            // AddRange keeps this array order, so the children always appear as source, filter,
            // action type, drive letter.
            networkDriveNode.Nodes.AddRange(new TreeNode[] { sourceItemNode, targetNetworkDriveNode, actionTypeNode, driveLetterNode });

            // Both conditions must hold for list 1. If ProcessVuemNetDrives is off, a drive whose
            // rule holds still lands in list 2.
            if (_agentSettings.AgentActions.ProcessVuemNetDrives && isConditionTrue)
            {
                lock (_netDrivesList1Locker) { _netDrivesList1.Add(networkDriveNode); }
                return;
            }
            else
            {
                lock (_netDrivesList2Locker) { _netDrivesList2.Add(networkDriveNode); }
                return;
            }
        }

        /// <summary>
        /// Builds one printer subtree in the same way as the network drive builder. The fourth
        /// child shows whether the printer is set as default, and the result goes to _printersList1
        /// or _printersList2 under their own locks.
        /// </summary>
        private void ProcessPrinterNode(VUEMUserAssignedPrinter prn, KeyValuePair<VUEMItem, string> item)
        {
            var printerNode = new TreeNode
            {
                ImageIndex = 59,
                SelectedImageIndex = 59,
                Tag = prn.IdPrinter,
                Text = prn.Name,
            };

            var sourceItemNode = new TreeNode();
            var targetPrinterNode = new TreeNode();
            var actionTypeNode = new TreeNode();
            var prnDefaultNode = new TreeNode();

            bool isConditionTrue = true;
            Font nodeFont = null;
            // The source node is built the same way as for drives: the image comes from the item's
            // Type, the Tag from Key.Name and the text from item.Value.
            sourceItemNode.ImageIndex = sourceItemNode.SelectedImageIndex = GetUserGroupImageIndex(item.Key.Type);
            sourceItemNode.Tag = item.Key.Name;
            sourceItemNode.Text = "From Item : " + item.Value;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            sourceItemNode.NodeFont = nodeFont;

            // The filter state here is also the second condition in the list choice at the end of
            // the method.
            isConditionTrue = _filterManager.GetFilterRuleState(prn.IdFilterRule);
            if (isConditionTrue)
            {
                targetPrinterNode.ImageIndex = 211;
                targetPrinterNode.SelectedImageIndex = 211;
            }
            else
            {
                targetPrinterNode.ImageIndex = 236;
                targetPrinterNode.SelectedImageIndex = 236;
            }
            targetPrinterNode.Tag = prn.IdFilterRule;
            // As with drives, a rule id missing from FiltersRulesList makes FirstOrDefault return
            // null, and the Name access then throws.
            targetPrinterNode.Text = "With Filter : " + _agentSettings.DataRepository.FiltersRulesList
                                                            .FirstOrDefault(param => param.IdFilterRule == prn.IdFilterRule).Name;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            targetPrinterNode.NodeFont = nodeFont;

            actionTypeNode.ImageIndex = 211;
            actionTypeNode.SelectedImageIndex = 211;
            actionTypeNode.Tag = "ActionType" + prn.ActionType;
            actionTypeNode.Text = "Action Type : " + prn.ActionType;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            actionTypeNode.NodeFont = nodeFont;

            // Unlike the other detail nodes, this one gets no NodeFont, so it is drawn in the
            // tree's own font.
            prnDefaultNode.Text = "Set as default printer";
            // isDefault is tested with two separate ifs. 0 gives image 215 and Tag 0, and 1 gives
            // image 244 and Tag 1. Any other value leaves the Tag null and the image indexes at
            // their defaults.
            if (prn.isDefault == 0)
            {
                prnDefaultNode.ImageIndex = 215;
                prnDefaultNode.SelectedImageIndex = 215;
                prnDefaultNode.Tag = 0;
            }
            if (prn.isDefault == 1)
            {
                prnDefaultNode.ImageIndex = 244;
                prnDefaultNode.SelectedImageIndex = 244;
                prnDefaultNode.Tag = 1;
            }

            // The child order is fixed: source, filter, action type, default-printer flag.
            printerNode.Nodes.AddRange(new TreeNode[] { sourceItemNode, targetPrinterNode, actionTypeNode, prnDefaultNode });
            // The printer goes to list 1 only when ProcessVuemPrinters is on and the filter rule
            // holds. In every other case it goes to list 2.
            if (_agentSettings.AgentActions.ProcessVuemPrinters && isConditionTrue)
            {
                lock (_printersList1Locker)
                {
                    _printersList1.Add(printerNode);
                }
                return;
            }
            else
            {
                lock (_printersList2Locker) { _printersList2.Add(printerNode); }
                return;
            }
        }

        /// <summary>
        /// Builds one application subtree with ten children: source, filter, app type, action type
        /// and six 0/1 shortcut or startup flags. The result goes to _appsList1 or _appsList2 under
        /// their respective locks.
        /// </summary>
        private void ProcessApplicationNode(VUEMUserAssignedApplication app, KeyValuePair<VUEMItem, string> item)
        {
            // The parent image depends on State: a State of 2 gives image 250, and any other
            // State, such as 0 or 1, gives 248.
            var applicationNode = new TreeNode
            {
                ImageIndex = app.State == 2 ? 250 : 248,
                SelectedImageIndex = app.State == 2 ? 250 : 248,
                Tag = app.IdApplication,
                Text = app.Name,
            };

            // Every child node is created before any is filled in, and all ten are attached in one
            // AddRange call near the end.
            var sourceItemNode = new TreeNode();
            var targetApplicationNode = new TreeNode();
            var appTypeNode = new TreeNode();
            var actionTypeNode = new TreeNode();
            var desktopShortCutNode = new TreeNode();
            var quickLaunchShortCutNode = new TreeNode();
            var startMenuShortCutNode = new TreeNode();
            var pinToTaskBarNode = new TreeNode();
            var pinToStartMenuNode = new TreeNode();
            var autoStartNode = new TreeNode();
            bool isConditionTrue = true;
            Font nodeFont = null;
            // The source node is set up just as in the drive and printer builders, with its Tag
            // taken from Key.Name and its text from item.Value.
            sourceItemNode.ImageIndex = sourceItemNode.SelectedImageIndex = GetUserGroupImageIndex(item.Key.Type);
            sourceItemNode.Tag = item.Key.Name;
            sourceItemNode.Text = "From Item : " + item.Value;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            sourceItemNode.NodeFont = nodeFont;

            // This result sets the filter node's image, 211 when the rule holds and 236 when it
            // does not, and it also feeds the list choice at the end.
            isConditionTrue = _filterManager.GetFilterRuleState(app.IdFilterRule);
            if (isConditionTrue)
            {
                targetApplicationNode.ImageIndex = 211;
                targetApplicationNode.SelectedImageIndex = 211;
            }
            else
            {
                targetApplicationNode.ImageIndex = 236;
                targetApplicationNode.SelectedImageIndex = 236;
            }
            targetApplicationNode.Tag = app.IdFilterRule;
            // A filter id with no matching entry in FiltersRulesList makes FirstOrDefault return
            // null, and the Name access then throws.
            targetApplicationNode.Text = "With Filter : " + _agentSettings.DataRepository.FiltersRulesList
                                                            .FirstOrDefault(param => param.IdFilterRule == app.IdFilterRule).Name;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            targetApplicationNode.NodeFont = nodeFont;

            appTypeNode.ImageIndex = 211;
            appTypeNode.SelectedImageIndex = 211;
            // The Tag is prefixed in the same way as the action type one; for example, an AppType
            // of 3 gives "AppType3".
            appTypeNode.Tag = "AppType" + app.AppType;
            appTypeNode.Text = "App Type : " + app.AppType;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            appTypeNode.NodeFont = nodeFont;

            actionTypeNode.ImageIndex = 211;
            actionTypeNode.SelectedImageIndex = 211;
            actionTypeNode.Tag = "ActionType" + app.ActionType;
            actionTypeNode.Text = "Action Type : " + app.ActionType;
            nodeFont = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
            actionTypeNode.NodeFont = nodeFont;

            // Each of the six flag nodes below uses the same mapping: 0 gives image 215 and Tag 0,
            // and 1 gives image 244 and Tag 1. Any other value leaves the Tag null and the default
            // images. None of these six nodes gets a NodeFont.
            desktopShortCutNode.Text = "Create Desktop";
            if (app.isDesktop == 0)
            {
                desktopShortCutNode.ImageIndex = 215;
                desktopShortCutNode.SelectedImageIndex = 215;
                desktopShortCutNode.Tag = 0;
            }
            if (app.isDesktop == 1)
            {
                desktopShortCutNode.ImageIndex = 244;
                desktopShortCutNode.SelectedImageIndex = 244;
                desktopShortCutNode.Tag = 1;
            }

            quickLaunchShortCutNode.Text = "Create Quick Launch";
            if (app.isQuickLaunch == 0)
            {
                quickLaunchShortCutNode.ImageIndex = 215;
                quickLaunchShortCutNode.SelectedImageIndex = 215;
                quickLaunchShortCutNode.Tag = 0;
            }
            if (app.isQuickLaunch == 1)
            {
                quickLaunchShortCutNode.ImageIndex = 244;
                quickLaunchShortCutNode.SelectedImageIndex = 244;
                quickLaunchShortCutNode.Tag = 1;
            }

            startMenuShortCutNode.Text = "Create Start Menu";
            if (app.isStartMenu == 0)
            {
                startMenuShortCutNode.ImageIndex = 215;
                startMenuShortCutNode.SelectedImageIndex = 215;
                startMenuShortCutNode.Tag = 0;
            }
            if (app.isStartMenu == 1)
            {
                startMenuShortCutNode.ImageIndex = 244;
                startMenuShortCutNode.SelectedImageIndex = 244;
                startMenuShortCutNode.Tag = 1;
            }

            pinToTaskBarNode.Text = "Pin To TaskBar";
            if (app.isPinToTaskBar == 0)
            {
                pinToTaskBarNode.ImageIndex = 215;
                pinToTaskBarNode.SelectedImageIndex = 215;
                pinToTaskBarNode.Tag = 0;
            }
            if (app.isPinToTaskBar == 1)
            {
                pinToTaskBarNode.ImageIndex = 244;
                pinToTaskBarNode.SelectedImageIndex = 244;
                pinToTaskBarNode.Tag = 1;
            }

            pinToStartMenuNode.Text = "Pin To Start Menu";
            if (app.isPinToStartMenu == 0)
            {
                pinToStartMenuNode.ImageIndex = 215;
                pinToStartMenuNode.SelectedImageIndex = 215;
                pinToStartMenuNode.Tag = 0;
            }
            if (app.isPinToStartMenu == 1)
            {
                pinToStartMenuNode.ImageIndex = 244;
                pinToStartMenuNode.SelectedImageIndex = 244;
                pinToStartMenuNode.Tag = 1;
            }

            autoStartNode.Text = "Auto Start";
            if (app.isAutoStart == 0)
            {
                autoStartNode.ImageIndex = 215;
                autoStartNode.SelectedImageIndex = 215;
                autoStartNode.Tag = 0;
            }
            if (app.isAutoStart == 1)
            {
                autoStartNode.ImageIndex = 244;
                autoStartNode.SelectedImageIndex = 244;
                autoStartNode.Tag = 1;
            }

            // The order of this array is the order shown under the application. The four labeled
            // detail nodes come first, followed by the six flags.
            applicationNode.Nodes.AddRange(new TreeNode[] { sourceItemNode, targetApplicationNode, appTypeNode, actionTypeNode, desktopShortCutNode,
                                            quickLaunchShortCutNode,startMenuShortCutNode,pinToTaskBarNode,pinToStartMenuNode, autoStartNode});
            // Both ProcessVuemApps and the filter rule must be true for list 1. Otherwise the
            // application is put into list 2.
            if (_agentSettings.AgentActions.ProcessVuemApps && isConditionTrue)
            {
                lock (_appsList1Locker) { _appsList1.Add(applicationNode); }
                return;
            }
            else
            {
                lock (_appsList2Locker) { _appsList2.Add(applicationNode);}
                return;
            }
        }

        /// <summary>
        /// Runs the settings-category builders one after another in this fixed sequence. This keeps
        /// the order in which the category lists are filled the same on every run.
        /// </summary>
        private void ProcessAgentSettingsTreeview()
        {
            ProcessAgentSettingsMainConfigurationTreeNode();
            ProcessAgentSettingsCleanupActionsTreeNode();
            ProcessAgentSettingsAgentOptionsTreeNode();
            ProcessAgentSettingsAdvancedOptionsTreeNode();
            ProcessAgentSettingsReconnectionActionsTreeNode();
            ProcessAgentSettingsAdvancedProcessingTreeNode();
            ProcessAgentSettingsUiAgentPersonalizationTreeNode();
            ProcessPowerSettingsTreeNode();
        }


        /// <summary>
        /// Builds the nodes for the UI agent's branding and options and adds them to
        /// _agentSqlSettingsCat7List, then builds the assistance nodes and adds them to
        /// _agentSqlSettingsCat8List. Each setting is one node: image 244 when it is set or true,
        /// and 215 otherwise. Set string values get a label child and a value grandchild.
        /// </summary>
        private void ProcessAgentSettingsUiAgentPersonalizationTreeNode()
        {
            // configNode is reused for each setting in turn. configTreeNodes collects the nodes
            // for one category before they are copied into its list.
            TreeNode configNode;
            var configTreeNodes = new List<TreeNode>();
            #region Custom Background
            configNode = new TreeNode
            {
                Tag = "UIAgentSplashScreenBackGround",
                Text = "Custom Background Image Path",
            };

            // A null or empty path counts as not set, so the node gets image 215 and no children.
            if (!string.IsNullOrEmpty(_agentSettings.Branding.UiAgentSplashScreenBackGround))
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;

                // The label child and the value grandchild both keep the path as their Tag; only
                // the grandchild shows the path as its text.
                var imagePathNode = new TreeNode()
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = _agentSettings.Branding.UiAgentSplashScreenBackGround,
                    Text = "Image Path"
                };

                var imagePathValueNode = new TreeNode()
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = _agentSettings.Branding.UiAgentSplashScreenBackGround,
                    Text = _agentSettings.Branding.UiAgentSplashScreenBackGround
                };

                imagePathNode.Nodes.Add(imagePathValueNode);

                configNode.Nodes.Add(imagePathNode);
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region Custom Loading Circle Color
            configNode = new TreeNode
            {
                Tag = "UIAgentLoadingCircleColor",
                Text = "Custom Loading Circle Color",
            };

            // The color string is shown exactly as stored and is not parsed. An empty string is
            // treated like null and reported as not set.
            if (!string.IsNullOrEmpty(_agentSettings.Branding.UiAgentLoadingCircleColor))
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;

                var colorValueNode = new TreeNode()
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = _agentSettings.Branding.UiAgentLoadingCircleColor,
                    Text = "Color"
                };

                TreeNode statusColorValueNode = new TreeNode()
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = _agentSettings.Branding.UiAgentLoadingCircleColor,
                    Text = _agentSettings.Branding.UiAgentLoadingCircleColor
                };

                colorValueNode.Nodes.Add(statusColorValueNode);
                configNode.Nodes.Add(colorValueNode);
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region Custom Label Color
            configNode = new TreeNode
            {
                Tag = "UIAgentLbl1TextColor",
                Text = "Custom Label Color",
            };

            // This uses the same two-level shape as the loading circle color: a "Color" label with
            // the raw value beneath it.
            if (!string.IsNullOrEmpty(_agentSettings.Branding.UiAgentLbl1TextColor))
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;

                var colorValueNode = new TreeNode()
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = _agentSettings.Branding.UiAgentLbl1TextColor,
                    Text = "Color"
                };

                TreeNode statusColorValueNode = new TreeNode()
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = _agentSettings.Branding.UiAgentLbl1TextColor,
                    Text = _agentSettings.Branding.UiAgentLbl1TextColor
                };

                colorValueNode.Nodes.Add(statusColorValueNode);
                configNode.Nodes.Add(colorValueNode);
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region Uii Agent Skin Name
            configNode = new TreeNode
            {
                Tag = "UIAgentSkinName",
                Text = "UI Agent Skin Name",
            };

            // The skin counts as customized whenever its name is not exactly "Seven". This
            // includes null, which then appears as a child whose Tag and Text are null.
            if (_agentSettings.Branding.UiAgentSkinName != "Seven")
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;

                var skinNameNode = new TreeNode()
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = _agentSettings.Branding.UiAgentSkinName,
                    Text = "Name"
                };

                TreeNode skinNameValueNode = new TreeNode()
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = _agentSettings.Branding.UiAgentSkinName,
                    Text = _agentSettings.Branding.UiAgentSkinName
                };

                skinNameNode.Nodes.Add(skinNameValueNode);
                configNode.Nodes.Add(skinNameNode);
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region Hide Agent SplashScreen
            configNode = new TreeNode
            {
                Tag = "HideUIAgentSplashScreen",
                Text = "Hide Agent SplashScreen",
            };

            // Plain boolean settings like this one get no children; only the image shows the
            // state.
            if (_agentSettings.Branding.HideUiAgentSplashScreen)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region Hide Agent SplashScreen on Reconnect
            configNode = new TreeNode
            {
                Tag = "HideUIAgentSplashScreenOnReconnect",
                Text = "Hide Agent SplashScreen on Reconnection",
            };

            if (_agentSettings.Branding.HideUiAgentSplashScreenOnReconnect)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region UI Agent Icon In Published Applications
            configNode = new TreeNode
            {
                Tag = "HideUIAgentIconInPublishedApplications",
                Text = "Hide Agent Icon In Published Applications",
            };

            // This value is read from PublishedResourcesBehavior and not from Branding, but it is
            // added to the same category list.
            if (_agentSettings.PublishedResourcesBehavior.HideUiAgentIconInPublishedApplications)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region UI Agent SplashScreen In Published Applications
            configNode = new TreeNode
            {
                Tag = "HideUIAgentSplashScreenInPublishedApplications",
                Text = "Hide Agent SplashScreen In Published Applications",
            };

            if (_agentSettings.PublishedResourcesBehavior.HideUiAgentSplashScreenInPublishedApplications)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region Agent Exit For Admins Only
            configNode = new TreeNode
            {
                Tag = "AgentExitForAdminsOnly",
                Text = "Agent Exit For Admins Only",
            };

            // The "Prevent Agent Exit For Admins" child is added only when exit is limited to
            // admins. The same flag also appears later as its own top-level node, whatever this
            // setting is.
            if (_agentSettings.UiAgentOptions.AgentExitForAdminsOnly)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;

                TreeNode statusValueNode = new TreeNode()
                {
                    Tag = "AgentPreventExitForAdmins",
                    Text = "Prevent Agent Exit For Admins"
                };

                // The child's image follows AgentPreventExitForAdmins, using the same 244/215
                // mapping as the top-level nodes.
                if (_agentSettings.UiAgentOptions.AgentPreventExitForAdmins)
                {
                    statusValueNode.ImageIndex = 244;
                    statusValueNode.SelectedImageIndex = 244;
                }
                else
                {
                    statusValueNode.ImageIndex = 215;
                    statusValueNode.SelectedImageIndex = 215;
                }

                configNode.Nodes.Add(statusValueNode);
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region AgentAllowUsersToManagePrinters
            // Boolean settings from UiAgentOptions are read one node each, in the order they are
            // listed here.
            configNode = new TreeNode
            {
                Tag = "AgentAllowUsersToManagePrinters",
                Text = "Agent Allow Users To Manage Printers"
            };

            if (_agentSettings.UiAgentOptions.AgentAllowUsersToManagePrinters)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region AgentAllowUsersToManageApplications
            configNode = new TreeNode
            {
                Tag = "AgentAllowUsersToManageApplications",
                Text = "Agent Allow Users To Manage Applications",
            };

            if (_agentSettings.UiAgentOptions.AgentAllowUsersToManageApplications)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region AgentEnableApplicationsShortcuts
            configNode = new TreeNode
            {
                Tag = "AgentEnableApplicationsShortcuts",
                Text = "Enable Applications Shortcuts",
            };

            if (_agentSettings.UiAgentOptions.AgentEnableApplicationsShortcuts)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region Prevent Admins to Close Agent
            // This node repeats AgentPreventExitForAdmins with the same Tag as the child node
            // above, so both nodes always show the same state.
            configNode = new TreeNode
            {
                Tag = "AgentPreventExitForAdmins",
                Text = "Prevent Admins to Close Agent",
            };

            if (_agentSettings.UiAgentOptions.AgentPreventExitForAdmins)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region DisableAdministrativeRefreshFeedback
            configNode = new TreeNode
            {
                Tag = "DisableAdministrativeRefreshFeedback",
                Text = "Disable Administrative Refresh Feedback"
            };

            if (_agentSettings.UiAgentOptions.DisableAdministrativeRefreshFeedback)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            // Copies the branding and option nodes, in the order built, into the category 7 list.
            _agentSqlSettingsCat7List.AddRange(configTreeNodes);

            #region Assistance Option
            // A new list is started so the assistance nodes do not mix with the ones already
            // copied into category 7. Category 8 receives only the three nodes built below.
            configTreeNodes = new List<TreeNode>();
            #region Custom Help Link
            configNode = new TreeNode
            {
                Tag = "UIAgentHelpLink",
                Text = "Custom Help Link",
            };

            // An empty or null help link is reported as not set and gets no child nodes.
            if (!string.IsNullOrEmpty(_agentSettings.Helpdesk.UiAgentHelpLink))
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;

                var helpLinkNode = new TreeNode()
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = _agentSettings.Helpdesk.UiAgentHelpLink,
                    Text = "Link"
                };

                var helpLinkValueNode = new TreeNode()
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = _agentSettings.Helpdesk.UiAgentHelpLink,
                    Text = _agentSettings.Helpdesk.UiAgentHelpLink
                };

                helpLinkNode.Nodes.Add(helpLinkValueNode);

                configNode.Nodes.Add(helpLinkNode);
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region Custom Link Action
            configNode = new TreeNode
            {
                Tag = "UIAgentCustomLink",
                Text = "Custom Link Action",
            };

            // The custom link node uses the same shape as the help link, with a "Link" label and
            // the raw value beneath it.
            if (!string.IsNullOrEmpty(_agentSettings.Helpdesk.UiAgentCustomLink))
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;

                var actionLinkNode = new TreeNode()
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = _agentSettings.Helpdesk.UiAgentCustomLink,
                    Text = "Link"
                };

                var actionLinkValueNode = new TreeNode()
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = _agentSettings.Helpdesk.UiAgentCustomLink,
                    Text = _agentSettings.Helpdesk.UiAgentCustomLink
                };

                actionLinkNode.Nodes.Add(actionLinkValueNode);

                configNode.Nodes.Add(actionLinkNode);
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion

            #region Screen Capture
            configNode = new TreeNode
            {
                Tag = "AgentAllowScreenCapture",
                Text = "Enable Screen Capture",
            };

            // The send-to-support child is built only when screen capture is allowed; when capture
            // is off, the node has no children.
            if (_agentSettings.ScreenCapture.AgentAllowScreenCapture)
            {
                configNode.ImageIndex = 244;
                configNode.SelectedImageIndex = 244;

                TreeNode scEmailSupport = new TreeNode()
                {
                    Tag = "AgentScreenCaptureEnableSendSupportEmail",
                    Text = "Enable Send to Support Option"
                };
                // The child's image shows the support email setting with the usual 244/215
                // mapping.
                if (_agentSettings.ScreenCapture.AgentScreenCaptureEnableSendSupportEmail)
                {
                    scEmailSupport.ImageIndex = 244;
                    scEmailSupport.SelectedImageIndex = 244;
                }
                else
                {
                    scEmailSupport.ImageIndex = 215;
                    scEmailSupport.SelectedImageIndex = 215;
                }

                configNode.Nodes.Add(scEmailSupport);
            }
            else
            {
                configNode.ImageIndex = 215;
                configNode.SelectedImageIndex = 215;
            }
            configTreeNodes.Add(configNode);
            #endregion 

            // Copies the three assistance nodes, in this order, into the category 8 list: help
            // link, custom link action and screen capture.
            _agentSqlSettingsCat8List.AddRange(configTreeNodes);

            #endregion
        }
    }
}
