/*
 * Runs a UPM configuration status reset task. InternalRun checks the task type, times one call to
 * ResetUPMConfigurationStatus, and wraps its bool, the trace and the UTC start and end in a
 * TaskResult. The reset takes no parameters from the task, and the host service's out message is
 * logged on every exit path.
 */
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using System;
using Dravenor.Agents.Configuration;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    /// <summary>
    /// Resets the UPM configuration status through the host service.
    /// </summary>
    public class UpmConfigurationStatusTaskRunner : TaskRunner
    {
        private readonly IAgentHostService _agentHostService;
        public UpmConfigurationStatusTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService) : base(logger, agentServiceSettings)
        {
            _agentHostService = agentHostService;
        }

        protected override Dravenor.Common.Data.Tasks.TaskResult InternalRun(Dravenor.Common.Data.Tasks.Task task)
        {
            // Any other task type throws instead of producing a failed result.
            if (!(task is RefreshUPMConfigurationStatusTask refreshUpmConfigurationStatusTask))
            {
                throw new ArgumentException("Expecting a RefreshUPMConfigurationStatusTask", nameof(task));
            }

            var startTime = DateTime.UtcNow;
            var result = ResetUPMConfigurationStatus(refreshUpmConfigurationStatusTask);
            var endTime = DateTime.UtcNow;
            return new Dravenor.Common.Data.Tasks.TaskResult(result, GetTrace(), startTime, endTime);
        }

        private bool ResetUPMConfigurationStatus(RefreshUPMConfigurationStatusTask refreshUpmConfigurationStatusTask)
        {
            var msg = string.Empty;
            try
            {
                LogEvent("ResetUPMConfigurationStatus invoked");
                // The service's bool is the task result, and the finally block logs msg after this
                // value is taken.
                return _agentHostService.ResetUPMConfigurationStatus(out msg);
            }
            catch (Exception e)
            {
                // An exception is logged and yields the false below, with msg logged as it then
                // stood.
                LogEvent($"UpmConfigurationStatusTaskRunner exception: {e}");
            }
            finally
            {
                LogEvent(msg);
            }
            return false;
        }
    }
}
