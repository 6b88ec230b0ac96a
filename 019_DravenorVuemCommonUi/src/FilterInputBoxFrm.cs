using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Dravenor.Vuem.Common.Libraries;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dravenor.Vuem.Common.Ui
{
    /// <summary>
    /// Dialog that lists filter rule names and returns the chosen rule through GetResultItem after
    /// it closes.
    /// </summary>
    public class FilterInputBoxFrm : VuemDialogBoxFrm
    {
        #region Designer
        private PanelControl HeaderPanel;
        private GroupControl HeaderVuemCapGc;
        private ComboBoxEdit FiltersComboBoxEdit;
        private PanelControl BodyPanel;
        private GroupControl BodyCapCtrl;
        private SimpleButton OkBtn;
        private SimpleButton CancelPnlBtn;
        #endregion

        private readonly List<VUEMFilterRule> filterRules;
        private VUEMFilterRule selectedFilter;

        public FilterInputBoxFrm(string title, string promptText, List<VUEMFilterRule> filtersList)
        {
            InitializeComponent();
            filterRules = filtersList ?? new List<VUEMFilterRule>();
            Text = title;
            HeaderVuemCapGc.Text = promptText;
            FillComboWithFilters();
        }

        private void FillComboWithFilters()
        {
            filterRules.ForEach(rule => FiltersComboBoxEdit.Properties.Items.Add(rule.Name));
            if (FiltersComboBoxEdit.Properties.Items.Count > 0)
                FiltersComboBoxEdit.SelectedIndex = 0;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Runs on Cancel too, like the other input boxes; the caller reads it only on OK.
            var name = FiltersComboBoxEdit.SelectedItem?.ToString();
            selectedFilter = filterRules.FirstOrDefault(rule => rule.Name == name);
            base.OnClosing(e);
        }

        public VUEMFilterRule GetResultItem()
        {
            return selectedFilter;
        }

        #region Designer
        private void InitializeComponent()
        {
            this.HeaderPanel = new PanelControl();
            this.HeaderVuemCapGc = new GroupControl();
            this.FiltersComboBoxEdit = new ComboBoxEdit();
            this.BodyPanel = new PanelControl();
            this.BodyCapCtrl = new GroupControl();
            this.CancelPnlBtn = new SimpleButton();
            this.OkBtn = new SimpleButton();
            this.HeaderPanel.SuspendLayout();
            this.HeaderVuemCapGc.SuspendLayout();
            this.BodyPanel.SuspendLayout();
            this.BodyCapCtrl.SuspendLayout();
            this.SuspendLayout();

            this.HeaderPanel.Controls.Add(this.HeaderVuemCapGc);
            this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(410, 81);

            this.HeaderVuemCapGc.Controls.Add(this.FiltersComboBoxEdit);
            this.HeaderVuemCapGc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HeaderVuemCapGc.Name = "HeaderVuemCapGc";

            this.FiltersComboBoxEdit.Location = new System.Drawing.Point(29, 38);
            this.FiltersComboBoxEdit.Name = "FiltersComboBoxEdit";
            this.FiltersComboBoxEdit.Properties.Buttons.AddRange(new[] { new EditorButton(ButtonPredefines.Combo) });
            this.FiltersComboBoxEdit.Properties.Sorted = true;
            this.FiltersComboBoxEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.FiltersComboBoxEdit.Size = new System.Drawing.Size(359, 20);
            this.FiltersComboBoxEdit.TabIndex = 0;

            this.BodyPanel.Controls.Add(this.BodyCapCtrl);
            this.BodyPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BodyPanel.Name = "BodyPanel";
            this.BodyPanel.Size = new System.Drawing.Size(410, 60);

            this.BodyCapCtrl.Controls.Add(this.CancelPnlBtn);
            this.BodyCapCtrl.Controls.Add(this.OkBtn);
            this.BodyCapCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BodyCapCtrl.Name = "BodyCapCtrl";

            this.CancelPnlBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelPnlBtn.Location = new System.Drawing.Point(313, 26);
            this.CancelPnlBtn.Name = "CancelPnlBtn";
            this.CancelPnlBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelPnlBtn.TabIndex = 1;
            this.CancelPnlBtn.Text = "&Cancel";

            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Location = new System.Drawing.Point(217, 26);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(75, 23);
            this.OkBtn.TabIndex = 0;
            this.OkBtn.Text = "&Accept";

            this.AcceptButton = this.OkBtn;
            this.CancelButton = this.CancelPnlBtn;
            this.ClientSize = new System.Drawing.Size(410, 141);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.BodyPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FilterInputBoxFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderVuemCapGc.ResumeLayout(false);
            this.BodyPanel.ResumeLayout(false);
            this.BodyCapCtrl.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
