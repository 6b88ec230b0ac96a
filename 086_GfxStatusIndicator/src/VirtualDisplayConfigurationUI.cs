using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
    /// <summary>
    /// Class implements virtual Display Configuration UI.
    /// This UI can be accessed via NOTIFIYAREA and is used to configure virtual display layout.
    /// </summary>
    public class VirtualDisplayConfigurationUI : Form
    {
        private Button okButton;
        private Button cancelBtn;
        private Label HeadingLabel;
        private DrawableVirtualDisplayLayoutView drawableMonitorLayoutView;
        /// <summary>
        /// Singleton instance of this class.
        /// </summary>
        private static VirtualDisplayConfigurationUI instance;
        /// <summary>
        /// Constant to hold event name to notify change in virtual display layout from
        /// virtual display configuration tool to gfx stack Manager.
        /// </summary>
        private const String virtDispLayoutChangeEventName =  "VIRT_DISP_LAYOUT_CHANGE_EVENT";

        private Button resetDrawingBoardButton;
        private RadioButton verticalRadioButton;
        private RadioButton horizontalRadioButton;
        private Panel panel1;
        /// <summary>
        /// Lazily creates the single dialog on first access. The getter has no lock, so it should
        /// only be used from the UI thread.
        /// </summary>
        public static VirtualDisplayConfigurationUI Instance
        {
            get
            {
                if (instance == null)
                    instance = new VirtualDisplayConfigurationUI();

                return instance;
            }
        }

        /// <summary>
        /// Object of VirtualDisplayLayoutSettings that holds settings for virtual display layout configuration.
        /// </summary>
        private VirtualDisplayLayoutSettings virtualDisplayLayoutSettings = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor for VirtualDisplayConfigurationUI, will create UI and use dataprovider to init the 
        /// Virtual display layout configuration.
        /// </summary>
        private VirtualDisplayConfigurationUI()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::VirtualDisplayConfigurationUI : Entry");
            InitializeComponent();
            // The settings object is created once and reused for every load and save for the life
            // of the dialog.
            virtualDisplayLayoutSettings = new VirtualDisplayLayoutSettings();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::VirtualDisplayConfigurationUI : Exit");
        }

        /// <summary>
        /// This function is called every time x button is clicked on virtual display configuration dialog.
        /// We just Hide the windows instead of destroying the windows.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::OnFormClosing : Entry");
            // Without this cancel the form would be disposed and the static instance would point
            // at a dead window.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;  // this cancels the close event.
                // OnFormClosing cancels a user close, so the one instance lives on and Close()
                // from OK or Cancel only hides it.
                Instance.Hide();
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::OnFormClosing : Exit");
        }


        private void horizontalRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::horizontalRadioButton_CheckedChanged : Entry");
            // CheckedChanged fires on both radio buttons when the choice moves, so each handler
            // acts only for the button that became checked.
            if (horizontalRadioButton.Checked)
            {
                drawableMonitorLayoutView.SetSplitOrientation(Orientation.Horizontal);
                // NOTE: bring back focus to layout area to support keyboard navigation.
                // Radio button control will take focus if user changes orientation 
                // by clicking the radio button. 
                drawableMonitorLayoutView.Focus();
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::horizontalRadioButton_CheckedChanged : Exit");
        }

        private void verticalRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::verticalRadioButton_CheckedChanged : Entry");
            if (verticalRadioButton.Checked)
            {
                drawableMonitorLayoutView.SetSplitOrientation(Orientation.Vertical);
                // NOTE: bring back focus to layout area to support keyboard navigation.
                // Radio button control will take focus if user changes orientation 
                // by clicking the radio button. 
                drawableMonitorLayoutView.Focus();
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::verticalRadioButton_CheckedChanged : Exit");
        }
        private void resetDrawingBoardButton_Click(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::verticalRadioButton_CheckedChanged : Entry");
            // Only the drawing board is cleared; stored settings are kept until OK is pressed with
            // a changed layout.
            drawableMonitorLayoutView.Clear();
            // NOTE: bring back focus to layout area to support keyboard navigation.
            // Reset button will take focus if user clicks it. 
            drawableMonitorLayoutView.Focus();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::verticalRadioButton_CheckedChanged : Exit");
        }

        /// <summary>
        /// This function is called when ever we need to Load the settings when windows is displayed.
        /// This function reads settings from vortual display layout provider and loads the settings on
        /// virtual display configuration drawing board.
        /// </summary>
        private void LoadSettings()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::LoadSettings : Entry");
            // This reads the stored layout fresh on each call, not a cached copy.
            VirtualDisplayLayout layout = virtualDisplayLayoutSettings.Get();
            drawableMonitorLayoutView.LoadLayout(layout.VirtualDisplays, layout.PrimaryMonitor, layout.SetLayout);
            drawableMonitorLayoutView.loadDPIDialogs();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::LoadSettings : Exit");
        }

        /// <summary>
        /// Function to save the current layout into settings
        /// </summary>
        private void SaveSettings()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::SaveSettings : Entry");
            // Takes a snapshot of the view's current displays, primary monitor and layout flag,
            // the same three values that LoadSettings gives to LoadLayout.
            VirtualDisplayLayout layout = new VirtualDisplayLayout(
                drawableMonitorLayoutView.VirtualDisplays,
                drawableMonitorLayoutView.PrimaryMonitor,
                drawableMonitorLayoutView.SetLayout);

            virtualDisplayLayoutSettings.Set(layout);
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::SaveSettings : Exit");
        }

        /// <summary>
        /// Set default control for this Window and CheckBox.
        /// </summary>
        private void SetDefaultControls()
        {
            // Set default control for this dialog.
            // This will ensure that user sees focus on the window when the Window is displayed first time.
            // NOTE HACK: Setting focus on OK button to workaroudn focus issue as we don't have any other control.  
            this.ActiveControl = okButton;

            // Set default layout to be horizontal layout
            horizontalRadioButton.Checked = true;
        }

        /// <summary>
        /// Hook on Visiblity change function to load settings.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::OnVisibleChanged : Entry");
            // Runs on every show, not just the first, so each reopen discards unsaved drawing and
            // reloads the stored layout.
            if ( this.Visible )
            {
                // Defaults go first so the orientation is reset to horizontal before the stored
                // layout is drawn.
                SetDefaultControls();
                LoadSettings();
            }
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::OnVisibleChanged : Exit");
        }

        /// <summary>
        /// Function to close the window if OK button was pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void okButton_Click(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::okButton_Click : Entry");
            // When the layout is unchanged, OK only hides the dialog: nothing is saved and no
            // event is signalled.
            if (drawableMonitorLayoutView.LayoutChanged)
            {
                SaveSettings ();

                // Ofcourse saving to config will cause the gfxstack mgr to be notified of change in layout, we 
                // chose to use event to eliminate dependency on CWSession to persist changes in configuration
                NotifyGfxStackMgr();

                // reset flag after applying changes.
                drawableMonitorLayoutView.LayoutChanged = false;
            }
            Close();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::okButton_Click : Exit");
        }

        /// <summary>
        /// Function to close UI if cancel button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancelBtn_Click(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::cancelBtn_Click : Entry");
            Close();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::cancelBtn_Click : Exit");
        }

        /// <summary>
        /// This function will notifiy the gfx stack mgr  to load latest virtual display layout.
        /// </summary>
        private void NotifyGfxStackMgr()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::NotifyGfxStackMgr : Entry");
            // The instance is never kept; only the side effect of building it with this event name
            // is relied on.
            Helper.SignalEvent signalEvent = new Helper.SignalEvent(virtDispLayoutChangeEventName);
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::NotifyGfxStackMgr : Exit");
        }

        /// <summary>
        /// Only the designer container is disposed here; the singleton normally never reaches this
        /// because closing is cancelled.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::Dispose : Entry");
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("VirtualDisplayConfigurationUI::Dispose : Exit");
        }

        /// <summary>
        /// Virtual display configuration UI, displayed on action when we click
        /// on notify area icon.
        /// Components of this class are self explanatory - RadioButton group for horrizonal and vertical orientation and
        /// other controls are there for button click to configure.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualDisplayConfigurationUI));
            this.cancelBtn = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.HeadingLabel = new System.Windows.Forms.Label();
            this.horizontalRadioButton = new System.Windows.Forms.RadioButton();
            this.verticalRadioButton = new System.Windows.Forms.RadioButton();
            this.resetDrawingBoardButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.drawableMonitorLayoutView = new GfxStatusIndicator.DrawableVirtualDisplayLayoutView();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelBtn
            // 
            resources.ApplyResources(this.cancelBtn, "cancelBtn");
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // HeadingLabel
            // 
            resources.ApplyResources(this.HeadingLabel, "HeadingLabel");
            this.HeadingLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.HeadingLabel.Name = "HeadingLabel";
            // 
            // horizontalRadioButton
            // 
            resources.ApplyResources(this.horizontalRadioButton, "horizontalRadioButton");
            this.horizontalRadioButton.Checked = true;
            this.horizontalRadioButton.Name = "horizontalRadioButton";
            this.horizontalRadioButton.TabStop = true;
            this.horizontalRadioButton.UseVisualStyleBackColor = true;
            this.horizontalRadioButton.CheckedChanged += new System.EventHandler(this.horizontalRadioButton_CheckedChanged);
            // 
            // verticalRadioButton
            // 
            resources.ApplyResources(this.verticalRadioButton, "verticalRadioButton");
            this.verticalRadioButton.Name = "verticalRadioButton";
            this.verticalRadioButton.UseVisualStyleBackColor = true;
            this.verticalRadioButton.CheckedChanged += new System.EventHandler(this.verticalRadioButton_CheckedChanged);
            // 
            // resetDrawingBoardButton
            // 
            resources.ApplyResources(this.resetDrawingBoardButton, "resetDrawingBoardButton");
            this.resetDrawingBoardButton.Name = "resetDrawingBoardButton";
            this.resetDrawingBoardButton.UseVisualStyleBackColor = true;
            this.resetDrawingBoardButton.Click += new System.EventHandler(this.resetDrawingBoardButton_Click);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.resetDrawingBoardButton);
            this.panel1.Controls.Add(this.verticalRadioButton);
            this.panel1.Controls.Add(this.horizontalRadioButton);
            this.panel1.Name = "panel1";
            // 
            // drawableMonitorLayoutView
            // 
            resources.ApplyResources(this.drawableMonitorLayoutView, "drawableMonitorLayoutView");
            this.drawableMonitorLayoutView.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(120)))), ((int)(((byte)(215)))));
            this.drawableMonitorLayoutView.Name = "drawableMonitorLayoutView";
            // 
            // VirtualDisplayConfigurationUI
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.drawableMonitorLayoutView);
            this.Controls.Add(this.HeadingLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VirtualDisplayConfigurationUI";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
