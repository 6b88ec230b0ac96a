/*
 * Reloads the agent host configuration through the agent host service's
 * RefreshAgentHostConfiguration and reports the boolean outcome with the runner's trace and UTC
 * start and end times as a TaskResult. The trace the service returns is logged after the call,
 * whether it succeeded or threw. A service exception becomes a logged failure and a false result.
 */
using System;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Tasks;
using Dravenor.Common.Data.Tasks.Special;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    public class RefreshSettingsTaskRunner
        : TaskRunner
    {
        private readonly IAgentHostService m_agentHostService;

        public RefreshSettingsTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService)
            :base(logger, agentServiceSettings)
        {
            m_agentHostService = agentHostService;
        }

        protected override TaskResult InternalRun(Task task)
        {
            // A null task and a task of the wrong type both give null and are rejected with
            // ArgumentException.
            var refreshSettingsTask = task as RefreshSettingsTask;
            if (refreshSettingsTask == null)
            {
                throw new ArgumentException(@"refreshSettingsTask Is null or wrong type", nameof(task));
            }

            // Start and end measure only the configuration refresh.
            var start = DateTime.UtcNow;
            var roleHasBeenDeleted = InternalRefreshSettingsTask(refreshSettingsTask);
            var end = DateTime.UtcNow;

            return new TaskResult(roleHasBeenDeleted, GetTrace(), start, end);
        }

        private bool InternalRefreshSettingsTask(RefreshSettingsTask refreshSettingsTask)
        {
            // Initialised so the finally block can log it even when the service throws before
            // assigning the out value.
            var refreshTrace = string.Empty;
            try
            {
                LogEvent("Executing RefreshSettingsTask Task");
                // The refresh takes no data from the task. Its out trace is logged by the finally
                // block once this return value is computed, before GetTrace builds the result.
                return m_agentHostService.RefreshAgentHostConfiguration(out refreshTrace);
            
            }
            catch ( Exception ex )
            {
                // Any exception is logged and answered with false instead of being rethrown to the
                // caller.
                LogEvent($"Failure: {ex}");
                return false;
            }
            finally
            {
                // write whatever logged into the events.
                LogEvent(refreshTrace);
            }
        }
    }

}
