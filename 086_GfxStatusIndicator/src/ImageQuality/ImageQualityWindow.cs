using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator.ImageQuality
{
    /// <summary>
    /// Image quality slider, opened by a left click on the tray icon. The left end is the lowest
    /// quality and the right end pixel perfect. Moving the slider writes PixelPerfect and, below
    /// pixel perfect, the lossy threshold (BTLLossyThreshold) to the session user's graphics key,
    /// then tells the encoder to reconfigure.
    /// </summary>
    public class ImageQualityWindow : Form
    {
        private const int pixelPerfectPosition = 10;
        private TrackBar qualitySlider;
        private Label lowLabel;
        private Label pixelPerfectLabel;
        private bool showingRegistry = false;

        public ImageQualityWindow()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ImageQualityWindow::ImageQualityWindow : Entry");
            Text = Properties.Resources.Image_Quality;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(260, 75);

            qualitySlider = new TrackBar();
            qualitySlider.Minimum = 0;
            qualitySlider.Maximum = pixelPerfectPosition;
            qualitySlider.Location = new Point(10, 5);
            qualitySlider.Width = 240;
            lowLabel = new Label();
            lowLabel.AutoSize = true;
            lowLabel.Text = Properties.Resources.Visual_Quality_Low;
            lowLabel.Location = new Point(10, 50);
            pixelPerfectLabel = new Label();
            pixelPerfectLabel.AutoSize = true;
            pixelPerfectLabel.Text = Properties.Resources.Pixel_Perfect;
            pixelPerfectLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pixelPerfectLabel.Location = new Point(170, 50);
            Controls.Add(qualitySlider);
            Controls.Add(lowLabel);
            Controls.Add(pixelPerfectLabel);

            // Opens above the notification area, in the bottom right corner.
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width, area.Bottom - Height);

            TogglePixelPerfectOnSlider();
            qualitySlider.ValueChanged += QualitySliderValueChanged;
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ImageQualityWindow::ImageQualityWindow : Exit");
        }

        /// <summary>
        /// Moves the slider to what the registry holds, after the menu or the hotkey switched
        /// PixelPerfect, without writing anything back.
        /// </summary>
        public void TogglePixelPerfectOnSlider()
        {
            RegistryKey userKey = GfxStatusIndicatorForm.currentUserRegKey;
            showingRegistry = true;
            try
            {
                if (Convert.ToInt32(userKey.GetValue(GfxStatusIndicatorForm.pixelPerfectRegValueName, 0)) == 1)
                {
                    qualitySlider.Value = pixelPerfectPosition;
                }
                else
                {
                    int threshold = Convert.ToInt32(userKey.GetValue(GfxStatusIndicatorForm.btlLossyThresholdRegName, pixelPerfectPosition - 1));
                    qualitySlider.Value = Math.Max(0, Math.Min(threshold, pixelPerfectPosition - 1));
                }
            }
            catch (Exception ex)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("ImageQualityWindow::TogglePixelPerfectOnSlider : {0}", ex.Message);
            }
            showingRegistry = false;
        }

        private void QualitySliderValueChanged(object sender, EventArgs e)
        {
            if (showingRegistry)
                return;

            RegistryKey userKey = GfxStatusIndicatorForm.currentUserRegKey;
            bool pixelPerfect = qualitySlider.Value == pixelPerfectPosition;
            try
            {
                userKey.SetValue(GfxStatusIndicatorForm.pixelPerfectRegValueName, pixelPerfect ? 1 : 0);
                if (!pixelPerfect)
                    userKey.SetValue(GfxStatusIndicatorForm.btlLossyThresholdRegName, qualitySlider.Value);
            }
            catch (Exception ex)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("ImageQualityWindow::QualitySliderValueChanged : {0}", ex.Message);
            }
            Helper.SignalEvent se = new Helper.SignalEvent(GfxStatusIndicatorForm.reconfigureEventName);
        }

        /// <summary>
        /// The tray keeps one window for its whole life, so closing only hides it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
