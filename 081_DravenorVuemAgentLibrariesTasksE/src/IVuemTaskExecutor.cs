using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Exposes the public methods/functions of the task executor.
    /// </summary>
    public interface IVuemTaskExecutor
    {
        /// <summary>
        /// Executes and processes all the jobs necessary depending on the action type assigned to the current entity.
        /// </summary>
        EntityTaskResult ProcessVuemTask();

        /// <summary>
        /// Reverts back all the changes exercted using the ProcessVuemTask Method.
        /// </summary>
        bool ProcessVuemRevertTask();




        /// <summary>
        /// Executes the task all the runtime task for the action
        /// </summary>
        /// <returns></returns>
        bool ExecuteVuemTask();

        /// <summary>
        /// Executors set this when their changes need the session refreshed; RefreshType says which
        /// kind of refresh.
        /// </summary>
        bool RefreshRequired { get; set; }
        RefreshType RefreshType { get; set; }
      
    }
}
