using Dravenor.Common.Data.Tasks.Special;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    /// <summary>
    /// The executable task queue the host service hands on-demand tasks to.
    /// </summary>
    public interface IExecutableTaskHost
    {
        bool ProcessingExecutableTask(out string message, ExecutableTaskTask executableTask);
    }
}
