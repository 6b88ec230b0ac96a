/*
 * Turns the agent's power, filters-processing, reconnection and advanced-option settings into
 * TreeNode entries for display, with one builder method per category and one category list field
 * per builder. Every builder reads flags from the shared _agentSettings object, creates a node per
 * setting whose Tag is a fixed setting name and whose icon reflects the flag, and hands the whole
 * group to its list in a single AddRange. A few enabled options also get a caption child holding a
 * value child, making those entries three levels deep. No builder clears its list or touches a
 * tree control, so callers own clearing and display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraBars.Ribbon;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections.Concurrent;
using System.IO;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Agent.Logging;
using System.Runtime.CompilerServices;
using PictureBox = System.Windows.Forms.PictureBox;
using TextBox = System.Windows.Forms.TextBox;
using Button = DevExpress.XtraEditors.SimpleButton;

// ReSharper disable once CheckNamespace
namespace Dravenor.Vuem.ResultantActionsViewer
{
    /// <inheritdoc />
    public partial class RsltMainFrm1 : RibbonForm
    {
        /// <summary>
        /// Builds the power-option entries and appends them, in a fixed order, to
        /// _agentSqlSettingsCat9List. Each entry carries its setting name in Tag and a caption in
        /// Text. Only its icon changes with the configured state.
        /// </summary>
        private void ProcessPowerSettingsTreeNode()
        {
            // Nodes are collected locally and handed over in one AddRange, so the target list
            // receives this whole group together and in display order.
            var tnList = new List<TreeNode>();

            // The Tag holds the setting name rather than the value. This keeps each node
            // identifiable whatever its state.
            TreeNode tn = new TreeNode
            {
                Tag = @"AgentShutdownAfterEnabled",
                Text = @"Shutdown At Specified Time (HH:MM):"
            };

            // Image index 244 marks an enabled option and 215 a disabled one. This pairing is
            // repeated for every toggle below, and both ImageIndex and SelectedImageIndex are set
            // so the icon stays the same when the node is selected.
            if (_agentSettings.AgentPowerSettings.ShutdownAfterEnabled)
            {
                // ImageIndex and SelectedImageIndex are positions in the ImageList of whatever
                // TreeView later shows the node; on a node that is not yet in a tree they are only
                // stored, so the icons travel with the node into any tree it is added to.
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;

                // A switched-on option gets a two-level child: a caption node (image 211) holding
                // a value node (image 212). Switched-off options get no children, so their entries
                // have nothing to expand.
                TreeNode tn2 = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = @"AgentShutdownAfter",
                    Text = @"Shutdown Time"
                };

                // The shown text is read from the repository's AgentConfigurationSettings by exact
                // name. FirstOrDefault gives null when no entry has that name, and reading Value
                // then throws a NullReferenceException, so the named setting must exist whenever
                // this branch runs.
                TreeNode tn3 = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = _agentSettings.AgentPowerSettings.ShutdownAfter,
                    Text = _agentSettings.DataRepository.AgentConfigurationSettings.FirstOrDefault(
                        s => s.Name == "AgentShutdownAfter").Value
                };

                // The value node goes under the caption node before the caption joins the parent,
                // giving the depth option, then caption, then value.
                tn2.Nodes.Add(tn3);
                // After this call the option has exactly one child, and the caption has exactly
                // one child. Traced with ShutdownAfterEnabled true: tn reads "Shutdown At
                // Specified Time (HH:MM):", its child reads "Shutdown Time", and the grandchild
                // shows the repository's text for AgentShutdownAfter.
                tn.Nodes.Add(tn2);
            }
            else
            {
                // Nothing is read from AgentConfigurationSettings in this branch, so a repository
                // without the AgentShutdownAfter entry causes no exception while the option is
                // off.
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            // Added after its children are attached, so the list holds the finished subtree.
            tnList.Add(tn);

            // The variable is reused for the next entry. The earlier node is already in tnList, so
            // overwriting the reference does not lose it.
            tn = new TreeNode
            {
                Tag = @"AgentShutdownAfterIdleEnabled",
                Text = @"Shutdown When Idle (Seconds):"
            };

            // This flag is read independently of ShutdownAfterEnabled, so both shutdown entries,
            // either one or neither may end up with children. With both true, the first two nodes
            // in tnList are expandable and the third is not.
            if (_agentSettings.AgentPowerSettings.ShutdownAfterIdleEnabled)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;

                // The caption's Tag matches the name used to look up the value text below, just as
                // the first caption's Tag matches AgentShutdownAfter, so each power caption's Tag
                // names the setting its child shows.
                TreeNode tn2 = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = @"AgentShutdownAfterIdleTime",
                    Text = @"Idle Time"
                };

                // The displayed value comes from the setting named "AgentShutdownAfterIdleTime".
                // It has the same rule as above: a missing name makes Value throw.
                TreeNode tn3 = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = _agentSettings.AgentPowerSettings.ShutdownAfter,
                    Text = _agentSettings.DataRepository.AgentConfigurationSettings.FirstOrDefault(
                        s => s.Name == "AgentShutdownAfterIdleTime").Value
                };

                // Same order as the first option: the value goes under its caption before the
                // caption is attached to the option node.
                tn2.Nodes.Add(tn3);
                tn.Nodes.Add(tn2);
            }
            else
            {
                // As with the first option, the off state skips the repository lookup, so the
                // AgentShutdownAfterIdleTime entry is needed only when idle shutdown is on.
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            // This node becomes index 1 of tnList, after the timed-shutdown entry at index 0.
            tnList.Add(tn);

            // This is a plain toggle, with no child value shown whether it is on or off.
            tn = new TreeNode
            {
                Tag = @"AgentSuspendInsteadOfShutdown",
                Text = @"Suspend Instead Of Shutdown"
            };

            // The suspend flag is not tied to either shutdown flag here. Its icon can show on
            // while both shutdown options are off, because each node reflects only its own flag.
            if (_agentSettings.AgentPowerSettings.SuspendInsteadOfShutdown)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            // tnList now holds exactly three top-level nodes: timed shutdown at 0, idle shutdown
            // at 1, suspend at 2.
            tnList.Add(tn);

            // AddRange appends rather than replaces. Calling this method again without clearing
            // the list first would add the same three entries a second time.
            _agentSqlSettingsCat9List.AddRange(tnList);
        }

        /// <summary>
        /// Builds one toggle entry per filters-processing flag and appends all twelve to
        /// _agentSqlSettingsCat6List. None of these entries has children.
        /// </summary>
        private void ProcessAgentSettingsAdvancedProcessingTreeNode()
        {
            // A fresh list and fresh TreeNode objects are made on every call, so the nodes
            // appended to the category list are never the same instances an earlier call produced.
            var tnList = new List<TreeNode>();
            // Declared without a value. Every block below assigns a new node before the variable
            // is read, which satisfies the compiler's definite-assignment rule.
            TreeNode tn;

            // Tags in this group follow the pattern "enforceVUEM" plus subject plus
            // "FiltersProcessing", which differs in prefix and casing from the property names.
            // Code that finds these nodes by Tag must use these literal strings.
            tn = new TreeNode
            {
                Tag = @"enforceVUEMAppsFiltersProcessing",
                Text = @"Enforce Applications Filters Processing"
            };

            // The same 244/215 icon rule applies to every flag in this group, each read from
            // _agentSettings.FiltersProcessing.
            if (_agentSettings.FiltersProcessing.EnforceAppsFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            // First of the twelve entries this method produces, at index 0.
            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMPrintersFiltersProcessing",
                Text = @"Enforce Printers Filters Processing"
            };

            // Printers comes second here and also second in the reconnection group, so those two
            // categories list their subjects in the same order.
            if (_agentSettings.FiltersProcessing.EnforcePrintersFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMNetDrivesFiltersProcessing",
                Text = @"Enforce Network Drives Filters Processing"
            };

            if (_agentSettings.FiltersProcessing.EnforceNetDrivesFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }
            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMVirtualDrivesFiltersProcessing",
                Text = @"Enforce Virtual Drives Filters Processing"
            };

            // Virtual drives sit at index 3 in this group, whereas the advanced-options builder
            // places its virtual-drives enforce entry second.
            if (_agentSettings.FiltersProcessing.EnforceVirtualDrivesFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMRegValuesFiltersProcessing",
                Text = @"Enforce Registry Values Filters Processing"
            };

            // Registry values appear in this group and in the revert group, but the
            // advanced-options builder has no enforce-execution entry for them.
            if (_agentSettings.FiltersProcessing.EnforceRegValuesFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMEnvVariablesFiltersProcessing",
                Text = @"Enforce Environment Variables Filters Processing"
            };

            if (_agentSettings.FiltersProcessing.EnforceEnvVariablesFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMPortsFiltersProcessing",
                Text = @"Enforce Ports Filters Processing"
            };

            // Ports takes index 6. Ports also has an enforce entry in the advanced-options
            // builder, but no revert entry.
            if (_agentSettings.FiltersProcessing.EnforcePortsFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMIniFilesOpsFiltersProcessing",
                Text = @"Enforce Ini Files Operations Filters Processing"
            };

            // Ini files operations, external tasks and file system operations appear here and in
            // the reconnection group. The advanced-options builder has neither enforce nor revert
            // entries for any of them.
            if (_agentSettings.FiltersProcessing.EnforceIniFilesOpsFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMExtTasksFiltersProcessing",
                Text = @"Enforce External Tasks Filters Processing"
            };

            if (_agentSettings.FiltersProcessing.EnforceExtTasksFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMFileSystemOpsFiltersProcessing",
                Text = @"Enforce File System Operations Filters Processing"
            };

            if (_agentSettings.FiltersProcessing.EnforceFileSystemOpsFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMUserDSNsFiltersProcessing",
                Text = @"Enforce User DSNs Filters Processing"
            };

            // The property is spelled EnforceUserDsNs while the Tag keeps "UserDSNs". The Tag
            // string, not the property name, is what identifies this node.
            if (_agentSettings.FiltersProcessing.EnforceUserDsNsFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceVUEMFileAssocsFiltersProcessing",
                Text = @"Enforce File Associations Filters Processing"
            };

            if (_agentSettings.FiltersProcessing.EnforceFileAssocsFiltersProcessing)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            // tnList now holds all twelve nodes, from applications at index 0 to file associations
            // at index 11, in creation order.
            tnList.Add(tn);

            // Appends to the existing contents of the category list, so repeated calls duplicate
            // the entries.
            _agentSqlSettingsCat6List.AddRange(tnList);
        }

        /// <summary>
        /// Builds one toggle entry per reconnection action, read from
        /// _agentSettings.ReconnectionActions, and appends them to _agentSqlSettingsCat5List in the
        /// order created here.
        /// </summary>
        private void ProcessAgentSettingsReconnectionActionsTreeNode()
        {
            // Builds twelve leaf entries covering the same subjects, in the same order, as the
            // filters-processing group. Index n in one of these two category lists and index n in
            // the other therefore refer to the same kind of item.
            var tnList = new List<TreeNode>();
            TreeNode tn;

            // Tags here follow the pattern "processVUEM" plus subject plus "OnReconnect". They
            // differ in casing from the ProcessVuem property names they mirror.
            tn = new TreeNode
            {
                Tag = @"processVUEMAppsOnReconnect",
                Text = @"Process Applications"
            };

            // On shows icon 244, off shows icon 215. The Tag keeps the setting name in either
            // state.
            if (_agentSettings.ReconnectionActions.ProcessVuemAppsOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMPrintersOnReconnect",
                Text = @"Process Printers"
            };

            if (_agentSettings.ReconnectionActions.ProcessVuemPrintersOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMNetDrivesOnReconnect",
                Text = @"Process Network Drives"
            };

            if (_agentSettings.ReconnectionActions.ProcessVuemNetDrivesOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMVirtualDrivesOnReconnect",
                Text = @"Process Virtual Drives"
            };

            // Virtual drives at index 3, matching its position in the filters-processing list.
            if (_agentSettings.ReconnectionActions.ProcessVuemVirtualDrivesOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMRegValuesOnReconnect",
                Text = @"Process Registry Values"
            };

            if (_agentSettings.ReconnectionActions.ProcessVuemRegValuesOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMEnvVariablesOnReconnect",
                Text = @"Process Environment Variables"
            };

            if (_agentSettings.ReconnectionActions.ProcessVuemEnvVariablesOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            // Ports is index 6. The revert group has no ports entry, but the enforce group does.
            tn = new TreeNode
            {
                Tag = @"processVUEMPortsOnReconnect",
                Text = @"Process Ports"
            };

            if (_agentSettings.ReconnectionActions.ProcessVuemPortsOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMIniFilesOpsOnReconnect",
                Text = @"Process Ini Files Operations"
            };

            if (_agentSettings.ReconnectionActions.ProcessVuemIniFilesOpsOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMExtTasksOnReconnect",
                Text = @"Process External Tasks"
            };

            if (_agentSettings.ReconnectionActions.ProcessVuemExtTasksOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMFileSystemOpsOnReconnect",
                Text = @"Process File System Operations"
            };

            if (_agentSettings.ReconnectionActions.ProcessVuemFileSystemOpsOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMUserDSNsOnReconnect",
                Text = @"Process User DSNs"
            };

            // The same DSN spelling split as in the filters group: the property is
            // ProcessVuemUserDsNsOnReconnect, while the Tag uses "UserDSNs".
            if (_agentSettings.ReconnectionActions.ProcessVuemUserDsNsOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"processVUEMFileAssocsOnReconnect",
                Text = @"Process File Associations"
            };

            if (_agentSettings.ReconnectionActions.ProcessVuemFileAssocsOnReconnect)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            // All twelve reconnection nodes are now collected, with file associations last at
            // index 11.
            tnList.Add(tn);

            // Like the other builders, this appends rather than replaces the contents of the
            // category list.
            _agentSqlSettingsCat5List.AddRange(tnList);
        }

        /// <summary>
        /// Combines three settings groups into one category: EnforceExecution flags first, then
        /// RevertProcessing flags, then automatic refresh. The resulting order in
        /// _agentSqlSettingsCat4List follows that sequence.
        /// </summary>
        private void ProcessAgentSettingsAdvancedOptionsTreeNode()
        {
            // This builder collects fifteen nodes: six enforce entries at indices 0 to 5, eight
            // revert entries at 6 to 13, and the automatic-refresh entry at 14.
            var tnList = new List<TreeNode>();
            TreeNode tn;

            tn = new TreeNode
            {
                Tag = @"enforceProcessVUEMApps",
                Text = @"Enforce Applications Processing"
            };

            // Each enforce flag becomes a leaf entry using the 244/215 icon pair.
            if (_agentSettings.EnforceExecution.EnforceProcessVuemApps)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            // Virtual drives comes second here, before printers and network drives. In the filters
            // and reconnection groups it is fourth, so positions in this category do not line up
            // with those lists.
            tn = new TreeNode
            {
                Tag = @"enforceProcessVUEMVirtualDrives",
                Text = @"Enforce Virtual Drives Processing"
            };

            if (_agentSettings.EnforceExecution.EnforceProcessVuemVirtualDrives)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceProcessVUEMPrinters",
                Text = @"Enforce Printers Processing"
            };

            if (_agentSettings.EnforceExecution.EnforceProcessVuemPrinters)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceProcessVUEMNetDrives",
                Text = @"Enforce Network Drives Processing"
            };

            if (_agentSettings.EnforceExecution.EnforceProcessVuemNetDrives)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceProcessVUEMEnvVariables",
                Text = @"Enforce Environment Variables Processing"
            };

            if (_agentSettings.EnforceExecution.EnforceProcessVuemEnvVariables)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"enforceProcessVUEMPorts",
                Text = @"Enforce Ports Processing"
            };

            if (_agentSettings.EnforceExecution.EnforceProcessVuemPorts)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            // Ports closes the enforce entries at index 5.
            tnList.Add(tn);

            // Revert options are read from _agentSettings.RevertProcessing and not from
            // EnforceExecution, even though they share this category.
            tn = new TreeNode
            {
                Tag = @"revertUnassignedVUEMApps",
                Text = @"Revert Unassigned Applications"
            };

            // First revert entry, at index 6. Tags in this run follow the pattern
            // "revertUnassignedVUEM" plus subject.
            if (_agentSettings.RevertProcessing.RevertUnassignedVuemApps)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"revertUnassignedVUEMPrinters",
                Text = @"Revert Unassigned Printers"
            };

            if (_agentSettings.RevertProcessing.RevertUnassignedVuemPrinters)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"revertUnassignedVUEMNetDrives",
                Text = @"Revert Unassigned Network Drives"
            };

            if (_agentSettings.RevertProcessing.RevertUnassignedVuemNetDrives)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"revertUnassignedVUEMVirtualDrives",
                Text = @"Revert Unassigned Virtual Drives"
            };

            if (_agentSettings.RevertProcessing.RevertUnassignedVuemVirtualDrives)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"revertUnassignedVUEMRegValues",
                Text = @"Revert Unassigned Registry Values"
            };

            if (_agentSettings.RevertProcessing.RevertUnassignedVuemRegValues)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"revertUnassignedVUEMEnvVariables",
                Text = @"Revert Unassigned Environment Variables"
            };

            if (_agentSettings.RevertProcessing.RevertUnassignedVuemEnvVariables)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"revertUnassignedVUEMUserDSNs",
                Text = @"Revert Unassigned User DSNs"
            };

            // The property is spelled RevertUnassignedVuemUserDsNs while the Tag is
            // "revertUnassignedVUEMUserDSNs". The Tag string is the identifier.
            if (_agentSettings.RevertProcessing.RevertUnassignedVuemUserDsNs)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            tnList.Add(tn);

            tn = new TreeNode
            {
                Tag = @"revertUnassignedVUEMFileAssocs",
                Text = @"Revert Unassigned File Associations"
            };

            if (_agentSettings.RevertProcessing.RevertUnassignedVuemFileAssocs)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;
            }
            else
            {
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            // With file associations added at index 13, tnList holds fourteen leaf nodes before
            // the refresh entry.
            tnList.Add(tn);

            // This is the only entry in this category that can carry a child value. It gets one
            // only while automatic refresh is enabled.
            tn = new TreeNode
            {
                Tag = @"EnableUIAgentAutomaticRefresh",
                Text = @"Enable Automatic Refresh"
            };

            // A third settings object, AutomaticRefresh, supplies this flag. It is separate from
            // both EnforceExecution and RevertProcessing.
            if (_agentSettings.AutomaticRefresh.EnableUiAgentAutomaticRefresh)
            {
                tn.ImageIndex = 244;
                tn.SelectedImageIndex = 244;

                // The caption's Tag "RefreshDelay" is a fixed label that does not match the delay
                // property's name. The power captions differ here, since their Tags match the
                // names used for their value lookups.
                TreeNode tn2 = new TreeNode
                {
                    ImageIndex = 211,
                    SelectedImageIndex = 211,
                    Tag = @"RefreshDelay",
                    Text = @"Refresh Delay"
                };

                // The delay is used directly as both Tag and Text, so it is shown exactly as
                // stored, with no unit or formatting added. It is not looked up in the repository
                // like the power values are.
                TreeNode tn3 = new TreeNode
                {
                    ImageIndex = 212,
                    SelectedImageIndex = 212,
                    Tag = _agentSettings.AutomaticRefresh.UiAgentAutomaticRefreshDelay,
                    Text = _agentSettings.AutomaticRefresh.UiAgentAutomaticRefreshDelay
                };

                // TreeNode.Text is a string, so UiAgentAutomaticRefreshDelay must be a string for
                // the initializer above to compile. Tag then refers to that same string object.
                tn2.Nodes.Add(tn3);
                // Same nesting as the power options: the option node, then the "Refresh Delay"
                // caption, then the delay value.
                tn.Nodes.Add(tn2);
            }
            else
            {
                // When refresh is off, this entry stays a childless leaf like the fourteen before
                // it, and the delay value is not read.
                tn.ImageIndex = 215;
                tn.SelectedImageIndex = 215;
            }

            // The refresh node is added last, at index 14, so it ends this method's group.
            tnList.Add(tn);

            // Appends the finished group in one call. Repeated calls without clearing the list
            // duplicate the entries.
            _agentSqlSettingsCat4List.AddRange(tnList);
        }
    }
}
