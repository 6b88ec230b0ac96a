/*
 * Captures the whole virtual desktop into one bitmap when the window loads and shows it zoomed in
 * a preview box. The buttons can retake the picture, save it as a PNG file, mail it as a PNG
 * attachment with the typed comment using the SMTP settings of the agent configuration, or close
 * the window. The form owns that one bitmap: each successful capture disposes the previous bitmap
 * and replaces it, and Dispose releases the last one. If the first capture throws, the error is
 * only logged and no bitmap exists, so save does nothing and sending reports an error. Control
 * labels come from the localization helper.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Dravenor.Agents.Configuration;
using Dravenor.Ui.Elements;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Ui;

namespace Dravenor.Vuem.SelfServices
{
    /// <summary>
    /// Screen capture window: takes a picture of the user's screens, lets the user add a comment,
    /// save the picture or send it by email to the support address of the agent configuration.
    /// </summary>
    public class BaseScreenCaptureFrm : BaseSelfServiceForm
    {
        private GroupControl _previewGroupControl;
        private PictureBox _previewPictureBox;
        private GroupControl _commentGroupControl;
        private MemoEdit _commentMemoEdit;
        private GroupControl _actionsGroupControl;
        private SimpleButton _newCaptureBtn;
        private SimpleButton _saveBtn;
        private SimpleButton _sendToSupportBtn;
        private SimpleButton _closeBtn;
        /// <summary>
        /// Owned by this form; replaced only by TakeCapture and released in Dispose.
        /// </summary>
        private Bitmap _capture;

        protected BaseScreenCaptureFrm(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            // Must run before InitBrandings, which sets Text on the controls created here and
            // would throw on null fields otherwise.
            InitializeComponent();
            InitBrandings();
            DevExpressHelper.ApplyThemeFromRegistry();
        }

        /// <summary>
        /// Set by the caller before the window shows; a capture taken from the caller's thread
        /// cannot be saved.
        /// </summary>
        public bool SaveButtonDisabled { get; set; }

        /// <summary>
        /// The picture currently shown, null until the first capture.
        /// </summary>
        protected Bitmap Capture => _capture;

        private void InitBrandings()
        {
            Text = AgentSettings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.ScreenCaptureFormlbl);
            _previewGroupControl.Text = AgentSettings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.groupControl1lbl);
            _commentGroupControl.Text = AgentSettings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.SendEmailLbl);
            _actionsGroupControl.Text = AgentSettings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.groupControl3lbl);
            _newCaptureBtn.Text = AgentSettings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.NewCaptureButton);
            _saveBtn.Text = AgentSettings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.SaveButton);
            _sendToSupportBtn.Text = AgentSettings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.SendToSupportButton);
            _closeBtn.Text = AgentSettings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.CloseButton);
        }

        /// <summary>
        /// The screens are taken before the window first shows, so the window is not in the picture.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Read here rather than in the constructor, so a caller can set SaveButtonDisabled
            // after constructing the window.
            _saveBtn.Enabled = !SaveButtonDisabled;
            _sendToSupportBtn.Enabled = AgentSettings.ScreenCapture.AgentScreenCaptureEnableSendSupportEmail;
            // base.OnLoad raises the Load event, so Load handlers already see Capture filled.
            TakeCapture();
            base.OnLoad(e);
        }

        private void TakeCapture()
        {
            try
            {
                // VirtualScreen spans all monitors and may start at negative coordinates. For
                // example, bounds (-1920, 0, 3840, 1080) copy from x = -1920 into a 3840x1080
                // bitmap at (0, 0), so the left monitor lands at the bitmap's left edge.
                Rectangle bounds = SystemInformation.VirtualScreen;
                var capture = new Bitmap(bounds.Width, bounds.Height);
                using (Graphics graphics = Graphics.FromImage(capture))
                {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                // The old bitmap is disposed only after the new one is fully drawn, so a capture
                // that throws earlier leaves the previous picture in place.
                _capture?.Dispose();
                _capture = capture;
                _previewPictureBox.Image = _capture;
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
            }
        }

        private void _newCaptureBtn_Click(object sender, EventArgs e)
        {
            // The window hides while the screens are taken and comes back with the new picture.
            Hide();
            // The pause runs on the UI thread and gives the hidden window time to leave the screen
            // before the copy.
            Thread.Sleep(300);
            TakeCapture();
            Show();
        }

        private void _saveBtn_Click(object sender, EventArgs e)
        {
            // With no picture the dialog is never shown.
            if (_capture == null) return;
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = @"PNG|*.png";
                // A null user folder becomes empty because Path.Combine throws on null; the cache
                // location alone is then the starting folder.
                dialog.InitialDirectory = Path.Combine(AgentSettings.RuntimeValues.UserAppDataFolder ?? string.Empty, AgentSettings.AgentValues.ScreenCapturesCacheLocation);
                // The name is precise to the second, so two saves in the same second propose the
                // same file.
                dialog.FileName = $"ScreenCapture_{DateTime.Now:yyyyMMdd_HHmmss}.png";
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    _capture.Save(dialog.FileName, ImageFormat.Png);
                }
                catch (Exception exc)
                {
                    // A failed save is only logged; the user sees no message.
                    Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                }
            }
        }

        private void _sendToSupportBtn_Click(object sender, EventArgs e)
        {
            // On success the window closes; on failure it stays open behind an error box, so the
            // user can try again.
            if (SendToSupport(_commentMemoEdit.Text))
            {
                Close();
                return;
            }
            string message = AgentSettings.LocalizationHelper.GetstrUIAgentScreenCaptureItem(UiAgentScreenCaptureItems.SendEmailErrorMessage);
            string okButtonLabel = AgentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk);
            var msgBox = new flexMsgBox(message, Text, MessageBoxIcon.Hand, AgentSettings.Branding.UiAgentSkinName);
            msgBox.SetButtons(new[] { okButtonLabel }, new[] { DialogResult.OK }, 1);
            msgBox.SetMinSize(200, 100);
            msgBox.Icon = Icon;
            msgBox.ShowDialog();
        }

        /// <summary>
        /// Mails the picture with the user's comment to the configured support address; false when
        /// there is no picture or the mail could not be sent.
        /// </summary>
        protected bool SendToSupport(string comment)
        {
            // Returning false makes the click handler show the send error box.
            if (_capture == null) return false;
            var settings = AgentSettings.ScreenCapture;
            try
            {
                // The using blocks dispose in reverse order: client, then the mail with its
                // attachment, then the stream, which the attachment reads from until then.
                using (var picture = new MemoryStream())
                using (var mail = new MailMessage(settings.SmtpFromAddress, settings.AgentScreenCaptureSupportEmailAddress))
                using (var client = new SmtpClient(settings.SmtpServer, settings.SmtpPort))
                {
                    _capture.Save(picture, ImageFormat.Png);
                    // Saving leaves the stream at its end; without the rewind the attachment would
                    // be read from the end and be empty.
                    picture.Position = 0;
                    mail.Subject = settings.AgentScreenCaptureCustomSubject;
                    mail.Body = settings.AgentScreenCaptureSupportEmailTemplate + Environment.NewLine + comment;
                    mail.Attachments.Add(new Attachment(picture, "ScreenCapture.png", "image/png"));
                    client.EnableSsl = settings.SmtpSslEnabled;
                    // Without this, the client sends with no explicit credentials.
                    if (settings.SmtpUseCredentials)
                        client.Credentials = new NetworkCredential(settings.SmtpUser, settings.SmtpPassword);
                    client.Send(mail);
                }
                return true;
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                // Any failure, including an invalid address rejected by the MailMessage
                // constructor, ends here as false.
                return false;
            }
        }

        private void _closeBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // On the finalizer path (disposing false), the managed bitmap is left alone.
            if (disposing) _capture?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The fill-docked preview is added first, so it takes whatever space remains after the two
        /// bottom-docked groups. The close button is anchored right, so it follows the right edge
        /// on resize while the other buttons keep their fixed left positions.
        /// </summary>
        private void InitializeComponent()
        {
            _previewGroupControl = new GroupControl();
            _previewPictureBox = new PictureBox();
            _commentGroupControl = new GroupControl();
            _commentMemoEdit = new MemoEdit();
            _actionsGroupControl = new GroupControl();
            _newCaptureBtn = new SimpleButton();
            _saveBtn = new SimpleButton();
            _sendToSupportBtn = new SimpleButton();
            _closeBtn = new SimpleButton();
            SuspendLayout();

            _previewPictureBox.Dock = DockStyle.Fill;
            _previewPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            _previewGroupControl.Controls.Add(_previewPictureBox);
            _previewGroupControl.Dock = DockStyle.Fill;

            _commentMemoEdit.Dock = DockStyle.Fill;
            _commentMemoEdit.WordWrap = true;
            _commentGroupControl.Controls.Add(_commentMemoEdit);
            _commentGroupControl.Dock = DockStyle.Bottom;
            _commentGroupControl.Height = 90;

            _newCaptureBtn.Location = new Point(10, 20);
            _saveBtn.Location = new Point(120, 20);
            _sendToSupportBtn.Location = new Point(230, 20);
            _closeBtn.Location = new Point(400, 20);
            _closeBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            foreach (var button in new[] { _newCaptureBtn, _saveBtn, _sendToSupportBtn, _closeBtn })
            {
                button.Size = new Size(104, 23);
                _actionsGroupControl.Controls.Add(button);
            }
            _newCaptureBtn.Click += _newCaptureBtn_Click;
            _saveBtn.Click += _saveBtn_Click;
            _sendToSupportBtn.Click += _sendToSupportBtn_Click;
            _closeBtn.Click += _closeBtn_Click;
            _actionsGroupControl.Dock = DockStyle.Bottom;
            _actionsGroupControl.Height = 55;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(521, 417);
            Controls.Add(_previewGroupControl);
            Controls.Add(_commentGroupControl);
            Controls.Add(_actionsGroupControl);
            MinimumSize = new Size(537, 455);
            Padding = new Padding(3);
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }
    }
}
