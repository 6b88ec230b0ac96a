using System.Windows.Forms;

namespace GfxStatusIndicator
{
    partial class DrawableVirtualDisplayLayoutView : VirtualDisplayLayoutView
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DrawableVirtualDisplayLayoutView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(0, 120, 215);
            this.Name = "DrawableVirtualDisplayLayoutView";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
