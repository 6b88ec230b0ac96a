/*
 * Carries out log off, restart, shutdown and suspend for the agent. Log off, restart and shutdown
 * all go through ShutdownWindows. It either acts at once or first shows a localized Yes/No
 * confirmation box in the configured UI skin. It then calls ExitWinUtils.ExitWindowsWithAPI with a
 * planned shutdown reason, and shows an error box if that call returns false. Suspend runs on a
 * background task instead. ApplyPowerSettings maps an end-of-session setting to one of the three
 * exit actions without any dialog.
 */
namespace Dravenor.Vuem.Agent.Controllers
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Dravenor.Agents.Configuration;
    using Dravenor.Agents.Configuration.Kiosk;
    using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
    using Dravenor.Ui.Elements;
    using ExitWinUtils = Dravenor.Utilities.Microsoft.Windows.Win32APIs.ExitWinUtils;

    public class PowerOptionsHelper
    {
        // Declarations
        private readonly IAgentSettings _agentSettings;

        public PowerOptionsHelper(IAgentSettings agentSettings)
        {
            _agentSettings = agentSettings;
        }

        public void Shutdown(bool showDialog = false)
        {
            ShutdownWindows(ExitWinUtils.ExitWindows.Shutdown, showDialog);
        }

        public void Restart(bool showDialog = false)
        {
            ShutdownWindows(ExitWinUtils.ExitWindows.Reboot, showDialog);
        }

        public void LogOff(bool showDialog = false)
        {
            ShutdownWindows(ExitWinUtils.ExitWindows.LogOff, showDialog);
        }

        public void Suspend(bool hibernate = false)
        {
            // Runs on a task so the caller does not wait on the suspend call, with force and
            // disableWakeEvent both false. The continuation marks any exception as handled, so a
            // failed suspend is dropped without being rethrown or raising an unobserved task
            // exception.
            Task.Factory.StartNew(() => Application.SetSuspendState(hibernate ? PowerState.Hibernate : PowerState.Suspend, false, false))
                .ContinueWith(task => task.Exception?.Handle(exception => true));
        }

        private void ShutdownWindows(ExitWinUtils.ExitWindows action, bool showDialog)
        {
            // No dialog appears when the kiosk process launcher is enabled or when showDialog is
            // false; for example, kiosk on with showDialog true still exits at once.
            if (_agentSettings.Kiosk.ProcessLauncher.Enabled || !showDialog)
            {
                ExitWindows(action);
                return;
            }

            // Any result other than Yes, including closing the box, cancels the action.
            if (ShowExitConfirmationDialog(action) == DialogResult.Yes)
            {
                ExitWindows(action);
            }
        }

        private void ExitWindows(ExitWinUtils.ExitWindows action)
        {
            // A false return from this API call is the only path to the error message box below.
            var result = ExitWinUtils.ExitWindowsWithAPI(
                action,
                ExitWinUtils.ShutdownReason.ShutdownReasonFlagPlanned);

            if (!result)
            {
                ExitWindowsWithInterop();
            }
        }

        /// <summary>
        /// Each call uses the default showDialog of false, so the session ends without
        /// confirmation; EndOfSession values other than the three listed do nothing.
        /// </summary>
        public void ApplyPowerSettings(EndOfSession endOffSessionState)
        {
            switch (endOffSessionState)
            {
                case EndOfSession.LogOff:
                    LogOff();
                    break;
                case EndOfSession.Restart:
                    Restart();
                    break;
                case EndOfSession.Shudown:
                    Shutdown();
                    break;
            }
        }

        private DialogResult ShowExitConfirmationDialog(ExitWinUtils.ExitWindows action)
        {
            // Title and detail are looked up by action; an action other than LogOff, Reboot or
            // Shutdown gets empty strings.
            string messageTitle = GetexitConfirmationTitle(action);
            string messageDetail = GetexitConfirmationDetail(action);
            string yesBtnText = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmYes);
            string noBtnText = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmNo);

            // The box uses the branding skin and a question icon; the two localized labels map in
            // order to DialogResult.Yes and DialogResult.No.
            var msgBox = new flexMsgBox(messageDetail, messageTitle, MessageBoxIcon.Question, _agentSettings.Branding.UiAgentSkinName);
            msgBox.SetButtons(new[] {yesBtnText, noBtnText}, new[] {DialogResult.Yes, DialogResult.No}, 2);
            msgBox.SetMinSize(200, 100);

            return msgBox.ShowDialog();
        }

        private void ExitWindowsWithInterop()
        {
            // Only the title and the button label are localized; the detail text passed to the box
            // is a fixed English string.
            String messageTitle = _agentSettings.LocalizationHelper.GetItemByName("strPowerOptionError");
            String messageDetail = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk);

            var msgBox = new flexMsgBox("ExitWindowsWithInterop failed with the given action!", messageTitle, MessageBoxIcon.Exclamation, _agentSettings.Branding.UiAgentSkinName);
            msgBox.SetButtons(new[] {messageDetail}, new[] {DialogResult.Yes, DialogResult.No}, 2);
            msgBox.SetMinSize(200, 100);
            msgBox.ShowDialog();
        }

        private string GetexitConfirmationDetail(ExitWinUtils.ExitWindows action)
        {
            var exitConfirmationDetail = string.Empty;
            switch (action)
            {
                case ExitWinUtils.ExitWindows.LogOff:
                    exitConfirmationDetail = _agentSettings.LocalizationHelper.GetItemByName("strCofirmationLogOffDetail");
                    break;
                case ExitWinUtils.ExitWindows.Reboot:
                    exitConfirmationDetail = _agentSettings.LocalizationHelper.GetItemByName("strCofirmationRestartDetail");
                    break;
                case ExitWinUtils.ExitWindows.Shutdown:
                    exitConfirmationDetail = _agentSettings.LocalizationHelper.GetItemByName("strCofirmationShutdownDetail");
                    break;
            }
            return exitConfirmationDetail;
        }

        private string GetexitConfirmationTitle(ExitWinUtils.ExitWindows action)
        {
            string exitConfirmationTitle;
            switch (action)
            {
                case ExitWinUtils.ExitWindows.LogOff:
                    exitConfirmationTitle = _agentSettings.LocalizationHelper.GetItemByName("strCofirmationLogOffTitle");
                    break;
                case ExitWinUtils.ExitWindows.Reboot:
                    exitConfirmationTitle = _agentSettings.LocalizationHelper.GetItemByName("strCofirmationRestartTitle");
                    break;
                case ExitWinUtils.ExitWindows.Shutdown:
                    exitConfirmationTitle = _agentSettings.LocalizationHelper.GetItemByName("strCofirmationShutdownTitle");
                    break;
                default:
                    exitConfirmationTitle = string.Empty;
                    break;
            }
            return exitConfirmationTitle;
        }
    }
}
