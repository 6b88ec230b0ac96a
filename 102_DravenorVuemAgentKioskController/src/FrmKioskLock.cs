/*
 * Small dialog with a single unlock button that reports the user's choice through DialogResult:
 * Yes from the button or Enter, Cancel from Escape. The theme is read from the registry before the
 * localized title and button text are set.
 */
using System;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraEditors.DXErrorProvider;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Common.Ui;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public sealed class FrmKioskLock : XtraForm
    {
        private readonly IAgentSettings _agentSettings;
        private System.ComponentModel.IContainer components;
        
        public FrmKioskLock(IAgentSettings agentSettings)
        {
            InitializeComponent();

            _agentSettings = agentSettings;
            Icon = Resources2.IconResource01();
            InitializeControlStyle();

            Text = _agentSettings.LocalizationHelper.GetItemByName(StringLookup.GetString(1090071413));
            btnUnlock.Text = _agentSettings.LocalizationHelper.GetItemByName(StringLookup.GetString(1090071413));
        }

        private void DetectFrmKioskLockKeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so the form receives these key-ups even while the button has
            // focus. When the form is shown with ShowDialog, setting DialogResult closes it.
            if (e.KeyCode == Keys.Escape)
                DialogResult = DialogResult.Cancel;
            else if (e.KeyValue == (int) Keys.Enter)
                DialogResult = DialogResult.Yes;
        }

        private void InitializeControlStyle()
        {
            DevExpressHelper.ApplyThemeFromRegistry();
        }

        private void FrmKioskLock_Shown(object sender, EventArgs e)
        {
            // Takes focus when shown, so Enter and Escape work without a click first.
            Focus();
        }

        private void btnUnlock_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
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
            this.components = new System.ComponentModel.Container();
            this.btnUnlock = new DevExpress.XtraEditors.SimpleButton();
            this.errorProvider1 = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnUnlock
            // 
            this.btnUnlock.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnUnlock.Image = (System.Drawing.Image)Resources2.BitmapResource11();
            this.btnUnlock.Location = new System.Drawing.Point(73, 41);
            this.btnUnlock.Name = StringLookup.GetString(1090070672);
            this.btnUnlock.Size = new System.Drawing.Size(131, 24);
            this.btnUnlock.TabIndex = 1;
            this.btnUnlock.Text = StringLookup.GetString(1090070669);
            this.btnUnlock.Click += new System.EventHandler(this.btnUnlock_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // FrmKioskLock
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 107);
            this.Controls.Add(this.btnUnlock);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringLookup.GetString(1090070712);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringLookup.GetString(1090070669);
            this.Shown += new System.EventHandler(this.FrmKioskLock_Shown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DetectFrmKioskLockKeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);

        }

        private SimpleButton btnUnlock;
        private DXErrorProvider errorProvider1;
    }
}
