/*
 * Each timer tick checks, in order, that the configured delay still matches the one the timer was
 * started with, that automatic refresh is enabled, and that no refresh holds the shared lock
 * object. When all three pass it disables the tray menu, shows the processing text and starts a
 * MainController for an environment refresh. The controller's sync-work event rebuilds the menu
 * and rechecks the shutdown monitor and kiosk mode; its done event restores the icon text and
 * memory use.
 */
using System;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Controllers;
using Dravenor.Vuem.Agent.Kiosk.Controller;
using Dravenor.Vuem.Agent.Libraries;

namespace Dravenor.Vuem.UiAgent.Workers
{
    public interface IAgentAutomaticRefresh : IBaseWorker
    {
        /// <summary>
        /// Raised when the refresh delay differs from the one the worker was started with.
        /// </summary>
        event Action AutomaticRefreshConfigurationChanged;
    }

    /// <summary>
    /// Runs an environment refresh every UiAgentAutomaticRefreshDelay seconds while automatic
    /// refresh is enabled, unless a refresh is already in progress. The refresh holds the same
    /// processing lock as the other refreshes of the agent.
    /// </summary>
    public class AgentAutomaticRefresh : BaseScheduledWorker, IAgentAutomaticRefresh
    {
        private readonly IAgentSettings _agentSettings;
        private readonly ShellHelper _shellHelper;
        private readonly KioskModeController _kiosk;
        private readonly AgentShutdownMonitor _agentShutdownMonitor;
        private readonly IAgentApplicationContext _uiContext;
        /// <summary>
        /// Lock object shared by every refresh of the agent; this worker only probes it and hands
        /// it to MainController.
        /// </summary>
        private readonly object _agentProcessingEvidence;
        /// <summary>
        /// Delay in seconds from which the timer period was last computed; InternalRun compares it
        /// with the current setting.
        /// </summary>
        private int _startedDelay;

        public event Action AutomaticRefreshConfigurationChanged;

        public AgentAutomaticRefresh(ILogger logger, IAgentSettings agentSettings, ShellHelper shellHelper, KioskModeController kiosk,
            AgentShutdownMonitor agentShutdownMonitor, IAgentApplicationContext uiContext, object agentProcessingEvidence) : base(logger)
        {
            _agentSettings = agentSettings;
            _shellHelper = shellHelper;
            _kiosk = kiosk;
            _agentShutdownMonitor = agentShutdownMonitor;
            _uiContext = uiContext;
            _agentProcessingEvidence = agentProcessingEvidence;
        }

        /// <summary>
        /// The delay in seconds; before the first configuration load the saved or default one.
        /// </summary>
        protected int RefreshDelay
        {
            get
            {
                // A positive setting wins; zero or less falls back to the default string, and
                // int.Parse throws if that is not a number. For example a setting of 0 with a
                // default of "30" gives 30.
                return _agentSettings.UiAgentAutomaticRefreshDelay > 0
                    ? _agentSettings.UiAgentAutomaticRefreshDelay
                    : int.Parse(_agentSettings.AutomaticRefresh.UiAgentAutomaticRefreshDelayDefaultValue);
            }
        }

        protected override int TimerPeriod()
        {
            // Records the delay as a side effect so a later tick can detect a change; 30 seconds
            // gives a period of 30000 ms.
            _startedDelay = RefreshDelay;
            return _startedDelay * 1000;
        }

        protected override int TimerDueTime()
        {
            // The first tick also waits one full period, so no refresh runs right at start.
            return TimerPeriod();
        }

        protected override void InternalRun()
        {
            // A changed delay is only reported; this tick does no refresh.
            if (RefreshDelay != _startedDelay)
            {
                AutomaticRefreshConfigurationChanged?.Invoke();
                return;
            }

            if (!_agentSettings.AutomaticRefresh.EnableUiAgentAutomaticRefresh)
            {
                return;
            }

            var monitorAcquire = false;
            // A zero timeout only tests whether another refresh holds the lock, without waiting.
            Monitor.TryEnter(_agentProcessingEvidence, 0, ref monitorAcquire);
            if (!monitorAcquire)
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), "Refresh already in progress -> Skipping automatic refresh");
                }
                return;
            }
            // Released at once because it was only a busy test; MainController receives the same
            // object for the refresh itself.
            Monitor.Exit(_agentProcessingEvidence);

            // The menu stays disabled until one of the controller's handlers rebuilds it.
            _uiContext.DisableContextMenu();
            _uiContext.SetIconProcessingText();

            // The event is created already set, so MainController does not wait for any splash
            // screen.
            var mainController = new MainController(Logger, _agentSettings, _shellHelper, new ManualResetEvent(true),
                _agentProcessingEvidence, AgentExecutionContext.Refresh, AgentRefreshType.EnvironmentRefresh);
            // Handlers are subscribed before Start so that no event from the run can be missed.
            mainController.MainThSyncWorkEvt += OnMainControllerSyncWork;
            mainController.MainThEvt += OnMainControllerDone;
            mainController.Start();
        }

        private void OnMainControllerSyncWork(AgentExecutionContext executionContext, AgentRefreshType refreshType)
        {
            _uiContext.BuildAgentContextMenu(false);
            _agentShutdownMonitor.EnsureIsInCorrectState();
            _kiosk.EnsureKioskModeIsInCorrectState(executionContext);
        }

        private void OnMainControllerDone(AgentMainControllerState agentMainControllerState, AgentExecutionContext executionContext,
            AgentRefreshType refreshType, string message)
        {
            _uiContext.SetIconStandardText();
            _uiContext.MinimizeUsedMemory();

            // HasFlag tests the Ok bit, so a state that combines Ok with other flags still counts
            // as success and skips this rebuild.
            if (!agentMainControllerState.HasFlag(AgentMainControllerState.Ok))
            {
                _uiContext.BuildAgentContextMenu(true);
            }
        }
    }
}
