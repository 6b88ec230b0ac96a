/*
 * Shows the kiosk screen. It is full-screen and topmost unless window mode is set, in which case
 * it is a normal sizable window. The constructor builds the controls, applies the settings and
 * starts a one-second timer. Each tick lets DesktopModeHelper follow desktop sessions and checks
 * the battery. Closing goes through CloseKioskScreen, which sets the flag that FormClosing checks.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Ui;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// The kiosk screen: covers the desktop (or stays a window in window mode), shows the kiosk
    /// title, follows desktop sessions through DesktopModeHelper and warns once when the battery
    /// runs low. Only KioskModeController closes it.
    /// </summary>
    public class FrmKioskUi : XtraForm
    {
        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;
        private readonly DesktopModeHelper _desktopModeHelper;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set only by CloseKioskScreen.
        /// </summary>
        private bool _isCloseAllowed;
        /// <summary>
        /// Reset whenever the battery is not low, so the next discharge warns again.
        /// </summary>
        private bool _isBatteryWarningShown;
        /// <summary>
        /// Once set, the battery is never read again for the life of the form.
        /// </summary>
        private bool _isBatteryStatusUnavailable;

        public FrmKioskUi(ILogger logger, IAgentSettings agentSettings)
        {
            // Must run first because ApplySettings writes to lblTitle and the timer is started
            // below.
            InitializeComponent();

            _logger = logger;
            _agentSettings = agentSettings;
            Icon = Resources2.IconResource01();
            DevExpressHelper.ApplyThemeFromRegistry();

            // Nothing in the settings asks for minimising on a desktop launch; hiding follows the
            // hide-while-session option.
            _desktopModeHelper = new DesktopModeHelper(_agentSettings, this, _agentSettings.Kiosk.DesktopMode.LogOffWebPortal, false, _agentSettings.Kiosk.Advanced.HideKioskWhileObrotroSession);

            ApplySettings();
            // Interval is 1000 ms, so desktop mode and the battery are checked every second.
            kioskTimer.Start();
        }

        /// <summary>
        /// Also reached from KioskModeController on later refreshes, so each branch sets all three
        /// window properties.
        /// </summary>
        public void ApplySettings()
        {
            Text = _agentSettings.Kiosk.General.Title;
            lblTitle.Text = _agentSettings.Kiosk.General.Title;

            if (_agentSettings.Kiosk.General.WindowMode)
            {
                FormBorderStyle = FormBorderStyle.Sizable;
                WindowState = FormWindowState.Normal;
                TopMost = false;
            }
            else
            {
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
                TopMost = true;
            }
        }

        public void CloseKioskScreen()
        {
            _isCloseAllowed = true;
            Close();
        }

        private void FrmKioskUi_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The user cannot close the kiosk screen; Windows shutting down still can.
            if (!_isCloseAllowed && e.CloseReason == CloseReason.UserClosing)
                e.Cancel = true;
        }

        /// <summary>
        /// The timer fires on the UI thread, so both calls may touch the form directly.
        /// </summary>
        private void kioskTimer_Tick(object sender, EventArgs e)
        {
            _desktopModeHelper.OntickDesktopMode();
            CheckBattery();
        }

        private void CheckBattery()
        {
            if (_isBatteryStatusUnavailable)
                return;

            PowerStatus powerStatus;
            try
            {
                powerStatus = SystemInformation.PowerStatus;
            }
            catch (Exception ex)
            {
                // Without a readable power status there is nothing to warn about; it is not asked again.
                _isBatteryStatusUnavailable = true;
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return;
            }

            // Low only on battery power: for example, charge flags Low while PowerLineStatus is
            // Online gives false.
            var isLow = powerStatus.PowerLineStatus == PowerLineStatus.Offline &&
                        (powerStatus.BatteryChargeStatus & (BatteryChargeStatus.Low | BatteryChargeStatus.Critical)) != 0;

            // The warning shows once per discharge; plugging in or a recharge arms it again.
            if (!isLow || _agentSettings.Kiosk.Power.DontCheckBattery)
            {
                _isBatteryWarningShown = false;
                return;
            }

            if (_isBatteryWarningShown)
                return;

            _isBatteryWarningShown = true;
            // Non-modal and owned by this form, so the timer keeps ticking while it is open.
            new FrmBatteryWarning(_agentSettings).Show(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the title label docked at the top and the timer. ControlBox is false, so the form
        /// has no window close button.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblTitle = new System.Windows.Forms.Label();
            this.kioskTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblTitle.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 20F);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(800, 60);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // kioskTimer
            // 
            this.kioskTimer.Interval = 1000;
            this.kioskTimer.Tick += new System.EventHandler(this.kioskTimer_Tick);
            // 
            // FrmKioskUi
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.ControlBox = false;
            this.Controls.Add(this.lblTitle);
            this.Name = "FrmKioskUi";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmKioskUi_FormClosing);
            this.ResumeLayout(false);

        }

        private Label lblTitle;
        private Timer kioskTimer;
    }
}
