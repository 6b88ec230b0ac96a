using System.Collections.Generic;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent
{
    /// <summary>
    /// Session side of the system utilities settings: each setting that changed since the last
    /// pass is handed to the agent host service, which applies it for the user.
    /// </summary>
    public class VuemSystemUtilitiesController : VuemPoliciesController<VUEMSystemUtilitiesSetting>
    {
        /// <param name="userGroups">The user's merged groups. The host resolves the groups of the
        /// session user itself, since the proxy call carries only the setting name.</param>
        public VuemSystemUtilitiesController(ILogger logger, IAgentSettings agentSettings, List<string> userGroups) : base(logger, agentSettings)
        {
            Entity = VuemEntityType.SystemUtilitiesSettings;
            TaskType = VuemAgentTaskType.SystemUtilitiesSettings;
        }

        protected override bool ExecuteEntityPolicySettings()
        {
            CurrentSettings = AgentSettings.DataRepository.SystemUtilitiesSettings.Where(CurrentSettingsFilter).ToList();
            AppliedSettings = AgentSettings.DataRepository.SystemUtilitiesSettings.Where(AppliedSettingsFilter).ToList();

            var isSuccess = true;
            foreach (var setting in CurrentSettings.Where(s => !PreviousSettings.Contains(s)))
            {
                SettingUpdated = true;
                if (PolicyExecutor.ProcessSystemUtilitiesSetting(setting.Name)) continue;

                // A setting the host did not apply stays out of the history and is tried again.
                Logger.AddWarning(MiscUtils.GetCodePath(), "System utilities setting not applied: " + setting.Name);
                AppliedSettings.Remove(setting);
                isSuccess = false;
            }

            return isSuccess;
        }
    }
}
