/*
 * Resets the Upm settings through the agent host service's ResetObrotroUpmsettings and wraps the
 * boolean outcome, the runner's trace and UTC start and end times in a TaskResult. The task passed
 * in only has to be of the right type; none of its fields are read. Failures are logged and
 * reported as false.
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
    public class ObrotroUpmSettingsResetTaskRunner
        : TaskRunner
    {
        private readonly IAgentHostService m_agentHostService;

        public ObrotroUpmSettingsResetTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService)
            : base(logger, agentServiceSettings)
        {
            m_agentHostService = agentHostService;
        }

        protected override TaskResult InternalRun(Task task)
        {
            // A null task or one of another type both become null here, so both end in the
            // ArgumentException.
            var obrotroAgentTask = task as ObrotroUpmSettingsResetTask;
            if (obrotroAgentTask == null)
            {
                throw new ArgumentException(@"obrotroAgentTask Is null or wrong type", nameof(task));
            }

            // Start and end surround just the reset call.
            var start = DateTime.UtcNow;
            var roleHasBeenDeleted = InternalObrotroUpmSettingsResetTask(obrotroAgentTask);
            var end = DateTime.UtcNow;

            return new TaskResult(roleHasBeenDeleted, GetTrace(), start, end);
        }

        private bool InternalObrotroUpmSettingsResetTask(ObrotroUpmSettingsResetTask obrotroAgentTask)
        {
            // Keeps string.Empty unless the service writes the out value, so the finally block has
            // a value to log after an early exception.
            var processTrace = string.Empty;
            try
            {
                LogEvent("Executing Obrotro Upm settings reset Task");
                // The service's trace comes back through the out parameter. The finally block adds
                // it to the events after the return value is fixed, ahead of GetTrace in
                // InternalRun.
                return m_agentHostService.ResetObrotroUpmsettings(out processTrace);
            
            }
            catch (Exception ex)
            {
                // Any exception ends as a logged failure line and a false result, never a thrown
                // exception.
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
