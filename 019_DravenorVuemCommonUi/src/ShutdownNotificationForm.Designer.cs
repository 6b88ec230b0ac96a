using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Ui
{
    public class ShutdownNotificationForm : DevExpress.XtraEditors.XtraForm
    {
        private bool _allowClose;
        private readonly DateTime _closeTime;
        private readonly ILogger _logger;
        private IContainer components;
        private Label lblShutdownFollowsMessage;
        private DevExpress.XtraEditors.MarqueeProgressBarControl marqueeProgressBarControl1;
        private DevExpress.XtraEditors.SimpleButton btnCancelShutdown;
        private Timer shutdownTimer;

        public ShutdownNotificationForm(ILogger logger, IAgentSettings agentSettings)
        {
            InitializeComponent();
            _logger = logger;
            _closeTime = DateTime.Now + TimeSpan.FromSeconds(30);
            lblShutdownFollowsMessage.Text = agentSettings.LocalizationHelper.GetItemByName("ShutdownNotificationBoxLabel");
            Text = agentSettings.LocalizationHelper.GetItemByName("ShutdownNotificationBoxTitle");
            
        }

        public sealed override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        private void shutdownNotificationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.WindowsShutDown)
                return;
            if (!_allowClose)
                e.Cancel = true;
        }

        private void shutdownNotificationForm_Shown(object sender, EventArgs e)
        {
            //shows form always in the front
            base.Focus();
            Focus();
            Activate();
            BringToFront();
            DevExpressHelper.ApplyThemeFromRegistry();
            var zOrderFix = new ZOrderFix(_logger);
            zOrderFix.SendToFront(this);
        }

        private void btnCancelShutdown_Click(object sender, EventArgs e)
        {
            _allowClose = true;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void ShutdownTimer_Tick(object sender, EventArgs e)
        {
            if (DateTime.Now >= _closeTime)
            {
                shutdownTimer.Enabled = false;
                _allowClose = true;
                DialogResult = DialogResult.Yes;
                Close();
            }
        }

        #region Windows Form Designer generated code


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lblShutdownFollowsMessage = new Label();
            marqueeProgressBarControl1 = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            btnCancelShutdown = new DevExpress.XtraEditors.SimpleButton();
            shutdownTimer = new System.Windows.Forms.Timer(components);
            ((System.ComponentModel.ISupportInitialize)(marqueeProgressBarControl1.Properties)).BeginInit();
            SuspendLayout();
            // 
            // lblShutdownFollowsMessage
            // 
            lblShutdownFollowsMessage.Font = new Font("Microsoft Sans Serif", 11F);
            lblShutdownFollowsMessage.Location = new Point(12, 9);
            lblShutdownFollowsMessage.Name = "lblShutdownFollowsMessage";
            lblShutdownFollowsMessage.Size = new Size(330, 23);
            lblShutdownFollowsMessage.TabIndex = 0;
            lblShutdownFollowsMessage.Text = "$ShutdownMessage$";
            lblShutdownFollowsMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // marqueeProgressBarControl1
            // 
            marqueeProgressBarControl1.EditValue = 0;
            marqueeProgressBarControl1.Location = new Point(127, 53);
            marqueeProgressBarControl1.Name = "marqueeProgressBarControl1";
            marqueeProgressBarControl1.Size = new Size(100, 18);
            marqueeProgressBarControl1.TabIndex = 1;
            // 
            // btnCancelShutdown
            // 
            btnCancelShutdown.Image = (Image)Resources2.GetBitmap();
            btnCancelShutdown.Location = new Point(140, 91);
            btnCancelShutdown.Name = "btnCancelShutdown";
            btnCancelShutdown.Size = new Size(75, 23);
            btnCancelShutdown.TabIndex = 2;
            btnCancelShutdown.Text = "$Cancel$";
            btnCancelShutdown.Click += new EventHandler(btnCancelShutdown_Click);
            // 
            // shutdownTimer
            // 
            shutdownTimer.Enabled = true;
            shutdownTimer.Interval = 1000;
            shutdownTimer.Tick += new EventHandler(ShutdownTimer_Tick);
            // 
            // shutdownNotificationForm
            // 
            AllowMdiBar = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(354, 126);
            ControlBox = false;
            Controls.Add(btnCancelShutdown);
            Controls.Add(marqueeProgressBarControl1);
            Controls.Add(lblShutdownFollowsMessage);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "shutdownNotificationForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "$Warning$";
            TopMost = true;
            FormClosing += new FormClosingEventHandler(shutdownNotificationForm_FormClosing);
            Shown += new EventHandler(shutdownNotificationForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(marqueeProgressBarControl1.Properties)).EndInit();
            ResumeLayout(false);

        }

        #endregion
    }
}
