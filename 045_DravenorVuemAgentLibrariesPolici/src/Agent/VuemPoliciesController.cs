using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.Agent
{
    /// <summary>
    /// Session-side base of the policy controllers. A pass reads the settings applied by the last
    /// pass from the user's task history, lets the controller apply what changed, and records the
    /// settings applied now when the pass changed anything.
    /// </summary>
    public abstract class VuemPoliciesController<T> : IVuemPoliciesController
    {
        protected VuemPoliciesController(ILogger logger, IAgentSettings agentSettings)
        {
            Logger = logger;
            AgentSettings = agentSettings;
            HistoryController = new VuemAgentHistoryController(logger, agentSettings);
            PolicyExecutor = new PolicyExecutor(logger);
        }

        protected ILogger Logger { get; }

        protected IAgentSettings AgentSettings { get; }

        protected VuemAgentHistoryController HistoryController { get; }

        /// <summary>
        /// Hands the settings that need the host's rights to the agent host service.
        /// </summary>
        protected PolicyExecutor PolicyExecutor { get; }

        protected VuemEntityType Entity { get; set; }

        /// <summary>
        /// The task type the execution history is kept under.
        /// </summary>
        protected VuemAgentTaskType TaskType { get; set; }

        protected List<T> CurrentSettings { get; set; } = new List<T>();

        protected List<T> AppliedSettings { get; set; } = new List<T>();

        protected List<T> PreviousSettings { get; set; } = new List<T>();

        protected bool SettingUpdated { get; set; }

        /// <summary>
        /// The repository holds only the settings assigned to this agent, so every one of them is
        /// current, and the applied list starts as a copy of them.
        /// </summary>
        protected virtual bool CurrentSettingsFilter(T setting) => true;

        protected virtual bool AppliedSettingsFilter(T setting) => true;

        /// <summary>
        /// True when the pass may rely on the execution history (offline, or the cache is used even
        /// online); false makes the pass apply every setting again.
        /// </summary>
        protected virtual bool ProcessOnlineCheck() => true;

        protected abstract bool ExecuteEntityPolicySettings();

        public bool ProcessEntitySettings()
        {
            try
            {
                List<T> history = null;
                if (ProcessOnlineCheck())
                    HistoryController.GetTaskHistory(TaskType, out history);
                PreviousSettings = history ?? new List<T>();

                var result = ExecuteEntityPolicySettings();

                if (SettingUpdated)
                    HistoryController.SetTaskHistory(TaskType, PolicyHistory.Merge(PreviousSettings, CurrentSettings, AppliedSettings));

                return result;
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                return false;
            }
        }
    }
}
