/*
 * Turns the INI file operations assigned to a user item into executor runs and reverts, leaving
 * scheduling and result handling to the base controller. The operation list has two sources:
 * operations assigned to the item directly, and operations reached through TargetId action group
 * properties, which are matched by name against the Enhanced-version catalog and copied into new
 * assigned entries. Each run or revert wraps one operation in a new executor and hands it to the
 * base class.
 */
using System;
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
    public class VuemIniFileOperationController : VuemTasksController<VUEMUserAssignedIniFileOp>
    {
        #region Constructors

        /// <summary>
        /// Sets the entity and task type for the base class and passes everything else through,
        /// with user context and scheduled refresh as defaults.
        /// </summary>
        public VuemIniFileOperationController(ILogger logger, IAgentSettings agentSettings, ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, AgentExecutionContext executionContext = AgentExecutionContext.User, AgentRefreshType refreshType = AgentRefreshType.OnSchedule)
            : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
        {
            Entity = VuemEntityType.IniOperation;
            TaskType = VuemAgentTaskType.ProcessIniFileOperation;
        }

        #endregion



        #region Overridden Methods

        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedIniFileOp action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // A new executor per call keeps no state between operations, and AssociatedItem ties
            // its work to the working-set entry being processed.
            IVuemTaskExecutor taskExecutor = new VuemIniFileOperationExecutor(Logger, AgentSettings, action, previouslyProcessed) {AssociatedItem = item};

            return ProcessEntityTaskExecution(taskExecutor);
        }

        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedIniFileOp action, KeyValuePair<VUEMItem, string> item)
        {
            // Revert always passes false for previouslyProcessed, whatever the earlier run state
            // was.
            IVuemTaskExecutor taskExecutor = new VuemIniFileOperationExecutor(Logger, AgentSettings, action, false) {AssociatedItem = item};

            return ProcessEntityRevertTaskExecution(taskExecutor);
        }

        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedIniFileOp> assignedActions)
        {
            // Set before the try block so the out parameter holds a list even when the method
            // returns false: either this empty list or the partly merged one.
            assignedActions = new List<VUEMUserAssignedIniFileOp>();

            try
            {
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedIniFilesOpsList(item.Name).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"VuemUserAssignedIniFilesOpsList for Site #{item.IdSite}/Item #{item.Name} : \n{assignedActions.Count}");

                // Only TargetId properties name an operation to merge, so other property types are
                // dropped here.
                var userAssignedActionGroupsToBeMerged = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(p => p.PropertyType.Equals(ActionGroupProperty.TargetId)).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"VuemUserAssignedActionGroupsPropertiesList for Site #{item.IdSite}/Item #{item.Name} : \n{userAssignedActionGroupsToBeMerged.Count}");

                // Keeps the first property seen for each IdFilterRule. Properties with
                // IdFilterRule values A, A, B give two entries, the first A and the B.
                var userAssignedActionGroupsMerged = new List<VUEMAssignedActionGroupProperty>();
                foreach (var uaag in userAssignedActionGroupsToBeMerged)
                    if (!userAssignedActionGroupsMerged.Any(u => u.IdFilterRule.Equals(uaag.IdFilterRule)))
                            userAssignedActionGroupsMerged.Add(uaag);

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Merged userAssignedActionGroupsPropertiesList for Site #{item.IdSite}/Item #{item.Name} : \n{userAssignedActionGroupsMerged.Count}");


                // The VuemItem null check must come before the version read, which would otherwise
                // throw. Only Enhanced-version operations can be matched.
                var vuemIniFileOperations = AgentSettings.DataRepository.GetVuemIniFilesOpsList().Where(i => i.VuemItem != null && i.VuemItem.Vuem.Version.Equals(VuemVersion.Enhanced)).ToList();
                var actionGroupsToProcess = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

                foreach (var uaags in userAssignedActionGroupsMerged)
                {
                    var fileOp = vuemIniFileOperations.FirstOrDefault(f => f.Name.Equals(uaags.IdTarget));

                    // FirstOrDefault returns the type's default when no operation Name equals the
                    // property's IdTarget, so that property is skipped.
                    if (!object.Equals(fileOp, default(VUEMIniFileOp)))
                    {
                        // The copy is forced to Enabled. IdFilterRule and RevisionId come from the
                        // assigned action group whose Name equals the property's IdFilterRule.
                        var userIniFileOP = new VUEMUserAssignedIniFileOp
                        {
                            IdSite = fileOp.IdSite,
                            IdIniFileOp = fileOp.IdIniFileOp,
                            ActionType = fileOp.ActionType,
                            Description = fileOp.Description,
                            Name = fileOp.Name,
                            State = ActionState.Enabled,
                            RunOnce = fileOp.RunOnce,
                            TargetPath = fileOp.TargetPath,
                            TargetSectionName = fileOp.TargetSectionName,
                            TargetValueName = fileOp.TargetValueName,
                            TargetValue = fileOp.TargetValue,
                            Reserved01 = fileOp.Reserved01,
                            IdFilterRule = actionGroupsToProcess.FirstOrDefault(aag => aag.Name.Equals(uaags.IdFilterRule)).IdFilterRule,
                            RevisionId  = actionGroupsToProcess.FirstOrDefault(aag => aag.Name.Equals(uaags.IdFilterRule)).RevisionId
                        };

                        // Names already present win, so an operation reached through a group never
                        // replaces or duplicates one assigned directly.
                        if (!assignedActions.Any(action => action.Name.Equals(userIniFileOP.Name)))
                            assignedActions.Add(userIniFileOP);
                    }
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Merged VuemUserAssignedIniFilesOpsList for Site #{item.IdSite}/Item #{item.Name} : \n{assignedActions.Count}");

            }
            catch (Exception)
            {
                // Any exception from the repository or the merge shows up only as a failed
                // retrieval, since it is not logged here.
                return false;
            }

            return true;
        }

        #endregion
    }
}
