using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent
{
    /// <summary>
    /// Session side of the environmental settings: each setting that changed since the last pass
    /// is handed to the agent host service, which writes it into the user's hive.
    /// </summary>
    public class VuemEnvironmentalSettingsController : VuemPoliciesController<VUEMEnvironmentalSetting>
    {
        public VuemEnvironmentalSettingsController(ILogger logger, IAgentSettings agentSettings) : base(logger, agentSettings)
        {
            Entity = VuemEntityType.EnvironmentalSettings;
            TaskType = VuemAgentTaskType.EnvironmentalSettings;
        }

        protected override bool ExecuteEntityPolicySettings()
        {
            CurrentSettings = AgentSettings.DataRepository.EnvironmentalSettings.Where(CurrentSettingsFilter).ToList();
            AppliedSettings = AgentSettings.DataRepository.EnvironmentalSettings.Where(AppliedSettingsFilter).ToList();

            var isSuccess = true;
            foreach (var setting in CurrentSettings.Where(s => !PreviousSettings.Contains(s)))
            {
                SettingUpdated = true;
                if (PolicyExecutor.ProcessEnvironmentalSetting(setting.Name)) continue;

                // A setting the host did not apply stays out of the history and is tried again.
                Logger.AddWarning(MiscUtils.GetCodePath(), "Environmental setting not applied: " + setting.Name);
                AppliedSettings.Remove(setting);
                isSuccess = false;
            }

            return isSuccess;
        }
    }
}
