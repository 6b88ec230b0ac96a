/*
 * Runs an ExecutableTaskTask by passing the task to the agent host service's
 * ProcessExecutableTask. It wraps the boolean outcome, the runner's trace and UTC start and end
 * times in a TaskResult. Service exceptions are logged and reported as false. Only a task of the
 * wrong type leaves as an exception.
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
    public class ExecutableTaskTaskRunner
        : TaskRunner
    {
        private readonly IAgentHostService m_agentHostService;

        public ExecutableTaskTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService)
            : base(logger, agentServiceSettings)
        {
            m_agentHostService = agentHostService;
        }

        protected override TaskResult InternalRun(Task task)
        {
            // A null task and a task of any other type both give null from the as cast, so both
            // reach the ArgumentException below.
            var ExecutableTask = task as ExecutableTaskTask;
            if (ExecutableTask == null)
            {
                throw new ArgumentException(@"ExecutableTask Is null or wrong type", nameof(task));
            }

            // Start and end bracket only the service call, so the result's times cover just that
            // work.
            var start = DateTime.UtcNow;
            var roleHasBeenDeleted = InternalExecutableTaskTask(ExecutableTask);
            var end = DateTime.UtcNow;

            return new TaskResult(roleHasBeenDeleted, GetTrace(), start, end);
        }

        private bool InternalExecutableTaskTask(ExecutableTaskTask obrotroAgentTask)
        {
            // Starts empty so the finally block has something to log even when the service throws
            // before setting the out value.
            var processTrace = string.Empty;
            try
            {
                LogEvent("Executing Executable Task");
                // This service call receives the task object itself, after the out trace
                // parameter. The finally block logs the returned trace after this value is
                // computed, before InternalRun reads GetTrace.
                return m_agentHostService.ProcessExecutableTask(out processTrace,obrotroAgentTask);
            
            }
            catch (Exception ex)
            {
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
