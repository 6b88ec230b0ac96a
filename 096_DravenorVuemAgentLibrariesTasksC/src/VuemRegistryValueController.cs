/*
 * Supplies the agent's registry-value tasks. It builds the list of registry values assigned to a
 * group and wraps each one in a VuemRegistryValueExecutor, which the base controller's
 * ProcessEntityTaskExecution or ProcessEntityRevertTaskExecution then runs. The list merges the
 * group's directly assigned values with run-once values reached through its action groups, and
 * skips any value and filter pair that is already present. The proxy client given to the
 * constructor is passed to every executor this controller creates.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    public class VuemRegistryValueController : VuemTasksController<VUEMUserAssignedRegValue>
    {
        private readonly AgentProxyClient agentProxy;

        public VuemRegistryValueController(ILogger logger, IAgentSettings agentSettings,
            ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet,
            AgentProxyClient agentProxy,
            AgentExecutionContext executionContext = AgentExecutionContext.User,
            AgentRefreshType refreshType = AgentRefreshType.None)
            : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
        {
            this.agentProxy = agentProxy;
            // Entity and TaskType are fixed here for every instance instead of being taken as
            // constructor arguments.
            Entity = VuemEntityType.RegistryValue;
            TaskType = VuemAgentTaskType.RegistryData;
        }

        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedRegValue action,
            KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // A new executor is built on each call, carrying the previouslyProcessed flag and the
            // working-set entry it acts on.
            IVuemTaskExecutor entityTaskExecutor = new VuemRegistryValueExecutor(Logger, AgentSettings,
                action, agentProxy, previouslyProcessed)
            {
                AssociatedItem = item
            };

            return ProcessEntityTaskExecution(entityTaskExecutor);
        }

        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedRegValue action,
            KeyValuePair<VUEMItem, string> item)
        {
            // Reverts always build the executor with previouslyProcessed set to false, whatever
            // flag the original run passed.
            IVuemTaskExecutor entityTaskExecutor = new VuemRegistryValueExecutor(Logger, AgentSettings, action, agentProxy, false)
            {
                AssociatedItem = item
            };

            return ProcessEntityRevertTaskExecution(entityTaskExecutor);
        }

        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item,
            out IList<VUEMUserAssignedRegValue> assignedActions)
        {
            // The out parameter gets a value before anything can throw. A later failure leaves
            // whatever was built so far in the list, and the method returns false.
            assignedActions = new List<VUEMUserAssignedRegValue>();
            try
            {
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedRegValuesList(item.Name).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Site={0},Group={1},Found {2} Assigned Actions", item.IdSite, item.Name,
                        assignedActions.Count));

                List<VUEMAssignedActionGroupProperty> remainActionGropus;


                // Keeps only action-group properties whose lower-cased name equals the run-once
                // constant.
                var assignedPropertiesActionGroup = AgentSettings.DataRepository
                    .GetVuemUserAssignedActionGroupsPropertiesList(item.Name)
                    .Where(p => p.PropertyName.ToLower() == VUEMConstant.VUEM_PROPERTYVAL_RUNONCE).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Site={0},Group={1},Found {2} runonce actions",
                        item.IdSite, item.Name, assignedPropertiesActionGroup.Count));

                remainActionGropus = new List<VUEMAssignedActionGroupProperty>();
                // Removes duplicate action ids and keeps the first property seen for each id. For
                // example, properties for actions 7, 7 and 9 leave two entries.
                foreach (var assignedAction in assignedPropertiesActionGroup)
                {
                    if (!remainActionGropus.Any(aa => aa.IdAction == assignedAction.IdAction))
                        remainActionGropus.Add(assignedAction);
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Site={0},Group={1},Found {2} remain action groupd",
                        item.IdSite, item.Name, remainActionGropus.Count));


                // Only registry values whose RunOnce flag converts to true are candidates for the
                // run-once merge.
                IList<VUEMRegValue> regValuesList = AgentSettings.DataRepository.GetVuemRegValuesList()
                    .Where(p => MiscUtils.IntToBool(p.RunOnce) == true).ToList();

                IList<VUEMAssignedActionGroup> actionsGroups =
                    AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

                foreach (var actionsGroup in remainActionGropus)
                {
                    // Matches the property's action id against the registry value id. A default
                    // result means there is no run-once value for that property, and it adds
                    // nothing.
                    var action = regValuesList.FirstOrDefault(aa => aa.IdRegValue == actionsGroup.IdAction);
                    if (!action.Equals(default(VUEMRegValue)))
                    {
                        // State is set to 1 on each added value. The filter rule and revision come
                        // from the first action group whose id matches the property's group id.
                        var newAction = new VUEMUserAssignedRegValue
                        {
                            IdSite = action.IdSite,
                            IdRegValue = action.IdRegValue,
                            ActionType = action.ActionType,
                            Description = action.Description,
                            Name = action.Name,
                            State = 1,
                            RunOnce = action.RunOnce,
                            TargetPath = action.TargetPath,
                            TargetRoot = action.TargetRoot,
                            TargetName = action.TargetName,
                            TargetType = action.TargetType,
                            TargetValue = action.TargetValue,
                            Reserved01 = action.Reserved01,
                            IdFilterRule = actionsGroups.FirstOrDefault(aa => aa.IdActionGroup == actionsGroup.IdActionGroup).IdFilterRule,
                            RevisionId = actionsGroups.FirstOrDefault(aa => aa.IdActionGroup == actionsGroup.IdActionGroup).RevisionId
                        };
                        // A value already assigned under the same filter rule is not added again.
                        // For example, with value 5 and filter 2 already assigned, a run-once
                        // value 5 with filter 2 is dropped, but value 5 with filter 3 is added.
                        if (!assignedActions.Any(aa =>
                            aa.IdRegValue == newAction.IdRegValue && aa.IdFilterRule == newAction.IdFilterRule))
                        {
                            assignedActions.Add(newAction);
                        }
                    }
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Site={0},Group={1},Found {2} parsed actions",
                        item.IdSite, item.Name, assignedActions.Count));
            }
            catch (Exception)
            {
                // Any exception from the repository calls or the merge becomes a false result. The
                // exception itself is not logged here.
                return false;
            }

            return true;
        }
    }
}
