/*
 * Plugs user environment-variable assignments into the generic VUEM tasks controller. For each
 * item it collects the variables assigned directly by name and those reached through assigned
 * action groups, merges them without duplicates, and hands each one to a
 * VuemEnvironmentVariableExecutor for applying or reverting. Sorting and grouping reuse the base
 * controller's advanced execution-order helpers.
 */
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
	public class VuemEnvironmentVariableController : VuemTasksController<VUEMUserAssignedEnvVariable>
	{
		public VuemEnvironmentVariableController(ILogger logger, IAgentSettings agentSettings, ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, AgentExecutionContext executionContext = AgentExecutionContext.AgentSession, AgentRefreshType refreshType = AgentRefreshType.Manual) : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
		{
			// Entity and TaskType are set here so the inherited controller code is tagged with the
			// environment-variable kind for this instance.
			Entity = VuemEntityType.EnvVariable;
			TaskType = VuemAgentTaskType.EnvVariablesTask;
		}

		protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedEnvVariable action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
		{
			// The executor gets the item it belongs to and the previouslyProcessed flag, and the
			// base class's ProcessEntityTaskExecution runs it and turns the outcome into the
			// EntityTaskResult.
			var tExec = new VuemEnvironmentVariableExecutor(Logger, AgentSettings, action, previouslyProcessed) { AssociatedItem = item } as IVuemTaskExecutor;
			return ProcessEntityTaskExecution(tExec);
		}

		protected override bool ExecuteRevertEntityTask(VUEMUserAssignedEnvVariable action, KeyValuePair<VUEMItem, string> item)
		{
			// Revert always builds the executor with previouslyProcessed set to false, then defers
			// to the base revert processing for the boolean outcome.
			var tExec = new VuemEnvironmentVariableExecutor(Logger, AgentSettings, action, false) { AssociatedItem = item } as IVuemTaskExecutor;
			return ProcessEntityRevertTaskExecution(tExec);
		}

		protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedEnvVariable> assignedActions)
		{
			assignedActions = new List<VUEMUserAssignedEnvVariable>();
			var userAssignedActionGroupsProperties = new List<VUEMAssignedActionGroupProperty>();
			var resultantFilterActionGroupsProperties = new List<VUEMAssignedActionGroupProperty>();
			var envVariables = new List<VUEMEnvVariable>();
			var usrActionGroup = new List<VUEMAssignedActionGroup>();
			try
			{
				// The directly assigned variables for the item name seed the result, and the
				// group-derived entries are appended after them.
				assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedEnvVariablesList(item.Name).ToList();

				if (AgentSettings.AgentLogs.AgentDebugMode)
					Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_1, item.IdSite, item.Name, assignedActions.Count));

				// Only action-group properties with ActionType 16 are kept, the same filter later
				// applied to the global variable list.
				userAssignedActionGroupsProperties = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(p => p.ActionType == 16).ToList();

				if (AgentSettings.AgentLogs.AgentDebugMode)
					Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_2, item.IdSite, item.Name, userAssignedActionGroupsProperties.Count));

				foreach (var usrActGrp in userAssignedActionGroupsProperties)
				{
					// Keeps the first property for each (IdGroup, IdRefAction) pair, so two
					// properties with group 5 and ref 9 yield one entry.
					if (!resultantFilterActionGroupsProperties.Any(p => p.IdGroup == usrActGrp.IdGroup && p.IdRefAction == usrActGrp.IdRefAction)) resultantFilterActionGroupsProperties.Add(usrActGrp);
				}

				if (AgentSettings.AgentLogs.AgentDebugMode)
					Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_3, item.IdSite, item.Name, resultantFilterActionGroupsProperties.Count));

				envVariables = AgentSettings.DataRepository.GetVuemEnvVariablesList().Where(p => p.ActionType == 16).ToList();
				usrActionGroup = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

				foreach (var actionGroupProperty in resultantFilterActionGroupsProperties)
				{
					var envVariable = envVariables.FirstOrDefault(p => p.IdEnvVariable == actionGroupProperty.IdRefAction);

					// A property whose IdRefAction matches no variable gets the default value from
					// FirstOrDefault, which this check skips.
					if (!envVariable.Equals(default(VUEMEnvVariable)))
					{
						// State is fixed to 1, and the filter rule and revision come from the
						// first assigned action group whose IdActionGroup equals the property's
						// IdGroup.
						var assignedEnvVariable = new VUEMUserAssignedEnvVariable { IdSite = envVariable.IdSite, IdEnvVariable = envVariable.IdEnvVariable, ActionType = envVariable.ActionType, Description = envVariable.Description, Name = envVariable.Name, State = 1, Reserved01 = envVariable.Reserved01, VariableName = envVariable.VariableName, VariableValue = envVariable.VariableValue, VariableType = envVariable.VariableType, IdFilterRule = usrActionGroup.FirstOrDefault(p => p.IdActionGroup == actionGroupProperty.IdGroup).IdFilterRule, RevisionId = usrActionGroup.FirstOrDefault(p => p.IdActionGroup == actionGroupProperty.IdGroup).RevisionId };

						// A variable already in the list, whether assigned directly or by an
						// earlier group, is not added again.
						if (!assignedActions.Any(u => Equals(u, assignedEnvVariable))) assignedActions.Add(assignedEnvVariable);
					}
				}

				if (AgentSettings.AgentLogs.AgentDebugMode)
					Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_4, item.IdSite, item.Name, assignedActions.Count));
			}
			catch (Exception)
			{
				// Any exception makes the method report failure, and assignedActions keeps
				// whatever had been gathered before the error.
				return false;
			}
			return true;
		}

		protected override void SortActionsList(IList<VUEMUserAssignedEnvVariable> assignedActions, KeyValuePair<VUEMItem, string> item)
		{
			SortActionsListWithAdvancedExecOrder(assignedActions, item);
		}

		protected override IList<IEnumerable<VUEMUserAssignedEnvVariable>> CreateGlobalItemEntityActionList(IList<VUEMUserAssignedEnvVariable> assignedActions)
		{
			return CreateGlobalItemEntityActionListWithAdvancedExecOrder(assignedActions);
		}
	}
}
