/*
 * Runs the splash form on a dedicated background STA thread with its own message loop, while other
 * threads reach it only through Invoke or BeginInvoke. _lock guards the _splashForm reference,
 * which ShowSplashScreen sets, CloseSplashScreen clears and the Shown handler compares against;
 * the ManualResetEvent comes from the caller and is shared with it. Show, step updates and close
 * may arrive from any thread in any order; a close that comes before the form's handle exists is
 * completed by the Shown handler.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.UiAgent
{
    public interface ISplashScreenController
    {
        void ShowSplashScreen();

        void CloseSplashScreen();

        void UpdateSplashScreenStep(AgentProcess agentStep);
    }

    /// <summary>
    /// Shows the refresh splash screen on its own STA thread. The display signal is set once the
    /// screen is up (or could not be shown, or is hidden), which lets the waiting MainController go
    /// on; closing resets it for the next refresh.
    /// </summary>
    public class SplashScreenController : ISplashScreenController
    {
        /// <summary>
        /// Guards _splashForm so that a show and a close racing on different threads agree on which
        /// form is current.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;
        /// <summary>
        /// Set means the screen is up or will not be shown; reset means the next show is still
        /// awaited.
        /// </summary>
        private readonly ManualResetEvent _displaySignal;
        private Form _splashForm;
        private Label _stepLabel;

        public SplashScreenController(ILogger logger, IAgentSettings agentSettings, ManualResetEvent displaySignal)
        {
            _logger = logger;
            _agentSettings = agentSettings;
            _displaySignal = displaySignal;
        }

        public void ShowSplashScreen()
        {
            lock (_lock)
            {
                // Hidden by settings or already up: signal at once so the waiter is not held, and
                // create no second form.
                if (_agentSettings.RuntimeValues.UiAgentSplashScreenHidden || _splashForm != null)
                {
                    _displaySignal.Set();
                    return;
                }

                _stepLabel = new Label { Dock = DockStyle.Bottom, Height = 40, TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.Transparent };
                _splashForm = new Form
                {
                    FormBorderStyle = FormBorderStyle.None,
                    StartPosition = FormStartPosition.CenterScreen,
                    ClientSize = new Size(400, 240),
                    ShowInTaskbar = false,
                    TopMost = true,
                    BackgroundImageLayout = ImageLayout.Stretch
                };
                _splashForm.Controls.Add(_stepLabel);
                _splashForm.Shown += OnSplashFormShown;
            }

            // WinForms needs an STA thread with a message loop for the form; IsBackground keeps
            // this thread from holding the process open.
            var th = new Thread(RunSplashScreen) { IsBackground = true };
            th.SetApartmentState(ApartmentState.STA);
            th.Start(_splashForm);
        }

        public void UpdateSplashScreenStep(AgentProcess agentStep)
        {
            // Only the processing steps of a refresh are shown.
            if (agentStep < AgentProcess.ConfigRetrieval || agentStep > AgentProcess.RefreshSystemSettingsProcessing)
            {
                return;
            }

            // The label belongs to the splash thread, so the update is marshalled there; with no
            // form up nothing happens.
            RunOnSplashScreen(() => _stepLabel.Text = _agentSettings.LocalizationHelper.GetstrAgentProcessState(agentStep));
        }

        public void CloseSplashScreen()
        {
            Form splashForm;
            lock (_lock)
            {
                // Taking and clearing the reference under the lock makes a second close a no-op
                // and lets the Shown handler see that this form is stale.
                splashForm = _splashForm;
                _splashForm = null;
                // Reset so that a later show's waiter blocks until its own screen appears.
                _displaySignal.Reset();
            }

            // A form whose handle is not there yet closes itself when shown.
            if (splashForm != null && splashForm.IsHandleCreated)
            {
                // BeginInvoke queues Close on the splash thread without waiting for it to run.
                splashForm.BeginInvoke(new Action(splashForm.Close));
            }
        }

        private void OnSplashFormShown(object sender, EventArgs e)
        {
            // Runs on the splash thread once the form is actually visible, releasing whoever waits
            // for the screen.
            _displaySignal.Set();
            lock (_lock)
            {
                // A form that is no longer current was closed, or replaced, before it was shown;
                // closing it here ends its message loop.
                if (_splashForm != sender)
                {
                    ((Form)sender).Close();
                }
            }
        }

        private void RunSplashScreen(object form)
        {
            var splashForm = (Form)form;
            try
            {
                var backGround = _agentSettings.Branding.UiAgentSplashScreenBackGround;
                if (!string.IsNullOrEmpty(backGround) && File.Exists(backGround))
                {
                    // An empty or missing background path leaves the form without an image instead
                    // of failing.
                    splashForm.BackgroundImage = Image.FromFile(backGround);
                }
                _stepLabel.Text = _agentSettings.LocalizationHelper.GetstrAgentProcessState(AgentProcess.WaitDlg);
                // Blocks this thread in the form's message loop until the form closes.
                Application.Run(splashForm);
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                // Set also when the screen could not be shown, so the refresh never waits forever.
                _displaySignal.Set();
            }
            finally
            {
                // Disposes the form on the thread that ran it, whether its loop ended normally or
                // threw.
                splashForm.Dispose();
            }
        }

        private void RunOnSplashScreen(Action action)
        {
            try
            {
                Form splashForm;
                lock (_lock)
                {
                    splashForm = _splashForm;
                }

                // Invoke needs a live handle with a running loop; a form that closes between this
                // check and Invoke throws, and the catch logs it.
                if (splashForm != null && splashForm.IsHandleCreated && !splashForm.IsDisposed)
                {
                    splashForm.Invoke(action);
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }
    }
}
