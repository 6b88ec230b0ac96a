/*
 * Builds tree nodes for the form's group view of applications and printers that reach a user item
 * through an action group, and loads the item's other assigned actions from the data repository.
 * Each Retrieve method wraps one repository query by item name and turns any exception into an
 * empty list and a false result. The two group methods work the same way. They read the full
 * catalog and the item's action-group property rows, keep one row per action id, and join each row
 * to its catalog entry. They then decode the row's property bits, sort by name and build a parent
 * node with detail children. Each finished node goes, inside a lock on the matching locker field,
 * to one of two shared lists (_appsList1/_appsList2 or _printersList1/_printersList2) picked by
 * isApplied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using DevExpress.LookAndFeel;
using Dravenor.Vuem.Common.Ui;

namespace Dravenor.Vuem.ResultantActionsViewer
{
    public partial class RsltMainFrm1 : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        /// <summary>
        /// Returns true with the repository's rows for item.Name, or false with an empty list when
        /// the query throws, so usrIniFileOps is always a non-null list. A null result from the
        /// repository makes ToList throw, which is caught and gives the false, empty case.
        /// </summary>
        private bool RetrieveAssignedIniFileOp(VUEMItem item,
            out List<VUEMUserAssignedIniFileOp> usrIniFileOps)
        {
            try
            {
                usrIniFileOps =
                    _agentSettings.DataRepository.GetVuemUserAssignedIniFilesOpsList(item.Name)
                        .ToList();
            }
            catch (Exception)
            {
                usrIniFileOps = new List<VUEMUserAssignedIniFileOp>();
                // Returning false lets a caller tell a failed read apart from an item that simply
                // has no entries, since both produce an empty list.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same query-or-empty contract as the INI method, for port assignments: always a non-null
        /// list, false only when the query threw.
        /// </summary>
        private bool RetrieveAssignedPorts(VUEMItem item,
            out List<VUEMUserAssignedPort> usrPorts)
        {
            try
            {
                usrPorts =
                    _agentSettings.DataRepository.GetVuemUserAssignedPortsList(item.Name)
                        .ToList();
            }
            catch (Exception)
            {
                usrPorts = new List<VUEMUserAssignedPort>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same query-or-empty contract, for environment variable assignments keyed by item.Name.
        /// </summary>
        private bool RetrieveAssignedEnvVariables(VUEMItem item,
           out List<VUEMUserAssignedEnvVariable> usrEnvVariables)
        {
            try
            {
                usrEnvVariables =
                    _agentSettings.DataRepository.GetVuemUserAssignedEnvVariablesList(item.Name)
                        .ToList();
            }
            catch (Exception)
            {
                usrEnvVariables = new List<VUEMUserAssignedEnvVariable>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same query-or-empty contract, for registry value assignments keyed by item.Name.
        /// </summary>
        private bool RetrieveAssignedRegistryValues(VUEMItem item,
            out List<VUEMUserAssignedRegValue> usrRegValues)
        {
            try
            {
                usrRegValues =
                    _agentSettings.DataRepository.GetVuemUserAssignedRegValuesList(item.Name)
                        .ToList();
            }
            catch (Exception)
            {
                usrRegValues = new List<VUEMUserAssignedRegValue>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same query-or-empty contract, for virtual drive assignments keyed by item.Name.
        /// </summary>
        private bool RetrieveAssignedVirtualDrives(VUEMItem item,
           out List<VUEMUserAssignedVirtualDrive> usrVirtualDrives)
        {
            try
            {
                usrVirtualDrives =
                    _agentSettings.DataRepository.GetVuemUserAssignedVirtualDrivesList(item.Name)
                        .ToList();
            }
            catch (Exception)
            {
                usrVirtualDrives = new List<VUEMUserAssignedVirtualDrive>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same query-or-empty contract, for network drive assignments keyed by item.Name.
        /// </summary>
        private bool RetrieveAssignedNetworkDrives(VUEMItem item,
            out List<VUEMUserAssignedNetDrive> usrNetDrives)
        {
            try
            {
                usrNetDrives =
                    _agentSettings.DataRepository.GetVuemUserAssignedNetDrivesList(item.Name)
                        .ToList();
            }
            catch (Exception)
            {
                usrNetDrives = new List<VUEMUserAssignedNetDrive>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same query-or-empty contract, for printer assignments keyed by item.Name.
        /// </summary>
        private bool RetrieveAssignedPrinters(VUEMItem item,
          out List<VUEMUserAssignedPrinter> usrPrinters)
        {
            try
            {
                usrPrinters =
                    _agentSettings.DataRepository.GetVuemUserAssignedPrintersList(item.Name)
                        .ToList();
            }
            catch (Exception)
            {
                usrPrinters = new List<VUEMUserAssignedPrinter>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same query-or-empty contract, for application assignments keyed by item.Name.
        /// </summary>
        private bool RetrieveAssignedApplications(VUEMItem item,
         out List<VUEMUserAssignedApplication> usrApps)
        {
            try
            {
                usrApps =
                    _agentSettings.DataRepository.GetVuemUserAssignedAppsList(item.Name)
                        .ToList();
            }
            catch (Exception)
            {
                usrApps = new List<VUEMUserAssignedApplication>();
                return false;
            }
            return true;
        }

       //Application items list will be populated in groupbox
        private void DoApplictionListInGroup(VUEMAssignedActionGroup actionGroupItem, KeyValuePair<VUEMItem, string> item, bool isApplied)
        {
            // The whole application catalog is loaded on each call and used only as a lookup table
            // by IdApplication below.
            var apps = _agentSettings.DataRepository.GetVuemAppsList().ToList();
            // The property rows are selected by the item's name and the Apps action type only.
            // actionGroupItem adds just the filter rule, the revision and the "From Action Group"
            // label to each node.
            var agProperties = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name).Where(t => t.ActionType == (int)VuemValues.ActionType.Apps).ToList();
            var newList = new List<VUEMAssignedActionGroupProperty>();
            //remove duplicates
            foreach (var temp in agProperties)
            {
                // Keeps the first row seen for each IdAction. For example, rows (5,"3"), (5,"1"),
                // (7,"0") keep (5,"3") and (7,"0"), so a later duplicate's Properties value is
                // ignored.
                if (!newList.Any(t => t.IdAction == temp.IdAction))
                {
                    newList.Add(temp);
                }
            }
            List<VUEMUserAssignedApplication> apList = new List<VUEMUserAssignedApplication>();
            foreach (var agProperty in newList)
            {
                // First throws InvalidOperationException if no catalog application has this id,
                // and nothing in this method catches it.
                var appT = apps.First(t => t.IdApplication == agProperty.IdAction);
                // Catalog fields are copied, State is forced to Enabled, and each flag is
                // int.Parse(Properties) ANDed with that flag's bit. So a flag holds either 0 or
                // the bit's own value, not 1, and the checks below compare against 0. A
                // non-numeric Properties string makes int.Parse throw FormatException.
                var newAddedAction = new VUEMUserAssignedApplication
                {
                    IdSite = appT.IdSite,
                    IdApplication = appT.IdApplication,
                    ActionType = appT.ActionType,
                    AppType = appT.AppType,
                    Description = appT.Description,
                    Name = appT.Name,
                    DisplayName = appT.DisplayName,
                    State = (int)VUEMItemState.Enabled,
                    StartMenuTarget = appT.StartMenuTarget,
                    IconIndex = appT.IconIndex,
                    IconLocation = appT.IconLocation,
                    IconStream = appT.IconStream,
                    WindowStyle = appT.WindowStyle,
                    WorkingDirectory = appT.WorkingDirectory,
                    TargetPath = appT.TargetPath,
                    Parameters = appT.Parameters,
                    Hotkey = appT.Hotkey,
                    Reserved01 = appT.Reserved01,
                    isAutoStart = int.Parse(agProperty.Properties) & (int)VuemValues.ApplicationProperty.isAutoStart,
                    isDesktop = int.Parse(agProperty.Properties) & (int)VuemValues.ApplicationProperty.isDesktop,
                    isStartMenu = int.Parse(agProperty.Properties) & (int)VuemValues.ApplicationProperty.isStartMenu,
                    isPinToTaskBar = int.Parse(agProperty.Properties) & (int)VuemValues.ApplicationProperty.isPinToTaskBar,
                    isPinToStartMenu = int.Parse(agProperty.Properties) & (int)VuemValues.ApplicationProperty.isPinToStartMenu,
                    isQuickLaunch = int.Parse(agProperty.Properties) & (int)VuemValues.ApplicationProperty.isQuickLaunch,
                    IdFilterRule = actionGroupItem.IdFilterRule,
                    RevisionId = actionGroupItem.RevisionId
                };
                // Adds only the first entry per IdApplication.
                if (!apList.Any(t => t.IdApplication == newAddedAction.IdApplication))
                {
                    apList.Add(newAddedAction);
                }
            }
            //sort list
            apList.Sort((s1, s2) => string.Compare(s1.Name, s2.Name, StringComparison.Ordinal));
            // Nodes are added in the ordinal order set just above, so uppercase letters sort
            // before lowercase: "Zed" comes before "apple".
            foreach (var application in apList)
            {
                // The icon is 249 for Maintenance, 250 for Disabled, and 248 otherwise. It follows
                // the State assigned from the Enabled value above.
                TreeNode parentNode = new TreeNode
                {
                    Name = application.Name,
                    Text = application.Name,
                    Tag = application.IdApplication,
                    ImageIndex = application.State == (int)VUEMItemState.Maintenance ? 249 : ((application.State == (int)VUEMItemState.Disabled) ? 250 : 248),
                    SelectedImageIndex = application.State == (int)VUEMItemState.Maintenance ? 249 : ((application.State == (int)VUEMItemState.Disabled) ? 250 : 248)
                };

                // Children are built here but shown in the order given to AddRange below: source
                // item, action group, app type, action type, desktop, quick launch, start menu,
                // pin to taskbar, pin to start menu, then auto start last.
                TreeNode itemNode = new TreeNode();
                TreeNode childNodeC = new TreeNode();
                TreeNode childNodeD = new TreeNode();
                TreeNode childNodeE = new TreeNode();
                TreeNode childNodeF = new TreeNode();
                TreeNode childNodeH = new TreeNode();
                TreeNode childNodeI = new TreeNode();
                TreeNode childNodeJ = new TreeNode();
                TreeNode childNodeK = new TreeNode();
                // The action group node's Tag carries IdActionGroup, and its icon is fixed at 254.
                TreeNode actioNode = new TreeNode {Tag = actionGroupItem.IdActionGroup, Text = "From Action Group :" + actionGroupItem.ActionGroupName, ImageIndex = 254, SelectedImageIndex = 254 };
                Font font = null;

                // The source node's icon comes from the item's type, its Tag holds the item name,
                // and its text uses the dictionary value paired with the item.
                itemNode.SelectedImageIndex = itemNode.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
                itemNode.Tag = item.Key.Name;
                itemNode.Text = "From Item : " + item.Value;
                // Each detail node gets its own new italic 8 pt font instance.
                font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                itemNode.NodeFont = font;

                // App type and action type nodes show the raw integer values. Their Tag prefixes
                // the same number with a label, for example "AppType3".
                childNodeC.ImageIndex = 211;
                childNodeC.SelectedImageIndex = 211;
                childNodeC.Tag = "AppType" + application.AppType;
                childNodeC.Text = "App Type : " + application.AppType;
                font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                childNodeC.NodeFont = font;

                childNodeD.ImageIndex = 211;
                childNodeD.SelectedImageIndex = 211;
                childNodeD.Tag = "ActionType" + application.ActionType;
                childNodeD.Text = "Action Type : " + application.ActionType;
                font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                childNodeD.NodeFont = font;

                // The two flag checks are complementary, so exactly one runs. A zero flag gives
                // icon 215 and Tag 0, and a nonzero flag gives icon 244 and Tag 1. The same
                // pattern repeats for each flag node below.
                childNodeE.Text = "Create Desktop";
                if (application.isDesktop == 0)
                {
                    childNodeE.ImageIndex = 215;
                    childNodeE.SelectedImageIndex = 215;
                    childNodeE.Tag = 0;
                }
                if (application.isDesktop != 0)
                {
                    childNodeE.ImageIndex = 244;
                    childNodeE.SelectedImageIndex = 244;
                    childNodeE.Tag = 1;
                }

                // Quick launch node, same 215/0 or 244/1 choice.
                childNodeF.Text = "Create Quick Launch";
                if (application.isQuickLaunch == 0)
                {
                    childNodeF.ImageIndex = 215;
                    childNodeF.SelectedImageIndex = 215;
                    childNodeF.Tag = 0;
                }
                if (application.isQuickLaunch != 0)
                {
                    childNodeF.ImageIndex = 244;
                    childNodeF.SelectedImageIndex = 244;
                    childNodeF.Tag = 1;
                }

                // Start menu node, same 215/0 or 244/1 choice.
                childNodeH.Text = "Create Start Menu";
                if (application.isStartMenu == 0)
                {
                    childNodeH.ImageIndex = 215;
                    childNodeH.SelectedImageIndex = 215;
                    childNodeH.Tag = 0;
                }
                if (application.isStartMenu != 0)
                {
                    childNodeH.ImageIndex = 244;
                    childNodeH.SelectedImageIndex = 244;
                    childNodeH.Tag = 1;
                }

                // Pin to taskbar node, same 215/0 or 244/1 choice, which the app-type check below
                // can override.
                childNodeJ.Text = "Pin To TaskBar";
                if (application.isPinToTaskBar == 0)
                {
                    childNodeJ.ImageIndex = 215;
                    childNodeJ.SelectedImageIndex = 215;
                    childNodeJ.Tag = 0;
                }
                if (application.isPinToTaskBar != 0)
                {
                    childNodeJ.ImageIndex = 244;
                    childNodeJ.SelectedImageIndex = 244;
                    childNodeJ.Tag = 1;
                }

                // Pin to start menu node, same 215/0 or 244/1 choice, which the app-type check
                // below can override.
                childNodeK.Text = "Pin To Start Menu";
                if (application.isPinToStartMenu == 0)
                {
                    childNodeK.ImageIndex = 215;
                    childNodeK.SelectedImageIndex = 215;
                    childNodeK.Tag = 0;
                }
                if (application.isPinToStartMenu != 0)
                {
                    childNodeK.ImageIndex = 244;
                    childNodeK.SelectedImageIndex = 244;
                    childNodeK.Tag = 1;
                }
                // This runs after both pin flags are set. For MetroApp and Url applications it
                // overwrites both pin nodes with icon 202 and Tag 0 and clears their context
                // menus, whatever the stored flags say.
                if (application.AppType == (int)VUEMApplication.AppTypeEnum.MetroApp || application.AppType == (int)VUEMApplication.AppTypeEnum.Url)
                {
                    childNodeJ.ImageIndex = 202;
                    childNodeJ.SelectedImageIndex = 202;
                    childNodeJ.Tag = 0;
                    childNodeJ.ContextMenuStrip = null;
                    childNodeK.ImageIndex = 202;
                    childNodeK.SelectedImageIndex = 202;
                    childNodeK.Tag = 0;
                    childNodeK.ContextMenuStrip = null;
                }

                // Auto start node, same 215/0 or 244/1 choice.
                childNodeI.Text = "Auto Start";
                if (application.isAutoStart == 0)
                {
                    childNodeI.ImageIndex = 215;
                    childNodeI.SelectedImageIndex = 215;
                    childNodeI.Tag = 0;
                }
                if (application.isAutoStart != 0)
                {
                    childNodeI.ImageIndex = 244;
                    childNodeI.SelectedImageIndex = 244;
                    childNodeI.Tag = 1;
                }
                parentNode.Nodes.AddRange(new[] {
                    itemNode, actioNode,
                    childNodeC, childNodeD,
                    childNodeE, childNodeF,
                    childNodeH, childNodeJ,
                    childNodeK, childNodeI
                });
                // isApplied picks the destination: true adds to _appsList1, false to _appsList2.
                if (isApplied)
                {
                    // Every add to a shared list is done under its paired locker object. Any other
                    // code touching these lists has to take the same lock.
                    lock (_appsList1Locker)
                    {
                        _appsList1.Add(parentNode);
                    }
                }
                else
                {
                    lock (_appsList2Locker)
                    {
                        _appsList2.Add(parentNode);
                    }
                }
            }
        }

        //printer items list will be populated in groupbox
        private void DoPrintersLstInGroup(VUEMAssignedActionGroup actionGroupItem, KeyValuePair<VUEMItem, string> item, bool isApplied)
        {
            // The full printer catalog is loaded on each call and used only to look up printers by
            // IdPrinter.
            var printers = _agentSettings.DataRepository.GetVuemPrintersList().ToList();
            // As with applications, rows are selected by item name and the Printers action type,
            // not by actionGroupItem.
            var agProperties = _agentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Key.Name).Where(t => t.ActionType == (int)VuemValues.ActionType.Printers).ToList();
            var newList = new List<VUEMAssignedActionGroupProperty>();
            //remove duplicates
            foreach (var temp in agProperties)
            {
                // Keeps the first row per IdAction, so a later duplicate's Properties value is
                // ignored.
                if (!newList.Any(t => t.IdAction == temp.IdAction))
                {
                    newList.Add(temp);
                }
            }
            List<VUEMUserAssignedPrinter> printerList = new List<VUEMUserAssignedPrinter>();
            foreach (var agProperty in newList)
            {
                // First throws InvalidOperationException if the catalog has no printer with this
                // id.
                var prT = printers.First(t => t.IdPrinter == agProperty.IdAction);
                // isDefault is int.Parse(Properties) ANDed with the isDefault bit, so it is 0 or
                // that bit's value. State is forced to Enabled, and the credential fields are
                // copied from the catalog entry.
                var newAddedAction = new VUEMUserAssignedPrinter()
                {
                    IdSite = prT.IdSite,
                    IdPrinter = prT.IdPrinter,
                    ActionType = prT.ActionType,
                    Description = prT.Description,
                    Name = prT.Name,
                    DisplayName = prT.DisplayName,
                    State = (int)VUEMItemState.Enabled,
                    Reserved01 = prT.Reserved01,
                    UseExtCredentials = prT.UseExtCredentials,
                    TargetPath = prT.TargetPath,
                    ExtLogin = prT.ExtLogin,
                    ExtPassword = prT.ExtPassword,
                    isDefault = int.Parse(agProperty.Properties) & (int)VuemValues.PrinterProperty.isDefault,
                    IdFilterRule = actionGroupItem.IdFilterRule,
                    RevisionId = actionGroupItem.RevisionId
                };
                // Adds only the first entry per IdPrinter.
                if (!printerList.Any(t => t.IdPrinter == newAddedAction.IdPrinter))
                {
                    printerList.Add(newAddedAction);
                }
            }
            //sort list
            printerList.Sort((s1, s2) => string.Compare(s1.Name, s2.Name, StringComparison.Ordinal));

            // Printers are visited in ordinal name order, so uppercase names sort before lowercase
            // ones.
            foreach (var printer in printerList)
            {
                // Printer parent nodes always use icon 59. Unlike applications, there is no
                // state-based choice.
                TreeNode parentNode = new TreeNode
                {
                    ImageIndex = 59,
                    SelectedImageIndex = 59,
                    Tag = printer.IdPrinter,
                    Text = printer.Name
                };

                TreeNode itemNode = new TreeNode();
                TreeNode childNodeC = new TreeNode();
                TreeNode childNodeD = new TreeNode();
                // The action group node's Tag carries IdActionGroup, with icon 254.
                TreeNode actioNode = new TreeNode { Tag = actionGroupItem.IdActionGroup, Text = "From Action Group :" + actionGroupItem.ActionGroupName, ImageIndex = 254, SelectedImageIndex = 254 };
                Font font = null;

                // The source item node is built the same way as for applications: icon by item
                // type, Tag is the item name, and the text uses the paired value.
                itemNode.SelectedImageIndex = itemNode.ImageIndex = GetUserGroupImageIndex(item.Key.Type);
                itemNode.Tag = item.Key.Name;
                itemNode.Text = "From Item : " + item.Value;
                font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                itemNode.NodeFont = font;

                // The action type node shows the raw number, with a Tag such as "ActionType2".
                childNodeC.ImageIndex = 211;
                childNodeC.SelectedImageIndex = 211;
                childNodeC.Tag = "ActionType" + printer.ActionType;
                childNodeC.Text = "Action Type : " + printer.ActionType;
                font = new Font("Microsoft Sans Serif", 8, FontStyle.Italic);
                childNodeC.NodeFont = font;

                childNodeD.Text = "Set as default printer";
                // The masked value is matched against the enum's False and True values. A value
                // matching neither leaves this node's icon and Tag unset.
                if (printer.isDefault == (int)VUEMPrinter.PrinterDefaultType.False)
                {
                    childNodeD.ImageIndex = 215;
                    childNodeD.SelectedImageIndex = 215;
                    childNodeD.Tag = (int)VUEMPrinter.PrinterDefaultType.False;
                }
                if (printer.isDefault == (int)VUEMPrinter.PrinterDefaultType.True)
                {
                    childNodeD.ImageIndex = 244;
                    childNodeD.SelectedImageIndex = 244;
                    childNodeD.Tag = (int)VUEMPrinter.PrinterDefaultType.True;
                }

                // Printer nodes get four children in this order: source item, action group, action
                // type, default flag.
                parentNode.Nodes.AddRange(new[] { itemNode, actioNode, childNodeC, childNodeD });
                // isApplied chooses _printersList1 when true and _printersList2 when false. Each
                // add is done inside a lock on the matching locker field.
                if (isApplied)
                {
                    lock (_printersList1Locker)
                    {
                        _printersList1.Add(parentNode);
                    }
                }
                else
                {
                    lock (_printersList2Locker)
                    {
                        _printersList2.Add(parentNode);
                    }
                }
            }
        }

    }
}
