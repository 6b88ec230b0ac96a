/*
 * Defines the contract for running one task and returning its result.
 */
using Dravenor.Common.Data.Tasks;

namespace Dravenor.Agent.Host.Tasks.Controllers
{
    public interface ITaskRunner
    {
        TaskResult Run(Dravenor.Common.Data.Tasks.Task task);
    }

}
