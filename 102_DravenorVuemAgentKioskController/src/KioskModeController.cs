using System;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Agent.Libraries;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// Wires kiosk mode for the tray agent. After each refresh it brings the kiosk power-saving
    /// monitor and the process launcher in line with the settings, and shows the kiosk screen when
    /// kiosk mode is on without the process launcher (closing it otherwise).
    /// </summary>
    public class KioskModeController : IKioskScreenController
    {
        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;
        private readonly IAgentApplicationContext _agentApplicationContext;
        private readonly ProcessLauncherController _processLauncherController;
        private readonly KioskShutdownMonitor _kioskShutdownMonitor;
        private FrmKioskUi _frmKioskUi;
        private bool _isProcessLauncherStarted;
        private bool _isReceiverPreLaunched;

        public KioskModeController(ILogger logger, IAgentSettings agentSettings, IAgentApplicationContext agentApplicationContext, IUiAgentController uiAgentController, ShellHelper shellHelper)
        {
            _logger = logger;
            _agentSettings = agentSettings;
            _agentApplicationContext = agentApplicationContext;
            _processLauncherController = new ProcessLauncherController(logger, agentSettings, agentApplicationContext, uiAgentController, shellHelper);
            _kioskShutdownMonitor = new KioskShutdownMonitor(logger, agentSettings, agentSettings.Kiosk.Power);
        }

        public bool IsDisplayed
        {
            get { return _frmKioskUi != null; }
        }

        public void EnsureKioskModeIsInCorrectState(AgentExecutionContext executionContext)
        {
            if (_agentSettings.AgentLogs.AgentDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Ensuring kiosk mode state after {executionContext}: kiosk {_agentSettings.Kiosk.Enabled}, process launcher {_agentSettings.Kiosk.ProcessLauncher.Enabled}");

            _kioskShutdownMonitor.EnsureIsInCorrectState();

            // The client is pre-launched once per agent run, the first time kiosk mode asks for it.
            if (!_isReceiverPreLaunched && _agentSettings.Kiosk.Enabled && _agentSettings.Kiosk.Administration.PreLaunchReceiver)
            {
                _isReceiverPreLaunched = true;
                new ReceiverPreLauncher(_logger).Launch();
            }

            // The launcher is left alone until it is first enabled; once started, it is brought in
            // line on every call, so that disabling it stops its watchers.
            if (_isProcessLauncherStarted || (_agentSettings.Kiosk.Enabled && _agentSettings.Kiosk.ProcessLauncher.Enabled))
            {
                _isProcessLauncherStarted = true;
                _processLauncherController.EnsureIsInCorrectState();
            }

            if (!_agentSettings.Kiosk.Enabled || _agentSettings.Kiosk.ProcessLauncher.Enabled)
            {
                CloseKioskScreen();
                return;
            }

            if (IsDisplayed)
                RefreshSettingsThreadSafe();
            else
                ShowKioskScreen();
        }

        public void CloseKioskWindow()
        {
            CloseKioskScreen();
        }

        public void ShowKioskScreen()
        {
            _agentApplicationContext.Invoke(new Action(() =>
            {
                if (_frmKioskUi != null)
                    return;

                _frmKioskUi = new FrmKioskUi(_logger, _agentSettings);
                _frmKioskUi.Show();
            }));
        }

        public void CloseKioskScreen()
        {
            _agentApplicationContext.Invoke(new Action(() =>
            {
                if (_frmKioskUi == null)
                    return;

                _frmKioskUi.CloseKioskScreen();
                _frmKioskUi = null;
            }));
        }

        public void RefreshSettingsThreadSafe()
        {
            _agentApplicationContext.Invoke(new Action(() => _frmKioskUi?.ApplySettings()));
        }
    }
}
