using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Exposes the Entity Specific methods/functions of an application Executor.
    /// </summary>
    public interface IVuemApplicationExecutor : IVuemTaskExecutor
    {
        /// <summary>
        /// Processes the application autolaunch 
        /// </summary>
        /// <returns></returns>
        bool ProcessApplicationAutolaunch();

        /// <summary>
        /// Hides the shortcuts for the current application
        /// </summary>
        void RemoveApplicationShortcutsIfNeeded();

        /// <summary>
        /// Check if we have a  shortcut that has an executable to verify the application installation
        /// </summary>
        /// <returns></returns>
        bool DoAppShortcutTargetExists();
    }
}
