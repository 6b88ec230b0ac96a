using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    /// VUEMFileAssociation entity controller
    /// </summary>
    public class VuemFileAssociationController : VuemTasksController<VUEMUserAssignedFileAssoc>
    {
        /// <summary>
        /// Constuctor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="agentSettings"></param>
        /// <param name="vuemUsrWorkingSet"></param>
        /// <param name="executionContext"></param>
        /// <param name="refreshType"></param>
        public VuemFileAssociationController(ILogger logger, IAgentSettings agentSettings, ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, AgentExecutionContext executionContext = AgentExecutionContext.ContextUser, AgentRefreshType refreshType = AgentRefreshType.Logon) : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
        {
            Entity = VuemEntityType.FileAssociation;
            TaskType = VuemAgentTaskType.FileAssociation;
        }

        /// <summary>
        /// Executes current entity task.
        /// It can be overrided in inherited controller if there is some specific operation with preparation for task execution required
        /// </summary>
        /// <param name="action">VUEMAssignedActionBase-class assigned action structure of entity type<T></param>
        /// <param name="item">VUEMItem item properties</param>
        /// <param name="previouslyProcessed">Indicates if current task were already processed by other WEM agent in same refresh and there is no need to process it by current agent</param>
        /// <returns>EntityTaskResult-class task execution result structure</returns>
        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedFileAssoc action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // The previouslyProcessed flag is passed through to the executor, which decides what
            // to skip; this controller does not act on it.
            IVuemTaskExecutor executor = new VuemFileAssociationExecutor(Logger, AgentSettings, action, previouslyProcessed) { AssociatedItem = item };
            return ProcessEntityTaskExecution(executor);
        }

        /// <summary>
        /// Executes current entity task in revert direction (for persistent tasks during refreshs)
        /// It can be overrided in inherited controller if there is some specific operation with preparation for task execution required
        /// </summary>
        /// <param name="action">VUEMAssignedActionBase-class assigned action structure of entity type<T></param>
        /// <param name="item">VUEMItem item properties</param>
        /// <returns></returns>
        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedFileAssoc action, KeyValuePair<VUEMItem, string> item)
        {
            // No previouslyProcessed flag is passed on revert, so the executor is built with its
            // default for that argument.
            IVuemTaskExecutor executor = new VuemFileAssociationExecutor(Logger, AgentSettings, action) { AssociatedItem = item };
            return ProcessEntityRevertTaskExecution(executor);
        }

        /// <summary>
        /// Retrieves list of assigned tasks for specific item to be exectued in controller
        /// If there is no tasks of current entity assigned for Item - returns 0-count list
        /// </summary>
        /// <param name="item">VUEMITem item</param>
        /// <param name="assignedActions">List of tasks of specific entity related to item</param>
        /// <returns>True if list retreiving succeeded, false - otherwise</returns>
        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedFileAssoc> assignedActions)
        {
            // The out parameter is assigned before the try block, so a caller still gets a
            // non-null list if the repository read fails and false is returned.
            assignedActions = new List<VUEMUserAssignedFileAssoc>();

            try
            {
                // Directly assigned associations come first. The filter-rule results below are
                // only added when they are not already in this list.
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedFileAssocsList(item.Name).ToList();
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"[Site:{item.IdSite}][Item:{item.Name}] Retrieved {assignedActions.Count} assigned actions for Item");

                // Only action group properties of the FilterRule type are kept. Each one links an
                // action group to a filter rule for this item.
                var filterRules = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(c=>c.PropertyType == (int)VUEMEntityPropertyType.FilterRule).ToList();
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"[Site:{item.IdSite}][Item:{item.Name}] Retrieved {filterRules.Count} filter sets for Item");

                // Rules are made unique by IdPropertyValue, and the first occurrence wins. For
                // example, rules with values 5, 7, 5 become 5, 7, so each action group is looked
                // up once. The check scans the whole list for every rule, so the cost is quadratic
                // in the rule count.
                var filterRulesUnique = new List<VUEMAssignedActionGroupProperty>();
                foreach (var rule in filterRules)
                    if (!filterRulesUnique.Any(c => c.IdPropertyValue.Equals(rule.IdPropertyValue)))
                        filterRulesUnique.Add(rule);
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"[Site:{item.IdSite}][Item:{item.Name}] Created {filterRulesUnique.Count} unique filter sets for Item");

                // Only file associations flagged Assignable in their state can be pulled in
                // through a filter rule.
                var vuemFileAssocSource = AgentSettings.DataRepository.GetVuemFileAssocsList().Where(c => c.State.HasAgentOperationStateFlag(VUEMEntityOperationState.Assignable)).ToList();
                var vuemAssignedActionGrpsForItem = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();
                foreach (var ruleset in filterRulesUnique)
                {
                    // Every Assignable association whose IdActionGroup matches the rule's
                    // property value is taken, so all associations in the same group are added.
                    foreach (var srcFileAssocAssignment in
                        vuemFileAssocSource.Where(c => c.IdActionGroup.Equals(ruleset.IdPropertyValue)))

                    // This compares against the type's default, so the branch is skipped for a
                    // default entry.
                    if (!Equals(srcFileAssocAssignment, default(VUEMFileAssoc)))
                    {
                        // The new entry copies the source association and is marked Assigned.
                        // IdFilterRule and RevisionId come from the first action group assignment
                        // for this item that has the rule's IdActionGroup. If no such assignment
                        // exists, dereferencing the FirstOrDefault result throws, and the outer
                        // catch returns false.
                        var newAssignedAssoc = new VUEMUserAssignedFileAssoc
                        {
                            IdSite = srcFileAssocAssignment.IdSite,
                            IdFileAssoc = srcFileAssocAssignment.IdFileAssoc,
                            ActionType = srcFileAssocAssignment.ActionType,
                            Description = srcFileAssocAssignment.Description,
                            Name = srcFileAssocAssignment.Name,
                            State = (int)VUEMEntityOperationState.Assigned,
                            isDefault = srcFileAssocAssignment.isDefault,
                            TargetOverWrite = srcFileAssocAssignment.TargetOverWrite,
                            RunOnce = srcFileAssocAssignment.RunOnce,
                            FileExt = srcFileAssocAssignment.FileExt,
                            ProgId = srcFileAssocAssignment.ProgId,
                            Action = srcFileAssocAssignment.Action,
                            TargetPath = srcFileAssocAssignment.TargetPath,
                            TargetCommand = srcFileAssocAssignment.TargetCommand,
                            Reserved01 = srcFileAssocAssignment.Reserved01,
                            IdFilterRule = vuemAssignedActionGrpsForItem.FirstOrDefault(c => c.IdActionGroup.Equals(ruleset.IdActionGroup)).IdFilterRule,
                            RevisionId = vuemAssignedActionGrpsForItem.FirstOrDefault(c => c.IdActionGroup.Equals(ruleset.IdActionGroup)).RevisionId 
                        };
                        // The pair (IdFilterRule, IdFileAssoc) is the identity. The same
                        // association reached under a different filter rule is kept as a separate
                        // entry.
                        if (!assignedActions.Any(c => c.IdFilterRule.Equals(newAssignedAssoc.IdFilterRule) 
                            && c.IdFileAssoc.Equals(newAssignedAssoc.IdFileAssoc)))
                            assignedActions.Add(newAssignedAssoc);
                    }
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"[Site:{item.IdSite}][Item:{item.Name}] Finally assigned {assignedActions.Count} file associations for system");
            }
            catch (Exception ex)
            {
                // Any repository or lookup failure is logged and reported as false.
                // assignedActions may then hold a partially built list.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            return true;
        }
    }
}
