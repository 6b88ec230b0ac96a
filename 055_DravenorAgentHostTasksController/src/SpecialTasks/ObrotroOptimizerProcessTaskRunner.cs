/*
 * Starts the optimizer process through the agent host service's ProcessObrotroOptimizer and
 * reports its boolean outcome in a TaskResult with the runner's trace and UTC start and end times.
 * Exceptions from the service are logged and become a false result. The trace the service returns
 * is logged whether the call succeeded or not.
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
    public class ObrotroOptimizerProcessTaskRunner
        : TaskRunner
    {
        private readonly IAgentHostService m_agentHostService;

        public ObrotroOptimizerProcessTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService)
            : base(logger, agentServiceSettings)
        {
            m_agentHostService = agentHostService;
        }

        protected override TaskResult InternalRun(Task task)
        {
            // The as cast yields null for both a missing task and a task of another type, and both
            // throw below.
            var obrotroAgentTask = task as ObrotroOptimizerProcessTask;
            if (obrotroAgentTask == null)
            {
                throw new ArgumentException(@"obrotroAgentTask Is null or wrong type", nameof(task));
            }

            // The timestamps are taken just around the service call, so the recorded times exclude
            // the type check.
            var start = DateTime.UtcNow;
            var roleHasBeenDeleted = InternalObrotroOptimizerProcessTask(obrotroAgentTask);
            var end = DateTime.UtcNow;

            return new TaskResult(roleHasBeenDeleted, GetTrace(), start, end);
        }

        private bool InternalObrotroOptimizerProcessTask(ObrotroOptimizerProcessTask obrotroAgentTask)
        {
            // Initialised so the finally block logs an empty string rather than nothing when the
            // service throws before writing the out value.
            var processTrace = string.Empty;
            try
            {
                LogEvent("Executing Obrotro Optimizer Process Task");
                // No task data is passed; the task only selected this runner. The returned boolean
                // is the task's success flag.
                return m_agentHostService.ProcessObrotroOptimizer(out processTrace);
            
            }
            catch (Exception ex)
            {
                // Swallowing here keeps a service failure from escaping InternalRun; the trace
                // line records the full exception text instead.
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
