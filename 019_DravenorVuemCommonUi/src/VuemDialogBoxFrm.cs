/*
 * Serves as a base dialog whose error provider is bound to the form itself, giving derived forms
 * protected helpers that mark, clear one, or clear all control errors.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.DXErrorProvider;

namespace Dravenor.Vuem.Common.Ui
{
    public class VuemDialogBoxFrm : DevExpress.XtraEditors.XtraForm
    {
        private DXErrorProvider errorProvider;
        private IContainer components;

        public VuemDialogBoxFrm()
        {
            InitializeComponent();
        }

        protected void SetError(Control control, string errorMessage)
        {
            if (control != null)
                errorProvider.SetError(control, errorMessage);
        }

        protected void ClearError(Control control)
        {
            // An empty message removes that control's error mark; null controls are skipped.
            if (control != null)
                errorProvider.SetError(control, string.Empty);
        }

        protected void ClearErrors()
        {
            errorProvider.ClearErrors();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.errorProvider = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // VuemDialogBoxFrm
            // 
            this.errorProvider.ContainerControl = this;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "VuemDialogBoxFrm";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
