/*
 * Maps and reverts the network drives assigned to a user item through the shared base controller.
 * Before actions run, the earlier drive-letter reservations are cleared and every letter in the
 * current action list is reserved. The assigned list merges drives given to the item directly with
 * drives reached through TargetId action group properties, matched by name against the
 * Enhanced-version catalog. For those drives the letter comes from the property, not from the
 * catalog entry.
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
    public class VuemNetworkDriveController : VuemTasksController<VUEMUserAssignedNetDrive>
    {
        #region Constructors

        public VuemNetworkDriveController(ILogger logger, IAgentSettings agentSettings, ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, AgentExecutionContext executionContext = AgentExecutionContext.User, AgentRefreshType refreshType = AgentRefreshType.OnSchedule)
            : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
        {
            Entity = VuemEntityType.NetworkDrive;
            TaskType = VuemAgentTaskType.ProcessNetworkDrive;
        }

        #endregion


        #region Overridden Methods

        /// <summary>
        /// Clearing first drops reservations from an earlier pass, so only letters of the current
        /// ActionList stay reserved. Swapping the two steps would wipe the new reservations. Both
        /// calls go to the executor type itself, so the reservation set is shared across executors.
        /// </summary>
        protected override void AlignActions()
        {
            VuemNetworkDriveExecutor.ClearReservation();

            // The loop has no filter, so the DriveLetter of every action key in ActionList is
            // reserved.
            foreach (var action in ActionList)
                VuemNetworkDriveExecutor.ReserveDrive(action.Key.DriveLetter);
        }

        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedNetDrive action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // Each call gets a new executor, tied to its working-set entry through AssociatedItem,
            // and previouslyProcessed is passed on as given.
            IVuemTaskExecutor taskExecutor = new VuemNetworkDriveExecutor(Logger, AgentSettings, action, previouslyProcessed) {AssociatedItem = item};

            return ProcessEntityTaskExecution(taskExecutor);
        }

        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedNetDrive action, KeyValuePair<VUEMItem, string> item)
        {
            // Revert always passes false for previouslyProcessed.
            IVuemTaskExecutor taskExecutor = new VuemNetworkDriveExecutor(Logger, AgentSettings, action, false) {AssociatedItem = item};

            return ProcessEntityRevertTaskExecution(taskExecutor);
        }

        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedNetDrive> assignedActions)
        {
            // Set before the try block so the out parameter is assigned even on failure. After an
            // exception it holds this empty list or the partly merged one.
            assignedActions = new List<VUEMUserAssignedNetDrive>();

            try
            {
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedNetDrivesList(item.Name).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"VuemUserAssignedNetDrivesList for Site #{item.IdSite}/Item #{item.Name} : \n{assignedActions.Count}");

                // Only TargetId properties name a drive to merge.
                var userAssignedActionGroupsToBeMerged = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(p => p.PropertyType.Equals(ActionGroupProperty.TargetId)).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"VuemUserAssignedActionGroupsPropertiesList for Site #{item.IdSite}/Item #{item.Name} : \n{userAssignedActionGroupsToBeMerged.Count}");

                // Keeps the first property for each IdFilterRule. With IdFilterRule values A, A,
                // B, two entries remain, so the second A's target and drive letter are never used.
                var userAssignedActionGroupsMerged = new List<VUEMAssignedActionGroupProperty>();
                foreach (var uaag in userAssignedActionGroupsToBeMerged)
                    if (!userAssignedActionGroupsMerged.Any(u => u.IdFilterRule.Equals(uaag.IdFilterRule)))
                        userAssignedActionGroupsMerged.Add(uaag);

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Merged userAssignedActionGroupsPropertiesList for Site #{item.IdSite}/Item #{item.Name} : \n{userAssignedActionGroupsMerged.Count}");


                // The VuemItem null check must come before the version read. Only Enhanced-version
                // drives can be matched.
                var vuemNetDrives = AgentSettings.DataRepository.GetVuemNetDrivesList().Where(i => i.VuemItem != null && i.VuemItem.Vuem.Version.Equals(VuemVersion.Enhanced)).ToList();
                // Supplies IdFilterRule and RevisionId for merged drives, looked up by group Name.
                var actionGroupsToProcess = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

                foreach (var uaags in userAssignedActionGroupsMerged)
                {
                    var netDrive = vuemNetDrives.FirstOrDefault(f => f.Name.Equals(uaags.IdTarget));

                    // When no catalog drive Name equals the property's IdTarget, FirstOrDefault
                    // gives the default and the property is skipped.
                    if (!object.Equals(netDrive, default(VUEMNetDrive)))
                    {
                        // Fields are copied from the catalog drive, with three exceptions. State
                        // is forced to Enabled, DriveLetter is taken from the property's
                        // Properties value, and IdFilterRule and RevisionId come from the assigned
                        // group whose Name equals the property's IdFilterRule.
                        var userNetDrive = new VUEMUserAssignedNetDrive
                        {
                            IdSite = netDrive.IdSite,
                            IdNetDrive = netDrive.IdNetDrive,
                            ActionType = netDrive.ActionType,
                            Description = netDrive.Description,
                            Name = netDrive.Name,
                            DisplayName = netDrive.DisplayName,
                            State = ActionState.Enabled,
                            UseExtCredentials = netDrive.UseExtCredentials,
                            TargetPath = netDrive.TargetPath,
                            ExtLogin = netDrive.ExtLogin,
                            ExtPassword = netDrive.ExtPassword,
                            Reserved01 = netDrive.Reserved01,
                            DriveLetter = uaags.Properties,
                            IdFilterRule = actionGroupsToProcess.FirstOrDefault(aag => aag.Name.Equals(uaags.IdFilterRule)).IdFilterRule,
                            RevisionId = actionGroupsToProcess.FirstOrDefault(aag => aag.Name.Equals(uaags.IdFilterRule)).RevisionId
                        };

                        // Direct assignments keep priority: a group drive is added only if no
                        // entry with its Name exists yet.
                        if (!assignedActions.Any(a => a.Name.Equals(userNetDrive.Name)))
                            assignedActions.Add(userNetDrive);
                    }
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Merged VuemUserAssignedNetDrivesList for Site #{item.IdSite}/Item #{item.Name} : \n{assignedActions.Count}");

            }
            catch (Exception)
            {
                // Any exception from the repository or the merge only reports failure to the
                // caller, since it is not logged here.
                return false;
            }

            return true;
        }

        #endregion
    }
}
