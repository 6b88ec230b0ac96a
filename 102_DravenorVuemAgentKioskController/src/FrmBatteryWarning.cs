/*
 * Shows a small top-most dialog warning about the battery, with localized texts and, when the
 * system reports it, the remaining battery time in minutes. The OK button closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.ComponentModel;
using Dravenor.Agents.Configuration;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public class FrmBatteryWarning : XtraForm
    {
        private readonly string _pcaMessage;
        private readonly IAgentSettings _agentSettings;
        private System.ComponentModel.IContainer components;

        public FrmBatteryWarning(IAgentSettings agentSettings)
        {
            InitializeComponent();

            _agentSettings = agentSettings;
            // Localized format text; the Shown handler fills it with the minute count.
            _pcaMessage = _agentSettings.LocalizationHelper.GetItemByName(StringLookup.GetString(1090071263));
            label1.Text = _agentSettings.LocalizationHelper.GetItemByName(StringLookup.GetString(1090071272));
        }

        private void frmBatteryWarning_Shown(object sender, EventArgs e)
        {
            // Title and remaining time are worked out again each time the form is shown, so a
            // reused instance shows the current value.
            Text = _agentSettings.LocalizationHelper.GetItemByName(StringLookup.GetString(1090071050));
            int remainingbat = CalcMinRemain();
            // A count of 0 hides this line. That covers both less than a minute left and an
            // unknown remaining time.
            label2.Visible = remainingbat != 0;
            label2.Text = string.Format(_pcaMessage, remainingbat);
        }

        private static int CalcMinRemain()
        {
            // BatteryLifeRemaining is in seconds and is -1 when unknown. The int cast truncates
            // the minutes toward zero: 5430 s gives 90.5, so 90 minutes, and -1 s gives 0.
            float bRemain = SystemInformation.PowerStatus.BatteryLifeRemaining;
            TimeSpan s = TimeSpan.FromSeconds(bRemain);

            return (int) s.TotalMinutes;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonOK = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font(StringLookup.GetString(1090071087), 9F);
            this.label1.Location = new System.Drawing.Point(87, 39);
            this.label1.MaximumSize = new System.Drawing.Size(200, 0);
            this.label1.Name = StringLookup.GetString(1090071132);
            this.label1.Size = new System.Drawing.Size(195, 70);
            this.label1.TabIndex = 0;
            this.label1.Text = StringLookup.GetString(1090071114);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font(StringLookup.GetString(1090071087), 12F);
            this.label2.Location = new System.Drawing.Point(3, 9);
            this.label2.MaximumSize = new System.Drawing.Size(200, 0);
            this.label2.Name = StringLookup.GetString(1090071539);
            this.label2.Size = new System.Drawing.Size(135, 19);
            this.label2.TabIndex = 1;
            this.label2.Text = StringLookup.GetString(1090071526);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = (System.Drawing.Image)Resources2.BitmapResource22();
            this.pictureBox1.Location = new System.Drawing.Point(7, 39);
            this.pictureBox1.Name = StringLookup.GetString(1090071309);
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(110, 128);
            this.buttonOK.Name = StringLookup.GetString(1090071344);
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = StringLookup.GetString(1090071340);
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // frmBatteryWarning
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(294, 163);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringLookup.GetString(1090071333);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringLookup.GetString(1090071373);
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.frmBatteryWarning_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Label label1;
        private Label label2;
        private PictureBox pictureBox1;
        private SimpleButton buttonOK;

    }
}
