/*
 * Runs external tasks in response to a trigger, reusing the base controller's flow in the
 * AdhocRefresh context with the default refresh type. Instead of loading each item's assignments,
 * it takes the item's tasks from a supplied list of task/item pairs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    public class EventTriggeredExternalTaskController : VuemExternalTaskController
    {
        private readonly List<Tuple<VUEMUserAssignedExtTask, VUEMItem>> _mTriggeredActions;

        public EventTriggeredExternalTaskController(ILogger logger, IAgentSettings agentSettings, ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, IEnumerable<Tuple<VUEMUserAssignedExtTask, VUEMItem>> triggeredActions)
            : base(logger, agentSettings, vuemUsrWorkingSet, AgentExecutionContext.AdhocRefresh, default(AgentRefreshType))
        {
            // Copied once, so later changes to the source sequence have no effect.
            _mTriggeredActions = triggeredActions.ToList();
        }

        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedExtTask> assignedActions)
        {
            // Pairs are matched with VUEMItem.Equals; an item with no pairs gets an empty list,
            // and the result is still reported as success.
            assignedActions = _mTriggeredActions.Where( p => p.Item2.Equals(item) ).Select( p => p.Item1).ToList();
            return true;
        }
    }
}
