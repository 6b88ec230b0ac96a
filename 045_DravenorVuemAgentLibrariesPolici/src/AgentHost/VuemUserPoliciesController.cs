using System.Collections.Generic;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    /// <summary>
    /// Base of the controllers that the host applies to one user's hive (HKEY_USERS\sid); their
    /// history is kept in that hive.
    /// </summary>
    public abstract class VuemUserPoliciesController<T> : VuemServicePoliciesController<T>, IVuemUserPoliciesController
    {
        protected VuemUserPoliciesController(string sidString, string itemName, ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger, agentServiceSettings)
        {
            SidString = sidString;
            ItemName = itemName;
        }

        protected string SidString { get; }

        /// <summary>
        /// The user name; it labels the history entries.
        /// </summary>
        protected string ItemName { get; }

        protected override List<T> ReadExecutionHistory()
        {
            HistoryController.GetTaskHistory(TaskType, ItemName, SidString, out List<T> settings);
            return settings;
        }

        protected override void WriteExecutionHistory(List<T> settings)
        {
            if (HistoryController.CreateUserTasksCacheRoot(SidString))
                HistoryController.SetTaskHistory(TaskType, ItemName, SidString, settings);
        }
    }
}
