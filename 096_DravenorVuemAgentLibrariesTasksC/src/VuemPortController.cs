/*
 * Builds the port-mapping task list for one user item and hands each port action to a
 * VuemPortExecutor through the base controller's execution and revert helpers. The list starts
 * with the ports assigned directly to the item. It then adds ports reached through action groups:
 * group properties of the port action type are deduplicated, matched to the site's port
 * definitions, and turned into new assigned-port entries that borrow the filter rule and revision
 * of their group. A port ID already in the list is not added again, so a direct assignment takes
 * precedence over a group one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Agent.Libraries;
using Dravenor.Common.Data;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{

    public class VuemPortController : VuemTasksController<VUEMUserAssignedPort>
    {

        #region CTR

        /// <summary>
        /// Sets the entity kind and task type that the base controller works with; the other
        /// arguments pass straight through to the base constructor.
        /// </summary>
        public VuemPortController(  ILogger logger, 
                                    IAgentSettings agentSettings,
                                    ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet,
                                    AgentExecutionContext executionContext = AgentExecutionContext.AgentService,
                                    AgentRefreshType refreshType = AgentRefreshType.AgentStartup) : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
        {
            Entity = VuemEntityType.Ports;
            TaskType = VuemAgentTaskType.PortMapping;
        }

        #endregion

        #region Functions

        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedPort action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // Each call makes a fresh executor tied to the working-set entry and passes on the
            // previouslyProcessed flag; the base helper runs it and returns its result.
            IVuemTaskExecutor executor = new VuemPortExecutor(Logger, AgentSettings, action, previouslyProcessed) { AssociatedItem = item };

            return ProcessEntityTaskExecution(executor);
        }

        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedPort action, KeyValuePair<VUEMItem, string> item)
        {
            // Revert always builds its executor with the previously-processed flag set to false,
            // whatever the earlier run did.
            IVuemTaskExecutor executor = new VuemPortExecutor(Logger, AgentSettings, action, false) { AssociatedItem = item };

            return ProcessEntityRevertTaskExecution(executor);
        }

        /// <summary>
        /// Returns true with the merged list, or false if any repository call or lookup throws.
        /// </summary>
        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedPort> assignedActions)
        {
            assignedActions = new List<VUEMUserAssignedPort>();

            try
            {
                // Retrieve assigned ports
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedPortsList(item.Name).ToList();

                // Logging
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.UserPortTaskPart1), item.IdSite, item.Name, assignedActions.Count));

                // Retrieve action group properties
                var assignedActionGroups = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(_ => _.ActionType == (int)VuemValues.ActionType.Ports).ToList();

                // Logging
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.UserPortTaskPart2), item.IdSite, item.Name, assignedActionGroups.Count));

                // Remove duplicate action group IDs
                List<VUEMAssignedActionGroupProperty> resultAssignedActionGroups = new List<VUEMAssignedActionGroupProperty>();

                foreach (var actionGroup in assignedActionGroups)
                {
                    // Only the first copy of each action group ID and port ID pair is kept, so a
                    // group that lists several ports adds each of them.
                    if (!resultAssignedActionGroups.Any(_ => _.IdActionGroup == actionGroup.IdActionGroup && _.IdAction == actionGroup.IdAction))
                    {
                        resultAssignedActionGroups.Add(actionGroup);
                    }
                }

                // Logging
                if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.UserPortTaskPart6), item.IdSite, item.Name, resultAssignedActionGroups.Count));

                // Only port definitions of the item's own site can be matched, so a group property
                // naming a port of another site adds nothing.
                var ports = AgentSettings.DataRepository.GetVuemPortsList().Where(_ => _.IdSite.Equals(item.IdSite)).ToList();

                var assignedActionGroupsList = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

                // Add remaining ports from action groups to the list of assigned ports
                foreach (var actionGroup in resultAssignedActionGroups)
                {
                    // The property's action ID is the port ID.
                    var port = ports.FirstOrDefault(_ => _.IdPort == actionGroup.IdAction);

                    // FirstOrDefault yields the default value when no port of this site has the
                    // ID, and such a property is skipped.
                    if (!port.Equals(default(VUEMPort)))
                    {
                        // The new entry copies the port definition and is marked State 1. It takes
                        // IdFilterRule and RevisionId from the first assigned action group entry
                        // that has the same group ID.
                        var newAction = new VUEMUserAssignedPort
                        {
                            IdSite = port.IdSite,
                            IdPort = port.IdPort,
                            ActionType = port.ActionType,
                            Description = port.Description,
                            Name = port.Name,
                            State = 1,
                            TargetPath = port.TargetPath,
                            PortName = port.PortName,
                            Reserved01 = port.Reserved01,
                            IdFilterRule = assignedActionGroupsList.FirstOrDefault(_ => _.IdActionGroup.Equals(actionGroup.IdActionGroup)).IdFilterRule,
                            RevisionId = assignedActionGroupsList.FirstOrDefault(_ => _.IdActionGroup.Equals(actionGroup.IdActionGroup)).RevisionId
                        };

                        // Example: port 7 assigned directly and again through group 3 stays once,
                        // as the direct entry with its own filter rule. If two groups both list
                        // port 7, the group that comes first in the deduplicated order supplies
                        // it.
                        if (!assignedActions.Any(_ => _.IdPort.Equals(newAction.IdPort)))
                        {
                            assignedActions.Add(newAction);
                        }
                    }
                }

                // Logging
                if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.UserPortTaskPart7), item.IdSite, item.Name, assignedActions.Count));
            }
            catch (Exception)
            {
                // The out list keeps whatever was assigned before the throw, for example the
                // direct ports when a later query failed. A false result can therefore come with a
                // non-empty list.
                return false;
            }

            return true;
        }
        #endregion
    }
}
