using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    ///     Class VuemUserDSNController.
    ///     Implements the <see cref="VuemTasksController{VUEMUserAssignedUserDSN}" />
    /// </summary>
    /// <seealso cref="VuemTasksController{VUEMUserAssignedUserDSN}" />
    public class VuemUserDsnController : VuemTasksController<VUEMUserAssignedUserDSN>
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="VuemUserDsnController" /> class.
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
        public VuemUserDsnController(ILogger logger, IAgentSettings agentSettings,
            ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, AgentExecutionContext executionContext = AgentExecutionContext.User,
            AgentRefreshType refreshType = AgentRefreshType.Continuous) : base(logger, agentSettings,
            vuemUsrWorkingSet, executionContext, refreshType)
        {
            // Entity and TaskType pick which assigned-action records and task kind the base
            // controller works on, so they are set before any retrieval or execution runs.
            Entity = VuemEntityType.AssignedActionUserDsn;
            TaskType = VuemAgentTaskType.VuemUserDsn;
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
        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedUserDSN action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // Each call builds a fresh executor, so per-action state never carries over between
            // items. previouslyProcessed is passed through so the executor can tell a repeat
            // application from a first one.
            var executor = new VuemUserDsnExecutor(Logger, AgentSettings, action, previouslyProcessed)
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
        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedUserDSN action, KeyValuePair<VUEMItem, string> item)
        {
            // Revert always passes false for previouslyProcessed, since undoing an action does not
            // depend on whether it was applied in an earlier pass.
            var executor = new VuemUserDsnExecutor(Logger, AgentSettings, action, false)
            {
                AssociatedItem = item
            };
            return ProcessEntityRevertTaskExecution(executor);
        }

        /// <summary>
        ///     Retrieves the assigned entity tasks list.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="assignedActions">The assigned actions.</param>
        /// <returns>IList&lt;VUEMUserAssignedUserDSN&gt;.</returns>
        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedUserDSN> assignedActions)
        {
            // The out parameter is set before the try block, so a caller that gets false still
            // holds a list and not null. That list may be only partly filled if the failure came
            // after the first fetch.
            assignedActions = new List<VUEMUserAssignedUserDSN>();
            try
            {
                //
                //  Fetch only the assigned actions, for the current Vuem User.
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedUserDsnsList(item.Name).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Site {item.IdSite} - User {item.Name} - Assigned User DSNs BEFORE valid filter: {assignedActions.Count()}");

                //
                //  Filter valid Action's Assigned Action Group Properties.
                //
                var assignedActionGroupsRoProperties = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(x => x.ActionGroupValid && x.ActionType == (int)VuemValues.ActionType.UserDSNs).ToList();

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Site {item.IdSite} - User {item.Name} - Groups properties valid: {assignedActionGroupsRoProperties.Count()} before Group filter");

                var distictAssignedActionGroupsRoProperties = new List<VUEMAssignedActionGroupProperty>();
                foreach (var ag in assignedActionGroupsRoProperties)
                {
                    // This keeps only the first valid property row for each action group and action
                    // pair, so later rows repeating both IdActionGroup and IdAction are dropped.
                    // The Any scan makes this quadratic in the number of rows.
                    if (distictAssignedActionGroupsRoProperties.Any(x => x.IdActionGroup == ag.IdActionGroup && x.IdAction == ag.IdAction)) continue;
                    distictAssignedActionGroupsRoProperties.Add(ag);
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Site {item.IdSite} - User {item.Name} - Groups properties valid: {distictAssignedActionGroupsRoProperties.Count()} afte Group Filter");

                //
                //  Retrieve all assigned action unique IDs.
                var actionUserDsNs = AgentSettings.DataRepository.GetVuemUserDsNsList().Where(x => x.State == (int) VUEMActionState.Enabled).ToList();

                //
                //  Fetch valid action group for the current user.
                var actionGroups = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

                //
                //  Finally convert Action Group Property to Assigned User DSN.
                //
                foreach (var ag in distictAssignedActionGroupsRoProperties)
                {
                    // Only enabled DSNs are searched. A group property that points at a disabled
                    // or deleted DSN finds nothing here and is skipped.
                    var userDsnAction = actionUserDsNs.FirstOrDefault(x => ag.IdAction == x.IdUserDSN);
                    // FirstOrDefault returns the default value when nothing matches, so comparing
                    // against default(VUEMUserDSN) is what detects a missing DSN.
                    if (Equals(userDsnAction, default(VUEMUserDSN))) continue;

                    // This builds an assignment from the DSN definition, with the filter rule and
                    // revision taken from the matching action group. State is forced to Enabled
                    // because only enabled DSNs reach this point.
                    var assignedActionUserDsn = new VUEMUserAssignedUserDSN
                    {
                        IdSite = userDsnAction.IdSite,
                        IdUserDSN = userDsnAction.IdUserDSN,
                        ActionType = userDsnAction.ActionType,
                        Description = userDsnAction.Description,
                        Name = userDsnAction.Name,
                        RunOnce = userDsnAction.RunOnce,
                        State = (int) VUEMActionState.Enabled,
                        UseExtCredentials = userDsnAction.UseExtCredentials,
                        TargetName = userDsnAction.TargetName,
                        TargetDriverName = userDsnAction.TargetDriverName,
                        TargetServerName = userDsnAction.TargetServerName,
                        TargetDatabaseName = userDsnAction.TargetDatabaseName,
                        ExtLogin = userDsnAction.ExtLogin,
                        ExtPassword = userDsnAction.ExtPassword,
                        Reserved01 = userDsnAction.Reserved01,
                        IdFilterRule = actionGroups.FirstOrDefault(x => x.IdGroup == ag.IdActionGroup).IdFilterRule,
                        RevisionId = actionGroups.FirstOrDefault(x => x.IdGroup == ag.IdActionGroup).RevisionId
                    };

                    // A direct assignment wins over a group-derived one with the same IdUiAction,
                    // because the direct list is loaded first and duplicates are never added.
                    // Among groups, the first one that yields a given IdUiAction is the one kept.
                    if (!assignedActions.Any(x => x.IdUiAction == assignedActionUserDsn.IdUiAction))
                        assignedActions.Add(assignedActionUserDsn);
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Site {item.IdSite} - User {item.Name} - Retrieved Assigned User DSNs after filtering: {assignedActions.Count()}");
            }
            catch (Exception)
            {
                // Any exception is swallowed, with no logging, and reported only through the false
                // return.
                return false;
            }

            return true;
        }

        #endregion Method
    }
}
