/*
 * Lets the user pick one action type by name and returns its integer value. The constructor sets
 * the window title and prompt, fills a sorted, read-only combo box with the keys of
 * VuemValues.VuemActionTypes, and preselects the first entry. On close, the chosen name is looked
 * up in the same dictionary and stored, so GetResultItem is meaningful only after the dialog has
 * closed.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Dravenor.Vuem.Common.Libraries;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Dravenor.Vuem.Common.Ui
{
    public sealed class ActionsGroupTypeInputBoxFrm : VuemDialogBoxFrm
    {
        #region Designer
        private DevExpress.XtraEditors.PanelControl HeaderPanel;
        private DevExpress.XtraEditors.GroupControl HeaderVuemCapGc;
        private ComboBoxEdit ActionsComboBoxEdit;
        private PanelControl BodyPanel;
        private SimpleButton OkBtn;
        private SimpleButton CancelPnlBtn;
        private GroupControl BodyCapCtrl;
        #endregion

        private int selectedAct;

        public ActionsGroupTypeInputBoxFrm(string title, string promptText)
        {
            InitializeComponent();
            Text = title;
            HeaderVuemCapGc.Text = promptText;
            FillComboWithActions();
        }

        private void FillComboWithActions()
        {
            VuemValues.VuemActionTypes.Keys.ToList().ForEach(AddActionToComboBox);
            // Needs at least one action type; because the list is sorted, index 0 is the
            // alphabetically first name.
            ActionsComboBoxEdit.SelectedItem = ActionsComboBoxEdit.Properties.Items[0];
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // This runs whichever button closes the form, Accept or Cancel, so a value is stored
            // either way.
            selectedAct = VuemValues.VuemActionTypes[ActionsComboBoxEdit.SelectedItem.ToString()];
            base.OnClosing(e);
        }

        public int GetResultItem()
        {
            return selectedAct;
        }

        #region Designer
        private void InitializeComponent()
        {
            this.HeaderPanel = new DevExpress.XtraEditors.PanelControl();
            this.HeaderVuemCapGc = new DevExpress.XtraEditors.GroupControl();
            this.ActionsComboBoxEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.BodyPanel = new DevExpress.XtraEditors.PanelControl();
            this.BodyCapCtrl = new DevExpress.XtraEditors.GroupControl();
            this.CancelPnlBtn = new DevExpress.XtraEditors.SimpleButton();
            this.OkBtn = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderPanel)).BeginInit();
            this.HeaderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderVuemCapGc)).BeginInit();
            this.HeaderVuemCapGc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ActionsComboBoxEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BodyPanel)).BeginInit();
            this.BodyPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BodyCapCtrl)).BeginInit();
            this.BodyCapCtrl.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Controls.Add(this.HeaderVuemCapGc);
            this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(410, 81);
            this.HeaderPanel.TabIndex = 0;
            // 
            // HeaderVuemCapGc
            // 
            this.HeaderVuemCapGc.Controls.Add(this.ActionsComboBoxEdit);
            this.HeaderVuemCapGc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HeaderVuemCapGc.Location = new System.Drawing.Point(2, 2);
            this.HeaderVuemCapGc.Name = "HeaderVuemCapGc";
            this.HeaderVuemCapGc.Size = new System.Drawing.Size(406, 77);
            this.HeaderVuemCapGc.TabIndex = 0;
            this.HeaderVuemCapGc.Text = "VUEM caption";
            // 
            // ActionsComboBoxEdit
            // 
            this.ActionsComboBoxEdit.Location = new System.Drawing.Point(29, 38);
            this.ActionsComboBoxEdit.Name = "ActionsComboBoxEdit";
            this.ActionsComboBoxEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.ActionsComboBoxEdit.Properties.Sorted = true;
            this.ActionsComboBoxEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.ActionsComboBoxEdit.Size = new System.Drawing.Size(359, 20);
            this.ActionsComboBoxEdit.TabIndex = 0;
            // 
            // BodyPanel
            // 
            this.BodyPanel.Controls.Add(this.BodyCapCtrl);
            this.BodyPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BodyPanel.Location = new System.Drawing.Point(0, 81);
            this.BodyPanel.Name = "BodyPanel";
            this.BodyPanel.Size = new System.Drawing.Size(410, 60);
            this.BodyPanel.TabIndex = 1;
            // 
            // BodyCapCtrl
            // 
            this.BodyCapCtrl.Controls.Add(this.CancelPnlBtn);
            this.BodyCapCtrl.Controls.Add(this.OkBtn);
            this.BodyCapCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BodyCapCtrl.Location = new System.Drawing.Point(2, 2);
            this.BodyCapCtrl.Name = "BodyCapCtrl";
            this.BodyCapCtrl.Size = new System.Drawing.Size(406, 56);
            this.BodyCapCtrl.TabIndex = 0;
            this.BodyCapCtrl.Text = "VUEM caption";
            // 
            // CancelPnlBtn
            // 
            this.CancelPnlBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelPnlBtn.Location = new System.Drawing.Point(313, 26);
            this.CancelPnlBtn.Name = "CancelPnlBtn";
            this.CancelPnlBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelPnlBtn.TabIndex = 1;
            this.CancelPnlBtn.Text = "&Cancel";
            // 
            // OkBtn
            // 
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Location = new System.Drawing.Point(217, 26);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(75, 23);
            this.OkBtn.TabIndex = 0;
            this.OkBtn.Text = "&Accept";
            // 
            // ActionsGroupTypeInputBoxFrm
            // 
            this.AcceptButton = this.OkBtn;
            this.CancelButton = this.CancelPnlBtn;
            this.ClientSize = new System.Drawing.Size(410, 141);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.BodyPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActionsGroupTypeInputBoxFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select and action";
            ((System.ComponentModel.ISupportInitialize)(this.HeaderPanel)).EndInit();
            this.HeaderPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.HeaderVuemCapGc)).EndInit();
            this.HeaderVuemCapGc.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ActionsComboBoxEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BodyPanel)).EndInit();
            this.BodyPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.BodyCapCtrl)).EndInit();
            this.BodyCapCtrl.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private void AddActionToComboBox(string action)
        {
            ActionsComboBoxEdit.Properties.Items.Add(action);
        } 
        #endregion
    }
}
