/*
 * Resets the machine's Usv settings through the agent host service's ResetMachineUsvSettings. It
 * logs a start line, any exception and the service's returned trace, then packs the boolean
 * outcome with the runner's trace and UTC start and end times into a TaskResult. The task object
 * serves only for the type check; none of its data reaches the service.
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
    public class MicrosoftUsvSettingsResetTaskRunner
        : TaskRunner
    {
        private readonly IAgentHostService m_agentHostService;

        public MicrosoftUsvSettingsResetTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService)
            : base(logger, agentServiceSettings)
        {
            m_agentHostService = agentHostService;
        }

        protected override TaskResult InternalRun(Task task)
        {
            // Null and mistyped tasks both fail this cast and throw below, so no reset starts for
            // them.
            var microsoftAgentTask = task as MicrosoftUsvSettingsResetTask;
            if (microsoftAgentTask == null)
            {
                throw new ArgumentException(@"microsofttAgentTask Is null or wrong type", nameof(task));
            }

            var start = DateTime.UtcNow;
            var roleHasBeenDeleted = InternalMicrosoftUsvSettingsResetTask(microsoftAgentTask);
            var end = DateTime.UtcNow;

            return new TaskResult(roleHasBeenDeleted, GetTrace(), start, end);
        }

        private bool InternalMicrosoftUsvSettingsResetTask(MicrosoftUsvSettingsResetTask microsoftAgentTask)
        {
            // Keeps string.Empty unless the service sets the out value, so an early exception
            // still leaves a loggable string.
            var processTrace = string.Empty;
            try
            {
                LogEvent("Executing Microsoft Usv Settings Reset task");
                // The out parameter brings back the service's own trace. The finally block writes
                // it after this return value is computed, so it reaches the events before
                // InternalRun calls GetTrace.
                return m_agentHostService.ResetMachineUsvSettings(out processTrace);
            
            }
            catch (Exception ex)
            {
                // The exception is logged in full and turned into a false result, so callers see a
                // failed TaskResult rather than an exception.
                LogEvent($"Failure: {ex}");
                return false;
            }
            finally
            {
                // write whatever logged into the events.
                LogEvent(processTrace);
            }
        }
    }
}
