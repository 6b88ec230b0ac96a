/*
 * Waits for a group policy watcher to start listening, then loads the agent configuration from the
 * registry once. After that it reloads the configuration each time the watcher reports a
 * successful policy update, until the run is cancelled. InternalRun subscribes the update handler,
 * starts the watcher and arms a one-shot 5-second check timer. The check either signals the
 * network-available event once the watcher is listening, or arms a one-shot 30-second timer that
 * restarts the watcher and arms the check again. The run blocks on cancellation or that event, and
 * its finally block stops both timers and the watcher, with the _stopped flag keeping late
 * callbacks from arming new timers.
 */
using System;
using System.Threading;

using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Utilities.GroupPoliciesWatcher;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    /// <summary>
    /// Monitors registry settings changes and reloads the agent configuration.
    /// </summary>
    public class RegistryConfigurationMonitor : BaseWorker
    {
        /// <summary>
        /// Created anew on every run and null before the first one, which is why the finally block
        /// tests it before stopping.
        /// </summary>
        private IGroupPolicyWatcher _groupPolicyWatcher;
        private readonly IAgentServiceSettings _settings;
        private readonly VuemAgentServiceConfigurationHelper _configurationHelper;
        private Timer _registrySettingsCheckTimer;
        private Timer _registrySettingsCheckTimerReEnable;
        /// <summary>
        /// Set by the check timer once the watcher listens; it is a manual-reset event, so once set
        /// it stays signalled.
        /// </summary>
        private readonly ManualResetEvent _isNetworkAvailableWaitHandle = new ManualResetEvent(false);
        private readonly object _registrySettingsCheckTimerLock = new object();
        private readonly object _registrySettingsCheckTimerReEnableLock = new object();
        /// <summary>
        /// Volatile because thread-pool timer callbacks read it; each arming path checks it under
        /// its timer's lock, so timers are refused once shutdown has begun.
        /// </summary>
        private volatile bool _stopped;

        /// <summary>
        /// Builds one configuration helper for the instance, used by both the initial load and
        /// every later policy update.
        /// </summary>
        public RegistryConfigurationMonitor(ILogger logger, IAgentServiceSettings agentServiceSettings) :
                base(logger)
        {
            _settings = agentServiceSettings;
            _configurationHelper = new VuemAgentServiceConfigurationHelper(Logger, _settings);
        }

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                // Cleared on each run so the timers can be armed again after an earlier run
                // stopped them.
                _stopped = false;
                InitializeConfigWatcher();
                var waitHandles = new WaitHandle[] { token.WaitHandle, _isNetworkAvailableWaitHandle };
                // Start the watchers
                StartConfigWatcher();
                // First check fires after 5 s and only once; every later check is armed again by
                // the timer callbacks.
                SetupRegistrySettingsWatchTimer();
                // Blocks until cancellation or until the watcher is seen listening, which can take
                // several 5 s + 30 s cycles.
                WaitHandle.WaitAny(waitHandles);
                // Cancellation may release the wait before the watcher ever listens. In that case
                // the method returns without reading the configuration.
                if (token.IsCancellationRequested) return;
                Logger.AddEvent(MiscUtils.GetCodePath(), LoggingMessages.LOG_MSG_REGISTRY_CHANGE_MONITORING);
                PerformConfigurationUpdate();
                // From here on, updates arrive only through OnConnectivityChanged; this thread
                // just waits for cancellation.
                token.WaitHandle.WaitOne();
                Logger.AddEvent(MiscUtils.GetCodePath(), LoggingMessages.LOG_MSG_REGISTRY_MONITORING_STOPPED);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            finally
            {
                // Timers are stopped before the watcher, so a pending re-enable callback sees
                // _stopped and does not restart a watcher that is being stopped.
                StopRegistrySettingsTimers();
                if (_groupPolicyWatcher != null) StopConfigWatcher();
            }
        }

        private void StopRegistrySettingsTimers()
        {
            lock (_registrySettingsCheckTimerLock)
            {
                _stopped = true;
                _registrySettingsCheckTimer?.Dispose();
            }
            lock (_registrySettingsCheckTimerReEnableLock)
            {
                _registrySettingsCheckTimerReEnable?.Dispose();
            }
        }

        private void InitializeConfigWatcher()
        {
            _groupPolicyWatcher = new GroupPolicyWatcher(Logger);
            // Subscribed before StartWatching so the handler is in place before any update can be
            // raised.
            _groupPolicyWatcher.GroupPolicyUpdated += OnConnectivityChanged;
        }

        private void SetupRegistrySettingsWatchTimer()
        {
            lock (_registrySettingsCheckTimerLock)
            {
                if (_stopped) return;
                _registrySettingsCheckTimer = new Timer(OnRegistrySettingsCheckTimer, null, 5000, Timeout.Infinite);
            }
        }

        private void OnRegistrySettingsCheckTimer(object state)
        {
            // Disposes the one-shot timer that is firing; each check gets a new timer rather than
            // reusing this one.
            DisableRegistrySettingsCheckTimer();
            if (_groupPolicyWatcher.Listening)
            {
                _isNetworkAvailableWaitHandle.Set();
            }
            else
            {
                // Not yet listening: wait 30 s, restart the watcher, then check again 5 s after
                // that.
                EnableRegistrySettingsCheckTimer();
            }
        }

        private void DisableRegistrySettingsCheckTimer()
        {
            lock (_registrySettingsCheckTimerLock)
            {
                _registrySettingsCheckTimer.Dispose();
            }
        }

        private void EnableRegistrySettingsCheckTimer()
        {
            lock (_registrySettingsCheckTimerReEnableLock)
            {
                if (_stopped) return;
                _registrySettingsCheckTimerReEnable = new Timer(OnRegistryConfigurationTimerReEnable, null, 30000, Timeout.Infinite);
            }
        }

        private void StopConfigWatcher()
        {
            _groupPolicyWatcher.GroupPolicyUpdated -= OnConnectivityChanged;
            _groupPolicyWatcher.StopWatching();
        }

        private void StartConfigWatcher()
        {
            _groupPolicyWatcher.StartWatching();
        }

        private void OnRegistryConfigurationTimerReEnable(object state)
        {
            DisableRegistryConfigurationTimerReEnable();
            lock (_registrySettingsCheckTimerReEnableLock)
            {
                // Checked under the same lock that StopRegistrySettingsTimers takes before
                // disposing this timer, so the watcher is not restarted after shutdown begins.
                if (_stopped) return;
                StartConfigWatcher();
            }
            SetupRegistrySettingsWatchTimer();
        }

        private void DisableRegistryConfigurationTimerReEnable()
        {
            lock (_registrySettingsCheckTimerReEnableLock)
            {
                _registrySettingsCheckTimerReEnable.Dispose();
            }
        }

        private void PerformConfigurationUpdate()
        {
            _configurationHelper.ReadRegistryConfig();
            _configurationHelper.DoCfgReport();
        }

        internal void OnConnectivityChanged(bool isSuccess)
        {
            // Failed policy updates are ignored, leaving the previously read configuration in
            // place.
            if (!isSuccess) return;
            if (_settings.ServiceAdvancedOptions.AgentServiceDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), LoggingMessages.LOG_MSG_POLICY_SETTINGS_UPDATING);
            }
            PerformConfigurationUpdate();
            _configurationHelper.TryRefreshNetworkInformation();
        }
    }
}
