using System;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Tasks;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using Task = Dravenor.Common.Data.Tasks.Task;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    /// <summary>
    /// Cached actions are kept and reset by the session agent itself (its reset actions screen);
    /// the host has no command that makes the session agents reset them, so the task is reported
    /// as not done.
    /// </summary>
    public class CachedActionsResetTaskRunner
        : TaskRunner
    {
        public CachedActionsResetTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings)
            : base(logger, agentServiceSettings)
        {
        }

        protected override TaskResult InternalRun(Task task)
        {
            var cachedActionsResetTask = task as CachedActionsResetTask;
            if (cachedActionsResetTask == null)
            {
                throw new ArgumentException(@"cachedActionsResetTask Is null or wrong type", nameof(task));
            }

            var start = DateTime.UtcNow;
            LogWarning("Cached actions reset is not available from the agent host.");
            var end = DateTime.UtcNow;

            return new TaskResult(false, GetTrace(), start, end);
        }
    }
}
