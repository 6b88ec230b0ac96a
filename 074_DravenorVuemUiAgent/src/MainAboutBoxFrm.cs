/*
 * Builds the About dialog entirely in code: the constructor first creates the OK button and the
 * info label, then sets up the form inside one SuspendLayout and ResumeLayout pair.
 */
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Dravenor.Agents.Configuration;

namespace Dravenor.Vuem.UiAgent
{
    /// <summary>
    /// The tray agent's About box: the agent name, the running version and the machine, with an OK
    /// button; the caption is the localized About menu text.
    /// </summary>
    public class MainAboutBoxFrm : XtraForm
    {
        public MainAboutBoxFrm(LocalizationHelper localizationHelper)
        {
            var btnOk = new SimpleButton
            {
                Text = localizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk),
                DialogResult = DialogResult.OK,
                Dock = DockStyle.Bottom
            };
            // The button's DialogResult closes the form only when it is shown with ShowDialog; the
            // explicit Close also ends a form shown modelessly.
            btnOk.Click += (sender, args) => Close();

            var lblInfo = new Label
            {
                Name = "lblInfo",
                Dock = DockStyle.Fill,
                Padding = new Padding(10),
                Text = $"Workspace Environment Management Agent\r\nVersion {Assembly.GetExecutingAssembly().GetName().Version}\r\n{System.Environment.MachineName}"
            };

            SuspendLayout();
            ClientSize = new System.Drawing.Size(340, 130);
            // WinForms docks the last-added control first, so the button takes the bottom strip
            // and the Fill label gets only the space above it.
            Controls.Add(lblInfo);
            Controls.Add(btnOk);
            // Pressing Enter activates OK.
            AcceptButton = btnOk;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = localizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.AboutMenuItem);
            Icon = Properties.Resources.monitor_sidebar;
            // Passing false skips an immediate layout pass; layout runs when the form is shown.
            ResumeLayout(false);
        }
    }
}
