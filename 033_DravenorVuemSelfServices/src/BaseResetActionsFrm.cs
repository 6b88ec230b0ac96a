/*
 * Shows a form of reset actions as check boxes in a two-column table, where each box's Tag names a
 * registry subkey to delete. The constructors build the controls, fill in the components path if
 * it is empty, load localized texts and apply the theme. Select All, Clear All and the
 * check-change handler turn the Reset button on or off, so it is usable only while some box is
 * checked. Reset walks the table row by row and deletes each checked box's subkey under the
 * current user's root key, or under the RAP root key when the tag is "Rap". It stops at the first
 * failure and shows one localized result dialog. OnShown runs a virtual hook for subclasses
 * between starting and stopping the wait screen.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Ui.Elements;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Ui;
using Dravenor.Utilities.Common;

// ReSharper disable InconsistentNaming
namespace Dravenor.Vuem.SelfServices
{
	/// <summary>
	/// Subclasses can override InitVuemInformations to fill in data when the form is shown; the
	/// reset logic itself stays private to this class.
	/// </summary>
	public class BaseResetActionsFrm : BaseSelfServiceForm
	{
		/// <summary>
		///     Required designer variable.
		/// </summary>
		private IContainer          components = null;
		private DevExpress.XtraEditors.GroupControl grpResetActions;
		/// <summary>
		/// The reset, select and check-change loops scan this table by cell position, so a box's
		/// row and column decide when its subkey is deleted.
		/// </summary>
		private TableLayoutPanel    resetActionsTableLayout;
		/// <summary>
		/// Each check box's Tag is the registry subkey name that Reset deletes; its caption is only
		/// for display.
		/// </summary>
		private DevExpress.XtraEditors.CheckEdit chkSelResource;
		private DevExpress.XtraEditors.CheckEdit chkSelFolders;
		private DevExpress.XtraEditors.CheckEdit chkSelPath;
		private DevExpress.XtraEditors.CheckEdit chkSelODBC;
		private DevExpress.XtraEditors.CheckEdit chkSelVMWareShadow;
		private DevExpress.XtraEditors.CheckEdit chkSelLogs;
		private DevExpress.XtraEditors.CheckEdit chkSelLibrary;
		private DevExpress.XtraEditors.CheckEdit chkSelBrowser;
		private DevExpress.XtraEditors.CheckEdit chkSelAddinIE;
		private DevExpress.XtraEditors.CheckEdit chkSelTasks;
		private DevExpress.XtraEditors.CheckEdit chkSelAddinFFox;
		private DevExpress.XtraEditors.CheckEdit chkSelAddinChrome;
		private DevExpress.XtraEditors.CheckEdit chkSellAddinSilverlight;
		private DevExpress.XtraEditors.CheckEdit chkSelAddinEdge;
		private DevExpress.XtraEditors.CheckEdit chkSelPlugin;
		private DevExpress.XtraEditors.CheckEdit chkSelServer;
		private DevExpress.XtraEditors.CheckEdit chkSelProfile;
		private DevExpress.XtraEditors.CheckEdit chkSelLastProfile;
		private DevExpress.XtraEditors.CheckEdit chkSelRap;
		private DevExpress.XtraEditors.CheckEdit chkSelYamm;
		private DevExpress.XtraEditors.SimpleButton btnSelectAll;
		private DevExpress.XtraEditors.SimpleButton btnDeSelectAll;
		/// <summary>
		/// The designer starts this button disabled, so Reset can't run until at least one box has
		/// been checked.
		/// </summary>
		private DevExpress.XtraEditors.SimpleButton btnReset;
		private DevExpress.XtraEditors.SimpleButton btnClose;
		private DevExpress.XtraEditors.PanelControl pnlButtons;

		public BaseResetActionsFrm()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// This must run after InitializeComponent, because it sets Text on controls created
			// there.
			CustomizeResetActionsSelectionForm();
		}

		/// <summary>
		/// AgentSettings comes through the base class and is read right away by
		/// CustomizeResetActionsSelectionForm, so the settings must already be usable when this
		/// runs.
		/// </summary>
		protected BaseResetActionsFrm(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			CustomizeResetActionsSelectionForm();
		}

        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

		private void CustomizeResetActionsSelectionForm()
		{
		    // A path that is already set is kept; only a null or empty value is replaced with the
		    // executing assembly's folder.
		    if (string.IsNullOrEmpty(AgentSettings.RuntimeValues.ComponentsPath))
		    {
		        AgentSettings.RuntimeValues.ComponentsPath = AssemblyDirectory;
		    }

			// Texts are set before the theme is applied, so every caption is in place when the
			// skin is loaded.
			InitializeResetActionsFormTexts();
			DevExpressHelper.ApplyThemeFromRegistry();
		}
		// set all the UI Agent Actions texts
		private void InitializeResetActionsFormTexts()
		{
			// Every designer caption below is overwritten here with a string looked up from the
			// localization helper.
			Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ResetActionsFormTitle);

			//Common Tag
			grpResetActions.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ActionListGroup);

			chkSelResource.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelResources);
			chkSelFolders.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelResourceFolders);
			chkSelPath.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelVirtualizationPath);
			chkSelODBC.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelResourcesODBC);
			chkSelVMWareShadow.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelVmwareShadowCopy);
			chkSelLogs.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelLogFolder);
			chkSelLibrary.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelSettingsFolder);
			chkSelBrowser.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelBrowserPassword);
			chkSelAddinIE.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelInternetExplorerAddIns);
			chkSelTasks.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelExternalTasks);
			chkSelAddinFFox.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelFirefoxAddIns);
			chkSelAddinChrome.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelChromeAddIns);
			chkSellAddinSilverlight.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelSilverlightAddIns);
			chkSelAddinEdge.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelEdgeAddIns);
			chkSelPlugin.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelInternetExplorerPlugins);
			chkSelServer.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelServerSettings);
			chkSelProfile.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelCurrentProfile);
			chkSelLastProfile.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelProfileCache);
			chkSelRap.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelResourceRefreshActivationPeriod);
			chkSelYamm.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.LabelYammerCredentials);

			btnSelectAll.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.SelectAllBtn);
			btnDeSelectAll.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.DeselectAllBtn);
			btnReset.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ResetBtn);
			btnClose.Text = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.CloseBtn);

			// Each tooltip reuses the same localized string as its button's text.
			btnSelectAll.ToolTip = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.SelectAllBtn);
			btnDeSelectAll.ToolTip = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.DeselectAllBtn);
			btnReset.ToolTip = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ResetBtn);
			btnClose.ToolTip = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.CloseBtn);
		}

		/// <summary>
		/// The hook runs between showing and hiding the wait screen, and base.OnShown is called
		/// last, so Shown subscribers run only after the hook has finished.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			// Start Display the wait screen
			InitWaitInterface();

			// The base version does nothing; subclasses override it to load their data.
			InitVuemInformations();

			//hide the wait screen
			StopWaitInterface();
			base.OnShown(e);
		}

		// Initialize the labels or text to set when the form is shown
		protected virtual void InitVuemInformations()
		{}

		/// <summary>
		/// Check all the selections available in the form.
		/// </summary>
		/// <param name="sender">Select all button.</param>
		/// <param name="e">Not used</param>
        private void OnSelectAll(object sender, EventArgs e)
		{
			// go through all the rows and columns
			for (int rowIndex=0; rowIndex < resetActionsTableLayout.RowCount; rowIndex++)
			{
				// The table has 12 rows and 2 columns, so 24 cells are checked. Empty cells return
				// null, and the as-cast skips them along with any control that is not a CheckEdit.
				for (int columnIndex=0; columnIndex < resetActionsTableLayout.ColumnCount; columnIndex++)
				{
					CheckEdit resetItem = resetActionsTableLayout.GetControlFromPosition(columnIndex, rowIndex) as CheckEdit;
					if (resetItem != null)
						resetItem.Checked = true;
				}
			}
			// Setting Checked above also raises OnCheckChanged for each box; this line enables
			// Reset directly either way.
			btnReset.Enabled = true;
		}

		private void OnDeSelectAll(object sender, EventArgs e)
		{
			// go through all the rows and columns
			for (int rowIndex = 0; rowIndex < resetActionsTableLayout.RowCount; rowIndex++)
			{
				for (int columnIndex = 0; columnIndex < resetActionsTableLayout.ColumnCount; columnIndex++)
				{
					CheckEdit resetItem = resetActionsTableLayout.GetControlFromPosition(columnIndex, rowIndex) as CheckEdit;
					if (resetItem != null)
						resetItem.Checked = false;
				}
			}
			// After every box is cleared, nothing is left to reset, so the button is disabled.
			btnReset.Enabled = false;
		}

		/// <summary>
		/// Both branches build the same one-button dialog and differ only in the strings and the
		/// icon (Asterisk for success, Hand for failure).
		/// </summary>
		private void DisplayResult(bool result)
		{
			string title = string.Empty;
			string message = string.Empty;

			if (result)
			{
				title = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ResetSucceedPopupgCaption);
				message = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ResetSucceedPopupMessage);
				//btnOK
				string btnOK = AgentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk);
				flexMsgBox Msg = new flexMsgBox(message, title, MessageBoxIcon.Asterisk, AgentSettings.Branding.UiAgentSkinName);
				// The label array and the DialogResult array are matched by index, so the OK label
				// maps to DialogResult.OK.
				Msg.SetButtons(new []{btnOK}, new []{DialogResult.OK}, 1);
        Msg.SetMinSize(200, 100);
				// The dialog uses this form's icon so it matches the window.
				Msg.Icon = Icon;
				Msg.ShowDialog();
			}
			else
			{
				title = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ResetFailPopupCaption);
				message = AgentSettings.LocalizationHelper.GetstrUIAgentResetActionsItem(UiAgentResetActionsItems.ResetFailPopupMessage);
				//btnOK
				string btnOK = AgentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk);
				flexMsgBox Msg = new flexMsgBox(message, title, MessageBoxIcon.Hand, AgentSettings.Branding.UiAgentSkinName);
				Msg.SetButtons(new[] { btnOK }, new[] { DialogResult.OK }, 1);
        Msg.SetMinSize(200, 100);
				Msg.Icon = Icon;
				Msg.ShowDialog();
			}
		}

		/// <summary>
		/// Delete the registry keys of all the checked selections in the form,
		/// then display the result.
		/// </summary>
		/// <param name="sender">Reset button.</param>
		/// <param name="e">Not used</param>
		private void OnActionReset(object sender, EventArgs e)
		{
			// reset goes through all the rows and columns
			for (int rowIndex=0; rowIndex < resetActionsTableLayout.RowCount; rowIndex++)
			{
				for (int columnIndex=0; columnIndex < resetActionsTableLayout.ColumnCount; columnIndex++)
				{
					// Cells are visited row by row. Row 0 gives the Resources box and then FFox
					// AddIns, row 1 gives ResourceFolders and then Chrome, and so on.
					CheckEdit resetItem = resetActionsTableLayout.GetControlFromPosition(columnIndex, rowIndex) as CheckEdit;
					if (resetItem != null && resetItem.Checked)
					{
						// get the name of the registry key to delete from the tag
						string actionValue = resetItem.Tag as string;

						// This is an ordinal, case-sensitive match on the tag, so only the box
						// tagged "Rap" is routed to the RAP root key.
						if (actionValue.Equals("Rap"))
						{
							if (!DeleteRappActionKeys(actionValue))
							{
								// Processing stops at the first failure. Keys deleted earlier stay
								// deleted, and only the failure dialog is shown.
								DisplayResult(false);
								return;
							}
						}
						else
						{
							// delete the settings if it exists from the registry
							if (!DeleteActionKeys(actionValue))
							{
								DisplayResult(false);
								return;
							}
						}
					}
				}
			}

			// if process completes without an issue, display success message
			DisplayResult(true);
		}

		/// <summary>
		/// Opens the current user's root key with write access and deletes the named subkey with
		/// everything under it. A missing root key or a missing subkey counts as success, so Reset
		/// reports success even when nothing was deleted.
		/// </summary>
		private bool DeleteActionKeys(string keyToDelete)
		{
			try
			{
				// get the root key with the write access
                using (RegistryKey vuemRootKey = Registry.CurrentUser.OpenSubKey(AgentSettings.RegistryRoots.CurrentUserVuemRootKey, true))
                {
				    // The checks run in order. A null root key is never dereferenced, a root with
				    // no subkeys is skipped, and the subkey is opened read-only only to confirm it
				    // exists.
				    if (vuemRootKey != null && vuemRootKey.SubKeyCount > 0 && vuemRootKey.OpenSubKey(keyToDelete, false) != null)
				    {
					    vuemRootKey.DeleteSubKeyTree(keyToDelete);
				    }
                }
			}
			catch (Exception ex)
			{
				// The exception is logged only in debug mode, but false is returned either way,
				// which makes OnActionReset stop.
				if (AgentSettings.AgentLogs.AgentDebugMode)
				Logger.AddException(MiscUtils.GetCodePath(), $"Exception while deleting an item from the registry : {ex.Message}");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Works the same way as DeleteActionKeys but under the RAP root key, and it is reached
		/// only for the "Rap" tag.
		/// </summary>
		private bool DeleteRappActionKeys(string keyToDelete)
		{
			try
			{
				// get the root key with the write access
                using (RegistryKey rapRootKey  = Registry.CurrentUser.OpenSubKey(AgentSettings.RegistryRoots.CurrentUserRapRootKey, true))
                {
				    if (rapRootKey != null && rapRootKey.SubKeyCount > 0 && rapRootKey.OpenSubKey(keyToDelete, false) != null)
				    {
					    rapRootKey.DeleteSubKeyTree(keyToDelete);
				    }
                }
			}
			catch (Exception ex)
			{
				if (AgentSettings.AgentLogs.AgentDebugMode)
				Logger.AddException(MiscUtils.GetCodePath(), $"Exception while deleting an item from the registry : {ex.Message}");
				return false;
			}
			return true;
		}

		private void OnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Checking a box enables Reset at once. Unchecking one scans the table for any other
		/// checked box. For example, with two boxes checked, clearing one finds the other and keeps
		/// Reset enabled, while clearing the last one disables it.
		/// </summary>
		private void OnCheckChanged(object sender, EventArgs e)
		{
			CheckEdit checkbox = sender as CheckEdit;

			// enable the reset button as long as at least one item is checked
			if (checkbox != null)
			{
				if (checkbox.Checked)
				{
					btnReset.Enabled = true;
					return;
				}
				for (int rowIndex = 0; rowIndex < resetActionsTableLayout.RowCount; rowIndex++)
				{
					for (int columnIndex = 0; columnIndex < resetActionsTableLayout.ColumnCount; columnIndex++)
					{
						CheckEdit resetItem = resetActionsTableLayout.GetControlFromPosition(columnIndex, rowIndex) as CheckEdit;
						if (resetItem != null && resetItem.Checked)
						{
							btnReset.Enabled = true;
							return;
						}
					}
				}
				btnReset.Enabled = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The components container is disposed only on an explicit Dispose and not from a
			// finalizer.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		///     Required method for Designer support - do not modify
		///     the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseResetActionsFrm));
            this.grpResetActions = new DevExpress.XtraEditors.GroupControl();
            this.resetActionsTableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.chkSelResource = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelFolders = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelPath = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelODBC = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelVMWareShadow = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelLogs = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelLibrary = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelBrowser = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelAddinIE = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelTasks = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelAddinFFox = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelAddinChrome = new DevExpress.XtraEditors.CheckEdit();
            this.chkSellAddinSilverlight = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelAddinEdge = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelPlugin = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelServer = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelProfile = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelLastProfile = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelRap = new DevExpress.XtraEditors.CheckEdit();
            this.chkSelYamm = new DevExpress.XtraEditors.CheckEdit();
            this.btnSelectAll = new DevExpress.XtraEditors.SimpleButton();
            this.btnDeSelectAll = new DevExpress.XtraEditors.SimpleButton();
            this.btnReset = new DevExpress.XtraEditors.SimpleButton();
            this.btnClose = new DevExpress.XtraEditors.SimpleButton();
            this.pnlButtons = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this.grpResetActions)).BeginInit();
            this.grpResetActions.SuspendLayout();
            this.resetActionsTableLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelResource.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelFolders.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelODBC.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelVMWareShadow.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelLogs.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelLibrary.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelBrowser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelAddinIE.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelTasks.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelAddinFFox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelAddinChrome.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSellAddinSilverlight.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelAddinEdge.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelPlugin.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelServer.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelProfile.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelLastProfile.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelYamm.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelRap.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlButtons)).BeginInit();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpResetActions
            // 
            this.grpResetActions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpResetActions.AutoSize = true;
            this.grpResetActions.Controls.Add(this.resetActionsTableLayout);
            this.grpResetActions.Location = new System.Drawing.Point(13, 13);
            this.grpResetActions.Name = "grpResetActions";
            this.grpResetActions.Size = new System.Drawing.Size(368, 343);
            this.grpResetActions.TabIndex = 0;
            this.grpResetActions.Text = "Reset Actions";
            // 
            // resetActionsTableLayout
            // 
            this.resetActionsTableLayout.AutoSize = true;
            this.resetActionsTableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.resetActionsTableLayout.ColumnCount = 2;
            this.resetActionsTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.resetActionsTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.resetActionsTableLayout.Controls.Add(this.chkSelResource, 0, 0);
            this.resetActionsTableLayout.Controls.Add(this.chkSelFolders, 0, 1);
            this.resetActionsTableLayout.Controls.Add(this.chkSelPath, 0, 2);
            this.resetActionsTableLayout.Controls.Add(this.chkSelODBC, 0, 3);
            this.resetActionsTableLayout.Controls.Add(this.chkSelVMWareShadow, 0, 4);
            this.resetActionsTableLayout.Controls.Add(this.chkSelLogs, 0, 5);
            this.resetActionsTableLayout.Controls.Add(this.chkSelLibrary, 0, 6);
            this.resetActionsTableLayout.Controls.Add(this.chkSelBrowser, 0, 7);
            this.resetActionsTableLayout.Controls.Add(this.chkSelAddinIE, 0, 8);
            this.resetActionsTableLayout.Controls.Add(this.chkSelTasks, 0, 10);
            this.resetActionsTableLayout.Controls.Add(this.chkSelAddinFFox, 1, 0);
            this.resetActionsTableLayout.Controls.Add(this.chkSelAddinChrome, 1, 1);
            this.resetActionsTableLayout.Controls.Add(this.chkSellAddinSilverlight, 1, 2);
            this.resetActionsTableLayout.Controls.Add(this.chkSelAddinEdge, 1, 3);
            this.resetActionsTableLayout.Controls.Add(this.chkSelPlugin, 1, 4);
            this.resetActionsTableLayout.Controls.Add(this.chkSelServer, 1, 5);
            this.resetActionsTableLayout.Controls.Add(this.chkSelProfile, 1, 6);
            this.resetActionsTableLayout.Controls.Add(this.chkSelLastProfile, 1, 7);
            this.resetActionsTableLayout.Controls.Add(this.chkSelYamm, 1, 8);
            this.resetActionsTableLayout.Controls.Add(this.chkSelRap, 1, 10);
            this.resetActionsTableLayout.Dock = System.Windows.Forms.DockStyle.Top;
            this.resetActionsTableLayout.Location = new System.Drawing.Point(2, 20);
            this.resetActionsTableLayout.Name = "resetActionsTableLayout";
            this.resetActionsTableLayout.RowCount = 12;
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.resetActionsTableLayout.Size = new System.Drawing.Size(364, 250);
            this.resetActionsTableLayout.TabIndex = 0;
            // 
            // chkSelResource
            // 
            this.chkSelResource.AutoSizeInLayoutControl = true;
            this.chkSelResource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelResource.Location = new System.Drawing.Point(3, 3);
            this.chkSelResource.Name = "chkSelResource";
            this.chkSelResource.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelResource.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelResource.Properties.Caption = "Resources";
            this.chkSelResource.Size = new System.Drawing.Size(176, 19);
            this.chkSelResource.TabIndex = 0;
            this.chkSelResource.Tag = "Resources";
            this.chkSelResource.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelFolders
            // 
            this.chkSelFolders.AutoSizeInLayoutControl = true;
            this.chkSelFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelFolders.Location = new System.Drawing.Point(3, 28);
            this.chkSelFolders.Name = "chkSelFolders";
            this.chkSelFolders.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelFolders.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelFolders.Properties.Caption = "ResourceFolders";
            this.chkSelFolders.Size = new System.Drawing.Size(176, 19);
            this.chkSelFolders.TabIndex = 1;
            this.chkSelFolders.Tag = "ResourceFolders";
            this.chkSelFolders.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelPath
            // 
            this.chkSelPath.AutoSizeInLayoutControl = true;
            this.chkSelPath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelPath.Location = new System.Drawing.Point(3, 53);
            this.chkSelPath.Name = "chkSelPath";
            this.chkSelPath.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelPath.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelPath.Properties.Caption = "Virtualization Path";
            this.chkSelPath.Size = new System.Drawing.Size(176, 19);
            this.chkSelPath.TabIndex = 2;
            this.chkSelPath.Tag = "Path";
            this.chkSelPath.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelODBC
            // 
            this.chkSelODBC.AutoSizeInLayoutControl = true;
            this.chkSelODBC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelODBC.Location = new System.Drawing.Point(3, 78);
            this.chkSelODBC.Name = "chkSelODBC";
            this.chkSelODBC.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelODBC.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelODBC.Properties.Caption = "Data Sources Cleanup";
            this.chkSelODBC.Size = new System.Drawing.Size(176, 19);
            this.chkSelODBC.TabIndex = 3;
            this.chkSelODBC.Tag = "ODBC";
            this.chkSelODBC.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelVMWareShadow
            // 
            this.chkSelVMWareShadow.AutoSizeInLayoutControl = true;
            this.chkSelVMWareShadow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelVMWareShadow.Location = new System.Drawing.Point(3, 103);
            this.chkSelVMWareShadow.Name = "chkSelVMWareShadow";
            this.chkSelVMWareShadow.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelVMWareShadow.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelVMWareShadow.Properties.Caption = "VMWare";
            this.chkSelVMWareShadow.Size = new System.Drawing.Size(176, 19);
            this.chkSelVMWareShadow.TabIndex = 4;
            this.chkSelVMWareShadow.Tag = "VMWareCopy";
            this.chkSelVMWareShadow.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelLogs
            // 
            this.chkSelLogs.AutoSizeInLayoutControl = true;
            this.chkSelLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelLogs.Location = new System.Drawing.Point(3, 128);
            this.chkSelLogs.Name = "chkSelLogs";
            this.chkSelLogs.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelLogs.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelLogs.Properties.Caption = "Logs Folder";
            this.chkSelLogs.Size = new System.Drawing.Size(176, 19);
            this.chkSelLogs.TabIndex = 5;
            this.chkSelLogs.Tag = "Log";
            this.chkSelLogs.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelLibrary
            // 
            this.chkSelLibrary.AutoSizeInLayoutControl = true;
            this.chkSelLibrary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelLibrary.Location = new System.Drawing.Point(3, 153);
            this.chkSelLibrary.Name = "chkSelLibrary";
            this.chkSelLibrary.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelLibrary.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelLibrary.Properties.Caption = "Windows Settings Cache";
            this.chkSelLibrary.Size = new System.Drawing.Size(176, 19);
            this.chkSelLibrary.TabIndex = 6;
            this.chkSelLibrary.Tag = "Library";
            this.chkSelLibrary.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelBrowser
            // 
            this.chkSelBrowser.AutoSizeInLayoutControl = true;
            this.chkSelBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelBrowser.Location = new System.Drawing.Point(3, 178);
            this.chkSelBrowser.Name = "chkSelBrowser";
            this.chkSelBrowser.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelBrowser.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelBrowser.Properties.Caption = "Browser Password";
            this.chkSelBrowser.Size = new System.Drawing.Size(176, 19);
            this.chkSelBrowser.TabIndex = 7;
            this.chkSelBrowser.Tag = "Browser";
            this.chkSelBrowser.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelAddinIE
            // 
            this.chkSelAddinIE.AutoSizeInLayoutControl = true;
            this.chkSelAddinIE.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelAddinIE.Location = new System.Drawing.Point(3, 203);
            this.chkSelAddinIE.Name = "chkSelAddinIE";
            this.chkSelAddinIE.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelAddinIE.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelAddinIE.Properties.Caption = "IE AddIns";
            this.chkSelAddinIE.Size = new System.Drawing.Size(176, 19);
            this.chkSelAddinIE.TabIndex = 8;
            this.chkSelAddinIE.Tag = "Browser Helper Objects";
            this.chkSelAddinIE.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelTasks
            // 
            this.chkSelTasks.AutoSizeInLayoutControl = true;
            this.chkSelTasks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelTasks.Location = new System.Drawing.Point(3, 228);
            this.chkSelTasks.Name = "chkSelTasks";
            this.chkSelTasks.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelTasks.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelTasks.Properties.Caption = "External Tasks";
            this.chkSelTasks.Size = new System.Drawing.Size(176, 19);
            this.chkSelTasks.TabIndex = 10;
            this.chkSelTasks.Tag = "Tasks";
            this.chkSelTasks.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelAddinFFox
            // 
            this.chkSelAddinFFox.AutoSizeInLayoutControl = true;
            this.chkSelAddinFFox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelAddinFFox.Location = new System.Drawing.Point(185, 3);
            this.chkSelAddinFFox.Name = "chkSelAddinFFox";
            this.chkSelAddinFFox.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelAddinFFox.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelAddinFFox.Properties.Caption = "FFox AddIns";
            this.chkSelAddinFFox.Size = new System.Drawing.Size(176, 19);
            this.chkSelAddinFFox.TabIndex = 12;
            this.chkSelAddinFFox.Tag = "FFox AddIns";
            this.chkSelAddinFFox.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelAddinChrome
            // 
            this.chkSelAddinChrome.AutoSizeInLayoutControl = true;
            this.chkSelAddinChrome.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelAddinChrome.Location = new System.Drawing.Point(185, 28);
            this.chkSelAddinChrome.Name = "chkSelAddinChrome";
            this.chkSelAddinChrome.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelAddinChrome.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelAddinChrome.Properties.Caption = "Chrome AddIns";
            this.chkSelAddinChrome.Size = new System.Drawing.Size(176, 19);
            this.chkSelAddinChrome.TabIndex = 13;
            this.chkSelAddinChrome.Tag = "Chrome";
            this.chkSelAddinChrome.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSellAddinSilverlight
            // 
            this.chkSellAddinSilverlight.AutoSizeInLayoutControl = true;
            this.chkSellAddinSilverlight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSellAddinSilverlight.Location = new System.Drawing.Point(185, 53);
            this.chkSellAddinSilverlight.Name = "chkSellAddinSilverlight";
            this.chkSellAddinSilverlight.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSellAddinSilverlight.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSellAddinSilverlight.Properties.Caption = "Silverlight AddIns";
            this.chkSellAddinSilverlight.Size = new System.Drawing.Size(176, 19);
            this.chkSellAddinSilverlight.TabIndex = 14;
            this.chkSellAddinSilverlight.Tag = "Silverlight";
            this.chkSellAddinSilverlight.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelAddinEdge
            // 
            this.chkSelAddinEdge.AutoSizeInLayoutControl = true;
            this.chkSelAddinEdge.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelAddinEdge.Location = new System.Drawing.Point(185, 78);
            this.chkSelAddinEdge.Name = "chkSelAddinEdge";
            this.chkSelAddinEdge.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelAddinEdge.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelAddinEdge.Properties.Caption = "Edge AddIns";
            this.chkSelAddinEdge.Size = new System.Drawing.Size(176, 19);
            this.chkSelAddinEdge.TabIndex = 15;
            this.chkSelAddinEdge.Tag = "Edge";
            this.chkSelAddinEdge.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelPlugin
            // 
            this.chkSelPlugin.AutoSizeInLayoutControl = true;
            this.chkSelPlugin.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelPlugin.Location = new System.Drawing.Point(185, 103);
            this.chkSelPlugin.Name = "chkSelPlugin";
            this.chkSelPlugin.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelPlugin.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelPlugin.Properties.Caption = "IE Plugins";
            this.chkSelPlugin.Size = new System.Drawing.Size(176, 19);
            this.chkSelPlugin.TabIndex = 16;
            this.chkSelPlugin.Tag = "Internet Explorer Browser Plugins";
            this.chkSelPlugin.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelServer
            // 
            this.chkSelServer.AutoSizeInLayoutControl = true;
            this.chkSelServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelServer.Location = new System.Drawing.Point(185, 128);
            this.chkSelServer.Name = "chkSelServer";
            this.chkSelServer.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelServer.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelServer.Properties.Caption = "Server Discovered";
            this.chkSelServer.Size = new System.Drawing.Size(176, 19);
            this.chkSelServer.TabIndex = 17;
            this.chkSelServer.Tag = "Server";
            this.chkSelServer.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelProfile
            // 
            this.chkSelProfile.AutoSizeInLayoutControl = true;
            this.chkSelProfile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelProfile.Location = new System.Drawing.Point(185, 153);
            this.chkSelProfile.Name = "chkSelProfile";
            this.chkSelProfile.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelProfile.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelProfile.Properties.Caption = "Profiles";
            this.chkSelProfile.Size = new System.Drawing.Size(176, 19);
            this.chkSelProfile.TabIndex = 18;
            this.chkSelProfile.Tag = "Profile";
            this.chkSelProfile.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelLastProfile
            // 
            this.chkSelLastProfile.AutoSizeInLayoutControl = true;
            this.chkSelLastProfile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelLastProfile.Location = new System.Drawing.Point(185, 178);
            this.chkSelLastProfile.Name = "chkSelLastProfile";
            this.chkSelLastProfile.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelLastProfile.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelLastProfile.Properties.Caption = "Last Known Good Profile";
            this.chkSelLastProfile.Size = new System.Drawing.Size(176, 19);
            this.chkSelLastProfile.TabIndex = 19;
            this.chkSelLastProfile.Tag = "Profiles";
            this.chkSelLastProfile.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelRap
            // 
            this.chkSelRap.AutoSizeInLayoutControl = true;
            this.chkSelRap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelRap.Location = new System.Drawing.Point(185, 228);
            this.chkSelRap.Name = "chkSelRap";
            this.chkSelRap.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelRap.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelRap.Properties.Caption = "Rap";
            this.chkSelRap.Size = new System.Drawing.Size(176, 19);
            this.chkSelRap.TabIndex = 11;
            this.chkSelRap.Tag = "Rap";
            this.chkSelRap.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // chkSelYamm
            // 
            this.chkSelYamm.AutoSizeInLayoutControl = true;
            this.chkSelYamm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSelYamm.Location = new System.Drawing.Point(185, 203);
            this.chkSelYamm.Name = "chkSelYamm";
            this.chkSelYamm.Properties.Appearance.Options.UseTextOptions = true;
            this.chkSelYamm.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.chkSelYamm.Properties.Caption = "Yammer";
            this.chkSelYamm.Size = new System.Drawing.Size(176, 19);
            this.chkSelYamm.TabIndex = 9;
            this.chkSelYamm.Tag = "Yamm";
            this.chkSelYamm.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSelectAll.Appearance.Options.UseTextOptions = true;
            this.btnSelectAll.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this.btnSelectAll.Location = new System.Drawing.Point(0, 20);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(75, 23);
            this.btnSelectAll.TabIndex = 1;
            this.btnSelectAll.Text = "Select &All";
            this.btnSelectAll.ToolTip = "Select &All";
            this.btnSelectAll.Click += new System.EventHandler(this.OnSelectAll);
            // 
            // btnDeSelectAll
            // 
            this.btnDeSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDeSelectAll.Appearance.Options.UseTextOptions = true;
            this.btnDeSelectAll.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this.btnDeSelectAll.Location = new System.Drawing.Point(85, 20);
            this.btnDeSelectAll.Name = "btnDeSelectAll";
            this.btnDeSelectAll.Size = new System.Drawing.Size(75, 23);
            this.btnDeSelectAll.TabIndex = 2;
            this.btnDeSelectAll.Text = "Cl&ear All";
            this.btnDeSelectAll.ToolTip = "Cl&ear All";
            this.btnDeSelectAll.Click += new System.EventHandler(this.OnDeSelectAll);
            // 
            // btnReset
            // 
            this.btnReset.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnReset.Appearance.Options.UseTextOptions = true;
            this.btnReset.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this.btnReset.Enabled = false;
            this.btnReset.Location = new System.Drawing.Point(187, 20);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(75, 23);
            this.btnReset.TabIndex = 3;
            this.btnReset.Text = "&Reset";
            this.btnReset.ToolTip = "&Reset";
            this.btnReset.Click += new System.EventHandler(this.OnActionReset);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnClose.Appearance.Options.UseTextOptions = true;
            this.btnClose.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this.btnClose.Location = new System.Drawing.Point(268, 20);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "&Close";
            this.btnClose.ToolTip = "&Close";
            this.btnClose.Click += new System.EventHandler(this.OnClose_Click);
            // 
            // pnlButtons
            // 
            this.pnlButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlButtons.Controls.Add(this.btnReset);
            this.pnlButtons.Controls.Add(this.btnSelectAll);
            this.pnlButtons.Controls.Add(this.btnDeSelectAll);
            this.pnlButtons.Controls.Add(this.btnClose);
            this.pnlButtons.Location = new System.Drawing.Point(13, 354);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(368, 61);
            this.pnlButtons.TabIndex = 5;
            // 
            // BaseResetActionsFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(393, 418);
            this.Controls.Add(this.pnlButtons);
            this.Controls.Add(this.grpResetActions);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(409, 457);
            this.Name = "BaseResetActionsFrm";
            this.Text = "Vuem Agent Reset Actions";
            ((System.ComponentModel.ISupportInitialize)(this.grpResetActions)).EndInit();
            this.grpResetActions.ResumeLayout(false);
            this.grpResetActions.PerformLayout();
            this.resetActionsTableLayout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chkSelResource.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelFolders.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelODBC.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelVMWareShadow.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelLogs.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelLibrary.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelBrowser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelAddinIE.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelTasks.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelAddinFFox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelAddinChrome.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSellAddinSilverlight.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelAddinEdge.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelPlugin.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelServer.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelProfile.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelLastProfile.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelYamm.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSelRap.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlButtons)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
