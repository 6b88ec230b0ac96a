/*
 * Shows the applications assigned to the current user in a grid and lets the user choose where
 * each one gets shortcuts: desktop, start menu, quick launch, pinned to taskbar or pinned to start
 * menu. When the form is shown, FillGridView starts a background task that reads the user's
 * earlier choices from the history controller, fetches the assigned applications through
 * ApplicationsSelfServiceHelper, and waits for the task. It then turns each filtered application
 * into a grid row. Selecting a row copies its flags into the check boxes. Applying sends them to
 * VuemApplicationExecutor, records the choice in history and reloads the grid. Double-clicking a
 * row, or using the open menu item, launches the application and closes the form.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using Dravenor.Ui.Elements;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Ui;

namespace Dravenor.Vuem.SelfServices
{
    public class BaseManageApplicationsFrm : BaseSelfServiceForm
    {
        #region fields

        private SimpleButton _closeBtn;
        private GroupControl _mainGroupControl;
        private CheckEdit _quickLaunchCheckEdit;
        private CheckEdit _startMenuLocationCheckEdit;
        private CheckEdit _desktopLocationCheckEdit;
        private PanelControl _gridPanelControl;
        private GroupControl _applicationsGroupControl;
        private ImageList _stateImageList;
        private SimpleButton _advancedSettingsBtn;
        private GroupControl _actionsGroupControl;
        private CheckEdit _pinToStartMenuCheckEdit;
        private CheckEdit _pinToTaskBarCheckEdit;
        private ContextMenuStrip _contextMenuStrip;
        private ToolStripMenuItem _advancedSettingsTsk;
        private ToolStripMenuItem _openMenuTsk;
        private IContainer components;
        /// <summary>
        /// Data source of the grid, bound once in InitForm. FillGridView clears and refills it on
        /// every load, so the binding never has to be replaced.
        /// </summary>
        private BindingList<SelfServiceApplication> _userApplications;
        /// <summary>
        /// Applications assigned to the user, as returned by the helper. The list can hold several
        /// entries with the same IdApplication, and UserAssignedAppToSsa merges them per
        /// application.
        /// </summary>
        private IList<VUEMUserAssignedApplication> _userAssignedApplications;
        /// <summary>
        /// The user's earlier shortcut choices, read from history on a background task.
        /// UpdateShortcut keeps it current and writes all of it back after each change.
        /// </summary>
        private List<VUEMUserAssignedApplication> _userSelfAssignedApplications;
        /// <summary>
        /// Started at the top of FillGridView so the history read overlaps the assigned-application
        /// fetch. Its Result is read before any row is built.
        /// </summary>
        private Task<bool> _getPreviouslySelfAssignedApplicationsTsk;
        private VuemAgentHistoryController _vuemAgentHistoryController;
        private ApplicationsSelfServiceHelper _appSelfServiceHelper;
        /// <summary>
        /// Static, so all instances share it. It is reassigned from AgentSettings.WorkingSet on
        /// every load, just before the helper that uses it is created.
        /// </summary>
        private static ConcurrentDictionary<VUEMItem, string> _workingSet;
        private GridControl _mainGridControl;
        protected GridView _mainGridView;
        private GridColumn stateColumn;
        private GridColumn nameColumn;
        private GridColumn _stateIconColumn;
        private RepositoryItemImageComboBox _stateImageComboBox;
        private TableLayoutPanel _optionsTableLayoutPanel;
        private TableLayoutPanel _mainTableLayoutPanel;
        private ToolStripMenuItem _refreshTsk;

        #endregion

        #region constructor
        
        /// <summary>
        /// InitForm uses the controls created by InitializeComponent, so the two calls must stay in
        /// this order.
        /// </summary>
        protected BaseManageApplicationsFrm()
        {
            InitializeComponent();
            InitForm();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, but the base form gets the logger and
        /// settings that InitForm reads through Logger and AgentSettings.
        /// </summary>
        protected BaseManageApplicationsFrm(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            InitializeComponent();
            InitForm();
        }
        
        /// <summary>
        /// Binds the empty list to the grid, creates the history controller, fills in a missing
        /// components path, applies localized captions, disables the option check boxes and applies
        /// the registry theme. No application data is loaded here; that happens in OnShown.
        /// </summary>
        private void InitForm()
        {
            //Inits the datasource
            _userApplications = new BindingList<SelfServiceApplication>();
            _mainGridControl.DataSource = _userApplications;
            _vuemAgentHistoryController = new VuemAgentHistoryController(Logger, AgentSettings);

            // When no components path is configured, the directory of the executing assembly is
            // used, as computed by AssemblyDirectory.
            if (string.IsNullOrEmpty(AgentSettings.RuntimeValues.ComponentsPath))
            {
                AgentSettings.RuntimeValues.ComponentsPath = AssemblyDirectory;
            }

            InitBrandings();

            //Inits Ui
            InitUiState();
            DevExpressHelper.ApplyThemeFromRegistry();
        }

        /// <summary>
        /// Overwrites the captions set by InitializeComponent with localized strings, so it must
        /// run after it. The three context menu items get a trailing space appended to their text.
        /// </summary>
        private void InitBrandings()
        {
            stateColumn.Caption = AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.strColumnState);

            nameColumn.Caption = AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                UiAgentManageApplicationsItems.LstView1NameItem);

            Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.ManageApplicationFormlbl);

            _applicationsGroupControl.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.strApplicationsGroupControl);

            _actionsGroupControl.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.strActionsGroupControl);

            _mainGroupControl.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.strMainGroupControl);

            _desktopLocationCheckEdit.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.DesktopCheckEdit);

            _startMenuLocationCheckEdit.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.StartMenuCheckEdit);

            _quickLaunchCheckEdit.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.QuickLaunchCheckEdit);

            _pinToTaskBarCheckEdit.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.PinnedToTaskBarCheckEdit);
            _pinToStartMenuCheckEdit.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.PinnedToStartMenuCheckEdit);

            _advancedSettingsBtn.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.CreateShortcutsButton);

            _advancedSettingsTsk.Text =
                AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                    UiAgentManageApplicationsItems.CreateShortcutsButton) + @" ";

            _openMenuTsk.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                                    UiAgentManageApplicationsItems.ExecuteMenuItem) + @" "; 

            _closeBtn.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                UiAgentManageApplicationsItems.CloseButton);

            _refreshTsk.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                                UiAgentManageApplicationsItems.RefreshButton) + @" "; 
        }
        #endregion
        
        #region properties
        /// <summary>
        /// Only forwards to the base property. Sealing it stops derived forms from overriding the
        /// Text that InitBrandings and the designer code assign.
        /// </summary>
        public sealed override string Text {
            get => base.Text;
            set => base.Text = value;
        }

        /// <summary>
        /// Hook for derived forms, empty here. FillGridView calls it after starting the history
        /// task and before the helper reads the assigned applications.
        /// </summary>
        protected virtual void InitVuemInformations()
        {
            
        }
        
        /// <summary>
        /// Hook for derived forms, empty here. FillGridView calls it from its finally block, so it
        /// runs after every load, including failed and aborted ones.
        /// </summary>
        protected virtual void CloseDataConnection()
        {
            
        }
  
        #endregion
        
        #region overrided methods

        #region UI Inits

        /// <summary>
        /// Disables all five option check boxes. It runs at startup and whenever no row is
        /// selected. RefreshApplicationChecks enables them again per row.
        /// </summary>
        private void InitUiState()
        {
            _desktopLocationCheckEdit.Enabled = false;
            _startMenuLocationCheckEdit.Enabled = false;
            _quickLaunchCheckEdit.Enabled = false;
            _pinToStartMenuCheckEdit.Enabled = false;
            _pinToTaskBarCheckEdit.Enabled = false;
        }
        #endregion
        
        #region Load and closing events

        /// <summary>
        /// Loads the data after the form is visible. The wait interface starts first, and
        /// LoadUserDatas stops it once FillGridView returns. The load runs on the UI thread.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            InitWaitInterface();
            LoadUserDatas();
            base.OnShown(e);
        }

        /// <summary>
        /// No rows are loaded yet at this point, because the list is only filled in OnShown. So the
        /// settings button starts disabled until a selection change enables it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            _advancedSettingsBtn.Enabled = _mainGridView.SelectedRowsCount > 0;
            base.OnLoad(e);
        }
        #endregion

        #region App display events
        
        /// <summary>
        /// Focus and selection changes both redraw the check boxes, because
        /// RefreshApplicationChecks reads the focused row.
        /// </summary>
        private void mainGridView_FocusedRowChanged(object sender,
            FocusedRowChangedEventArgs e)
        {
            RefreshApplicationChecks();
        }
        private void mainGridView_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            RefreshApplicationChecks();
        }


        /// <summary>
        /// Whether a selection exists is decided by the selected count, but the values shown come
        /// from the focused row. Each check box mirrors one flag of that row as Checked and the
        /// matching flag as Enabled. With no selection, every box is disabled and unchecked, and
        /// the settings button is disabled.
        /// </summary>
        private void RefreshApplicationChecks()
        {
            if (_mainGridView.SelectedRowsCount > 0)
            {
                SelfServiceApplication ssa = (SelfServiceApplication)_mainGridView.GetFocusedRow();
                _desktopLocationCheckEdit.Checked = ssa.IsDesktop;
                _desktopLocationCheckEdit.Enabled = ssa.IsDesktopEnabled;

                _startMenuLocationCheckEdit.Checked = ssa.IsStartMenu;
                _startMenuLocationCheckEdit.Enabled = ssa.IsStartMenuEnabled;

                _pinToTaskBarCheckEdit.Checked = ssa.IsPinToTaskBar;
                _pinToTaskBarCheckEdit.Enabled = ssa.IsPinToTaskBarEnabled;


                _pinToStartMenuCheckEdit.Checked = ssa.IsPinToStartMenu;
                _pinToStartMenuCheckEdit.Enabled = ssa.IsPinToStartMenuEnabled;

                _quickLaunchCheckEdit.Checked = ssa.IsQuickLaunch;
                _quickLaunchCheckEdit.Enabled = ssa.IsQuickLaunchEnabled;

                _advancedSettingsBtn.Enabled = true;
            }
            else
            {
                InitUiState();
                ClearApplicationOptions();
                _advancedSettingsBtn.Enabled = false;
            }
        }

        private void ClearApplicationOptions()
        {
            _quickLaunchCheckEdit.Checked = false;
            _pinToTaskBarCheckEdit.Checked = false;
            _desktopLocationCheckEdit.Checked = false;
            _startMenuLocationCheckEdit.Checked = false;
            _pinToStartMenuCheckEdit.Checked = false;
        }

        #endregion
        
        #region Action button clicked
        
        /// <summary>
        /// Takes the same path as the first load: the wait interface is shown, then the grid is
        /// rebuilt from scratch.
        /// </summary>
        private void _refreshButton_Click(object sender, EventArgs e)
        {
            InitWaitInterface();
            GetUserDatas();
        }

        /// <summary>
        /// The button and the context menu item both go through UpdateShortcut.
        /// </summary>
        private void _advancedSettingsBtn_Click(object sender, EventArgs e)
        { 
            UpdateShortcut();
        }

        private void _closeBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Changing settings and opening an application act on one row, so both items are enabled
        /// only when exactly one row is selected. Refresh is always available.
        /// </summary>
        private void _contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (_mainGridView.SelectedRowsCount==1)
            {
                _advancedSettingsTsk.Enabled = true;
                _openMenuTsk.Enabled = true;
            }
            else
            {
                _advancedSettingsTsk.Enabled = false;
                _openMenuTsk.Enabled = false;
            }
        }

        /// <summary>
        /// Double-clicking launches the focused application, which also closes the form.
        /// </summary>
        private void mainGridView_DoubleClick(object sender, EventArgs e)
        {
            RunApplication();
        }

        private void _advancedSettingsTsk_Click(object sender, EventArgs e)
        {
            UpdateShortcut();
        }

        private void _openMenuTsk_Click(object sender, EventArgs e)
        {
            RunApplication();
        }

        #endregion
        #endregion
        #region Methods

        public static string AssemblyDirectory
        {
            get
            {
                var codeBase = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(codeBase.Path);
                return Path.GetDirectoryName(path);
            }
        }

        #endregion
        #region fill form

        /// <summary>
        /// Rebuilds the grid. Clear runs while list-change events are still on, so the grid empties
        /// at once. Events are then suppressed while rows are added one by one. The finally block
        /// turns them back on and calls ResetBindings, so the grid redraws once, even after an
        /// exception or an early return.
        /// </summary>
        private void FillGridView()
        {
            try
            {
                _userApplications.Clear();
                _userApplications.RaiseListChangedEvents = false;

                // LongRunning gives the history read its own thread. It runs while the helper
                // fetches the assigned applications below.
                _getPreviouslySelfAssignedApplicationsTsk =
                    Task<bool>.Factory.StartNew(() => GetPreviouslySelfAssignedApplication(),
                        TaskCreationOptions.LongRunning);

                InitVuemInformations();
                _workingSet = AgentSettings.WorkingSet;
                _appSelfServiceHelper = new ApplicationsSelfServiceHelper(Logger, AgentSettings, _workingSet);
                // If the assigned applications can't be read, the failure is logged and no rows
                // are added. The finally block still restores the binding, so the grid shows an
                // empty list.
                if (!_appSelfServiceHelper.GetUserApplications(out _userAssignedApplications))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), "Unable to get user application list in Obrotro");
                    return;
                }

                // Result blocks until the history read finishes. A failed read is only logged, and
                // the rows are still built.
                if (!_getPreviouslySelfAssignedApplicationsTsk.Result)
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        "Unable to get user previously self managed applications from Obrotro");
                }


                UpdateDisplayList();
                return;
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                return;
            }
            finally
            {
                CloseDataConnection();
                _userApplications.RaiseListChangedEvents = true;
                _userApplications.ResetBindings();
            }
        }

        /// <summary>
        /// Runs on the background task and writes its out value straight into
        /// _userSelfAssignedApplications. This is why FillGridView must wait on the task before
        /// UpdateDisplayList reads that field.
        /// </summary>
        private bool GetPreviouslySelfAssignedApplication()
        {
            return _vuemAgentHistoryController.GetPreviouslyUserSelfAssignedApplications(out _userSelfAssignedApplications);
        }

        /// <summary>
        /// The helper decides which assigned applications are shown. Each one it returns becomes
        /// one grid row, in the order given.
        /// </summary>
        private void UpdateDisplayList()
        {
            _appSelfServiceHelper.FilterApplicationList(_userAssignedApplications)
                .ToList()
                .ForEach(AddToDisplayedList);
        }

        private void AddToDisplayedList(VUEMUserAssignedApplication uaApplication)
        {
            _userApplications.Add(UserAssignedAppToSsa(uaApplication));
        }

        /// <summary>
        /// Finds the first assigned entry with the same Name and writes the row's flags into it. A
        /// flag counts as set only when it is both checked and enabled. For example, IsDesktop true
        /// with IsDesktopEnabled false is stored as BoolToInt(false), so a locked option is never
        /// sent as set.
        /// </summary>
        private VUEMUserAssignedApplication SsaToUserAssignedApp(SelfServiceApplication app)
        {
            VUEMUserAssignedApplication userAssignedApp = _userAssignedApplications.FirstOrDefault(x => x.Name == app.Name);
            userAssignedApp.isDesktop = MiscUtils.BoolToInt(app.IsDesktop && app.IsDesktopEnabled);
            userAssignedApp.isStartMenu = MiscUtils.BoolToInt(app.IsStartMenu && app.IsStartMenuEnabled);
            userAssignedApp.isQuickLaunch = MiscUtils.BoolToInt(app.IsQuickLaunch && app.IsQuickLaunchEnabled);
            userAssignedApp.isPinToTaskBar = MiscUtils.BoolToInt(app.IsPinToTaskBar && app.IsPinToTaskBarEnabled);
            userAssignedApp.isPinToStartMenu = MiscUtils.BoolToInt(app.IsPinToStartMenu && app.IsPinToStartMenuEnabled);
            return userAssignedApp;
        }

        /// <summary>
        /// Builds a grid row from an assigned application. Each location follows the same rule:
        /// checked = (assigned and self-healing) or (saved choice exists ? saved value : assigned);
        /// enabled = not (assigned and self-healing). For example, assigned with self-healing off
        /// and a saved desktop value of 0 gives unchecked and enabled. Assigned with self-healing
        /// on gives checked and locked.
        /// </summary>
        private SelfServiceApplication UserAssignedAppToSsa(VUEMUserAssignedApplication uaApplication)
        {
            SelfServiceApplication ssa = new SelfServiceApplication
            {
                IdApplication = uaApplication.IdApplication,
                Name = uaApplication.Name,
                DisplayName = uaApplication.DisplayName,
                Description = uaApplication.Description,
                State = uaApplication.State
            };

            // Collects every entry that shares this application's id, so a location counts as
            // assigned if any one of those entries sets it.
            List<VUEMUserAssignedApplication> filterAppList =
                _userAssignedApplications.Where(x => x.IdApplication == uaApplication.IdApplication).ToList();

            // A saved record, even one with every flag 0, replaces the assigned defaults, unless a
            // location is forced on by self-healing.
            bool isUserAssigned = _userSelfAssignedApplications.Any(x => x.IdApplication == uaApplication.IdApplication);
            var userSelfAssignedApplication = _userSelfAssignedApplications.FirstOrDefault(x => x.IdApplication == uaApplication.IdApplication);

            //Check if app has self healing enabled
            bool isSelfHeal = _appSelfServiceHelper.IsSelfHealingEnabled(uaApplication);

            //Desktop Location
            bool isDesktopAssigned = filterAppList.Any(x => x.isDesktop == 1);
            // Without a saved record this stays false, and the ternary below falls back to the
            // assigned value.
            bool isDesktopSelfAssigned = isUserAssigned && MiscUtils.IntToBool(userSelfAssignedApplication.isDesktop);
            ssa.IsDesktop = (isDesktopAssigned && isSelfHeal) || (isUserAssigned ? isDesktopSelfAssigned : isDesktopAssigned);

            // The user may change a location unless it is both assigned and enforced by
            // self-healing.
            ssa.IsDesktopEnabled = !(isDesktopAssigned && isSelfHeal);  

            //Start Menu Location
            bool isStartmenuAssigned = filterAppList.Any(x => x.isStartMenu == 1);
            bool isStartMenuSelfAssigned = isUserAssigned && MiscUtils.IntToBool(userSelfAssignedApplication.isStartMenu);
            ssa.IsStartMenu = (isStartmenuAssigned && isSelfHeal) || (isUserAssigned ? isStartMenuSelfAssigned : isStartmenuAssigned);
            
            // Same enablement rule as desktop, applied to the start menu location.
            ssa.IsStartMenuEnabled = !(isStartmenuAssigned && isSelfHeal);
            
            //Windows 7 specifics tasks------------------------------------------------------
            if (VersionInfo.IsWindows7OrGreater())
            {
                //Quick Launch
                ssa.IsQuickLaunch = false;
                // On Windows 7 or later, quick launch is always off and locked, and the two pin
                // options follow the common rule.
                ssa.IsQuickLaunchEnabled = false;

                //Pin To Taskbar and Start Menus
                bool isPinedToStartMenuAssigened = filterAppList.Any(x => x.isPinToStartMenu == 1);
                bool isPinedToStartMenuSelfAssigned = isUserAssigned && MiscUtils.IntToBool(userSelfAssignedApplication.isPinToStartMenu);
                ssa.IsPinToStartMenu = (isPinedToStartMenuAssigened && isSelfHeal) || (isUserAssigned ? isPinedToStartMenuSelfAssigned : isPinedToStartMenuAssigened);
                
                ssa.IsPinToStartMenuEnabled = !(isPinedToStartMenuAssigened && isSelfHeal);

                bool isPinedToTaskbarAssigned =filterAppList.Any(x => x.isPinToTaskBar == 1);
                bool isPinedToTaskbarSelfAssigned = isUserAssigned && MiscUtils.IntToBool(userSelfAssignedApplication.isPinToTaskBar);
                ssa.IsPinToTaskBar = (isPinedToTaskbarAssigned && isSelfHeal) || (isUserAssigned ? isPinedToTaskbarSelfAssigned : isPinedToTaskbarAssigned);

                // Same enablement rule, applied to the taskbar pin.
                ssa.IsPinToTaskBarEnabled = !(isPinedToTaskbarAssigned && isSelfHeal);
            }
            else
            {
                // On older systems the roles swap: quick launch follows the common rule, and both
                // pin options are turned off and locked.
                bool isQuickLaunchAssigned = filterAppList.Any(x => x.isQuickLaunch == 1);
                bool isQuickLaunchSelfAssigned = isUserAssigned && MiscUtils.IntToBool(userSelfAssignedApplication.isQuickLaunch);
                ssa.IsQuickLaunch = (isQuickLaunchAssigned && isSelfHeal) || (isUserAssigned ? isQuickLaunchSelfAssigned : isQuickLaunchAssigned);

                ssa.IsQuickLaunchEnabled = !(isQuickLaunchAssigned && isSelfHeal);

                ssa.IsPinToStartMenu = false;
                ssa.IsPinToStartMenuEnabled = false;

                ssa.IsPinToTaskBar = false;
                ssa.IsPinToTaskBarEnabled = false;
            }

            // Any application type other than 0 loses both pin options whatever the operating
            // system, overriding the values set above.
            if (uaApplication.AppType != 0)
                {
                    ssa.IsPinToStartMenu = false;
                    ssa.IsPinToStartMenuEnabled = false;
                    ssa.IsPinToTaskBar = false;
                    ssa.IsPinToTaskBarEnabled = false;
                }

            return ssa;
        }
        
        #endregion

        /// <summary>
        /// Called after a refresh and after applying settings. It does the same as LoadUserDatas:
        /// rebuild the grid, then stop the wait interface.
        /// </summary>
        private void GetUserDatas()
        {
            FillGridView();
            StopWaitInterface();
        }


        /// <summary>
        /// Called from OnShown. The matching InitWaitInterface call is made just before it.
        /// </summary>
        private void LoadUserDatas()
        {
            FillGridView();
            StopWaitInterface();
        }

        #region Window Events

        /// <summary>
        /// Copies the check boxes into the focused row, converts it, and runs the shortcut update
        /// on a task whose Result is awaited, so the UI thread blocks until it ends. The new choice
        /// then replaces any earlier history entry for the same id, and the whole list is saved.
        /// History is written whether or not the update succeeded. A result dialog follows, then
        /// the grid is reloaded.
        /// </summary>
        private void UpdateShortcut()
        {
            bool isCompleted = true;
            if (_userApplications!=null)
            {
                //Get the selected app infos
                SelfServiceApplication ssa = (SelfServiceApplication)_mainGridView.GetFocusedRow();

                //Copy the user settings
                ssa.IsDesktop = _desktopLocationCheckEdit.Checked;
                ssa.IsStartMenu = _startMenuLocationCheckEdit.Checked;
                ssa.IsQuickLaunch = _quickLaunchCheckEdit.Checked;
                ssa.IsPinToTaskBar = _pinToTaskBarCheckEdit.Checked;
                ssa.IsPinToStartMenu = _pinToStartMenuCheckEdit.Checked;

                //Remove app from the previously user assigned list if it is still present
                VUEMUserAssignedApplication app = SsaToUserAssignedApp(ssa);

                // Any exception in the update is caught inside UpdateApplicationShortcut and
                // turned into false, so this call returns a bool and leads to the error dialog.
                isCompleted = Task<bool>.Factory.StartNew(() => UpdateApplicationShortcut(app)).Result;

                // Keeps at most one saved entry per application id by removing the old one before
                // adding the new one.
                if (_userSelfAssignedApplications.Any(x => x.IdApplication == app.IdApplication))
                {
                    VUEMUserAssignedApplication odlApp = _userSelfAssignedApplications.Find(x => x.IdApplication == app.IdApplication);
                    _userSelfAssignedApplications.Remove(odlApp);
                }
                _userSelfAssignedApplications.Add(app);
                // The full list is written back, not only the changed application.
                _vuemAgentHistoryController.SetPreviouslyUserSelfAssignedApplications(_userSelfAssignedApplications);
            }

            // The two dialogs differ only in caption key and icon. Each has a single OK button and
            // uses the form's icon and the configured skin.
            if (isCompleted)
            {
                string shortCutsTaskPostCaption =
                    AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                        UiAgentManageApplicationsItems.CreationFinisheddlg);

                string okButtonLabel =
                    AgentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk);

                flexMsgBox fMsg = new flexMsgBox(shortCutsTaskPostCaption, StringResolver.GetString(-401851168),
                    MessageBoxIcon.Information, AgentSettings.Branding.UiAgentSkinName);
                fMsg.SetButtons(new[] {okButtonLabel},
                    new[] {DialogResult.OK}, 1);
                fMsg.SetMinSize(200, 100);
                fMsg.Icon = Icon;
                fMsg.ShowDialog();
            }
            else
            {
                string shortCutsTaskPostCaption =
                    AgentSettings.LocalizationHelper.GetstrUIAgentManageApplicationItem(
                        UiAgentManageApplicationsItems.CreationErrordlg);

                string okButtonLabel =
                    AgentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk);

                flexMsgBox fMsg = new flexMsgBox(shortCutsTaskPostCaption, StringResolver.GetString(-401851168),
                    MessageBoxIcon.Stop, AgentSettings.Branding.UiAgentSkinName);
                fMsg.SetButtons(new[] {okButtonLabel},
                    new[] {DialogResult.OK}, 1);
                fMsg.SetMinSize(200, 100);
                fMsg.Icon = Icon;
                fMsg.ShowDialog();
            }
            //Refresh the view
            GetUserDatas();
        }

        /// <summary>
        /// Creates the shortcuts for the chosen locations and then removes any that are no longer
        /// wanted. Only the result of ExecuteVuemTask is returned. The removal step runs either
        /// way.
        /// </summary>
        private bool UpdateApplicationShortcut(VUEMUserAssignedApplication app)
        {
            try
            {
                VuemApplicationExecutor vuemApplicationExecutor =
                    new VuemApplicationExecutor(Logger,AgentSettings,app, false);
                bool response = vuemApplicationExecutor.ExecuteVuemTask();
                vuemApplicationExecutor.RemoveApplicationShortcutsIfNeeded();
                return response;
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Converting the focused row also writes its flags into the matching assigned entry before
        /// launch. The form closes after the attempt, whether the launch succeeded or threw; an
        /// exception is only logged.
        /// </summary>
        private void RunApplication()
        {
            try
            {
                SelfServiceApplication selfServiceApplication =
                    (SelfServiceApplication) _mainGridView.GetFocusedRow();
                VUEMUserAssignedApplication app = SsaToUserAssignedApp(selfServiceApplication);

                ApplicationLauncher appLauncher =
                    new ApplicationLauncher(Logger, AgentSettings);
                appLauncher.Run(app);
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
            }

            Close();
        }
        #endregion

        #region Designer

        /// <summary>
        /// Disposes the designer container together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The grid is read-only. The main table's first row, holding the grid,
        /// takes the remaining height, while the options and actions rows size to their content.
        /// The state icon column shows State through an image combo in which values 0 and 1 use the
        /// first image and value 2 uses the second. Captions set here are replaced by
        /// InitBrandings.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BaseManageApplicationsFrm));
            _closeBtn = new SimpleButton();
            _mainGroupControl = new GroupControl();
            _optionsTableLayoutPanel = new TableLayoutPanel();
            _desktopLocationCheckEdit = new CheckEdit();
            _quickLaunchCheckEdit = new CheckEdit();
            _pinToStartMenuCheckEdit = new CheckEdit();
            _pinToTaskBarCheckEdit = new CheckEdit();
            _startMenuLocationCheckEdit = new CheckEdit();
            _gridPanelControl = new PanelControl();
            _applicationsGroupControl = new GroupControl();
            _mainGridControl = new GridControl();
            _contextMenuStrip = new ContextMenuStrip();
            _refreshTsk = new ToolStripMenuItem();
            _advancedSettingsTsk = new ToolStripMenuItem();
            _openMenuTsk = new ToolStripMenuItem();
            _mainGridView = new GridView();
            _stateIconColumn = new GridColumn();
            _stateImageComboBox = new RepositoryItemImageComboBox();
            _stateImageList = new ImageList();
            stateColumn = new GridColumn();
            nameColumn = new GridColumn();
            _advancedSettingsBtn = new SimpleButton();
            _actionsGroupControl = new GroupControl();
            _mainTableLayoutPanel = new TableLayoutPanel();
            ((ISupportInitialize)_mainGroupControl).BeginInit();
            _mainGroupControl.SuspendLayout();
            _optionsTableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)_desktopLocationCheckEdit.Properties).BeginInit();
            ((ISupportInitialize)_quickLaunchCheckEdit.Properties).BeginInit();
            ((ISupportInitialize)_pinToStartMenuCheckEdit.Properties).BeginInit();
            ((ISupportInitialize)_pinToTaskBarCheckEdit.Properties).BeginInit();
            ((ISupportInitialize)_startMenuLocationCheckEdit.Properties).BeginInit();
            ((ISupportInitialize)_gridPanelControl).BeginInit();
            _gridPanelControl.SuspendLayout();
            ((ISupportInitialize)_applicationsGroupControl).BeginInit();
            _applicationsGroupControl.SuspendLayout();
            ((ISupportInitialize)_mainGridControl).BeginInit();
            _contextMenuStrip.SuspendLayout();
            ((ISupportInitialize)_mainGridView).BeginInit();
            ((ISupportInitialize)_stateImageComboBox).BeginInit();
            ((ISupportInitialize)_actionsGroupControl).BeginInit();
            _actionsGroupControl.SuspendLayout();
            _mainTableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _closeBtn
            // 
            _closeBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _closeBtn.Appearance.Options.UseTextOptions = true;
            _closeBtn.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            _closeBtn.Location = new Point(415, 24);
            _closeBtn.Name = StringResolver.GetString(-401851145);
            _closeBtn.Size = new Size(84, 23);
            _closeBtn.TabIndex = 1;
            _closeBtn.Text = StringResolver.GetString(-401851385);
            _closeBtn.Click += _closeBtn_Click;
            // 
            // _mainGroupControl
            // 
            _mainGroupControl.AutoSize = true;
            _mainGroupControl.Controls.Add(_optionsTableLayoutPanel);
            _mainGroupControl.Dock = DockStyle.Top;
            _mainGroupControl.Location = new Point(3, 266);
            _mainGroupControl.Name = StringResolver.GetString(-401851373);
            _mainGroupControl.Size = new Size(509, 84);
            _mainGroupControl.TabIndex = 2;
            _mainGroupControl.Text = StringResolver.GetString(-401851345);
            // 
            // _optionsTableLayoutPanel
            // 
            _optionsTableLayoutPanel.AutoSize = true;
            _optionsTableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _optionsTableLayoutPanel.ColumnCount = 3;
            _optionsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            _optionsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            _optionsTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            _optionsTableLayoutPanel.Controls.Add(_desktopLocationCheckEdit, 0, 0);
            _optionsTableLayoutPanel.Controls.Add(_quickLaunchCheckEdit, 2, 0);
            _optionsTableLayoutPanel.Controls.Add(_pinToStartMenuCheckEdit, 1, 1);
            _optionsTableLayoutPanel.Controls.Add(_pinToTaskBarCheckEdit, 0, 1);
            _optionsTableLayoutPanel.Controls.Add(_startMenuLocationCheckEdit, 1, 0);
            _optionsTableLayoutPanel.Dock = DockStyle.Top;
            _optionsTableLayoutPanel.Location = new Point(2, 32);
            _optionsTableLayoutPanel.Margin = new Padding(0);
            _optionsTableLayoutPanel.Name = StringResolver.GetString(-401851313);
            _optionsTableLayoutPanel.RowCount = 2;
            _optionsTableLayoutPanel.RowStyles.Add(new RowStyle());
            _optionsTableLayoutPanel.RowStyles.Add(new RowStyle());
            _optionsTableLayoutPanel.Size = new Size(505, 50);
            _optionsTableLayoutPanel.TabIndex = 5;
            // 
            // _desktopLocationCheckEdit
            // 
            _desktopLocationCheckEdit.Dock = DockStyle.Top;
            _desktopLocationCheckEdit.Location = new Point(3, 3);
            _desktopLocationCheckEdit.Name = StringResolver.GetString(-401851290);
            _desktopLocationCheckEdit.Properties.Appearance.Options.UseTextOptions = true;
            _desktopLocationCheckEdit.Properties.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            _desktopLocationCheckEdit.Properties.Caption = StringResolver.GetString(-401851276);
            _desktopLocationCheckEdit.Size = new Size(162, 19);
            _desktopLocationCheckEdit.TabIndex = 0;
            // 
            // _quickLaunchCheckEdit
            // 
            _quickLaunchCheckEdit.Dock = DockStyle.Top;
            _quickLaunchCheckEdit.Location = new Point(339, 3);
            _quickLaunchCheckEdit.Name = StringResolver.GetString(-401850490);
            _quickLaunchCheckEdit.Properties.Appearance.Options.UseTextOptions = true;
            _quickLaunchCheckEdit.Properties.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            _quickLaunchCheckEdit.Properties.Caption = StringResolver.GetString(-401850472);
            _quickLaunchCheckEdit.Size = new Size(163, 19);
            _quickLaunchCheckEdit.TabIndex = 4;
            // 
            // _pinToStartMenuCheckEdit
            // 
            _pinToStartMenuCheckEdit.Dock = DockStyle.Top;
            _pinToStartMenuCheckEdit.Location = new Point(171, 28);
            _pinToStartMenuCheckEdit.Name = StringResolver.GetString(-401850450);
            _pinToStartMenuCheckEdit.Properties.Appearance.Options.UseTextOptions = true;
            _pinToStartMenuCheckEdit.Properties.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            _pinToStartMenuCheckEdit.Properties.Caption = StringResolver.GetString(-401850427);
            _pinToStartMenuCheckEdit.Size = new Size(162, 19);
            _pinToStartMenuCheckEdit.TabIndex = 3;
            // 
            // _pinToTaskBarCheckEdit
            // 
            _pinToTaskBarCheckEdit.Dock = DockStyle.Top;
            _pinToTaskBarCheckEdit.Location = new Point(3, 28);
            _pinToTaskBarCheckEdit.Name = StringResolver.GetString(-401850408);
            _pinToTaskBarCheckEdit.Properties.Appearance.Options.UseTextOptions = true;
            _pinToTaskBarCheckEdit.Properties.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            _pinToTaskBarCheckEdit.Properties.Caption = StringResolver.GetString(-401850383);
            _pinToTaskBarCheckEdit.Size = new Size(162, 19);
            _pinToTaskBarCheckEdit.TabIndex = 1;
            // 
            // _startMenuLocationCheckEdit
            // 
            _startMenuLocationCheckEdit.Dock = DockStyle.Top;
            _startMenuLocationCheckEdit.Location = new Point(171, 3);
            _startMenuLocationCheckEdit.Name = StringResolver.GetString(-401850617);
            _startMenuLocationCheckEdit.Properties.Appearance.Options.UseTextOptions = true;
            _startMenuLocationCheckEdit.Properties.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            _startMenuLocationCheckEdit.Properties.Caption = StringResolver.GetString(-401850597);
            _startMenuLocationCheckEdit.Size = new Size(162, 19);
            _startMenuLocationCheckEdit.TabIndex = 2;
            // 
            // _gridPanelControl
            // 
            _gridPanelControl.Controls.Add(_applicationsGroupControl);
            _gridPanelControl.Dock = DockStyle.Fill;
            _gridPanelControl.Location = new Point(3, 3);
            _gridPanelControl.Name = StringResolver.GetString(-401850582);
            _gridPanelControl.Size = new Size(509, 257);
            _gridPanelControl.TabIndex = 33;
            // 
            // _applicationsGroupControl
            // 
            _applicationsGroupControl.Controls.Add(_mainGridControl);
            _applicationsGroupControl.Dock = DockStyle.Fill;
            _applicationsGroupControl.Location = new Point(2, 2);
            _applicationsGroupControl.Name = StringResolver.GetString(-401850554);
            _applicationsGroupControl.Size = new Size(505, 253);
            _applicationsGroupControl.TabIndex = 0;
            _applicationsGroupControl.Text = StringResolver.GetString(-401850531);
            // 
            // _mainGridControl
            // 
            _mainGridControl.ContextMenuStrip = _contextMenuStrip;
            _mainGridControl.Dock = DockStyle.Fill;
            _mainGridControl.Location = new Point(2, 32);
            _mainGridControl.MainView = _mainGridView;
            _mainGridControl.Name = StringResolver.GetString(-401850507);
            _mainGridControl.RepositoryItems.AddRange(new RepositoryItem[] { _stateImageComboBox });
            _mainGridControl.Size = new Size(501, 219);
            _mainGridControl.TabIndex = 0;
            _mainGridControl.ViewCollection.AddRange(new BaseView[] { _mainGridView });
            // 
            // _contextMenuStrip
            // 
            _contextMenuStrip.Items.AddRange(new ToolStripItem[] { _refreshTsk, _advancedSettingsTsk, _openMenuTsk });
            _contextMenuStrip.Name = StringResolver.GetString(-401850747);
            _contextMenuStrip.Size = new Size(183, 70);
            _contextMenuStrip.Opening += _contextMenuStrip_Opening;
            // 
            // _refreshTsk
            // 
            _refreshTsk.Name = StringResolver.GetString(-401850723);
            _refreshTsk.Size = new Size(182, 22);
            _refreshTsk.Text = StringResolver.GetString(-401850691);
            _refreshTsk.Click += _refreshButton_Click;
            // 
            // _advancedSettingsTsk
            // 
            _advancedSettingsTsk.Name = StringResolver.GetString(-401850676);
            _advancedSettingsTsk.Size = new Size(182, 22);
            _advancedSettingsTsk.Text = StringResolver.GetString(-401850636);
            _advancedSettingsTsk.Click += _advancedSettingsTsk_Click;
            // 
            // _openMenuTsk
            // 
            _openMenuTsk.Name = StringResolver.GetString(-401850864);
            _openMenuTsk.Size = new Size(182, 22);
            _openMenuTsk.Text = StringResolver.GetString(-401850832);
            _openMenuTsk.Click += _openMenuTsk_Click;
            // 
            // _mainGridView
            // 
            _mainGridView.Columns.AddRange(new GridColumn[] { _stateIconColumn, stateColumn, nameColumn });
            _mainGridView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            _mainGridView.GridControl = _mainGridControl;
            _mainGridView.Name = StringResolver.GetString(-401850809);
            _mainGridView.OptionsBehavior.Editable = false;
            _mainGridView.OptionsFind.AlwaysVisible = true;
            _mainGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            _mainGridView.OptionsSelection.EnableAppearanceHideSelection = false;
            _mainGridView.OptionsView.AllowHtmlDrawGroups = false;
            _mainGridView.OptionsView.ShowDetailButtons = false;
            _mainGridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Never;
            _mainGridView.OptionsView.ShowGroupExpandCollapseButtons = false;
            _mainGridView.OptionsView.ShowGroupPanel = false;
            _mainGridView.OptionsView.ShowHorizontalLines = DefaultBoolean.True;
            _mainGridView.OptionsView.ShowIndicator = false;
            _mainGridView.SelectionChanged += mainGridView_SelectionChanged;
            _mainGridView.FocusedRowChanged += mainGridView_FocusedRowChanged;
            _mainGridView.DoubleClick += mainGridView_DoubleClick;
            // 
            // _stateIconColumn
            // 
            _stateIconColumn.Caption = StringResolver.GetString(-401851068);
            _stateIconColumn.ColumnEdit = _stateImageComboBox;
            _stateIconColumn.FieldName = StringResolver.GetString(-401850789);
            _stateIconColumn.Name = StringResolver.GetString(-401850777);
            _stateIconColumn.Visible = true;
            _stateIconColumn.VisibleIndex = 0;
            _stateIconColumn.Width = 24;
            // 
            // _stateImageComboBox
            // 
            _stateImageComboBox.AutoHeight = false;
            _stateImageComboBox.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            _stateImageComboBox.Items.AddRange(new ImageComboBoxItem[]
            {
                new ImageComboBoxItem("", 0, 0),
                new ImageComboBoxItem("", 1, 0),
                new ImageComboBoxItem("", 2, 1)
            });
            _stateImageComboBox.Name = StringResolver.GetString(-401850759);
            _stateImageComboBox.SmallImages = _stateImageList;
            // 
            // _stateImageList
            // 
            _stateImageList.ImageStream = (ImageListStreamer)resources.GetObject("_stateImageList.ImageStream");
            _stateImageList.TransparentColor = Color.Transparent;
            _stateImageList.Images.SetKeyName(0, StringResolver.GetString(-401851984));
            _stateImageList.Images.SetKeyName(1, StringResolver.GetString(-401851964));
            // 
            // stateColumn
            // 
            stateColumn.Caption = StringResolver.GetString(-401851938);
            stateColumn.FieldName = StringResolver.GetString(-401851925);
            stateColumn.Name = StringResolver.GetString(-401851911);
            stateColumn.OptionsColumn.AllowEdit = false;
            stateColumn.OptionsColumn.AllowMove = false;
            stateColumn.OptionsColumn.AllowShowHide = false;
            stateColumn.Visible = true;
            stateColumn.VisibleIndex = 1;
            stateColumn.Width = 263;
            // 
            // nameColumn
            // 
            nameColumn.Caption = StringResolver.GetString(-401852141);
            nameColumn.FieldName = StringResolver.GetString(-401852141);
            nameColumn.Name = StringResolver.GetString(-401852127);
            nameColumn.OptionsColumn.AllowEdit = false;
            nameColumn.OptionsColumn.AllowMove = false;
            nameColumn.OptionsColumn.AllowShowHide = false;
            nameColumn.Visible = true;
            nameColumn.VisibleIndex = 2;
            nameColumn.Width = 185;
            // 
            // _advancedSettingsBtn
            // 
            _advancedSettingsBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _advancedSettingsBtn.Appearance.Options.UseTextOptions = true;
            _advancedSettingsBtn.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            _advancedSettingsBtn.Location = new Point(273, 24);
            _advancedSettingsBtn.Name = StringResolver.GetString(-401852100);
            _advancedSettingsBtn.Size = new Size(117, 23);
            _advancedSettingsBtn.TabIndex = 0;
            _advancedSettingsBtn.Text = StringResolver.GetString(-401852069);
            _advancedSettingsBtn.Click += _advancedSettingsBtn_Click;
            // 
            // _actionsGroupControl
            // 
            _actionsGroupControl.Controls.Add(_closeBtn);
            _actionsGroupControl.Controls.Add(_advancedSettingsBtn);
            _actionsGroupControl.Dock = DockStyle.Bottom;
            _actionsGroupControl.Location = new Point(3, 356);
            _actionsGroupControl.Name = StringResolver.GetString(-401852046);
            _actionsGroupControl.Size = new Size(509, 51);
            _actionsGroupControl.TabIndex = 0;
            _actionsGroupControl.Text = StringResolver.GetString(-401852282);
            // 
            // _mainTableLayoutPanel
            // 
            _mainTableLayoutPanel.ColumnCount = 1;
            _mainTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            _mainTableLayoutPanel.Controls.Add(_actionsGroupControl, 0, 2);
            _mainTableLayoutPanel.Controls.Add(_mainGroupControl, 0, 1);
            _mainTableLayoutPanel.Controls.Add(_gridPanelControl, 0, 0);
            _mainTableLayoutPanel.Dock = DockStyle.Fill;
            _mainTableLayoutPanel.Location = new Point(3, 3);
            _mainTableLayoutPanel.Name = StringResolver.GetString(-401852272);
            _mainTableLayoutPanel.RowCount = 3;
            _mainTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            _mainTableLayoutPanel.RowStyles.Add(new RowStyle());
            _mainTableLayoutPanel.RowStyles.Add(new RowStyle());
            _mainTableLayoutPanel.Size = new Size(515, 410);
            _mainTableLayoutPanel.TabIndex = 36;
            // 
            // BaseManageApplicationsFrm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(521, 416);
            Controls.Add(_mainTableLayoutPanel);
            Icon = (Icon)resources.GetObject(StringResolver.GetString(-401852254));
            LookAndFeel.SkinName = StringResolver.GetString(-401852239);
            MinimumSize = new Size(537, 455);
            Name = StringResolver.GetString(-401852227);
            Padding = new Padding(3);
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringResolver.GetString(-401852195);
            ((ISupportInitialize)_mainGroupControl).EndInit();
            _mainGroupControl.ResumeLayout(false);
            _mainGroupControl.PerformLayout();
            _optionsTableLayoutPanel.ResumeLayout(false);
            ((ISupportInitialize)_desktopLocationCheckEdit.Properties).EndInit();
            ((ISupportInitialize)_quickLaunchCheckEdit.Properties).EndInit();
            ((ISupportInitialize)_pinToStartMenuCheckEdit.Properties).EndInit();
            ((ISupportInitialize)_pinToTaskBarCheckEdit.Properties).EndInit();
            ((ISupportInitialize)_startMenuLocationCheckEdit.Properties).EndInit();
            ((ISupportInitialize)_gridPanelControl).EndInit();
            _gridPanelControl.ResumeLayout(false);
            ((ISupportInitialize)_applicationsGroupControl).EndInit();
            _applicationsGroupControl.ResumeLayout(false);
            ((ISupportInitialize)_mainGridControl).EndInit();
            _contextMenuStrip.ResumeLayout(false);
            ((ISupportInitialize)_mainGridView).EndInit();
            ((ISupportInitialize)_stateImageComboBox).EndInit();
            ((ISupportInitialize)_actionsGroupControl).EndInit();
            _actionsGroupControl.ResumeLayout(false);
            _mainTableLayoutPanel.ResumeLayout(false);
            _mainTableLayoutPanel.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
