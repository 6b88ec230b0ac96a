/*
 * Holds one settable flag, ExecutableTaskFeatureToggleEnabled, which starts as false.
 */
namespace Dravenor.Agents.Configuration.Settings
{
    public class ExecutableTaskGlobalConfiguration
    {
        public ExecutableTaskGlobalConfiguration()
        {
            ExecutableTaskFeatureToggleEnabled = false;
        }

        public bool ExecutableTaskFeatureToggleEnabled { get; set; }
    }
}
