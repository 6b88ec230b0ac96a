/*
 * Dialog that checks the kiosk unlock password. Enter or the unlock button calls TryUnlock, which
 * sets DialogResult to Yes on a match. Escape sets Cancel. A refusal logs an event, marks the text
 * box with an error and selects its text for retyping.
 */
using System;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using DevExpress.XtraEditors.DXErrorProvider;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Ui;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// Asks for the kiosk unlock password. The dialog result is Yes only when the password typed
    /// matches the configured one; unlocking can be turned off in the administration settings.
    /// </summary>
    public sealed class FrmKioskUnlock : XtraForm
    {
        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;
        private System.ComponentModel.IContainer components;

        public FrmKioskUnlock(ILogger logger, IAgentSettings agentSettings)
        {
            InitializeComponent();

            _logger = logger;
            _agentSettings = agentSettings;
            Icon = Resources2.IconResource01();
            DevExpressHelper.ApplyThemeFromRegistry();

            // The same localized item as the lock screen names the title and the button.
            Text = _agentSettings.LocalizationHelper.GetItemByName(StringLookup.GetString(1090071413));
            btnUnlock.Text = _agentSettings.LocalizationHelper.GetItemByName(StringLookup.GetString(1090071413));
            // With unlocking disabled the button is greyed out, and TryUnlock still refuses if
            // Enter is pressed.
            btnUnlock.Enabled = !_agentSettings.Kiosk.Administration.DisableUnlock;
        }

        /// <summary>
        /// KeyPreview is true, so these keys reach the form even while the password box has focus.
        /// </summary>
        private void DetectFrmKioskUnlockKeyUp(object sender, KeyEventArgs e)
        {
            // Setting DialogResult closes the dialog when it is shown modally.
            if (e.KeyCode == Keys.Escape)
                DialogResult = DialogResult.Cancel;
            else if (e.KeyValue == (int) Keys.Enter)
                TryUnlock();
        }

        private void FrmKioskUnlock_Shown(object sender, EventArgs e)
        {
            // Focus is set on Shown rather than in the constructor because controls cannot take
            // focus before the form is visible.
            txtPassword.Focus();
        }

        private void btnUnlock_Click(object sender, EventArgs e)
        {
            TryUnlock();
        }

        private void TryUnlock()
        {
            // The password is compared as the settings hold it; an empty one never unlocks.
            var password = _agentSettings.Kiosk.General.UnlockPassword;
            // A plain ordinal comparison, so case matters: "Abc" does not match "abc".
            if (!_agentSettings.Kiosk.Administration.DisableUnlock && !string.IsNullOrEmpty(password) && txtPassword.Text == password)
            {
                DialogResult = DialogResult.Yes;
                return;
            }

            // Both a disabled unlock and a wrong password are logged with this same message.
            _logger.AddEvent(MiscUtils.GetCodePath(), "Kiosk unlock refused.");
            errorProvider1.SetError(txtPassword, "Wrong password");
            // Selecting the text lets the next keystrokes replace the wrong entry.
            txtPassword.SelectAll();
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
            this.txtPassword = new DevExpress.XtraEditors.TextEdit();
            this.btnUnlock = new DevExpress.XtraEditors.SimpleButton();
            this.errorProvider1 = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(40, 12);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(200, 20);
            this.txtPassword.TabIndex = 0;
            // 
            // btnUnlock
            // 
            this.btnUnlock.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnUnlock.Image = (System.Drawing.Image)Resources2.BitmapResource11();
            this.btnUnlock.Location = new System.Drawing.Point(73, 48);
            this.btnUnlock.Name = "btnUnlock";
            this.btnUnlock.Size = new System.Drawing.Size(131, 24);
            this.btnUnlock.TabIndex = 1;
            this.btnUnlock.Click += new System.EventHandler(this.btnUnlock_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // FrmKioskUnlock
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 107);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnUnlock);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmKioskUnlock";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Shown += new System.EventHandler(this.FrmKioskUnlock_Shown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DetectFrmKioskUnlockKeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);

        }

        private TextEdit txtPassword;
        private SimpleButton btnUnlock;
        private DXErrorProvider errorProvider1;
    }
}
