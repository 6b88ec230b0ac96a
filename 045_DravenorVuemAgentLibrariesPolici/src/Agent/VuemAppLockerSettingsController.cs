using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent
{
    /// <summary>
    /// Session side of the AppLocker settings: the agent host service is asked to apply the user's
    /// rules, replacing the local policy unless merge mode is on.
    /// </summary>
    public class VuemAppLockerSettingsController : VuemPoliciesController<WemAppLockerSetting>
    {
        public VuemAppLockerSettingsController(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            Entity = VuemEntityType.AppLockerConfigurationSettings;
            TaskType = VuemAgentTaskType.AppLockerConfigurationSettings;
        }

        protected override bool ExecuteEntityPolicySettings()
        {
            // The host keeps the history of the rules it applied for the user, so every pass
            // hands the rules over and the host applies what changed.
            AgentSettings.DataRepository.ProcessAppLockerRules(!AgentSettings.AppLockerSettings.EnableAppLockerMergeMode);
            return true;
        }
    }
}
