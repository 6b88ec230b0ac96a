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
    /// VUEMFilesystemOperation entity controller
    /// </summary>
    public class VuemFilesystemOperationController : VuemTasksController<VUEMUserAssignedFileSystemOp>
    {
         /// <summary>
        /// Constuctor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="agentSettings"></param>
        /// <param name="vuemUsrWorkingSet"></param>
        /// <param name="executionContext"></param>
        /// <param name="refreshType"></param>
        public VuemFilesystemOperationController(ILogger logger, IAgentSettings agentSettings, ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, AgentExecutionContext executionContext = AgentExecutionContext.ContextUser, AgentRefreshType refreshType = AgentRefreshType.Logon) : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
        {
            Entity = VuemEntityType.FileSystemOperation;
            TaskType = VuemAgentTaskType.DirectoryOperation;
        }

        /// <summary>
        /// Executes current entity task.
        /// It can be overrided in inherited controller if there is some specific operation with preparation for task execution required
        /// </summary>
        /// <param name="action">VUEMAssignedActionBase-class assigned action structure of entity type<T></param>
        /// <param name="item">VUEMItem item properties</param>
        /// <param name="previouslyProcessed">Indicates if current task were already processed by other WEM agent in same refresh and there is no need to process it by current agent</param>
        /// <returns>EntityTaskResult-class task execution result structure</returns>
        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedFileSystemOp action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // previouslyProcessed is handed to the executor unchanged. This controller does no
            // skipping of its own.
            IVuemTaskExecutor executor = new VuemFilesystemOperationExecutor(Logger, AgentSettings, action, previouslyProcessed) { AssociatedItem = item };
            return ProcessEntityTaskExecution(executor);
        }

        /// <summary>
        /// Executes current entity task in revert direction (for persistent tasks during refreshs)
        /// It can be overrided in inherited controller if there is some specific operation with preparation for task execution required
        /// </summary>
        /// <param name="action">VUEMAssignedActionBase-class assigned action structure of entity type<T></param>
        /// <param name="item">VUEMItem item properties</param>
        /// <returns></returns>
        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedFileSystemOp action, KeyValuePair<VUEMItem, string> item)
        {
            // The revert executor is created without the previouslyProcessed argument.
            IVuemTaskExecutor executor = new VuemFilesystemOperationExecutor(Logger, AgentSettings, action) { AssociatedItem = item };
            return ProcessEntityRevertTaskExecution(executor);
        }
        /// <summary>
        /// Retrieves list of assigned tasks for specific item to be exectued in controller
        /// If there is no tasks of current entity assigned for Item - returns 0-count list
        /// </summary>
        /// <param name="item">VUEMITem item</param>
        /// <param name="assignedActions">List of tasks of specific entity related to item</param>
        /// <returns>True if list retreiving succeeded, false - otherwise</returns>
        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedFileSystemOp> assignedActions)
        {
            // The out parameter is set first, so it is never left unassigned when the try block
            // fails early.
            assignedActions = new List<VUEMUserAssignedFileSystemOp>();
            try
            {
                // Operations assigned directly to the item form the starting list. Filter-rule
                // matches below are only appended.
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedFileSystemOpsList(item.Name).ToList(); 
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"[Site:{item.IdSite}][Item:{item.Name}] Retrieved {assignedActions.Count} assigned actions for Item");

                // This keeps only action group properties of the FilterRule type for this item.
                var assignedActiongs = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(c => c.PropertyType == (int)VUEMEntityPropertyType.FilterRule).ToList();
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"[Site:{item.IdSite}][Item:{item.Name}] Retrieved {assignedActiongs.Count} filter sets for Item");

                // Rules are deduplicated by IdPropertyValue, keeping the first. For example,
                // values 3, 3, 9 become 3, 9. The linear Any scan makes this quadratic in the rule
                // count.
                var filterRules = new List<VUEMAssignedActionGroupProperty>();
                foreach (var rule in assignedActiongs)
                    if (!filterRules.Any(c=>c.IdPropertyValue.Equals(rule.IdPropertyValue)))
                        filterRules.Add(rule);
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"[Site:{item.IdSite}][Item:{item.Name}] Created {filterRules.Count} unique filter sets for Item");

                // Only file system operations whose state carries the Assignable flag are
                // candidates.
                var fsOpsSource = AgentSettings.DataRepository.GetVuemFileSystemOpsList().Where(c => c.State.HasAgentOperationStateFlag(VUEMEntityOperationState.Assignable)).ToList();
                var userAssignedActionGrps = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();
                foreach (var ruleset in filterRules)
                {
                    // Every Assignable operation in the matching action group is used for each
                    // rule.
                    foreach (var srcActionAssignmentForFilter in
                        fsOpsSource.Where(c => c.IdActionGroup.Equals(ruleset.IdPropertyValue)))

                    // A default entry adds nothing for that rule.
                    if (!Equals(srcActionAssignmentForFilter, default(VUEMFileSystemOp)))
                    {
                        // The new entry copies the source operation and is set to Assigned.
                        // IdFilterRule and RevisionId come from the item's first action group
                        // assignment with the rule's IdActionGroup. A missing assignment throws on
                        // dereference and ends in the catch, which returns false.
                        var newAssignedAssociation = new VUEMUserAssignedFileSystemOp
                        {
                            IdSite = srcActionAssignmentForFilter.IdSite,
                            IdFileSystemOp = srcActionAssignmentForFilter.IdFileSystemOp,
                            ActionType = srcActionAssignmentForFilter.ActionType,
                            Description = srcActionAssignmentForFilter.Description,
                            Name = srcActionAssignmentForFilter.Name,
                            State = (int)VUEMEntityOperationState.Assigned,
                            TargetOverwrite = srcActionAssignmentForFilter.TargetOverwrite,
                            RunOnce = srcActionAssignmentForFilter.RunOnce,
                            TargetPath = srcActionAssignmentForFilter.TargetPath,
                            SourcePath = srcActionAssignmentForFilter.SourcePath,
                            Reserved01 = srcActionAssignmentForFilter.Reserved01,
                            IdFilterRule = userAssignedActionGrps.FirstOrDefault(c => c.IdActionGroup.Equals(ruleset.IdActionGroup)).IdFilterRule,
                            RevisionId = userAssignedActionGrps.FirstOrDefault(c => c.IdActionGroup.Equals(ruleset.IdActionGroup)).RevisionId                    
                        };
                        // An entry is a duplicate only when both IdFilterRule and IdFileSystemOp
                        // match. The same operation can appear once per filter rule.
                        if (!assignedActions.Any(c => c.IdFilterRule.Equals(newAssignedAssociation.IdFilterRule) &&
                                                      c.IdFileSystemOp.Equals(newAssignedAssociation.IdFileSystemOp)))
                            assignedActions.Add(newAssignedAssociation);
                    }
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"[Site:{item.IdSite}][Item:{item.Name}] Finally assigned {assignedActions.Count} file system operations for system");
            }
            catch (Exception)
            {
                // Unlike the file association controller, the exception is swallowed without
                // logging. The caller only sees false.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sorts retreived actions by specific sorting algorithm.
        /// It can be overrided in inherited controller if there is some specific sorting required
        /// </summary>
        /// <param name="assignedActions">retreived list of assigned tasks of decendant entity type</param>
        /// <param name="item">Item in iterator sequence</param>
        protected override void SortActionsList(IList<VUEMUserAssignedFileSystemOp> assignedActions, KeyValuePair<VUEMItem, string> item)
        {
            // File system operations use the advanced execution order instead of the default sort.
            // Changing this changes the order in which operations run.
            SortActionsListWithAdvancedExecOrder(assignedActions, item);
        }
        /// <summary>
        /// Transforms sorted list of assigned entity tasks to the list of lists, where each subordinate list keeps the operation sequence 
        /// It can be overrided in inherited controller if there is some specific handling needs to be done before tasks execution
        /// </summary>
        /// <param name="assignedActions">Sorted list of assigned tasks</param>
        /// <returns>List of sequences with operations</returns>
        protected override IList<IEnumerable<VUEMUserAssignedFileSystemOp>> CreateGlobalItemEntityActionList(IList<VUEMUserAssignedFileSystemOp> assignedActions)
        {
            // The sorted list is split into sequences by the advanced execution order. It must
            // stay paired with the sort above, because the grouping assumes that order.
            return CreateGlobalItemEntityActionListWithAdvancedExecOrder(assignedActions);          
        }
    }
}
