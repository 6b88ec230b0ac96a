using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    ///     Class VuemVirtualDriveController.
    ///     Implements the <see cref="VuemTasksController{VUEMUserAssignedVirtualDrive}" />
    /// </summary>
    /// <seealso cref="VuemTasksController{VUEMUserAssignedVirtualDrive}" />
    public class VuemVirtualDriveController : VuemTasksController<VUEMUserAssignedVirtualDrive>
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="VuemVirtualDriveController" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="agentSettings">The agent settings.</param>
        /// <param name="vuemUsrWorkingSet">The vuem usr working set.</param>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="refreshType">
        ///     The triggered from.
        ///     Use Continuous when running in Agent Service, On Demand for User Helper request or cmdlete,
        ///     OnLogon and OnLogoff refreshes for for those events changes
        /// </param>
        public VuemVirtualDriveController(ILogger logger, IAgentSettings agentSettings,
            ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, AgentExecutionContext executionContext = AgentExecutionContext.User,
            AgentRefreshType refreshType = AgentRefreshType.Continuous) : base(logger, agentSettings,
            vuemUsrWorkingSet, executionContext, refreshType)
        {
            // These values make the base controller handle virtual drive assignments and tag the
            // resulting tasks as VirtualDrive.
            Entity = VuemEntityType.AssignedActionVirtualDrive;
            TaskType = VuemAgentTaskType.VirtualDrive;
        }

        #endregion Constructors

        #region Method

        /// <summary>
        ///     Executes the entity task.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="item">The item.</param>
        /// <param name="previouslyProcessed"> </param>
        /// <returns>EntityTaskResult.</returns>
        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedVirtualDrive action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // A new executor is built per action, and AssociatedItem ties it to the user entry it
            // is applied for.
            var executor = new VuemVirtualDriveExecutor(Logger, AgentSettings, action, previouslyProcessed)
            {
                AssociatedItem = item
            };
            return ProcessEntityTaskExecution(executor);
        }

        /// <summary>
        ///     Executes the revert entity task.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="item">The item.</param>
        /// <returns>System.Boolean.</returns>
        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedVirtualDrive action, KeyValuePair<VUEMItem, string> item)
        {
            // Revert always passes false for previouslyProcessed, as nothing about an earlier pass
            // changes how a drive is undone.
            var executor = new VuemVirtualDriveExecutor(Logger, AgentSettings, action, false)
            {
                AssociatedItem = item
            };
            return ProcessEntityRevertTaskExecution(executor);
        }

        /// <summary>
        ///     Retrieves the assigned Virtual Drive Actions list for the specified Vuem User.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="assignedActions">The assigned actions.</param>
        /// <returns>IList&lt;VUEMUserAssignedVirtualDrive&gt;.</returns>
        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedVirtualDrive> assignedActions)
        {
            // The out value is never null, even when the method returns false. After a failure it
            // may hold only the directly assigned drives.
            assignedActions = new List<VUEMUserAssignedVirtualDrive>();
            try
            {
                //
                //  Fetch only the assigned actions, for the current Vuem User.
                //
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedVirtualDrivesList(item.Name).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Site {item.IdSite} - User {item.Name} - Assigned Virtual Drives BEFORE valid filter: {assignedActions.Count()}");

                //
                //  Filter valid Action's Assigned Action Group Properties.
                //
                var assignedActionGroupsRoProperties = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(x => x.ActionGroupValid && x.ActionType == (int)VuemValues.ActionType.VirtualDrives).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Site {item.IdSite} - User {item.Name} - Groups properties valid: {assignedActionGroupsRoProperties.Count()} before Group filter");

                var distictAssignedActionGroupsRoProperties = new List<VUEMAssignedActionGroupProperty>();
                foreach (var ag in assignedActionGroupsRoProperties)
                {
                    // Only the first valid row per action group and action survives, so each drive
                    // a group lists contributes once.
                    if (distictAssignedActionGroupsRoProperties.Any(x => x.IdActionGroup == ag.IdActionGroup && x.IdAction == ag.IdAction)) continue;
                    distictAssignedActionGroupsRoProperties.Add(ag);
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Site {item.IdSite} - User {item.Name} - Groups properties valid: {distictAssignedActionGroupsRoProperties.Count()} afte Group Filter");

                //
                //  Retrieve all assigned action unique IDs.
                var actionVirtualDrives = AgentSettings.DataRepository.GetVuemVirtualDrivesList().Where(x => x.State == (int) VUEMActionState.Enabled).ToList();

                //
                //  Fetch valid action group for the current user.
                var actionGroups = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

                //
                //  Finally convert Action Group Property to Assigned Virtual Drive.
                //
                foreach (var ag in distictAssignedActionGroupsRoProperties)
                {
                    // Only enabled drives are candidates. A property that references a disabled or
                    // unknown drive is skipped.
                    var driveAction = actionVirtualDrives.FirstOrDefault(x => ag.IdAction == x.IdVirtualDrive);
                    if (Equals(driveAction, default(VUEMVirtualDrive))) continue;

                    // The drive letter comes from the group property, not from the drive
                    // definition, so the same drive can get a different letter through a different
                    // group.
                    var assignedDriveAction = new VUEMUserAssignedVirtualDrive
                    {
                        IdSite = driveAction.IdSite,
                        IdVirtualDrive = driveAction.IdVirtualDrive,
                        ActionType = driveAction.ActionType,
                        Description = driveAction.Description,
                        Name = driveAction.Name,
                        State = (int) VUEMActionState.Enabled,
                        TargetPath = driveAction.TargetPath,
                        Reserved01 = driveAction.Reserved01,
                        DriveLetter = ag.Properties,
                        IdFilterRule = actionGroups.FirstOrDefault(x => x.IdGroup == ag.IdActionGroup).IdFilterRule,
                        RevisionId = actionGroups.FirstOrDefault(x => x.IdGroup == ag.IdActionGroup).RevisionId
                    };

                    // De-duplication by IdUiAction keeps direct assignments ahead of group ones,
                    // and keeps earlier groups ahead of later ones.
                    if (!assignedActions.Any(x => x.IdUiAction == assignedDriveAction.IdUiAction))
                        assignedActions.Add(assignedDriveAction);
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Site {item.IdSite} - User {item.Name} - Retrieved Assigned Drives after filtering: {assignedActions.Count()}");
            }
            catch (Exception)
            {
                // Any failure, including one from a data repository call, ends up as false with no
                // logged detail.
                return false;
            }

            return true;
        }

        #endregion Method
    }
}
