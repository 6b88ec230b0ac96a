namespace GfxStatusIndicator
{
    partial class ScreenShareConnectDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.deny = new System.Windows.Forms.Button();
            this.accept = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // deny
            // 
            this.deny.Location = new System.Drawing.Point(179, 59);
            this.deny.Name = "deny";
            this.deny.Size = new System.Drawing.Size(87, 23);
            this.deny.TabIndex = 4;
            this.deny.Text = global::GfxStatusIndicator.Properties.Resources.ScreenShare_DenyButton;
            this.deny.UseVisualStyleBackColor = true;
            this.deny.Click += new System.EventHandler(this.deny_Click);
            // 
            // accept
            // 
            this.accept.Location = new System.Drawing.Point(70, 59);
            this.accept.Name = "accept";
            this.accept.Size = new System.Drawing.Size(87, 23);
            this.accept.TabIndex = 3;
            this.accept.Text = global::GfxStatusIndicator.Properties.Resources.ScreenShare_AllowButton;
            this.accept.UseVisualStyleBackColor = true;
            this.accept.Click += new System.EventHandler(this.accept_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(-2, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(340, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = global::GfxStatusIndicator.Properties.Resources.ScreenShare_AccessScreenMessage;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ScreenShareConnectDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(337, 100);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.deny);
            this.Controls.Add(this.accept);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScreenShareConnectDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = global::GfxStatusIndicator.Properties.Resources.ScreenShare_Caption;
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button deny;
        private System.Windows.Forms.Button accept;
        private System.Windows.Forms.Label label1;
    }
}
