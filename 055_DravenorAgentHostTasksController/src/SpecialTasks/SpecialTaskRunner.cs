/*
 * Runs a special task by asking the factory for a runner matching its SpecialTaskType and
 * delegating to it. Any exception becomes a failed TaskResult instead of propagating, including a
 * wrong task type, an unsupported type from the factory or an error in the runner.
 */
using System;
using Dravenor.Common.Data.Tasks;
using Dravenor.Common.Data.Tasks.Special;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    public class SpecialTaskRunner
        : ITaskRunner
    {
        private readonly SpecialTaskRunnerFactory m_specialTaskFactory;

        public SpecialTaskRunner(SpecialTaskRunnerFactory specialTaskFactory)
        {
            m_specialTaskFactory = specialTaskFactory;
        }

        public TaskResult Run(Task task)
        {
            try
            {
                var specialTask = task as SpecialTask;
                if (specialTask == null)
                {
                    throw new ArgumentException(@"specialTask Is null or wrong type", nameof(task));
                }

                var specialTaskRunner = m_specialTaskFactory.Create(specialTask.SpecialTaskType);
                return specialTaskRunner.Run(specialTask);
            }
            catch (Exception ex)
            {
                // Start and end are both the current time because no work ran. The trace carries
                // the full exception text, matching the failure lines the other runners log.
                return new TaskResult(false, $"Failure: {ex}", DateTime.UtcNow, DateTime.UtcNow);
            }
        }
    }
}
