/*
 * Shows a screen-capture form either modeless on the caller's thread or as a modal dialog on a new
 * STA thread. A shared lock and the _isStarting flag turn away show requests while a start is
 * pending or a live form exists. The form's FormClosing handler sets the field back to null so a
 * later request can build a fresh instance. Close moves onto the form's thread when needed, and
 * startup exceptions are logged instead of thrown.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Forms.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Kiosk.Controller;
using Dravenor.Vuem.Agent.Libraries;
using Dravenor.Vuem.Common.Ui;

namespace Dravenor.Vuem.UiAgent
{
    public class ScreenCaptureFrmController : IScreenCaptureFrmController
    {
        /// <summary>
        /// Guards the form field and the flags, which are touched from the caller's thread, the STA
        /// thread and the form's FormClosing handler.
        /// </summary>
        private readonly object _lock = new object();
        private ScreenCaptureFrm _screenCapture;

        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;
        private readonly IAgentApplicationContext _uiContext;

        private bool _isSaveButtonDisabled;
        private bool _inSeparateThread;
        private bool _isStarting;

        // Constructor
        public ScreenCaptureFrmController(ILogger logger, IAgentSettings agentSettings, IAgentApplicationContext uiContext)
        {
            _logger = logger;
            _agentSettings = agentSettings;
            _uiContext = uiContext;
        }

        public void ShowInCallerThread()
        {
            lock (_lock)
            {
                // A disposed form counts as absent, so a request after the form has gone away
                // creates a new one.
                if (_isStarting || (_screenCapture != null && !_screenCapture.IsDisposed))
                {
                    return;
                }

                // Runs the whole start synchronously under the lock; the inner lock in
                // StartScreenCaptureInternal re-enters because Monitor is reentrant on the same
                // thread.
                _isSaveButtonDisabled = true;
                _inSeparateThread = false;
                StartScreenCaptureInternal();
            }
        }

        public void ShowInStaThread()
        {
            lock (_lock)
            {
                if (_isStarting || (_screenCapture != null && !_screenCapture.IsDisposed))
                {
                    return;
                }

                // Set before the thread starts so a second request in the gap before
                // CreateNewFormInstance runs is rejected by the guard above.
                _isStarting = true;
                _isSaveButtonDisabled = false;
                _inSeparateThread = true;
                var th = new Thread(StartScreenCaptureInternal);
                // WinForms dialogs need a single-threaded apartment thread.
                th.SetApartmentState(ApartmentState.STA);
                th.Start();
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                if (_screenCapture == null ||
                    _screenCapture.IsDisposed)
                {
                    return;
                }

                // Closing, on the form's own thread, fires FormClosing, which clears the field.
                if (_screenCapture.InvokeRequired)
                    _screenCapture.BeginInvoke(new Action(_screenCapture.Close));
                else
                    _screenCapture.Close();
                _isSaveButtonDisabled = false;
            }
        }

        protected void StartScreenCaptureInternal()
        {
            try
            {
                lock (_lock)
                {
                    try
                    {
                        CreateNewFormInstance();
                    }
                    finally
                    {
                        // Cleared in finally so a constructor failure does not block every later
                        // show request.
                        _isStarting = false;
                    }
                }
                if (_inSeparateThread)
                {
                    DevExpressHelper.ApplyThemeFromRegistry();
                    // Kept in a local because FormClosing sets the field to null before ShowDialog
                    // returns, and Dispose still needs the instance.
                    var form = _screenCapture;
                    form.ShowDialog();
                    form.Dispose();
                }
                else
                {
                    _screenCapture.Show();
                }
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected void CreateNewFormInstance()
        {
            _screenCapture = new ScreenCaptureFrm(_logger, _agentSettings)
            {
                SaveButtonDisabled = _isSaveButtonDisabled
            };
            _screenCapture.FormClosing += OnScreenCaptureShownFormClosing;
            _screenCapture.Shown += OnScreenCaptureShown;
        }

        private void OnScreenCaptureShown(object sender, EventArgs e)
        {
            _screenCapture.BringToFront();
        }

        private void OnScreenCaptureShownFormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the field is cleared here; the form is disposed once its close has finished.
            lock (_lock)
            {
                // Compared with sender so a late close of an older form cannot clear a newer
                // instance.
                if (_screenCapture == sender)
                {
                    _screenCapture = null;
                }
            }
            _uiContext.MinimizeUsedMemory();
        }
    }
}
