using System;
using System.Windows.Forms;

namespace GfxStatusIndicator
{
    partial class ConnectionCodeDialogWindow : Form
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.copyclipboard = new System.Windows.Forms.Button();
            this.okbutton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(36, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 0;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label1.TabIndex = 5;
            this.label1.Anchor = (System.Windows.Forms.AnchorStyles.Top |
                             System.Windows.Forms.AnchorStyles.Bottom |
                             System.Windows.Forms.AnchorStyles.Left |
                             System.Windows.Forms.AnchorStyles.Right);

            // 
            // copyclipboard
            // 
            this.copyclipboard.Location = new System.Drawing.Point(101, 61);
            this.copyclipboard.Name = "copyclipboard";
            this.copyclipboard.Size = new System.Drawing.Size(118, 23);
            this.copyclipboard.TabIndex = 1;
            this.copyclipboard.Text = GfxStatusIndicator.Properties.Resources.CopyToClipboard;
            this.copyclipboard.UseVisualStyleBackColor = true;
            this.copyclipboard.Click += new System.EventHandler(this.copyclipboardClick);
            // 
            // okbutton
            // 
            this.okbutton.Location = new System.Drawing.Point(234, 61);
            this.okbutton.Name = "okbutton";
            this.okbutton.Size = new System.Drawing.Size(118, 23);
            this.okbutton.TabIndex = 2;
            this.okbutton.Text = GfxStatusIndicator.Properties.Resources.OK_Button;
            this.okbutton.UseVisualStyleBackColor = true;
            this.okbutton.Click += new System.EventHandler(this.okbuttonClick);
            // 
            // ConnectionCodeDialogWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(461, 98);
            this.Controls.Add(this.okbutton);
            this.Controls.Add(this.copyclipboard);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectionCodeDialogWindow";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = GfxStatusIndicator.Properties.Resources.ScreenShare_Caption;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button copyclipboard;
        private System.Windows.Forms.Button okbutton;
        private System.ComponentModel.IContainer components = null;
    }
}
