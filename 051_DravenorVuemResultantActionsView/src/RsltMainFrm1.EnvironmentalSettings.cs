/*
 * Builds WinForms TreeNode hierarchies that show environmental restriction settings: one method
 * per category fills its own list field (Explorer, desktop, Control Panel, and Start menu, taskbar
 * and appearance), and another method recolours two existing global option nodes. Each setting
 * node's on or off state comes either from a typed flag on _agentSettings.EnvironmentalSettings or
 * from a repository string passed through int.Parse and MiscUtils.IntToBool. That state is shown
 * only through ImageIndex and SelectedImageIndex. Options that carry a value get a header node
 * (image 211) and a value node (image 212) only when on. The last method runs four user-state
 * steps in a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.ResultantActionsViewer
{
    public partial class RsltMainFrm1 : RibbonForm
    {


        #region Process Tabs TreeViews

        /// <summary>
        /// Builds the Windows Explorer restriction nodes and appends them to
        /// _agentEnvSettingsCat2List. The list is appended to, not cleared, so running this twice
        /// adds duplicate entries.
        /// </summary>
        private void ProcessEnvSettingsWindowsExplorerTreenode()
        {
            // This first TreeNode is replaced before it is ever used. The variable is reused for
            // each setting below, and each new node is added to tempTreeNodeList before the
            // variable is reassigned.
            var agentProcessEnvSettingsWindowsExplorer = new TreeNode();
            // Collects the finished top-level nodes. The order of the Add calls below is the order
            // in which the nodes land in _agentEnvSettingsCat2List, so moving a block moves its
            // entry in the category.
            var tempTreeNodeList = new List<TreeNode>();


            //DisableRegistryEditing
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "DisableRegistryEditing",
                Text = "Prevent Access to registry editing tools"
            };
            // The sub-node is created before the parent's state is known and is attached after the
            // if/else, so the registry entry always ends up with exactly one child. Tag holds the
            // setting key and Text the visible label, and the two are set independently.
            var agentProcessEnvSettingsWindowsExplorerSubDode = new TreeNode
            {
                Tag = "DisableSilentRegedit",
                Text = "Disable Silent Regedit"
            };
            // The parent state controls the child. When DisableRegistryEditing is off, the
            // sub-option is always shown as off (215), even if DisableSilentRegedit is true in
            // settings.
            if (_agentSettings.EnvironmentalSettings.DisableRegistryEditing)
            {
                // Across this file, 244 marks an applied (on) setting and 215 marks an off one.
                // ImageIndex and SelectedImageIndex are always set together so the icon stays the
                // same when the node is selected.
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;

                // The child flag is read only inside the parent's true branch. For example,
                // DisableRegistryEditing true with DisableSilentRegedit false gives the parent 244
                // and the child 215, while both true gives 244 on both.
                if (_agentSettings.EnvironmentalSettings.DisableSilentRegedit)
                {
                    agentProcessEnvSettingsWindowsExplorerSubDode.ImageIndex = 244;
                    // Image indexes are always assigned in pairs here as well, so the child icon
                    // does not change when the user selects it in the tree.
                    agentProcessEnvSettingsWindowsExplorerSubDode.SelectedImageIndex = 244;
                }
                else
                {
                    agentProcessEnvSettingsWindowsExplorerSubDode.ImageIndex = 215;
                    agentProcessEnvSettingsWindowsExplorerSubDode.SelectedImageIndex = 215;
                }
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorerSubDode.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorerSubDode.SelectedImageIndex = 215;
            }
            // The child is attached in both branches, unlike the drive, list and file options
            // further down, which get children only when on. WinForms lets a TreeNode belong to
            // only one Nodes collection, which is why each block builds its own sub-node instead
            // of sharing one.
            agentProcessEnvSettingsWindowsExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerSubDode);
            // The parent is queued only after its child is attached, so the child moves with it
            // when the list is appended to the category field.
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //DisableCmd
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "DisableCmd",
                Text = "Prevent Access to the command prompt"
            };
            // The sub-node variable is reassigned too. The earlier DisableSilentRegedit node stays
            // attached to the registry parent and is not moved here.
            agentProcessEnvSettingsWindowsExplorerSubDode = new TreeNode
            {
                Tag = "DisableCmdScripts",
                Text = "Disable Cmd Scripts"
            };
            // Same parent-gated rule as registry editing: DisableCmdScripts shows as on only when
            // DisableCmd is also on.
            if (_agentSettings.EnvironmentalSettings.DisableCmd)
            {
                // DisableCmd gates DisableCmdScripts in the same way that registry editing gates
                // silent regedit, and the two pairs do not affect each other.
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;

                if (_agentSettings.EnvironmentalSettings.DisableCmdScripts)
                {
                    agentProcessEnvSettingsWindowsExplorerSubDode.ImageIndex = 244;
                    agentProcessEnvSettingsWindowsExplorerSubDode.SelectedImageIndex = 244;
                }
                else
                {
                    agentProcessEnvSettingsWindowsExplorerSubDode.ImageIndex = 215;
                    agentProcessEnvSettingsWindowsExplorerSubDode.SelectedImageIndex = 215;
                }
            }
            else
            {
                // For example, DisableCmd false with DisableCmdScripts true still gives 215 to
                // both nodes here, because the child flag is never read in this branch.
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorerSubDode.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorerSubDode.SelectedImageIndex = 215;
            }
            // As with the registry pair, the command prompt entry always carries its single child
            // node whatever its own state.
            agentProcessEnvSettingsWindowsExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerSubDode);
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //RemoveContextMenuManageItem
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "RemoveContextMenuManageItem",
                Text = "Remove Context Menu Manage Item"
            };
            // From here the Explorer entries are flat nodes with no children, each taking its
            // state from exactly one source.
            if (_agentSettings.EnvironmentalSettings.RemoveContextMenuManageItem)
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //NoNetConnectDisconnect
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "NoNetConnectDisconnect",
                Text = "Remove Network Context Menu Items"
            };
            // This option is read from a typed flag. Its Tag string matches the property name
            // exactly, so the key and the property stay aligned.
            if (_agentSettings.EnvironmentalSettings.NoNetConnectDisconnect)
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //HideNetworkInExplorer
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "HideNetworkInExplorer",
                Text = "Hide Network In Explorer"
            };
            // The repository stores this setting as text, so it goes through int.Parse before
            // IntToBool; a missing or non-numeric value throws here rather than showing the node
            // as off, which stops the rest of the Explorer list from being built.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("HideNetworkInExplorer").Value)))
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            // Unlike the typed flags above, this state is read from a repository entry on every
            // call. The node therefore shows whatever string the repository holds at build time.
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //HideLibrairiesInExplorer
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "HideLibrairiesInExplorer",
                Text = "Hide Libraries In Explorer"
            };
            // The key passed to GetEnvironmentalSettingFromRepository and the Tag both use the
            // spelling HideLibrairiesInExplorer, while Text reads Libraries. The visible label can
            // change without touching the key, but the key string must stay exactly as written for
            // this read.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("HideLibrairiesInExplorer").Value)))
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //NoProgramsCpl
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "NoProgramsCPL",
                Text = "Hide Programs Control Panel"
            };
            // The Tag is NoProgramsCPL, which differs in case from the property NoProgramsCpl read
            // here. An ordinal comparison such as == treats them as different strings.
            if (_agentSettings.EnvironmentalSettings.NoProgramsCpl)
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //HideSpecifiedDrivesFromExplorer
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "HideSpecifiedDrivesFromExplorer",
                Text = "Hide Specified Drives From Explorer"
            };
            // The drive list is fetched only inside the true branch. When the parsed value
            // converts to false, ExplorerHiddenDrives is never read and cannot raise an exception,
            // and the node stays bare.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("HideSpecifiedDrivesFromExplorer").Value)))
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;

                // The child nodes for the drive value exist only when the option is on; when it is
                // off the node has no children, so the tree does not show a stale value for a
                // disabled option.
                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = "ExplorerHiddenDrives",
                    Text = "Explorer Hidden Drives"
                };

                // Tag and Text both hold the raw repository value, so each repository read happens
                // twice; the value node only shows the stored string and is not parsed or checked
                // here.
                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = GetEnvironmentalSettingFromRepository("ExplorerHiddenDrives").Value,
                    Text = GetEnvironmentalSettingFromRepository("ExplorerHiddenDrives").Value
                };
                // This gives three levels: the setting node, then the header (image 211, Tag
                // holding the key name), then the value (image 212, Tag holding the stored string
                // itself).
                agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue);

                // The header joins the setting node only after its value child is in place, so the
                // whole branch is complete before the setting node is queued.
                agentProcessEnvSettingsWindowsExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer);
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            // The node is queued in either state. When on it carries the two-level branch; when
            // off it has no children.
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //RestrictSpecifiedDrivesFromExplorer
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "RestrictSpecifiedDrivesFromExplorer",
                Text = "Restrict Specified Drives From Explorer"
            };
            // This lookup reads DataRepository directly instead of calling
            // GetEnvironmentalSettingFromRepository; FirstOrDefault returns null when no setting
            // has this name, and reading .Value then throws.
            if (MiscUtils.IntToBool(int.Parse(_agentSettings.DataRepository.EnvironmentalSettings.FirstOrDefault(p => p.Name == "RestrictSpecifiedDrivesFromExplorer").Value)))
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;

                // Same header and value layout as the hidden drives block. The gate above is read
                // through DataRepository, while the value below uses
                // GetEnvironmentalSettingFromRepository, so the two reads take different paths to
                // the data.
                var agentProcessEnvSettingsWindowsExplorerRestrictDrivesFromExplorer = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = "ExplorerRestrictedDrives",
                    Text = "Explorer Restricted Drives"
                };

                // This node's Tag carries the raw drive string rather than a key name, unlike the
                // header above. Anything that reads Tag from this level gets a value, not a
                // setting name.
                var agentProcessEnvSettingsWindowsExplorerRestrictDrivesFromExplorerValue = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = GetEnvironmentalSettingFromRepository("ExplorerRestrictedDrives").Value,
                    Text = GetEnvironmentalSettingFromRepository("ExplorerRestrictedDrives").Value
                };
                agentProcessEnvSettingsWindowsExplorerRestrictDrivesFromExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerRestrictDrivesFromExplorerValue);

                agentProcessEnvSettingsWindowsExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerRestrictDrivesFromExplorer);
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //NoNtSecurity
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "NoNtSecurity",
                Text = "Disable Windows Security"
            };
            // The last three Explorer entries all use typed flags and have no children, so none of
            // them can throw from parsing.
            if (_agentSettings.EnvironmentalSettings.NoNtSecurity)
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //NoTrayContextMenu
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "NoTrayContextMenu",
                Text = "Disable Taskbar Context Menu"
            };
            if (_agentSettings.EnvironmentalSettings.NoTrayContextMenu)
            {
                // Each of these flags is independent; no entry in this tail group gates another.
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            //NoViewContextMenu
            agentProcessEnvSettingsWindowsExplorer = new TreeNode
            {
                Tag = "NoViewContextMenu",
                Text = "Disable Explorer Context Menu"
            };
            if (_agentSettings.EnvironmentalSettings.NoViewContextMenu)
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 244;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsWindowsExplorer.ImageIndex = 215;
                agentProcessEnvSettingsWindowsExplorer.SelectedImageIndex = 215;
            }
            // NoViewContextMenu is queued last, so it ends up last among the twelve nodes this
            // method appends on each call.
            tempTreeNodeList.Add(agentProcessEnvSettingsWindowsExplorer);

            // Nodes are added to the category list in one batch after all entries are built, so an
            // exception partway through leaves the category list unchanged.
            _agentEnvSettingsCat2List.AddRange(tempTreeNodeList);
        }

        /// <summary>
        /// Builds the desktop restriction nodes for _agentEnvSettingsCat5List. Icon settings are
        /// read from repository strings, and property settings are read from typed
        /// EnvironmentalSettings flags.
        /// </summary>
        private void ProcessEnvSettingsDesktopTreenode()
        {
            // Each builder has its own local list and writes to a different category field, and
            // none reads another's output. Their results therefore do not depend on the order in
            // which they are called.
            var agentProcessEnvSettingsdesktop = new TreeNode();
            var tempTreeNodeList = new List<TreeNode>();

            //NoMyComputerIcon
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "NoMyComputerIcon",
                Text = "Hide My Computer Icon"
            };
            // Parsed from the repository string, so a missing or non-integer value throws.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("NoMyComputerIcon").Value)))
            {
                // Icon entries in this method are parsed repository strings, and they have no
                // children even when on.
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //NoPropertiesMyComputer
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "NoPropertiesMyComputer",
                Text = "Disable System Properties"
            };
            // Icon and properties entries alternate: each parsed icon setting is followed by the
            // typed properties flag for the same object. The properties flag is not gated by the
            // icon value, so NoMyComputerIcon off with NoPropertiesMyComputer on gives 215 then
            // 244.
            if (_agentSettings.EnvironmentalSettings.NoPropertiesMyComputer)
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //NoRecycleBinIcon
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "NoRecycleBinIcon",
                Text = "Hide Recycle Bin Icon"
            };
            // A parse failure here ends the method before any later entry is queued. Because the
            // list is appended only at the end, none of the desktop nodes from this call reach
            // _agentEnvSettingsCat5List.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("NoRecycleBinIcon").Value)))
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //NoPropertiesRecycleBin
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "NoPropertiesRecycleBin",
                Text = "Disable Recycle Bin Properties"
            };
            // This typed flag is read independently of NoRecycleBinIcon, following the same
            // unpaired rule as the My Computer entries.
            if (_agentSettings.EnvironmentalSettings.NoPropertiesRecycleBin)
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //NoMyDocumentsIcon
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "NoMyDocumentsIcon",
                Text = "Hide My Documents Icon"
            };
            // This is the last parsed entry in the desktop list, and the final point in this
            // method where a repository value can throw.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("NoMyDocumentsIcon").Value)))
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //NoPropertiesMyDocuments
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "NoPropertiesMyDocuments",
                Text = "Disable My Documents Properties"
            };
            if (_agentSettings.EnvironmentalSettings.NoPropertiesMyDocuments)
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //BootToDesktopInsteadOfStart
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "BootToDesktopInsteadOfStart",
                Text = "Go to Desktop instead of Start"
            };
            // All remaining desktop entries use typed flags, so once NoMyDocumentsIcon has parsed,
            // nothing below can throw from parsing.
            if (_agentSettings.EnvironmentalSettings.BootToDesktopInsteadOfStart)
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //DisableTLcorner
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "DisableTLcorner",
                Text = "Disable Switcher"
            };
            // The Tag stays DisableTLcorner while Text shows Disable Switcher, so the visible
            // label does not reveal the key.
            if (_agentSettings.EnvironmentalSettings.DisableTLcorner)
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //DisableCharmsHint
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "DisableCharmsHint",
                Text = "Disable Charms Hint"
            };
            if (_agentSettings.EnvironmentalSettings.DisableCharmsHint)
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //HideNetworkIcon
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "HideNetworkIcon",
                Text = "Hide Network Icon"
            };
            // HideNetworkIcon and HideNetworkConnections are separate flags with separate nodes,
            // and neither gates the other. Both can show 244 at the same time.
            if (_agentSettings.EnvironmentalSettings.HideNetworkIcon)
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //HideNetworkConnections
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "HideNetworkConnections",
                Text = "Hide Network Connections"
            };
            if (_agentSettings.EnvironmentalSettings.HideNetworkConnections)
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            //DisableTaskMgr
            agentProcessEnvSettingsdesktop = new TreeNode
            {
                Tag = "DisableTaskMgr",
                Text = "Disable Task Manager"
            };
            if (_agentSettings.EnvironmentalSettings.DisableTaskMgr)
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 244;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsdesktop.ImageIndex = 215;
                agentProcessEnvSettingsdesktop.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsdesktop);

            // Each call appends exactly twelve top-level nodes, none with children, in the order
            // built above.
            _agentEnvSettingsCat5List.AddRange(tempTreeNodeList);
        }

        /// <summary>
        /// Builds the Control Panel nodes for _agentEnvSettingsCat6List. Both applet-list options
        /// add a list header and its value only when the option is on.
        /// </summary>
        private void ProcessEnvSettingsControlPanelTreenode()
        {
            // This category has only three entries. The two applet-list options mirror each other,
            // and HideControlPanel is a plain flag.
            var agentProcessEnvSettingsControlPanel = new TreeNode();
            var tempTreeNodeList = new List<TreeNode>();

            //HideControlPanel
            agentProcessEnvSettingsControlPanel = new TreeNode
            {
                Tag = "HideControlPanel",
                Text = "Hide Control Panel"
            };
            // HideControlPanel does not gate RestrictCpl or DisallowCpl. All three are read
            // independently, so the tree can show the panel hidden while an applet list is also
            // on.
            if (_agentSettings.EnvironmentalSettings.HideControlPanel)
            {
                agentProcessEnvSettingsControlPanel.ImageIndex = 244;
                agentProcessEnvSettingsControlPanel.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsControlPanel.ImageIndex = 215;
                agentProcessEnvSettingsControlPanel.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsControlPanel);

            //RestrictCpl
            agentProcessEnvSettingsControlPanel = new TreeNode
            {
                Tag = "RestrictCpl",
                Text = "Show only specified Control Panel Applets"
            };
            // The on or off state comes from the typed flag, but the list shown beneath it comes
            // from the repository string RestrictCplList, so the two are read from separate
            // sources.
            if (_agentSettings.EnvironmentalSettings.RestrictCpl)
            {
                agentProcessEnvSettingsControlPanel.ImageIndex = 244;
                agentProcessEnvSettingsControlPanel.SelectedImageIndex = 244;

                // The header's Tag is the repository key used for the value node below, which
                // keeps the header and its value tied to the same name.
                var agentProcessEnvSettingsControlPanelRestrictCplList = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = "RestrictCplList",
                    Text = "Restricted Cpls List"
                };
                // Shows the stored applet list as one node holding the raw string; it is not split
                // into one node per applet.
                var agentProcessEnvSettingsControlPanelRestrictCplListValue = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = GetEnvironmentalSettingFromRepository("RestrictCplList").Value,
                    Text = GetEnvironmentalSettingFromRepository("RestrictCplList").Value
                };
                // The result is three levels: RestrictCpl, then the Restricted Cpls List header,
                // then the raw list string.
                agentProcessEnvSettingsControlPanelRestrictCplList.Nodes.Add(agentProcessEnvSettingsControlPanelRestrictCplListValue);
                agentProcessEnvSettingsControlPanel.Nodes.Add(agentProcessEnvSettingsControlPanelRestrictCplList);
            }
            else
            {
                agentProcessEnvSettingsControlPanel.ImageIndex = 215;
                agentProcessEnvSettingsControlPanel.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsControlPanel);

            //DisallowCpl
            agentProcessEnvSettingsControlPanel = new TreeNode
            {
                Tag = "DisallowCpl",
                Text = "Hide specified Control Panel Applets"
            };
            // Built the same way as RestrictCpl, using the key DisallowCplList. Both options can
            // be on at once, and each then gets its own header and value.
            if (_agentSettings.EnvironmentalSettings.DisallowCpl)
            {
                agentProcessEnvSettingsControlPanel.ImageIndex = 244;
                agentProcessEnvSettingsControlPanel.SelectedImageIndex = 244;

                var agentProcessEnvSettingsControlPanelDisallowCplList = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = "DisallowCplList",
                    Text = "Disallowed Cpls List"
                };
                // The list value is not parsed, so no format error can come from it. Whatever
                // string the repository returns becomes both Tag and Text.
                var agentProcessEnvSettingsControlPanelDisallowCplListesValue = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = GetEnvironmentalSettingFromRepository("DisallowCplList").Value,
                    Text = GetEnvironmentalSettingFromRepository("DisallowCplList").Value
                };
                agentProcessEnvSettingsControlPanelDisallowCplList.Nodes.Add(agentProcessEnvSettingsControlPanelDisallowCplListesValue);
                agentProcessEnvSettingsControlPanel.Nodes.Add(agentProcessEnvSettingsControlPanelDisallowCplList);
            }
            else
            {
                agentProcessEnvSettingsControlPanel.ImageIndex = 215;
                agentProcessEnvSettingsControlPanel.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsControlPanel);

            // Each call appends three nodes. The applet lists appear only beneath entries whose
            // flags are on.
            _agentEnvSettingsCat6List.AddRange(tempTreeNodeList);
        }

        /// <summary>
        /// Builds the Start menu, taskbar and appearance nodes. They are added to
        /// _agentEnvSettingsCat1List, not to a list named after the Start menu.
        /// </summary>
        private void ProcessEnvSettingsStartMenuTreenode()
        {
            var agentProcessEnvSettingsStartMenu = new TreeNode();
            var tempTreeNodeList = new List<TreeNode>();

            //HideCommonPrograms
            agentProcessEnvSettingsStartMenu = new TreeNode
            {
                Tag = "HideCommonPrograms",
                Text = "Hide Common Programs"
            };
            // The first eight Start menu entries read typed flags and have no children, so they
            // cannot throw from parsing.
            if (_agentSettings.EnvironmentalSettings.HideCommonPrograms)
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //RemoveRunFromStartMenu
            agentProcessEnvSettingsStartMenu = new TreeNode
            {
                Tag = "RemoveRunFromStartMenu",
                Text = "Remove Run From Start Menu"
            };
            // Each of these typed flags maps to exactly one node, and the flags do not gate one
            // another.
            if (_agentSettings.EnvironmentalSettings.RemoveRunFromStartMenu)
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //HideAdministrativeTools
            agentProcessEnvSettingsStartMenu = new TreeNode
            {
                Tag = "HideAdministrativeTools",
                Text = "Hide Administrative Tools"
            };
            if (_agentSettings.EnvironmentalSettings.HideAdministrativeTools)
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //HideHelp
            agentProcessEnvSettingsStartMenu = new TreeNode
            {
                Tag = "HideHelp",
                Text = "Hide Help"
            };
            if (_agentSettings.EnvironmentalSettings.HideHelp)
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //HideWindowsUpdate
            agentProcessEnvSettingsStartMenu = new TreeNode
            {
                Tag = "HideWindowsUpdate",
                Text = "Hide Windows Update"
            };
            if (_agentSettings.EnvironmentalSettings.HideWindowsUpdate)
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //HideTurnOff
            agentProcessEnvSettingsStartMenu = new TreeNode
            {
                Tag = "HideTurnOff",
                Text = "Hide Turn Off Button"
            };
            // HideTurnOff and ForceLogoff are independent flags, so both can show 244 at once.
            if (_agentSettings.EnvironmentalSettings.HideTurnOff)
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //ForceLogoff
            agentProcessEnvSettingsStartMenu = new TreeNode
            {
                Tag = "ForceLogoff",
                Text = "Force Logoff Button"
            };
            if (_agentSettings.EnvironmentalSettings.ForceLogoff)
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //HideFind
            agentProcessEnvSettingsStartMenu = new TreeNode
            {
                Tag = "HideFind",
                Text = "Hide Find"
            };
            // HideFind is the last typed entry. From the next block onward, every state goes
            // through int.Parse.
            if (_agentSettings.EnvironmentalSettings.HideFind)
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //Turnoffnotificationareacleanup
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "Turnoffnotificationareacleanup",
                Text = "Turn off notification area cleanup"
            };
            // From here on, every state comes from parsing repository strings, and any missing or
            // non-integer value throws.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("Turnoffnotificationareacleanup").Value)))
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //LockTaskbar
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "LockTaskbar",
                Text = "Lock Taskbar"
            };
            // Same parse-and-convert path as the previous block. The else below pairs with this
            // if, so the node gets 244 or 215 and never both.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("LockTaskbar").Value)))
                {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {

                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
                    }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //TurnOffpersonalizedmenus
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "TurnOffpersonalizedmenus",
                Text = "Turn Off personalized menus"
            };
            // Like the other repository-backed toggles in this group, this entry has no children
            // in either state.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("TurnOffpersonalizedmenus").Value)))
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
                    }

            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);
            

            //ClearRecentprogramslist
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "ClearRecentprogramslist",
                Text = "Clear Recent programs list"
            };
            // A single expression decides the state. A missing or malformed value throws here and
            // stops the method before ClearRecentprogramslist is queued.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("ClearRecentprogramslist").Value))
           )
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //HideDevicesandPrinters
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "HideDevicesandPrinters",
                Text = "Hide Devices and Printers"
            };
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("HideDevicesandPrinters").Value))
            )
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
                    }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //HideSystemClock
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "HideSystemClock",
                Text = "Hide System Clock"
            };
            // HideSystemClock is the last flat entry. The four blocks that follow are the only
            // Start menu entries that can carry children.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("HideSystemClock").Value)))
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //SetSpecificThemeFile
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "SetSpecificThemeFile",
                Text = "Set Specific Theme File"
            };
            // The theme, visual style, desktop colour and wallpaper entries get children only when
            // their parsed value converts to true. When off, their value keys are never read.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("SetSpecificThemeFile").Value))
            )
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;

                // The local variable names are copied from the Explorer drive block, but these
                // nodes hold the theme file setting; the header Text keeps its trailing space as
                // shown.
                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = "SpecificThemeFileValue",
                    Text = "Theme File "
                };

                // The value key SpecificThemeFileValue is the same string as the header's Tag, so
                // the header names the key and the value node holds what that key stores.
                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = GetEnvironmentalSettingFromRepository("SpecificThemeFileValue").Value,
                    Text = GetEnvironmentalSettingFromRepository("SpecificThemeFileValue").Value
                };
                agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue);

                // The header joins the setting node only after its value child is attached,
                // matching the order used in the Explorer drive blocks.
                agentProcessEnvSettingsStartMenu.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer);
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
                    }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //SetVisualStyleFile
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "SetVisualStyleFile",
                Text = "Set Specific Visual Style"
            };
            // Each of these blocks declares its header and value locals inside the if body. C#
            // scopes them to that block, so reusing the same names in the next block does not
            // clash.
            if(MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("SetVisualStyleFile").Value))
            )
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;

                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = "VisualStyleFileValue",
                    Text = "Visual Style File"
                };

                // Read twice, once for Tag and once for Text, the same way as the other value
                // nodes. Nothing here parses or checks the path.
                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = GetEnvironmentalSettingFromRepository("VisualStyleFileValue").Value,
                    Text = GetEnvironmentalSettingFromRepository("VisualStyleFileValue").Value
                };
                agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue);

                agentProcessEnvSettingsStartMenu.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer);
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215; 
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);
            
            //SetDesktopBackGroundColor
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "SetDesktopBackGroundColor",
                Text = "Set Desktop BackGround Color"
            };
            // The header's Tag DesktopBackGroundColor is also the repository key for the value
            // node, following the same rule as the theme and visual style entries.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("SetDesktopBackGroundColor").Value))
            )
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;

                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = "DesktopBackGroundColor",
                    Text = "Desktop BackGround Color"
                };

                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = GetEnvironmentalSettingFromRepository("DesktopBackGroundColor").Value,
                    Text = GetEnvironmentalSettingFromRepository("DesktopBackGroundColor").Value
                };
                agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue);

                agentProcessEnvSettingsStartMenu.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer);
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);

            //SetWallpaper
            agentProcessEnvSettingsStartMenu = new TreeNode()
            {
                Tag = "SetWallpaper",
                Text = "Set Wallpaper"
            };
            // When this converts to false, neither Wallpaper nor WallpaperStyle is fetched, and
            // the node is queued without children.
            if (MiscUtils.IntToBool(int.Parse(GetEnvironmentalSettingFromRepository("SetWallpaper").Value))
            )
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 244;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 244;

                // Wallpaper has two value children under one header: the wallpaper value first,
                // then WallpaperStyle. Both are raw repository strings.
                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = "Wallpaper",
                    Text = "Wallpaper"
                };

                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = GetEnvironmentalSettingFromRepository("Wallpaper").Value,
                    Text = GetEnvironmentalSettingFromRepository("Wallpaper").Value
                };
                agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerValue);
                
                // This node has no label of its own. Its Text is the style value itself, so it is
                // distinguished only by being second under the header.
                var agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerWallpaperStyle = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = GetEnvironmentalSettingFromRepository("WallpaperStyle").Value,
                    Text = GetEnvironmentalSettingFromRepository("WallpaperStyle").Value
                };
                // Added after the wallpaper value, so the header's Nodes[0] is the wallpaper value
                // and Nodes[1] is the style. Swapping these two Add calls would swap their
                // positions.
                agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorerWallpaperStyle);


                // The header, now holding both value nodes, becomes the only child of
                // SetWallpaper.
                agentProcessEnvSettingsStartMenu.Nodes.Add(agentProcessEnvSettingsWindowsExplorerHideDrivesFromExplorer);
            }
            else
            {
                agentProcessEnvSettingsStartMenu.ImageIndex = 215;
                agentProcessEnvSettingsStartMenu.SelectedImageIndex = 215;
            }
            tempTreeNodeList.Add(agentProcessEnvSettingsStartMenu);
            
            // Each call appends eighteen nodes to _agentEnvSettingsCat1List: eight from typed
            // flags, then ten from repository strings.
            _agentEnvSettingsCat1List.AddRange(tempTreeNodeList);
        }

        /// <summary>
        /// Only recolours _agentProcessEnvSettings and _agentProcessEnvSettingsForAdmins; both
        /// fields must already hold nodes before this runs, because nothing here creates them and a
        /// null field throws on the first assignment.
        /// </summary>
        private void ProcessGlobalEnvironmentalSettingsOptionsTreeNodes()
        {
            // The two options are read independently. ProcessEnvironmentalSettings false with
            // ProcessEnvironmentalSettingsForAdmins true gives 215 on the first node and 244 on
            // the second; there is no parent gating as in the Explorer pairs.
            if (_agentSettings.EnvironmentalSettings.ProcessEnvironmentalSettings)
            {
                _agentProcessEnvSettings.ImageIndex = 244;
                _agentProcessEnvSettings.SelectedImageIndex = 244;
            }
            else
            {
                _agentProcessEnvSettings.ImageIndex = 215;
                _agentProcessEnvSettings.SelectedImageIndex = 215;
            }

            // Unlike the builder methods, this one writes to existing nodes in place. Calling it
            // again after a settings change updates the icons without adding any nodes.
            if (_agentSettings.EnvironmentalSettings.ProcessEnvironmentalSettingsForAdmins)
            {
                _agentProcessEnvSettingsForAdmins.ImageIndex = 244;
                _agentProcessEnvSettingsForAdmins.SelectedImageIndex = 244;
            }
            else
            {
                _agentProcessEnvSettingsForAdmins.ImageIndex = 215;
                _agentProcessEnvSettingsForAdmins.SelectedImageIndex = 215;
            }
        }

        /// <summary>
        /// Runs the user-state steps in a fixed order: global options, then roaming profiles, then
        /// advanced roaming configuration, then folder redirection.
        /// </summary>
        private void ProcessUsvSettingsTreeview()
        {
            // The calls run in sequence with no error handling here, so an exception in an earlier
            // step leaves the later steps unrun.
            ProcessGlobalUsvSettingsOptionsTreeNodes();
            ProcessUsvSettingsRoamingProfilesTreeNodes();
            ProcessUsvSettingsRoamingProfilesAdvConfigTreeNodes();
            ProcessUsvSettingsFoldersRedirectionTreeNodes();
        }
        #endregion
    }
}
