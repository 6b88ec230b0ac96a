/*
 * Lists the printers returned by PrintersSelfServiceController.GetUserPrinters in a DevExpress
 * grid, and lets the user set, clear and inspect a default printer. Construction binds a
 * BindingList to the grid, creates the controller and localizes the captions. OnLoad shows the
 * stored default printer before the form appears. OnShown starts the wait interface, runs the
 * InitVuemInformations hook, loads the list and stops the wait interface. Buttons, context-menu
 * items and double-click all lead to a few private actions that work on the grid's focused row;
 * after setting a default, the outcome is shown in a dialog and the list is reloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Dravenor.Agents.Configuration;
using Dravenor.Ui.Elements;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Ui;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid;
using System.ComponentModel.Design;

namespace Dravenor.Vuem.SelfServices
{
    public partial class BaseManagePrintersFrm : BaseSelfServiceForm
    {
        private ImageList imageListStatus;
        private GroupControl grpAvailablePrinters;
        private TextEdit txtDefaultPrinter;
        private SimpleButton btnClearDefault;
        private PanelControl pnlDefaultPrinter;
        private GroupControl grpDefaultPrinter;
        private PanelControl pnlAvailablePrinters;
        private SimpleButton btnClose;
        private SimpleButton btnSetDefault;
        private GroupControl grpActions;
        private PanelControl pnlActions;
        private ContextMenuStrip contextMenuPrinters;
        private ToolStripMenuItem mnuSetDefault;
        private ToolStripMenuItem mnuProperties;
        private ToolStripMenuItem mnuQueue;
        private IContainer components;
        /// <summary>
        /// Every read and write of the user's default printer and printer list goes through this
        /// controller, which is created in InitManagedPrintersList.
        /// </summary>
        private PrintersSelfServiceController printersController;
        /// <summary>
        /// The grid's data source. LoadPrinters refills this same instance rather than replacing
        /// it, so the binding set up at construction stays valid.
        /// </summary>
        private BindingList<VUEMAgentManagedPrinterObject> printers;
        private GridControl gridPrinters;
        private GridView gridViewPrinters;
        private GridColumn colPrinterName;
        private GridColumn colDriver;
        private GridColumn colStatus;
        private GridColumn colQueue;
        private GridColumn colDefault;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryDefault;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryStatus;
        private ToolStripMenuItem mnuRefresh;

        protected BaseManagePrintersFrm() : base()
        {
            InitializeComponent();
            InitManagedPrintersList();
        }

        protected BaseManagePrintersFrm(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            InitializeComponent();
            InitManagedPrintersList();
        }

        private void InitManagedPrintersList()
        {
            printers = new BindingList<VUEMAgentManagedPrinterObject>();
            gridPrinters.DataSource = printers;
            printersController = new PrintersSelfServiceController(Logger, AgentSettings);
            // Only fills ComponentsPath when it is null or empty, so a value already supplied in
            // the settings is kept.
            if (string.IsNullOrEmpty(AgentSettings.RuntimeValues.ComponentsPath)) AgentSettings.RuntimeValues.ComponentsPath = AssemblyDirectory;
            InitLocalizationSupport();
            DevExpressHelper.ApplyThemeFromRegistry();
        }

        /// <summary>
        /// Empty hook called from OnShown before the printer list loads; derived forms can override
        /// it to gather extra information first.
        /// </summary>
        protected virtual void InitVuemInformations()
        {
        }

        /// <summary>
        /// Replaces the designer captions with localized text; the Default column keeps its
        /// designer caption. Menu items get a trailing ":" and the matching buttons do not.
        /// </summary>
        private void InitLocalizationSupport()
        {
            this.colPrinterName.Caption = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.LstView1NameItem);
            this.colDriver.Caption = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.LstView1CommentItem);
            this.colStatus.Caption = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.LstView1StateItem);
            this.colQueue.Caption = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.LstView1LocationItem);
            Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.ManagePrinterFormlbl);
            this.grpAvailablePrinters.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.GroupBox1Lbl);
            this.grpActions.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.GroupBox3Lbl);
            this.grpDefaultPrinter.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.strPrinterActionsGroupCaption);
            this.mnuRefresh.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.RefreshButton) + ":";
            this.mnuQueue.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.OpenPrinterButton) + ":";
            this.mnuSetDefault.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.SetasDefaultButton) + ":";
            this.mnuProperties.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.PrintingPreferencesButton) + ":";
            this.btnSetDefault.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.SetasDefaultButton);
            this.btnClose.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.CloseButton);
            this.btnClearDefault.Text = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.ClearButton);
        }

        /// <summary>
        /// Loading happens here rather than in OnLoad so the form is already visible while the wait
        /// interface runs; RefreshPrinters stops that interface once loading ends.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            this.InitWaitInterface();
            this.LoadInformationsAndPrinters();

            base.OnShown(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Read-only because the default printer changes only through Set as Default or Clear,
            // never by typing.
            this.txtDefaultPrinter.Properties.ReadOnly = true;
            this.DisplayDefaultPrinter();
            this.btnSetDefault.Enabled = this.gridViewPrinters.SelectedRowsCount > 0;
            base.OnLoad(e);
        }

        private void FormRL(object sender, EventArgs e)
        {
            this.InitWaitInterface();
            this.RefreshPrinters();
        }

        private void GridViewFocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            this.UpdateSetDefaultButtonState();
        }

        private void GridViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateSetDefaultButtonState();
        }

        /// <summary>
        /// Shared by the focus and selection handlers so the button state follows the grid
        /// whichever event fires.
        /// </summary>
        private void UpdateSetDefaultButtonState()
        {
            this.btnSetDefault.Enabled = this.gridViewPrinters.SelectedRowsCount > 0;
        }

        private void CloseButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        private void SetDefaultButtonClick(object sender, EventArgs e)
        {
            this.SetSelectedPrinterAsDefault();
        }

        /// <summary>
        /// Saves an empty string as the default, then reads it back, so the box shows the localized
        /// "no printer set" text.
        /// </summary>
        private void ClearButtonClick(object sender, EventArgs e)
        {
            this.printersController.SetUserSelectedDefaultPrinter(string.Empty);
            this.DisplayDefaultPrinter();
        }

        /// <summary>
        /// The three row actions are enabled only when exactly one row is selected. Refresh is not
        /// touched and stays usable on an empty grid.
        /// </summary>
        private void ContextMenuPrintersOpening(object sender, CancelEventArgs e)
        {
            if (this.gridViewPrinters.SelectedRowsCount == 1)
            {
                this.mnuSetDefault.Enabled = true;
                this.mnuProperties.Enabled = true;
                this.mnuQueue.Enabled = true;
            }
            else
            {
                this.mnuSetDefault.Enabled = false;
                this.mnuProperties.Enabled = false;
                this.mnuQueue.Enabled = false;
            }
        }

        private void SetDefaultMenuItemClick(object sender, EventArgs e)
        {
            this.SetSelectedPrinterAsDefault();
        }

        private void PropertiesMenuItemClick(object sender, EventArgs e)
        {
            this.EditPrinterProperties();
        }

        private void QueueMenuItemClick(object sender, EventArgs e)
        {
            this.OpenPrinterQueue();
        }

        private void GridViewDoubleClick(object sender, EventArgs e)
        {
            this.OpenPrinterQueue();
        }

        /// <summary>
        /// Empties the bound list, then fills it with the controller's printers sorted by Name. Any
        /// exception is logged and leaves the grid with whatever was added before the failure.
        /// </summary>
        private void LoadPrinters()
        {
            IList<VUEMAgentManagedPrinterObject> printers = null;
            try
            {
                this.printers.Clear();
                // Turning list-change events off stops the grid redrawing for each Add; one
                // ResetBindings afterwards refreshes it once.
                this.printers.RaiseListChangedEvents = false;
                if (!this.printersController.GetUserPrinters(out printers)) return;

                // Uses string.CompareTo on Name, a culture-aware comparison, so "laser" sorts
                // before "Office". A null Name throws here, and the catch below logs it.
                printers.Sort(delegate (VUEMAgentManagedPrinterObject x, VUEMAgentManagedPrinterObject y) { return x.Name.CompareTo(y.Name); });
                printers.ToList().ForEach(delegate (VUEMAgentManagedPrinterObject x) { this.printers.Add(x); });
            }
            catch (Exception exception)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }

            this.printers.RaiseListChangedEvents = true;
            this.printers.ResetBindings();
        }

        /// <summary>
        /// A null or empty stored name is shown as the localized NoSetPrinter text instead of a
        /// blank box.
        /// </summary>
        private void DisplayDefaultPrinter()
        {
            string printer = this.printersController.GetUserSelectedDefaultPrinter();
            this.txtDefaultPrinter.Text = !string.IsNullOrEmpty(printer) ? printer : AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.NoSetPrinter);
        }

        private void RefreshPrinters()
        {
            this.LoadPrinters();
            StopWaitInterface();
        }

        private void LoadInformationsAndPrinters()
        {
            InitVuemInformations();
            this.RefreshPrinters();
        }

        /// <summary>
        /// Works on the focused row as soon as any row is selected. It saves the name through the
        /// controller and then checks that the default really took effect; either step failing
        /// gives the failure message.
        /// </summary>
        private void SetSelectedPrinterAsDefault()
        {
            if (this.gridViewPrinters.SelectedRowsCount > 0)
            {
                var context = new PrinterSelectionContext();
                context.Owner = this;
                var tmp = (VUEMAgentManagedPrinterObject)this.gridViewPrinters.GetFocusedRow();
                context.PrinterName = tmp.Name;
                bool succeeded = printersController.SetUserSelectedDefaultPrinter(context.PrinterName);
                // IsDefaultPrinterApplied runs on a task and .Result blocks until it returns. Its
                // answer can only turn success into failure, never the other way round.
                if (!Task<bool>.Factory.StartNew(new Func<bool>(context.IsDefaultPrinterApplied)).Result)
                {
                    succeeded = false;
                }

                string message;
                MessageBoxIcon icon;
                if (succeeded)
                {
                    // The text box is updated only on success, so after a failure it still shows
                    // the earlier default.
                    this.txtDefaultPrinter.Text = context.PrinterName;
                    message = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.DftPrnSetDlg);
                    icon = MessageBoxIcon.Asterisk;
                }
                else
                {
                    message = AgentSettings.LocalizationHelper.GetstrUIAgentManagePrinterItem(UiAgentManagePrintersItems.DftPrnNotSetDlg);
                    icon = MessageBoxIcon.Hand;
                }

                string okText = AgentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk);
                var msgBox = new flexMsgBox(message, "Manage Printers", icon, AgentSettings.Branding.UiAgentSkinName);
                msgBox.SetButtons(new string[] { okText }, new DialogResult[] { DialogResult.OK }, 1);
                msgBox.SetMinSize(200, 100);
                msgBox.Icon = Icon;
                msgBox.ShowDialog();

                // Reloads after the dialog closes so the grid reflects the new default.
                this.LoadPrinters();
            }
        }

        private void OpenPrinterQueue()
        {
            if (this.gridViewPrinters.SelectedRowsCount <= 0) return;

            VUEMAgentManagedPrinterObject lowVuemPrinterObject = (VUEMAgentManagedPrinterObject)this.gridViewPrinters.GetFocusedRow();
            // Double quotes are removed because the name is then wrapped in quotes for the command
            // line. A name such as HP "Lab" becomes control printers /name "HP Lab", and a null
            // name becomes an empty one.
            string printerName = (lowVuemPrinterObject.Name ?? string.Empty).Replace("\"", string.Empty);
            try
            {
                var info = new ProcessStartInfo { FileName = "control", Arguments = $"printers /name {"\""}{printerName}{"\""}", UseShellExecute = true };
                // Failures to start the process are logged, not shown to the user.
                Process.Start(info);
            }
            catch (Exception exception)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        /// <summary>
        /// Opens the focused printer's settings through PrinterSettingsManagement with this form as
        /// owner, and logs any exception.
        /// </summary>
        private void EditPrinterProperties()
        {
            if (this.gridViewPrinters.SelectedRowsCount <= 0) return;

            try
            {
                var psm = new PrinterSettingsManagement();
                VUEMAgentManagedPrinterObject lowVuemPrinterObject = (VUEMAgentManagedPrinterObject)this.gridViewPrinters.GetFocusedRow();
                string printerName = lowVuemPrinterObject.Name;
                psm.EditPrinterSettings(this, printerName);
            }
            catch (Exception exception)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Builds the layout: the printer grid fills the form, and the default-printer and action
        /// panels dock at the bottom. The grid allows single selection only, no editing, and always
        /// shows the find panel. Columns bind to the fields s, i, Driver, u and Queue. The status
        /// column shows value false as image 1 and true as image 2; the default column shows value
        /// 0 as image 0.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseManagePrintersFrm));
            this.imageListStatus = new System.Windows.Forms.ImageList(this.components);
            this.grpAvailablePrinters = new DevExpress.XtraEditors.GroupControl();
            this.gridPrinters = new DevExpress.XtraGrid.GridControl();
            this.contextMenuPrinters = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuQueue = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSetDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.gridViewPrinters = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colDefault = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryDefault = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.colPrinterName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDriver = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryStatus = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.colQueue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.txtDefaultPrinter = new DevExpress.XtraEditors.TextEdit();
            this.btnClearDefault = new DevExpress.XtraEditors.SimpleButton();
            this.pnlDefaultPrinter = new DevExpress.XtraEditors.PanelControl();
            this.grpDefaultPrinter = new DevExpress.XtraEditors.GroupControl();
            this.pnlAvailablePrinters = new DevExpress.XtraEditors.PanelControl();
            this.btnClose = new DevExpress.XtraEditors.SimpleButton();
            this.btnSetDefault = new DevExpress.XtraEditors.SimpleButton();
            this.grpActions = new DevExpress.XtraEditors.GroupControl();
            this.pnlActions = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this.grpAvailablePrinters)).BeginInit();
            this.grpAvailablePrinters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPrinters)).BeginInit();
            this.contextMenuPrinters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPrinters)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryDefault)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDefaultPrinter.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlDefaultPrinter)).BeginInit();
            this.pnlDefaultPrinter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpDefaultPrinter)).BeginInit();
            this.grpDefaultPrinter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlAvailablePrinters)).BeginInit();
            this.pnlAvailablePrinters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpActions)).BeginInit();
            this.grpActions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlActions)).BeginInit();
            this.pnlActions.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageListStatus
            // 
            this.imageListStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ee.ImageStream")));
            this.imageListStatus.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListStatus.Images.SetKeyName(0, "+.ico");
            this.imageListStatus.Images.SetKeyName(1, "-.ico");
            this.imageListStatus.Images.SetKeyName(2, "i.ico");
            // 
            // grpAvailablePrinters
            // 
            this.grpAvailablePrinters.Controls.Add(this.gridPrinters);
            this.grpAvailablePrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpAvailablePrinters.Location = new System.Drawing.Point(2, 2);
            this.grpAvailablePrinters.Name = "grpAvailablePrinters";
            this.grpAvailablePrinters.Size = new System.Drawing.Size(511, 285);
            this.grpAvailablePrinters.TabIndex = 0;
            this.grpAvailablePrinters.Text = "Available printers";
            // 
            // gridPrinters
            // 
            this.gridPrinters.ContextMenuStrip = this.contextMenuPrinters;
            this.gridPrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPrinters.Location = new System.Drawing.Point(2, 21);
            this.gridPrinters.MainView = this.gridViewPrinters;
            this.gridPrinters.Name = "gridPrinters";
            this.gridPrinters.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryDefault,
            this.repositoryStatus});
            this.gridPrinters.Size = new System.Drawing.Size(507, 262);
            this.gridPrinters.TabIndex = 1;
            this.gridPrinters.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPrinters});
            // 
            // contextMenuPrinters
            // 
            this.contextMenuPrinters.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRefresh,
            this.mnuQueue,
            this.mnuSetDefault,
            this.mnuProperties});
            this.contextMenuPrinters.Name = "contextMenuPrinters";
            this.contextMenuPrinters.Size = new System.Drawing.Size(190, 92);
            this.contextMenuPrinters.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuPrintersOpening);
            // 
            // mnuRefresh
            // 
            this.mnuRefresh.Name = "mnuRefresh";
            this.mnuRefresh.Size = new System.Drawing.Size(189, 22);
            this.mnuRefresh.Text = "Refresh List";
            this.mnuRefresh.Click += new System.EventHandler(this.FormRL);
            // 
            // mnuQueue
            // 
            this.mnuQueue.Name = "mnuQueue";
            this.mnuQueue.Size = new System.Drawing.Size(189, 22);
            this.mnuQueue.Text = "Set as Default";
            this.mnuQueue.Click += new System.EventHandler(this.QueueMenuItemClick);
            // 
            // mnuSetDefault
            // 
            this.mnuSetDefault.Name = "mnuSetDefault";
            this.mnuSetDefault.Size = new System.Drawing.Size(189, 22);
            this.mnuSetDefault.Text = "View Printer Properties";
            this.mnuSetDefault.Click += new System.EventHandler(this.SetDefaultMenuItemClick);
            // 
            // mnuProperties
            // 
            this.mnuProperties.Name = "mnuProperties";
            this.mnuProperties.Size = new System.Drawing.Size(189, 22);
            this.mnuProperties.Text = "View Printer Queue";
            this.mnuProperties.Click += new System.EventHandler(this.PropertiesMenuItemClick);
            // 
            // gridViewPrinters
            // 
            this.gridViewPrinters.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colDefault,
            this.colPrinterName,
            this.colDriver,
            this.colStatus,
            this.colQueue});
            this.gridViewPrinters.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridViewPrinters.GridControl = this.gridPrinters;
            this.gridViewPrinters.Name = "gridViewPrinters";
            this.gridViewPrinters.OptionsBehavior.Editable = false;
            this.gridViewPrinters.OptionsFind.AlwaysVisible = true;
            this.gridViewPrinters.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewPrinters.OptionsSelection.EnableAppearanceHideSelection = false;
            this.gridViewPrinters.OptionsSelection.MultiSelect = false;
            this.gridViewPrinters.OptionsView.AllowHtmlDrawGroups = false;
            this.gridViewPrinters.OptionsView.ShowDetailButtons = false;
            this.gridViewPrinters.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.gridViewPrinters.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.gridViewPrinters.OptionsView.ShowGroupPanel = false;
            this.gridViewPrinters.OptionsView.ShowHorizontalLines = DevExpress.Utils.DefaultBoolean.True;
            this.gridViewPrinters.OptionsView.ShowIndicator = false;
            this.gridViewPrinters.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.GridViewSelectionChanged);
            this.gridViewPrinters.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.GridViewFocusedRowChanged);
            this.gridViewPrinters.DoubleClick += new System.EventHandler(this.GridViewDoubleClick);
            // 
            // colDefault
            // 
            this.colDefault.Caption = "Default";
            this.colDefault.ColumnEdit = this.repositoryDefault;
            this.colDefault.FieldName = "s";
            this.colDefault.Name = "s";
            this.colDefault.Visible = true;
            this.colDefault.VisibleIndex = 0;
            this.colDefault.Width = 26;
            // 
            // repositoryDefault
            // 
            this.repositoryDefault.AutoHeight = false;
            this.repositoryDefault.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryDefault.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", null, 0)});
            this.repositoryDefault.Name = "repositoryDefault";
            this.repositoryDefault.SmallImages = this.imageListStatus;
            // 
            // colPrinterName
            // 
            this.colPrinterName.Caption = "Printer Name";
            this.colPrinterName.FieldName = "i";
            this.colPrinterName.Name = "colPrinterName";
            this.colPrinterName.OptionsColumn.AllowEdit = false;
            this.colPrinterName.OptionsColumn.AllowMove = false;
            this.colPrinterName.OptionsColumn.AllowShowHide = false;
            this.colPrinterName.Visible = true;
            this.colPrinterName.VisibleIndex = 1;
            this.colPrinterName.Width = 181;
            // 
            // colDriver
            // 
            this.colDriver.Caption = "Driver";
            this.colDriver.FieldName = "Driver";
            this.colDriver.Name = "colDriver";
            this.colDriver.OptionsColumn.AllowEdit = false;
            this.colDriver.OptionsColumn.AllowMove = false;
            this.colDriver.OptionsColumn.AllowShowHide = false;
            this.colDriver.Visible = true;
            this.colDriver.VisibleIndex = 2;
            this.colDriver.Width = 108;
            // 
            // colStatus
            // 
            this.colStatus.AppearanceHeader.Options.UseTextOptions = true;
            this.colStatus.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.colStatus.Caption = "Status";
            this.colStatus.ColumnEdit = this.repositoryStatus;
            this.colStatus.FieldName = "u";
            this.colStatus.Name = "colStatus";
            this.colStatus.OptionsColumn.AllowEdit = false;
            this.colStatus.OptionsColumn.AllowMove = false;
            this.colStatus.OptionsColumn.AllowShowHide = false;
            this.colStatus.Visible = true;
            this.colStatus.VisibleIndex = 3;
            this.colStatus.Width = 72;
            // 
            // repositoryStatus
            // 
            this.repositoryStatus.AutoHeight = false;
            this.repositoryStatus.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryStatus.GlyphAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.repositoryStatus.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", false, 1),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", true, 2)});
            this.repositoryStatus.Name = "repositoryStatus";
            this.repositoryStatus.SmallImages = this.imageListStatus;
            // 
            // colQueue
            // 
            this.colQueue.Caption = "Queue";
            this.colQueue.FieldName = "Queue";
            this.colQueue.Name = "colQueue";
            this.colQueue.OptionsColumn.AllowEdit = false;
            this.colQueue.OptionsColumn.AllowMove = false;
            this.colQueue.OptionsColumn.AllowShowHide = false;
            this.colQueue.Visible = true;
            this.colQueue.VisibleIndex = 4;
            this.colQueue.Width = 104;
            // 
            // txtDefaultPrinter
            // 
            this.txtDefaultPrinter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDefaultPrinter.Location = new System.Drawing.Point(34, 31);
            this.txtDefaultPrinter.Name = "txtDefaultPrinter";
            this.txtDefaultPrinter.Size = new System.Drawing.Size(313, 20);
            this.txtDefaultPrinter.TabIndex = 0;
            // 
            // btnClearDefault
            // 
            this.btnClearDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearDefault.Appearance.Options.UseTextOptions = true;
            this.btnClearDefault.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.btnClearDefault.Location = new System.Drawing.Point(417, 29);
            this.btnClearDefault.Name = "btnClearDefault";
            this.btnClearDefault.Size = new System.Drawing.Size(84, 23);
            this.btnClearDefault.TabIndex = 1;
            this.btnClearDefault.Text = "Clear";
            this.btnClearDefault.Click += new System.EventHandler(this.ClearButtonClick);
            // 
            // pnlDefaultPrinter
            // 
            this.pnlDefaultPrinter.Controls.Add(this.grpDefaultPrinter);
            this.pnlDefaultPrinter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlDefaultPrinter.Location = new System.Drawing.Point(3, 292);
            this.pnlDefaultPrinter.Name = "pnlDefaultPrinter";
            this.pnlDefaultPrinter.Size = new System.Drawing.Size(515, 67);
            this.pnlDefaultPrinter.TabIndex = 1;
            // 
            // grpDefaultPrinter
            // 
            this.grpDefaultPrinter.Controls.Add(this.btnClearDefault);
            this.grpDefaultPrinter.Controls.Add(this.txtDefaultPrinter);
            this.grpDefaultPrinter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpDefaultPrinter.Location = new System.Drawing.Point(2, 2);
            this.grpDefaultPrinter.Name = "grpDefaultPrinter";
            this.grpDefaultPrinter.Size = new System.Drawing.Size(511, 63);
            this.grpDefaultPrinter.TabIndex = 2;
            this.grpDefaultPrinter.Text = "Printer Actions";
            // 
            // pnlAvailablePrinters
            // 
            this.pnlAvailablePrinters.Controls.Add(this.grpAvailablePrinters);
            this.pnlAvailablePrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlAvailablePrinters.Location = new System.Drawing.Point(3, 3);
            this.pnlAvailablePrinters.Name = "pnlAvailablePrinters";
            this.pnlAvailablePrinters.Size = new System.Drawing.Size(515, 289);
            this.pnlAvailablePrinters.TabIndex = 0;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Appearance.Options.UseTextOptions = true;
            this.btnClose.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.btnClose.Location = new System.Drawing.Point(417, 24);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(84, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.CloseButtonClick);
            // 
            // btnSetDefault
            // 
            this.btnSetDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetDefault.Appearance.Options.UseTextOptions = true;
            this.btnSetDefault.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.btnSetDefault.Location = new System.Drawing.Point(275, 24);
            this.btnSetDefault.Name = "btnSetDefault";
            this.btnSetDefault.Size = new System.Drawing.Size(117, 23);
            this.btnSetDefault.TabIndex = 0;
            this.btnSetDefault.Text = "Set as Default";
            this.btnSetDefault.Click += new System.EventHandler(this.SetDefaultButtonClick);
            // 
            // grpActions
            // 
            this.grpActions.Controls.Add(this.btnClose);
            this.grpActions.Controls.Add(this.btnSetDefault);
            this.grpActions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpActions.Location = new System.Drawing.Point(2, 2);
            this.grpActions.Name = "grpActions";
            this.grpActions.Size = new System.Drawing.Size(511, 51);
            this.grpActions.TabIndex = 0;
            this.grpActions.Text = "My Default Printer";
            // 
            // pnlActions
            // 
            this.pnlActions.Controls.Add(this.grpActions);
            this.pnlActions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlActions.Location = new System.Drawing.Point(3, 359);
            this.pnlActions.Name = "pnlActions";
            this.pnlActions.Size = new System.Drawing.Size(515, 55);
            this.pnlActions.TabIndex = 2;
            // 
            // BaseManagePrintersFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(521, 417);
            this.Controls.Add(this.pnlAvailablePrinters);
            this.Controls.Add(this.pnlDefaultPrinter);
            this.Controls.Add(this.pnlActions);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.LookAndFeel.SkinName = "The Bezier";
            this.MinimumSize = new System.Drawing.Size(537, 379);
            this.Name = "BaseManagePrintersFrm";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Manage Printers";
            ((System.ComponentModel.ISupportInitialize)(this.grpAvailablePrinters)).EndInit();
            this.grpAvailablePrinters.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridPrinters)).EndInit();
            this.contextMenuPrinters.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPrinters)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryDefault)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDefaultPrinter.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlDefaultPrinter)).EndInit();
            this.pnlDefaultPrinter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpDefaultPrinter)).EndInit();
            this.grpDefaultPrinter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlAvailablePrinters)).EndInit();
            this.pnlAvailablePrinters.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpActions)).EndInit();
            this.grpActions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlActions)).EndInit();
            this.pnlActions.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the image list and the context menu, since both were created with
            // it in InitializeComponent.
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private sealed partial class PrinterSelectionContext
        {
            /// <summary>
            /// Filled from the focused row in SetSelectedPrinterAsDefault before
            /// IsDefaultPrinterApplied runs.
            /// </summary>
            public string PrinterName;
            public BaseManagePrintersFrm Owner;
        }

    }
}
