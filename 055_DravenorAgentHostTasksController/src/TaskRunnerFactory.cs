/*
 * Maps a task type to a new runner for it, passing the special-task runner factory to the runner
 * it builds.
 */
using Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks;
using System;
using Dravenor.Common.Data.Tasks;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;

namespace Dravenor.Agent.Host.Tasks.Controllers
{

    public class TaskRunnerFactory
    {
        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly SpecialTaskRunnerFactory _specialTaskRunnerFactory;

        public TaskRunnerFactory(ILogger logger, IAgentServiceSettings agentServiceSettings, SpecialTaskRunnerFactory specialTaskRunnerFactory)
        {
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;
            _specialTaskRunnerFactory = specialTaskRunnerFactory;
        }

        /// <summary>
        /// Only TaskType.Special is handled, and every other value throws NotSupportedException.
        /// The method is virtual, so a derived factory can override this mapping.
        /// </summary>
        public virtual ITaskRunner Create(TaskType taskType)
        {
            switch (taskType)
            {

                case TaskType.Special:
                    // Each call returns a new runner instance.
                    return new SpecialTaskRunner(_specialTaskRunnerFactory);

                default:
                    throw new NotSupportedException($"TaskType: {taskType} is not supported");
            }
        }

    }
}
