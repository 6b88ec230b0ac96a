using System.Collections.Generic;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    /// <summary>
    /// Base of the controllers that apply machine-wide settings; their history is kept under the
    /// machine's tasks cache.
    /// </summary>
    public abstract class VuemMachinePoliciesController<T> : VuemServicePoliciesController<T>, IVuemMachinePoliciesController
    {
        protected VuemMachinePoliciesController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger, agentServiceSettings)
        {
        }

        protected override List<T> ReadExecutionHistory()
        {
            HistoryController.GetTaskHistory(TaskType, out List<T> settings);
            return settings;
        }

        protected override void WriteExecutionHistory(List<T> settings)
        {
            HistoryController.SetTaskHistory(TaskType, settings);
        }
    }
}
