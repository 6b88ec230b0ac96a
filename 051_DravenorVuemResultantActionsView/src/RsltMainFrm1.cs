/*
 * Main ribbon window that shows result trees for applied and excluded actions, group membership,
 * agent settings, environmental settings and USV settings, plus a read-only log pane. The
 * constructor creates one logger and one settings object and hands both to three controllers, and
 * routes the logger's entries into the log pane through the UI thread. Population starts only from
 * the Shown event, after the window is on screen, while Load only prepares the log pane and theme.
 * RebuildTreeview recreates the root nodes and keeps each one in a field, so IsRootNode can
 * recognise category headers by reference. Closing needs a confirmed Yes, tracked by a flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Ui;

namespace Dravenor.Vuem.ResultantActionsViewer
{
    public partial class RsltMainFrm1 : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        /// <summary>
        /// All three controllers receive the same logger and settings instances in the constructor,
        /// so they share one configuration and one log stream.
        /// </summary>
        private readonly IVuemFilterController _filterManager;
        private readonly Agent.Controllers.AgentUtilitiesHelper _agentUtilitiesHelper;
        private readonly VuemAgentHistoryController _vuemAgentHistoryController;

        private const bool AgentDebugMode = false;
        /// <summary>
        /// Starts as an empty string rather than null, so string operations on it are valid before
        /// a name is assigned.
        /// </summary>
        private string _fullUserName = string.Empty;

        #region - User/Computer membership -

        private readonly Utilities.Common.ILogger _logger;
        private readonly Agents.Configuration.IAgentSettings _agentSettings;

        /// <summary>
        /// Public field holding a task that produces group names; it is not assigned in the field
        /// initializer, so it stays null until set.
        /// </summary>
        public Task<IList<string>> GetUserGroupsAsync;

        internal List<string> UserGroups;

        #endregion

        #region - TreeView filling -

        /// <summary>
        /// One lock object per node list below; the set ending in 1 and the set ending in 2 mirror
        /// each other, except that the GPO lock and list exist only in the first set.
        /// </summary>
        private readonly object _appsList1Locker = new object();
        private readonly object _printersList1Locker = new object();
        private readonly object _netDrivesList1Locker = new object();
        private readonly object _virtualDrivesList1Locker = new object();
        private readonly object _regValuesList1Locker = new object();
        private readonly object _envVariablesList1Locker = new object();
        private readonly object _portsList1Locker = new object();
        private readonly object _iniFilesOpsList1Locker = new object();
        private readonly object _extTasksList1Locker = new object();
        private readonly object _fileSystemOpsList1Locker = new object();
        private readonly object _userDsnList1Locker = new object();
        private readonly object _fileAssocsList1Locker = new object();

        private readonly object _gpoList1Locker = new object();
        private readonly object _agsList1Locker = new object();

        private readonly object _appsList2Locker = new object();
        private readonly object _printersList2Locker = new object();
        private readonly object _netDrivesList2Locker = new object();
        private readonly object _virtualDrivesList2Locker = new object();
        private readonly object _regValuesList2Locker = new object();
        private readonly object _envVariablesList2Locker = new object();
        private readonly object _portsList2Locker = new object();
        private readonly object _iniFilesOpsList2Locker = new object();
        private readonly object _extTasksList2Locker = new object();
        private readonly object _fileSystemOpsList2Locker = new object();
        private readonly object _userDsnList2Locker = new object();
        private readonly object _fileAssocsList2Locker = new object();

        private readonly object _agsList2Locker = new object();

        /// <summary>
        /// Node lists are readonly references, so their contents can change but the list objects
        /// themselves are never replaced.
        /// </summary>
        private readonly List<TreeNode> _appsList1 = new List<TreeNode>();
        private readonly List<TreeNode> _printersList1 = new List<TreeNode>();
        private readonly List<TreeNode> _netDrivesList1 = new List<TreeNode>();
        private readonly List<TreeNode> _virtualDrivesList1 = new List<TreeNode>();
        private readonly List<TreeNode> _regValuesList1 = new List<TreeNode>();
        private readonly List<TreeNode> _envVariablesList1 = new List<TreeNode>();
        private readonly List<TreeNode> _portsList1 = new List<TreeNode>();
        private readonly List<TreeNode> _iniFilesOpsList1 = new List<TreeNode>();
        private readonly List<TreeNode> _extTasksList1 = new List<TreeNode>();
        private readonly List<TreeNode> _fileSystemOpsList1 = new List<TreeNode>();
        private readonly List<TreeNode> _userDsnList1 = new List<TreeNode>();
        private readonly List<TreeNode> _fileAssocsList1 = new List<TreeNode>();
        private readonly List<TreeNode> _gposList1 = new List<TreeNode>();
        private readonly List<TreeNode> _agsList1 = new List<TreeNode>();

        private readonly List<TreeNode> _appsList2 = new List<TreeNode>();
        private readonly List<TreeNode> _printersList2 = new List<TreeNode>();
        private readonly List<TreeNode> _netDrivesList2 = new List<TreeNode>();
        private readonly List<TreeNode> _virtualDrivesList2 = new List<TreeNode>();
        private readonly List<TreeNode> _regValuesList2 = new List<TreeNode>();
        private readonly List<TreeNode> _envVariablesList2 = new List<TreeNode>();
        private readonly List<TreeNode> _portsList2 = new List<TreeNode>();
        private readonly List<TreeNode> _iniFilesOpsList2 = new List<TreeNode>();
        private readonly List<TreeNode> _extTasksList2 = new List<TreeNode>();
        private readonly List<TreeNode> _fileSystemOpsList2 = new List<TreeNode>();
        private readonly List<TreeNode> _userDsnList2 = new List<TreeNode>();
        private readonly List<TreeNode> _fileAssocsList2 = new List<TreeNode>();
        private readonly List<TreeNode> _agsList2 = new List<TreeNode>();

        private readonly List<TreeNode> _agentRegSettingsList = new List<TreeNode>();

        private readonly List<TreeNode> _agentSqlSettingsCat1List = new List<TreeNode>();
        private readonly List<TreeNode> _agentSqlSettingsCat2List = new List<TreeNode>();
        private readonly List<TreeNode> _agentSqlSettingsCat3List = new List<TreeNode>();
        private readonly List<TreeNode> _agentSqlSettingsCat4List = new List<TreeNode>();
        private readonly List<TreeNode> _agentSqlSettingsCat5List = new List<TreeNode>();
        private readonly List<TreeNode> _agentSqlSettingsCat6List = new List<TreeNode>();
        private readonly List<TreeNode> _agentSqlSettingsCat7List = new List<TreeNode>();
        private readonly List<TreeNode> _agentSqlSettingsCat8List = new List<TreeNode>();
        private readonly List<TreeNode> _agentSqlSettingsCat9List = new List<TreeNode>();

        private readonly List<TreeNode> _agentEnvSettingsCat1List = new List<TreeNode>();
        private readonly List<TreeNode> _agentEnvSettingsCat2List = new List<TreeNode>();
        private readonly List<TreeNode> _agentEnvSettingsCat3List = new List<TreeNode>();
        private readonly List<TreeNode> _agentEnvSettingsCat4List = new List<TreeNode>();
        private readonly List<TreeNode> _agentEnvSettingsCat5List = new List<TreeNode>();
        private readonly List<TreeNode> _agentEnvSettingsCat6List = new List<TreeNode>();

        private readonly List<TreeNode> _agentUsvSettingsCat1List = new List<TreeNode>();
        private readonly List<TreeNode> _agentUsvSettingsCat2List = new List<TreeNode>();
        private readonly List<TreeNode> _agentUsvSettingsCat3List = new List<TreeNode>();

        /// <summary>
        /// Static, so one dictionary is shared by every instance of this form; it has no
        /// initializer and is null until assigned.
        /// </summary>
        private static ConcurrentDictionary<VUEMItem, string> _workingSet;

        /// <summary>
        /// Set only after the user confirms exit; FormClosing cancels every close while it is
        /// false.
        /// </summary>
        private bool _exitAllowed;


        /// <summary>
        /// Root node references are replaced each time the build methods run, so only the nodes
        /// from the latest build match in IsRootNode.
        /// </summary>
        private TreeNode _siteNode1;
        private TreeNode _appsNode1;
        private TreeNode _printersNode1;
        private TreeNode _netDrivesNode1;
        private TreeNode _virtualDrivesNode1;
        private TreeNode _drivesNode1;
        private TreeNode _regValuesNode1;
        private TreeNode _envVariablesNode1;
        private TreeNode _portsNode1;
        private TreeNode _iniFilesOpsNode1;
        private TreeNode _extTasksNode1;
        private TreeNode _fileSystemOpsNode1;
        private TreeNode _userDsnNode1;
        private TreeNode _fileAssocsNode1;
        private TreeNode _gposNode1;
        private TreeNode _agsNode1;

        private TreeNode _agsNode2;
        private TreeNode _siteNode2;
        private TreeNode _appsNode2;
        private TreeNode _printersNode2;
        private TreeNode _netDrivesNode2;
        private TreeNode _virtualDrivesNode2;
        private TreeNode _drivesNode2;
        private TreeNode _regValuesNode2;
        private TreeNode _envVariablesNode2;
        private TreeNode _portsNode2;
        private TreeNode _iniFilesOpsNode2;
        private TreeNode _extTasksNode2;
        private TreeNode _fileSystemOpsNode2;
        private TreeNode _userDsnNode2;
        private TreeNode _fileAssocsNode2;

        private TreeNode _userNode3;

        private TreeNode _agentGlobalSettings;
        private TreeNode _agentSqlSettings;
        private TreeNode _agentSqlSettingsCat1;
        private TreeNode _agentSqlSettingsCat2;
        private TreeNode _agentSqlSettingsCat3;
        private TreeNode _agentSqlSettingsCat4;
        private TreeNode _agentSqlSettingsCat5;
        private TreeNode _agentSqlSettingsCat6;
        private TreeNode _agentSqlSettingsCat7;
        private TreeNode _agentSqlSettingsCat8;
        private TreeNode _agentSqlSettingsCat9;
        private TreeNode _agentProcessEnvSettings;
        private TreeNode _agentProcessEnvSettingsForAdmins;
        private TreeNode _agentEnvSettingsCat1;
        private TreeNode _agentEnvSettingsCat2;
        private TreeNode _agentEnvSettingsCat3;
        private TreeNode _agentEnvSettingsCat4;
        private TreeNode _agentEnvSettingsCat5;
        private TreeNode _agentEnvSettingsCat6;
        private TreeNode _agentProcessUsvSettings;
        private TreeNode _agentProcessUsvSettingsForAdmins;
        private TreeNode _agentUsvSettingsCat1;
        private TreeNode _agentUsvSettingsCat2;
        private TreeNode _agentUsvSettingsCat3;

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.PanelControl panelActionResults;
        private DevExpress.XtraEditors.GroupControl groupActionResults;
        private DevExpress.XtraEditors.PanelControl panelActions;
        private DevExpress.XtraEditors.GroupControl groupActions;
        private DevExpress.XtraEditors.SimpleButton btnExit;
        private DevExpress.XtraEditors.SimpleButton btnRefresh;
        private ImageList imageList1;
        private DevExpress.XtraTab.XtraTabControl tabControlActions;
        private DevExpress.XtraTab.XtraTabPage tabAppliedActions;
        private DevExpress.XtraTab.XtraTabPage tabExcludedActions;
        private Dravenor.Ui.Elements.TreeViewEx tvExcludedActions;
        private DevExpress.XtraTab.XtraTabPage tabAgentSettings;
        private Dravenor.Ui.Elements.TreeViewEx tvAgentSettings;
        private DevExpress.XtraTab.XtraTabPage tabUserGroupMembership;
        private Dravenor.Ui.Elements.TreeViewEx tvUserGroupMembership;
        private DevExpress.XtraTab.XtraTabPage tabLogs;
        private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage1;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup1;
        private DevExpress.XtraBars.Ribbon.RibbonStatusBar ribbonStatusBar1;
        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel1;
        private DevExpress.XtraBars.BarButtonItem btnRibbonRefresh;
        private DevExpress.XtraBars.BarButtonItem btnRibbonExit;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup2;
        private DevExpress.XtraTab.XtraTabPage tabEnvironmentalSettings;
        private Dravenor.Ui.Elements.TreeViewEx tvEnvironmentalSettings;
        private DevExpress.XtraBars.BarCheckItem cbxRibbonDebugMode;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup3;
        private DevExpress.XtraTab.XtraTabPage tabUSVSettings;
        private Dravenor.Ui.Elements.TreeViewEx tvUSVSettings;
        private Dravenor.Ui.Elements.TreeViewEx tvAppliedActions;
        private DevExpress.XtraBars.BarStaticItem barStaticItem1;
        private DevExpress.XtraEditors.PanelControl panelMain;
        private DevExpress.XtraEditors.MemoEdit memoEditLogs;
        private DevExpress.XtraSplashScreen.SplashScreenManager splashScreenManager1;

        /// <summary>
        /// Ignores both arguments and only calls MinimizeUsedMemory whenever the event it is
        /// attached to fires.
        /// </summary>
        private void FormsClosingListener(object sender, EventArgs args)
        {
            MinimizeUsedMemory();
        }

        /// <summary>
        /// The logger can raise entries from any thread, while the memo must only be touched on the
        /// thread that owns the form.
        /// </summary>
        private void OnLogUpdated(string message)
        {
            // Returning early keeps messages that arrive after the form is gone from being posted
            // to a disposed control.
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                // BeginInvoke queues the write without blocking the logging thread, so the logger
                // does not wait for the UI to repaint.
                BeginInvoke((Action)delegate { WriteLogMessage(message); });
                return;
            }

            WriteLogMessage(message);
        }

        /// <summary>
        /// Appending through the inner TextBox adds only the new line instead of reassigning the
        /// whole text, and ScrollToCaret keeps the newest entry in view.
        /// </summary>
        private void WriteLogMessage(string message)
        {
            try
            {
                // If no inner TextBox is found, the call on the null result throws and the catch
                // below discards it, so that message is dropped silently.
                GetInnerTextBox(memoEditLogs).AppendText(message + Environment.NewLine);
                memoEditLogs.ScrollToCaret();
            }
            catch (Exception)
            {
                //ignore - Exception can happen...
            }
        }

        /// <summary>
        /// Returns the first TextBox among the editor's child controls, or null when the editor is
        /// null or has no such child.
        /// </summary>
        private static TextBox GetInnerTextBox(TextEdit editor)
        {
            return editor?.Controls.OfType<TextBox>().FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// The order matters: the controls must exist before the logger event is wired, because an
        /// entry handled after wiring writes straight into memoEditLogs.
        /// </summary>
        public RsltMainFrm1()
        {
            InitializeComponent();

            // -----------------------------------
            _logger = new Agent.Logging.EventLogger();
            // Settings take the logger, and the logger then takes the settings back through its
            // Settings property, so each can reach the other.
            _agentSettings = new Agents.Configuration.AgentSettings(_logger);
            var logger = _logger as Agent.Logging.EventLogger;

            // The cast always succeeds here because _logger was just created as an EventLogger;
            // the check only guards against that assignment changing.
            if (logger != null)
            {
                logger.Settings = _agentSettings;
                logger.NewLogEntry += OnLogUpdated;
            }

            // -----------------------------------
            _filterManager = new VuemFilterController(_logger, _agentSettings);
            _agentUtilitiesHelper = new Agent.Controllers.AgentUtilitiesHelper(_logger, _agentSettings);
            _vuemAgentHistoryController = new VuemAgentHistoryController(_logger, _agentSettings);

            // Subscribed in code, so PopulateResults runs on the first showing of the window
            // rather than during Load, when the form is not yet visible.
            Shown += rsltMainFrm1_Shown;
        }

        private void rsltMainFrm1_Shown(object sender, EventArgs e)
        {
            // The wait interface is prepared before population so it is in place while the results
            // load.
            InitWaitInterface();
            PopulateResults();
        }

        /// <summary>
        /// Any failure here is swallowed so that a theme or registry problem never stops the form
        /// from loading.
        /// </summary>
        private void rsltMainFrm1_Load(object sender, EventArgs e)
        {
            try
            {
                memoEditLogs.ResetText();
                // The log pane is filled only by WriteLogMessage; read-only mode keeps the user
                // from editing it, and the background is forced to white.
                memoEditLogs.Properties.ReadOnly = true;
                memoEditLogs.BackColor = Color.White;

                Common.Ui.DevExpressHelper.ApplyThemeFromRegistry();
            }
            catch (Exception)
            {
                //ignore any exception at this point
            }
        }

        /// <summary>
        /// Handles every close reason the same way, since e.CloseReason is never checked.
        /// </summary>
        private void rsltMainFrm1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_exitAllowed)
            {
                // The first attempt is always cancelled; on Yes the flag is set and Close runs
                // again, re-entering this handler, which then lets the close through because
                // _exitAllowed is now true. On No the window simply stays open.
                e.Cancel = true;
                if (XtraMessageBox.Show("Are you sure you want to exit?", "Exit Application Dialog", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    _exitAllowed = true;
                    Close();
                }

                return;
            }
        }

        /// <summary>
        /// Compares by reference against the category header fields; site nodes, the process nodes,
        /// _userNode3 and the agent global and SQL parent nodes are not in the list and so return
        /// false. Before the trees are built those fields are null, so a null argument then matches
        /// and returns true.
        /// </summary>
        private bool IsRootNode(TreeNode mynode)
        {
            if (mynode == _gposNode1) return true;
            if (mynode == _agsNode1) return true;
            if (mynode == _appsNode1) return true;
            if (mynode == _printersNode1) return true;
            if (mynode == _drivesNode1) return true;
            if (mynode == _netDrivesNode1) return true;
            if (mynode == _virtualDrivesNode1) return true;
            if (mynode == _regValuesNode1) return true;
            if (mynode == _envVariablesNode1) return true;
            if (mynode == _portsNode1) return true;
            if (mynode == _iniFilesOpsNode1) return true;
            if (mynode == _extTasksNode1) return true;
            if (mynode == _fileSystemOpsNode1) return true;
            if (mynode == _userDsnNode1) return true;
            if (mynode == _fileAssocsNode1) return true;

            if (mynode == _agsNode2) return true;
            if (mynode == _appsNode2) return true;
            if (mynode == _printersNode2) return true;
            if (mynode == _drivesNode2) return true;
            if (mynode == _netDrivesNode2) return true;
            if (mynode == _virtualDrivesNode2) return true;
            if (mynode == _regValuesNode2) return true;
            if (mynode == _envVariablesNode2) return true;
            if (mynode == _portsNode2) return true;
            if (mynode == _iniFilesOpsNode2) return true;
            if (mynode == _extTasksNode2) return true;
            if (mynode == _fileSystemOpsNode2) return true;
            if (mynode == _userDsnNode2) return true;
            if (mynode == _fileAssocsNode2) return true;

            if (mynode == _agentSqlSettingsCat1) return true;
            if (mynode == _agentSqlSettingsCat2) return true;
            if (mynode == _agentSqlSettingsCat3) return true;
            if (mynode == _agentSqlSettingsCat4) return true;
            if (mynode == _agentSqlSettingsCat5) return true;
            if (mynode == _agentSqlSettingsCat6) return true;
            if (mynode == _agentSqlSettingsCat7) return true;
            if (mynode == _agentSqlSettingsCat8) return true;
            if (mynode == _agentSqlSettingsCat9) return true;

            if (mynode == _agentEnvSettingsCat1) return true;
            if (mynode == _agentEnvSettingsCat2) return true;
            if (mynode == _agentEnvSettingsCat3) return true;
            if (mynode == _agentEnvSettingsCat4) return true;
            if (mynode == _agentEnvSettingsCat5) return true;
            if (mynode == _agentEnvSettingsCat6) return true;

            if (mynode == _agentUsvSettingsCat1) return true;
            if (mynode == _agentUsvSettingsCat2) return true;
            if (mynode == _agentUsvSettingsCat3) return true;

            return false;
        }

        /// <summary>
        /// Rebuilds the root nodes of all six trees, then opens the two site nodes. _siteNode1 and
        /// _siteNode2 must be non-null once the build calls return, or Expand throws.
        /// </summary>
        private void RebuildTreeview()
        {
            BuildAppliedActionsRootNodes();
            BuildExcludedActionsRootNodes();
            BuildUserGroupsRootNodes();
            BuildAgentSettingsRootNodes();
            BuildEnvironmentalSettingsRootNodes();
            BuildUsvSettingsRootNodes();

            _siteNode1.Expand();
            // EnsureVisible scrolls and expands parents as needed so the site node is on screen
            // after the rebuild.
            _siteNode1.EnsureVisible();

            _siteNode2.Expand();
            _siteNode2.EnsureVisible();
        }

        private void BuildUsvSettingsRootNodes()
        {

            // Clearing first makes repeated rebuilds replace the roots instead of adding a second
            // copy of each one.
            tvUSVSettings.Nodes.Clear();

            // The constructor's image indices 1 and 0 are overwritten by the initializer, which
            // runs after the constructor, so both states show the same image.
            _agentProcessUsvSettings = new TreeNode("Process USV Configuration Settings", 1, 0)
            {
                ImageIndex = 215,
                SelectedImageIndex = 215,
                Tag = "usvprocessUSVConfiguration",
                Text = "Process USV Configuration Settings"
            };

            // Process nodes get their own string Tags, which set them apart from the category
            // nodes created below.
            _agentProcessUsvSettingsForAdmins = new TreeNode("Process USV Configuration Settings For Admins", 1, 0)
            {
                ImageIndex = 215,
                SelectedImageIndex = 215,
                Tag = "usvprocessUSVConfigurationForAdmins",
                Text = "Process USV Configuration Settings For Admins"
            };

            _agentUsvSettingsCat1 = new TreeNode("Roaming Profiles Configuration", 1, 0)
            {
                ImageIndex = 117,
                SelectedImageIndex = 117,
                Tag = "",
                Text = "Roaming Profiles Configuration"
            };

            _agentUsvSettingsCat2 = new TreeNode("Roaming Profiles Advanced Configuration", 1, 0)
            {
                ImageIndex = 117,
                SelectedImageIndex = 117,
                Tag = "",
                Text = "Roaming Profiles Advanced Configuration"
            };

            _agentUsvSettingsCat3 = new TreeNode("Folders Redirection", 1, 0)
            {
                ImageIndex = 117,
                SelectedImageIndex = 117,
                Tag = "",
                Text = "Folders Redirection"
            };

            // Nodes appear in array order: the two process nodes first, then the three categories
            // in their numbered order.
            tvUSVSettings.Nodes.AddRange(new[] { _agentProcessUsvSettings, _agentProcessUsvSettingsForAdmins, _agentUsvSettingsCat1, _agentUsvSettingsCat2, _agentUsvSettingsCat3 });
        }

        private void BuildEnvironmentalSettingsRootNodes()
        {
            // Same pattern as the USV tree: clear, recreate every root, store the references in
            // fields, then add them.
            tvEnvironmentalSettings.Nodes.Clear();

            _agentProcessEnvSettings = new TreeNode("Process Environmental Settings", 1, 0)
            {
                ImageIndex = 215,
                SelectedImageIndex = 215,
                Tag = "processEnvironmentalSettings",
                Text = "Process Environmental Settings"
            };

            _agentProcessEnvSettingsForAdmins = new TreeNode("Process Environmental Settings For Admins", 1, 0)
            {
                ImageIndex = 215,
                SelectedImageIndex = 215,
                Tag = "processEnvironmentalSettingsForAdmins",
                Text = "Process Environmental Settings For Admins"
            };

            // The initializer runs after the constructor, so this node's displayed text is the
            // Start Menu wording, not the text passed to the constructor.
            _agentEnvSettingsCat1 = new TreeNode("Windows Appearance", 1, 0)
            {
                ImageIndex = 117,
                SelectedImageIndex = 117,
                Tag = "",
                Text = "Windows Start Menu / Appearance"
            };
            _agentEnvSettingsCat2 = new TreeNode("Windows Explorer", 1, 0)
            {
                ImageIndex = 117,
                SelectedImageIndex = 117,
                Tag = "",
                Text = "Windows Explorer"
            };

            _agentEnvSettingsCat3 = new TreeNode("SBC / HVD Tuning", 1, 0)
            {
                ImageIndex = 117,
                SelectedImageIndex = 117,
                Tag = "",
                Text = "SBC / HVD Tuning"
            };

            _agentEnvSettingsCat4 = new TreeNode("Known Folders Management", 1, 0)
            {
                ImageIndex = 117,
                SelectedImageIndex = 117,
                Tag = "",
                Text = "Known Folders Management"
            };

            _agentEnvSettingsCat5 = new TreeNode("Desktop", 1, 0)
            {
                ImageIndex = 117,
                SelectedImageIndex = 117,
                Tag = "",
                Text = "Desktop"
            };

            _agentEnvSettingsCat6 = new TreeNode("Control Panel", 1, 0)
            {
                ImageIndex = 117,
                SelectedImageIndex = 117,
                Tag = "",
                Text = "Control Panel"
            };

            // Display order differs from the numbering: after the two process nodes come Cat1,
            // Cat5, Cat2, Cat6, Cat4 and Cat3, so "SBC / HVD Tuning" is shown last and "Desktop"
            // second among the categories.
            tvEnvironmentalSettings.Nodes.AddRange(new[] { _agentProcessEnvSettings, _agentProcessEnvSettingsForAdmins, _agentEnvSettingsCat1, _agentEnvSettingsCat5, _agentEnvSettingsCat2, _agentEnvSettingsCat6, _agentEnvSettingsCat4, _agentEnvSettingsCat3 });
        }
    }
}
