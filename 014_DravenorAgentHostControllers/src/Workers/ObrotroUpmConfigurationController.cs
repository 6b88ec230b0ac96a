/*
 * Applies Obrotro UPM configuration on a timer and on demand. Each scheduled run goes ahead only
 * when UPM management is enabled, then hands the work to a new
 * VuemObrotroUpmConfigurationController. A reset first clears the stored UPM task history and then
 * runs the same processing. Both paths go through one lock.
 */
using System;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    public interface IObrotroUpmConfigurationController : IBaseWorker
    {
        bool ResetObrotroUpmsettings(out string message);
    }

    public class ObrotroUpmConfigurationController : BaseScheduledWorker, IObrotroUpmConfigurationController
    {
        private readonly IAgentServiceSettings _agentServiceSettings;
        /// <summary>
        /// Shared by the timer run and the reset call, so only one of them processes settings at a
        /// time.
        /// </summary>
        private readonly object eventLock = new object();

        public ObrotroUpmConfigurationController(ILogger logger, IAgentServiceSettings agentServiceSettings)
            : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
        }

        protected override void InternalRun()
        {
            try
            {
                if (!_agentServiceSettings.ObrotroUpm.ManagementEnabled)
                {
                    // With management disabled the run does nothing, not even the debug log lines.
                    return;
                }

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), "Obrotro Upm (Start) ...");
                }

                ProcessEntitySettings();

                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), "Obrotro Upm (Stop) ...");
                }
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
        }

        public bool ResetObrotroUpmsettings(out string message)
        {
            // Reset the obrotro upm history
            try
            {
                var vuemAgentServiceHistoryController = new VuemAgentServiceHistoryController(Logger, _agentServiceSettings);
                // History is cleared before processing, so the settings are reapplied.
                vuemAgentServiceHistoryController.ClearTaskHistory(VuemAgentTaskType.ObrotroUpmScheduledTask);
                ProcessEntitySettings();

            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }

            // The out message is set on both the success and the failure path.
            message = "Obrotro UPM settings Reset Successfully";
            return true;
        }

        protected override int TimerPeriod()
        {
            // The setting is in minutes; for example, 5 gives 300000 ms.
            return _agentServiceSettings.ServiceAdvancedOptions.AgentSqlSettingsRefreshDelay * 60000;
        }

        /// <summary>
        /// Processes the entity settings.
        /// </summary>
        /// <returns></returns>
        private void ProcessEntitySettings()
        {
            bool result;

            lock (eventLock)
            {
                result = new VuemObrotroUpmConfigurationController(Logger, _agentServiceSettings).ProcessEntitySettings();
            }

            // A false result is logged rather than thrown, so the reset path still reports
            // success.
            if (!result)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Obrotro Upm Processing Failure.");
            }
        }
    }
}
