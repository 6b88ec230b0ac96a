/*
 * Builds the WinForms tree nodes that show a user's USV settings and directory group memberships
 * on the resultant-actions form, reading the values from _agentSettings. Three builder methods
 * turn named entries of DataRepository.UsvConfigurationSettings into checkbox-style nodes. Each
 * top node carries the setting name as Tag and, when its flag is on, a settings child and a
 * configuration grandchild that shows the stored value. Each builder appends to its own category
 * list (_agentUsvSettingsCat1List, Cat2 or Cat3), and a fourth method only repaints two existing
 * global nodes. Group display needs a fixed call order: StartUserGroupsRetrievalASync starts the
 * repository call, WaitForUserGroupsRetrievalASync collects it into UserGroups, and
 * ProcessUserGroupsTreeview then resolves names and fills _userNode3.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using Dravenor.Agents.Configuration;
using Dravenor.Ui.Elements;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Ui;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Logging;
using TreeView = System.Windows.Forms.TreeView;
using TreeViewCancelEventArgs = System.Windows.Forms.TreeViewCancelEventArgs;
using TreeViewDrawMode = System.Windows.Forms.TreeViewDrawMode;
using TreeViewEx = Dravenor.Ui.Elements.TreeViewEx;
using TreeViewHitTestLocations = System.Windows.Forms.TreeViewHitTestLocations;
using TreeViewHitTestInfo = System.Windows.Forms.TreeViewHitTestInfo;
using TreeNode = System.Windows.Forms.TreeNode;
using TreeNodeCollection = System.Windows.Forms.TreeNodeCollection;
using Control = System.Windows.Forms.Control;
using Keys = System.Windows.Forms.Keys;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using MouseButtons = System.Windows.Forms.MouseButtons;

#endregion

namespace Dravenor.Vuem.ResultantActionsViewer
{
    // ReSharper disable InconsistentNaming, RedundantUnsafeContext, UseStringInterpolation, AssignNullToNotNullAttribute, DelegateSubtraction
    public partial class RsltMainFrm1 : RibbonForm
    {
        #region UsvSettings

        /// <summary>
        /// Builds the Folder Redirection category. For each folder, the stored flag string is
        /// parsed with int.Parse and passed to MiscUtils.IntToBool, and the result picks the
        /// checked or unchecked image. A checked folder gets a Settings child tagged with the path
        /// setting's name and, under it, a Configuration grandchild whose Tag and Text are both the
        /// stored path. An unchecked folder gets no children, so its path is not shown. A flag that
        /// is not an integer makes int.Parse throw a FormatException, and then no node from this
        /// call reaches the category list.
        /// </summary>
        private void ProcessUsvSettingsFoldersRedirectionTreeNodes()
        {
            var nodeRow = new TreeNode();
            // Nodes are collected locally and appended in one AddRange at the end. Their order
            // here is the order in which the folders appear in the category list.
            var nodes = new List<TreeNode>();
            #region Settings Category: Folder Redirection

            // The top node is only a checkbox and never gets children. Its value does not stop the
            // folder nodes below from being built: each folder is read and shown on its own.
            nodeRow = new TreeNode
            {
                Tag = "processFoldersRedirectionConfiguration",
                Text = "Process Folders Redirection Configuration"
            };
            // This first flag is read straight from UsvConfigurationSettings rather than through
            // GetUsvSettingFromRepository. FirstOrDefault yields null when no entry has this Name,
            // and reading Value on that null throws a NullReferenceException.
            if (MiscUtils.IntToBool(int.Parse(_agentSettings.DataRepository.UsvConfigurationSettings
                .FirstOrDefault(p => p.Name == "processFoldersRedirectionConfiguration").Value)))
            {
                // Both ImageIndex and SelectedImageIndex are set, so the checkbox picture stays
                // the same when the node is selected instead of switching to the tree's selected
                // image.
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // Desktop follows the plain pattern: under a checked flag there is one path setting
            // child holding one value grandchild.
            nodeRow = new TreeNode { Tag = "processDesktopRedirection", Text = "Redirect Desktop" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processDesktopRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                // The detail node's Tag holds the setting name, while its grandchild's Tag holds
                // the value itself. Code reading Tag must therefore know a node's depth to tell a
                // name from a path.
                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "DesktopRedirectedPath",
                    Text = "Desktop Redirected Path",
                };
                // GetUsvSettingFromRepository is called twice with the same name, once for Tag and
                // once for Text, so both carry the same stored string.
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("DesktopRedirectedPath").Value,
                    Text = GetUsvSettingFromRepository("DesktopRedirectedPath").Value,
                };

                // The grandchild is attached to the detail node before the detail node is attached
                // to the folder node. This gives three levels: folder flag, path setting, path
                // value.
                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            // The node is added whether checked or not, so each folder always appears in the list;
            // only its children depend on the flag.
            nodes.Add(nodeRow);

            // Start menu uses the same three-level pattern as Desktop, with
            // StartMenuRedirectedPath as its value.
            nodeRow = new TreeNode { Tag = "processStartMenuRedirection", Text = "Redirect StartMenu" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processStartMenuRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "StartMenuRedirectedPath",
                    Text = "StartMenu Redirected Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("StartMenuRedirectedPath").Value,
                    Text = GetUsvSettingFromRepository("StartMenuRedirectedPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // PersonalRedirectedPath, shown here for Documents, is reused below as the base for
            // Pictures, Music and Video when they follow Documents. It is read there even when
            // Documents redirection itself is unchecked.
            nodeRow = new TreeNode { Tag = "processPersonalRedirection", Text = "Redirect Documents" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processPersonalRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "PersonalRedirectedPath",
                    Text = "Documents Redirected Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("PersonalRedirectedPath").Value,
                    Text = GetUsvSettingFromRepository("PersonalRedirectedPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // Pictures, Music and Video add a second child ahead of the path: a checkbox for
            // whether the folder follows Documents. Their checked branch therefore has two
            // children, with the follows checkbox first and the path setting second.
            nodeRow = new TreeNode { Tag = "processPicturesRedirection", Text = "Redirect Pictures" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processPicturesRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                // folowsDocuments records the follows flag, so the path grandchild below can
                // choose its source without parsing the setting again.
                var folowsDocuments = false;
                // This child gets no image in its initializer. Its checked or unchecked image is
                // set in the branch below, which makes it a nested checkbox rather than a settings
                // label.
                var detailRow = new TreeNode
                {
                    Tag = "MyPicturesFollowsDocuments",
                    Text = "Pictures Follow Documents",
                };
                // The follows flag is read only when the Pictures flag itself is on. With Pictures
                // off, neither the follows flag nor any path is parsed, so a non-integer value
                // there raises nothing.
                if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("MyPicturesFollowsDocuments").Value)))
                {
                    folowsDocuments = true;
                    detailRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                    detailRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                }
                else
                {
                    detailRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                    detailRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                }

                var detailRow2 = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "PicturesRedirectedPath",
                    Text = "Pictures Redirected Path",
                };
                // When the folder follows Documents, the shown path is PersonalRedirectedPath with
                // a fixed subfolder appended, and PicturesRedirectedPath is not read. For example,
                // a PersonalRedirectedPath of D:\Docs makes the grandchild show D:\Docs\Pictures.
                // Otherwise PicturesRedirectedPath is shown as stored.
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = folowsDocuments ? $"{GetUsvSettingFromRepository("PersonalRedirectedPath").Value}\\Pictures" : GetUsvSettingFromRepository("PicturesRedirectedPath").Value,
                    Text = folowsDocuments ? $"{GetUsvSettingFromRepository("PersonalRedirectedPath").Value}\\Pictures" : GetUsvSettingFromRepository("PicturesRedirectedPath").Value,
                };

                detailRow2.Nodes.Add(tableRow);
                // The follows checkbox is added before the path setting, so it is the folder's
                // first child and the path is the second.
                nodeRow.Nodes.Add(detailRow);
                nodeRow.Nodes.Add(detailRow2);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // Music mirrors Pictures: the follows flag is MyMusicFollowsDocuments and the derived
            // subfolder is Music.
            nodeRow = new TreeNode { Tag = "processMusicRedirection", Text = "Redirect Music" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processMusicRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var folowsDocuments = false;
                var detailRow = new TreeNode
                {
                    Tag = "MyMusicFollowsDocuments",
                    Text = "Music Follow Documents",
                };
                if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("MyMusicFollowsDocuments").Value)))
                {
                    folowsDocuments = true;
                    detailRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                    detailRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                }
                else
                {
                    detailRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                    detailRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                }

                var detailRow2 = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "MusicRedirectedPath",
                    Text = "Music Redirected Path",
                };
                // With the follows flag on, D:\Docs becomes D:\Docs\Music, and the stored
                // MusicRedirectedPath is not used for display.
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = folowsDocuments ? $"{GetUsvSettingFromRepository("PersonalRedirectedPath").Value}\\Music" : GetUsvSettingFromRepository("MusicRedirectedPath").Value,
                    Text = folowsDocuments ? $"{GetUsvSettingFromRepository("PersonalRedirectedPath").Value}\\Music" : GetUsvSettingFromRepository("MusicRedirectedPath").Value,
                };

                detailRow2.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
                nodeRow.Nodes.Add(detailRow2);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // Video mirrors Pictures. The derived subfolder name is Videos, while the labels and
            // setting names use Video.
            nodeRow = new TreeNode { Tag = "processVideoRedirection", Text = "Redirect Video" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processVideoRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var folowsDocuments = false;
                var detailRow = new TreeNode
                {
                    Tag = "MyVideoFollowsDocuments",
                    Text = "Videos Follow Documents",
                };
                if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("MyVideoFollowsDocuments").Value)))
                {
                    folowsDocuments = true;
                    detailRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                    detailRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                }
                else
                {
                    detailRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                    detailRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                }

                var detailRow2 = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "VideoRedirectedPath",
                    Text = "Video Redirected Path",
                };
                // With the follows flag on, D:\Docs becomes D:\Docs\Videos; otherwise
                // VideoRedirectedPath is shown.
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = folowsDocuments ? $"{GetUsvSettingFromRepository("PersonalRedirectedPath").Value}\\Videos" : GetUsvSettingFromRepository("VideoRedirectedPath").Value,
                    Text = folowsDocuments ? $"{GetUsvSettingFromRepository("PersonalRedirectedPath").Value}\\Videos" : GetUsvSettingFromRepository("VideoRedirectedPath").Value,
                };

                detailRow2.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
                nodeRow.Nodes.Add(detailRow2);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // Favorites, AppData, Contacts, Downloads, Links and Searches below all use the
            // single-path pattern of Desktop. Each reads its own setting whose name ends in
            // RedirectedPath.
            nodeRow = new TreeNode { Tag = "processFavoritesRedirection", Text = "Redirect Favorites" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processFavoritesRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "FavoritesRedirectedPath",
                    Text = "Favorites Redirected Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("FavoritesRedirectedPath").Value,
                    Text = GetUsvSettingFromRepository("FavoritesRedirectedPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            nodeRow = new TreeNode { Tag = "processAppDataRedirection", Text = "Redirect AppData" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processAppDataRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "AppDataRedirectedPath",
                    Text = "AppData Redirected Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("AppDataRedirectedPath").Value,
                    Text = GetUsvSettingFromRepository("AppDataRedirectedPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            nodeRow = new TreeNode { Tag = "processContactsRedirection", Text = "Redirect Contacts" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processContactsRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "ContactsRedirectedPath",
                    Text = "Contacts Redirected Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("ContactsRedirectedPath").Value,
                    Text = GetUsvSettingFromRepository("ContactsRedirectedPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            nodeRow = new TreeNode { Tag = "processDownloadsRedirection", Text = "Redirect Downloads" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processDownloadsRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "DownloadsRedirectedPath",
                    Text = "Downloads Redirected Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("DownloadsRedirectedPath").Value,
                    Text = GetUsvSettingFromRepository("DownloadsRedirectedPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            nodeRow = new TreeNode { Tag = "processLinksRedirection", Text = "Redirect Links" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processLinksRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "LinksRedirectedPath",
                    Text = "Links Redirected Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("LinksRedirectedPath").Value,
                    Text = GetUsvSettingFromRepository("LinksRedirectedPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            nodeRow = new TreeNode { Tag = "processSearchesRedirection", Text = "Redirect Searches" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("processSearchesRedirection").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "SearchesRedirectedPath",
                    Text = "Searches Redirected Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("SearchesRedirectedPath").Value,
                    Text = GetUsvSettingFromRepository("SearchesRedirectedPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // DeleteLocalRedirectedFolders is a plain checkbox with no children in either state,
            // and it is the last node of this category.
            nodeRow = new TreeNode { Tag = "DeleteLocalRedirectedFolders", Text = "Delete Local Redirected Folders" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("DeleteLocalRedirectedFolders").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            #endregion

            // AddRange appends to the Cat3 list rather than replacing it. Calling this method
            // twice without clearing the list leaves two copies of each folder node.
            _agentUsvSettingsCat3List.AddRange(nodes);
        }

        /// <summary>
        /// Builds the advanced Roaming Profiles category for _agentUsvSettingsCat2List. Only the
        /// folder-exclusions flag can carry children: when it is on, a Settings child and a
        /// Configuration grandchild show the stored RoamingProfilesFoldersExclusions value. The
        /// remaining five entries are plain checkboxes whose image is chosen by the parsed flag,
        /// and they have no children in either state.
        /// </summary>
        private void ProcessUsvSettingsRoamingProfilesAdvConfigTreeNodes()
        {
            var nodeRow = new TreeNode();
            var nodes = new List<TreeNode>();
            #region Settings Category: Roaming Profiles

            nodeRow = new TreeNode { Tag = "SetRoamingProfilesFoldersExclusions", Text = "Set Roaming Profiles Folders Exclusions" };
            // This flag is read directly through FirstOrDefault, so a missing entry gives null and
            // the Value access throws a NullReferenceException before any node is added to the
            // list.
            if (MiscUtils.IntToBool(int.Parse(_agentSettings.DataRepository.UsvConfigurationSettings
                .FirstOrDefault(p => p.Name == "SetRoamingProfilesFoldersExclusions").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "RoamingProfilesFoldersExclusions",
                    Text = "Roaming Profiles Folders Exclusions",
                };
                // The exclusions value is shown unsplit as a single node. It is looked up twice,
                // once for Tag and once for Text.
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,

                    Tag = _agentSettings.DataRepository.UsvConfigurationSettings
                        .FirstOrDefault(p => p.Name == "RoamingProfilesFoldersExclusions").Value,

                    Text = _agentSettings.DataRepository.UsvConfigurationSettings
                        .FirstOrDefault(p => p.Name == "RoamingProfilesFoldersExclusions").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // From here on, each node is a plain checkbox. The label text is fixed, and the Tag is
            // the setting name used for the lookup.
            nodeRow = new TreeNode { Tag = "DeleteRoamingCachedProfiles", Text = "Delete cached copies of roaming profiles" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("DeleteRoamingCachedProfiles").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            nodeRow = new TreeNode { Tag = "AddAdminGroupToRUP", Text = "Add the Administrators security group to roaming user profiles" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("AddAdminGroupToRUP").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // The label is phrased negatively, so a checked image means the "Do not" option is on,
            // not that ownership is checked.
            nodeRow = new TreeNode { Tag = "CompatibleRUPSecurity", Text = "Do not check for user ownership of Roaming Profile Folders" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("CompatibleRUPSecurity").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // This label is also phrased negatively: a checked image means the "Do not detect"
            // option is on.
            nodeRow = new TreeNode { Tag = "DisableSlowLinkDetect", Text = "Do not detect slow network connections" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("DisableSlowLinkDetect").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            nodeRow = new TreeNode { Tag = "SlowLinkProfileDefault", Text = "Wait for remote user profile" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("SlowLinkProfileDefault").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            #endregion

            // The nodes are appended to the Cat2 list; as with the other builders, repeated calls
            // add duplicate entries.
            _agentUsvSettingsCat2List.AddRange(nodes);
        }
        /// <summary>
        /// Builds the basic Roaming Profiles category for _agentUsvSettingsCat1List: Windows
        /// profile path, RDS profile path and RDS home drive. Each checked flag gets Settings
        /// children that hold Configuration grandchildren with the stored values. Unchecked flags
        /// get none. The three builders write separate lists and only read the repository, so they
        /// can run in any order.
        /// </summary>
        private void ProcessUsvSettingsRoamingProfilesTreeNodes()
        {
            var nodeRow = new TreeNode();
            var nodes = new List<TreeNode>();
            #region Settings Category: Roaming Profiles

            // Unlike the first node of the other two builders, this one goes through
            // GetUsvSettingFromRepository.
            nodeRow = new TreeNode { Tag = "SetWindowsRoamingProfilesPath", Text = "Set Windows Roaming Profiles Path" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("SetWindowsRoamingProfilesPath").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "WindowsRoamingProfilesPath",
                    Text = "Windows Roaming Profiles Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("WindowsRoamingProfilesPath").Value,
                    Text = GetUsvSettingFromRepository("WindowsRoamingProfilesPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // RDS profile path uses the single-path pattern, reading RDSRoamingProfilesPath for
            // its value node.
            nodeRow = new TreeNode { Tag = "SetRDSRoamingProfilesPath", Text = "Set RDS Roaming Profiles Path" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("SetRDSRoamingProfilesPath").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "RDSRoamingProfilesPath",
                    Text = "RDS Roaming Profiles Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("RDSRoamingProfilesPath").Value,
                    Text = GetUsvSettingFromRepository("RDSRoamingProfilesPath").Value,
                };

                detailRow.Nodes.Add(tableRow);
                nodeRow.Nodes.Add(detailRow);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            // The home drive entry is the only one in this category with two settings children,
            // path and drive letter, each with its own value grandchild.
            nodeRow = new TreeNode { Tag = "SetRDSHomeDrivePath", Text = "Set RDS HomeDrive Path" };
            if (MiscUtils.IntToBool(int.Parse(GetUsvSettingFromRepository("SetRDSHomeDrivePath").Value)))
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;

                var detailRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "RDSHomeDrivePath",
                    Text = "RDS HomeDrive Path",
                };
                var tableRow = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("RDSHomeDrivePath").Value,
                    Text = GetUsvSettingFromRepository("RDSHomeDrivePath").Value,
                };

                var detailRow2 = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Settings,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Settings,
                    Tag = "RDSHomeDriveLetter",
                    Text = "RDS HomeDrive Letter",
                };
                var tableRow2 = new TreeNode
                {
                    ImageIndex = (int)TreeNodeImageIndex.Configuration,
                    SelectedImageIndex = (int)TreeNodeImageIndex.Configuration,
                    Tag = GetUsvSettingFromRepository("RDSHomeDriveLetter").Value,
                    Text = GetUsvSettingFromRepository("RDSHomeDriveLetter").Value,
                };

                // Grandchildren are attached first. The path child is then added ahead of the
                // letter child, so the children appear as path and then letter.
                detailRow.Nodes.Add(tableRow);
                detailRow2.Nodes.Add(tableRow2);
                nodeRow.Nodes.Add(detailRow);
                nodeRow.Nodes.Add(detailRow2);
            }
            else
            {
                nodeRow.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                nodeRow.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
            nodes.Add(nodeRow);

            #endregion

            _agentUsvSettingsCat1List.AddRange(nodes);
        }

        /// <summary>
        /// Updates the images of the two existing global USV nodes from the booleans in
        /// _agentSettings.MicrosoftUsv instead of creating nodes. Both _agentProcessUsvSettings and
        /// _agentProcessUsvSettingsForAdmins must already exist. The admins node reflects only its
        /// own flag, independent of the general one.
        /// </summary>
        private void ProcessGlobalUsvSettingsOptionsTreeNodes()
        {
            // Both branches set both image properties, so each call overwrites whatever the node
            // showed before.
            if (_agentSettings.MicrosoftUsv.ProcessUsvConfiguration)
            {
                _agentProcessUsvSettings.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                _agentProcessUsvSettings.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
            }
            else
            {
                _agentProcessUsvSettings.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                _agentProcessUsvSettings.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }

            if (_agentSettings.MicrosoftUsv.ProcessUsvConfigurationForAdmins)
            {
                _agentProcessUsvSettingsForAdmins.ImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
                _agentProcessUsvSettingsForAdmins.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxChecked;
            }
            else
            {
                _agentProcessUsvSettingsForAdmins.ImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
                _agentProcessUsvSettingsForAdmins.SelectedImageIndex = (int)TreeNodeImageIndex.CheckBoxUnchecked;
            }
        }
        #endregion
        #region UserGroups

        /// <summary>
        /// Fills _userNode3 with one node per entry of UserGroups, which
        /// WaitForUserGroupsRetrievalASync must already have loaded. All entries are resolved in
        /// one call and the result is read by index. It must therefore be in the same order as
        /// UserGroups and at least as long, or userGroupNames[i] throws.
        /// </summary>
        private void ProcessUserGroupsTreeview()
        {
            var groups = new List<TreeNode>();
            var userGroupNames = UserSidHelper.GetUserNamesFromStringSids(UserGroups);
            for (int i = 0; i < UserGroups.Count; i++)
            {
                var groupName = userGroupNames[i];
                // Entries whose lookup failed still get a node. It shows the unresolved string and
                // uses the GroupFailedLookup image, which sets it apart from resolved groups; in
                // both cases Tag equals Text.
                if (UserGroups[i] == groupName) //i.e. name could not be mapped
                {
                    var groupRow = new TreeNode { ImageIndex = (int)TreeNodeImageIndex.GroupFailedLookup, SelectedImageIndex = (int)TreeNodeImageIndex.GroupFailedLookup, Tag = groupName, Text = groupName };
                    groups.Add(groupRow);
                }
                else
                {
                    var groupRow = new TreeNode { ImageIndex = (int)TreeNodeImageIndex.Group, SelectedImageIndex = (int)TreeNodeImageIndex.Group, Tag = groupName, Text = groupName };
                    groups.Add(groupRow);
                }
            }

            // Sorting is ordinal on Text, so it is case-sensitive and goes by character code. For
            // example, "Zeta" sorts before "alpha". Unresolved entries are sorted among the names
            // by their raw text.
            groups.Sort((s1, s2) => string.Compare(s1.Text, s2.Text, StringComparison.Ordinal));
            // AddRange appends to whatever _userNode3 already holds, so a second call adds the
            // groups again beside the first set.
            _userNode3.Nodes.AddRange(groups.ToArray());
            // Expanding shows the groups at once. EnsureVisible on the first root node then keeps
            // the top of the tree in view after the group list has grown.
            _userNode3.Expand();
            tvUserGroupMembership.Nodes[0].EnsureVisible();
        }

        /// <summary>
        /// Waits on the pending retrieval, then copies its result into UserGroups. Call it only
        /// after StartUserGroupsRetrievalASync, which assigns GetUserGroupsAsync. If the retrieval
        /// task failed, reading Result rethrows its error, wrapped in an AggregateException, to the
        /// caller.
        /// </summary>
        internal void WaitForUserGroupsRetrievalASync() { UserGroups = GetUserGroupsAsync.Result.ToList(); }

        /// <summary>
        /// Logs the start and stores the pending retrieval in GetUserGroupsAsync without waiting on
        /// it here. The form can do other work before WaitForUserGroupsRetrievalASync collects the
        /// groups.
        /// </summary>
        internal void StartUserGroupsRetrievalASync()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), "Starting User Groups Extraction...");
            GetUserGroupsAsync = _agentSettings.DataRepository.RetrieveUserDirectoryServiceGroups();
        }

        /// <summary>
        /// Asks the repository for the user's associated identities and mapped user name. On
        /// success, the identities come back as a new list and mappedUser holds the returned name.
        /// Any exception is logged with its message only and swallowed. The caller then gets an
        /// empty list and a null mappedUser, so an empty list alone cannot tell "no identities"
        /// from a failed lookup; check mappedUser for that.
        /// </summary>
        private List<string> GetAssociatedIdentities(out string mappedUser)
        {
            try
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), "Getting associated identities for user...");
                // The repository returns a tuple, which is deconstructed into the identity
                // sequence and the user name.
                var (adGroupsSids, user) = _agentSettings.DataRepository.GetAssociatedIdentities();
                mappedUser = user;
                return adGroupsSids.ToList();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Failed to get associated identities for user. Exception: " + ex.Message);
            }
            // This line is reached only after the catch. The out parameter must be assigned on
            // this path too, and null marks that no user was mapped.
            mappedUser = null;
            return new List<string>();
        }

        /// <summary>
        /// Maps a numeric group type code to a tree image. Only the exact values 1, 2, 16 and 32
        /// have cases. Any other value, such as 0, 4 or 17, keeps the Group default, which is also
        /// what 2 returns. For example, 16 returns GroupDisabled but 17 returns Group, because the
        /// switch compares whole values, not bits.
        /// </summary>
        private int GetUserGroupImageIndex(int type)
        {
            // This default is the result for every code without a case.
            var imageIndex = (int)TreeNodeImageIndex.Group;
            switch (type)
            {
                case 1:
                    imageIndex = (int)TreeNodeImageIndex.GroupA;
                    break;
                case 2:
                    imageIndex = (int)TreeNodeImageIndex.Group;
                    break;
                case 16:
                    imageIndex = (int)TreeNodeImageIndex.GroupDisabled;
                    break;
                case 32:
                    imageIndex = (int)TreeNodeImageIndex.GroupFailedLookup;
                    break;
            }
            return imageIndex;
        }

        #endregion
    }
}
