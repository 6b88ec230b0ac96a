/*
 * Loads the external tasks assigned to an item, decides whether each one should run for the
 * current refresh or session event, and hands each one to its own VuemExternalTaskExecutor. The
 * assigned list is built by merging the tasks returned directly for the item with the
 * external-task properties of its action groups. Those properties are resolved against the full
 * external task list and deduplicated by IdExtTask. The list is then sorted by ExecOrder and split
 * into one batch per distinct ExecOrder. The overridden hooks also set a process environment
 * variable around the run and store the processed tasks in the data repository after a non-event
 * run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Vuem.Common.Libraries;
using System.Diagnostics;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Utils;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Common.Data;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    /// Specialises the generic tasks controller for VUEMUserAssignedExtTask, so every hook below
    /// works on external task assignments.
    /// </summary>
    public class VuemExternalTaskController : VuemTasksController<VUEMUserAssignedExtTask>
    {
        /// <summary>
        /// Entity and TaskType are set here so the base controller treats this instance as the
        /// external tasks entity.
        /// </summary>
        public VuemExternalTaskController(ILogger logger, IAgentSettings agentSettings,
            ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet,
            AgentExecutionContext executionContext,
            AgentRefreshType refreshType)
            : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
        {
            Entity = VuemEntityType.VuemExtTasks;
            TaskType = VuemAgentTaskType.VuemExtTasks;
        }

        /// <summary>
        /// A settings list counts as next generation only when none of the four legacy event
        /// settings (logon, logoff, refresh, reconnect) is present; an empty list returns true, and
        /// any single legacy setting makes it false.
        /// </summary>
        private bool IsVuemNextGeneration(IList<VUEMActionAdvancedOption> advancedSettings)
        {
            if (advancedSettings.Any(x => x.SettingName == VuemValues.ActionAdvSettings.LogonEvt))
            {
                return false;
            }

            if (advancedSettings.Any(x => x.SettingName == VuemValues.ActionAdvSettings.LogoffEvt))
            {
                return false;
            }

            if (advancedSettings.Any(x => x.SettingName == VuemValues.ActionAdvSettings.RefreshEvt))
            {
                return false;
            }

            if (advancedSettings.Any(x => x.SettingName == VuemValues.ActionAdvSettings.ReconnectEvt))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Event-triggered runs bypass the applicability check entirely; other runs skip the task
        /// when IsTaskApplicable rejects it for the current event.
        /// </summary>
        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedExtTask action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // Determine whether processing a task or not in case event triggered
            if (!IsEventTriggered && !IsTaskApplicable(action))
            {
                return EntityTaskResult.Skipped;
            }

            // A fresh executor is created per task and item, carrying previouslyProcessed and the
            // item so the shared base processing can run it.
            IVuemTaskExecutor taskExecutor =
                new VuemExternalTaskExecutor(Logger,AgentSettings,action, previouslyProcessed)
                    {AssociatedItem = item};

            // Process the task execution and return the result back
            return ProcessEntityTaskExecution(taskExecutor);
        }
        /// <summary>
        /// Revert runs without any applicability check and always passes previouslyProcessed as
        /// false to the executor.
        /// </summary>
        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedExtTask action, KeyValuePair<VUEMItem, string> item)
        {
            IVuemTaskExecutor taskExecutor = new VuemExternalTaskExecutor(Logger,AgentSettings,action, false)
            {
                AssociatedItem = item
            };

            return ProcessEntityRevertTaskExecution(taskExecutor);
        }

        /// <summary>
        /// Returns false on any exception; because the out list is replaced inside the try, a
        /// failure after the first query leaves it holding whatever was gathered so far.
        /// </summary>
        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedExtTask> assignedActions)
        {
            // default value of the out parameter 
            assignedActions =  new List<VUEMUserAssignedExtTask>(); ;
            // Builds the list in two stages: tasks returned directly for the item, then tasks
            // reached through action-group properties of type ExternalTask.
            try
            {
                //Initialization of local variables
                var assignedTasksList = new List<VUEMAssignedActionGroupProperty>();

                // Retrieve the list of task actions having filters that apply on the item
                // Prepare the full list of retrieved tasks
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedExtTasksList(item.Name).ToList();
                // Debug-mode logging only; the counts here are taken before any property-based
                // tasks are merged in.
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"For site {item.IdSite}, objetct: {item.Name} - Number of retrieved tasks: {assignedActions.Count}");


                //Retrieve the full list of assigned Tasks Properties (GPPrefs)
                var assignedTasksProperties = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(x => ((VuemValues.ActionType)x.ActionType) == VuemValues.ActionType.ExternalTask).ToList();
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"For site {item.IdSite}, objetct: {item.Name} - Number of retrieved tasks properties: {assignedTasksProperties.Count}");

                //Prepare assigned tasks properties (GPPrefs) list
                foreach (var taskProperty in assignedTasksProperties)
                {
                    // Properties are deduplicated on the (ActionId, ApplyOrder) pair, so ActionId
                    // 7 at ApplyOrder 1 and at ApplyOrder 2 both stay here and are collapsed later
                    // by the IdExtTask check.
                    if (!assignedTasksList.Any(x => x.ActionId == taskProperty.ActionId && x.ApplyOrder == taskProperty.ApplyOrder))
                    {
                        assignedTasksList.Add(taskProperty);
                    }
                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"For site {item.IdSite}, objetct: {item.Name} - Number of prepared tasks including duplicates: {assignedTasksList.Count}");

                // Only catalogue tasks with a non-blank Name can be matched, so a property
                // pointing at a blank-named or unknown task adds nothing.
                var extTasksList = AgentSettings.DataRepository.GetVuemExtTasksList().Where(y => !string.IsNullOrWhiteSpace(y.Name)).ToList();
                //Prepare the list of assigned action groups
                var assignedActionGroups = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

                foreach (var task in assignedTasksList)
                {
                    // The first catalogue entry whose IdExtTask equals the property's ActionId is
                    // used.
                    var extTask = extTasksList.FirstOrDefault(x => x.IdExtTask == task.ActionId);
                    // Properties whose ActionId matched no catalogue entry are skipped.
                    if (!Equals(extTask, default(VUEMExtTask)))
                    {
                        // Copies the catalogue task's fields, forces State to 1, takes
                        // IdFilterRule from the action group matching PrefParentGroup and
                        // RevisionId from the group matching PrefGroup.
                        var enabledTask = new VUEMUserAssignedExtTask
                        {
                            IdSite = extTask.IdSite,
                            IdExtTask = extTask.IdExtTask,
                            ActionType = extTask.ActionType,
                            Description = extTask.Description,
                            Name = extTask.Name,
                            RunHidden = extTask.RunHidden,
                            State = 1,
                            WaitforFinish = extTask.WaitforFinish,
                            TimeOut = extTask.TimeOut,
                            ExecOrder = extTask.ExecOrder,
                            RunOnce = extTask.RunOnce,
                            TargetPath = extTask.TargetPath,
                            TargetArgs = extTask.TargetArgs,
                            Reserved01 = extTask.Reserved01,
                            IdFilterRule = assignedActionGroups.FirstOrDefault(x => x.IdActionGroup == task.PrefParentGroup).IdFilterRule,
                            RevisionId = assignedActionGroups.FirstOrDefault(x => x.IdActionGroup == task.PrefGroup).RevisionId
                        };
                        // Only the first task seen for a given IdExtTask is kept. That includes
                        // tasks already returned by GetVuemUserAssignedExtTasksList. Distinct
                        // tasks sharing an ExecOrder are all kept.
                        if (!assignedActions.Any(x => x.IdExtTask == enabledTask.IdExtTask))
                        {
                            assignedActions.Add(enabledTask);
                        }
                    }

                }

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"For site {item.IdSite}, objetct: {item.Name} - Number of tasks after adding enabled tasks from Tasks properties: {assignedActions.Count}");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and false tells the caller that retrieval
                // failed.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sorts the assigned list in place, ascending by ExecOrder.
        /// </summary>
        protected override void SortActionsList(IList<VUEMUserAssignedExtTask> assignedActions, KeyValuePair<VUEMItem, string> item)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $@"{EntityFriendlyName} - Preparing tasks order list from retrieved list for: {item.Value}");

            // The subtraction comparator puts lower ExecOrder first: comparing 3 with 1 gives 2,
            // so the task with 1 comes before the task with 3.
            assignedActions.Sort((first, second) => first.ExecOrder - second.ExecOrder); 
        }

        /// <summary>
        /// Groups tasks into one batch per distinct ExecOrder, in ascending order; for A(2), B(5),
        /// C(2) the result is [[A, C], [B]].
        /// </summary>
        protected override IList<IEnumerable<VUEMUserAssignedExtTask>> CreateGlobalItemEntityActionList(
            IList<VUEMUserAssignedExtTask> assignedActions)
        {
            // The set keeps each ExecOrder once, so orders 5, 2, 5 yield {5, 2}.
            var uniqueExecOrders = new HashSet<long>();

            foreach (var item in assignedActions.ToList())
            {
                uniqueExecOrders.Add(item.ExecOrder);
            }

            var sortedExecOrders = uniqueExecOrders.ToList();
             // The long difference is cast to int to fit the comparison delegate; {5, 2} sorts to
             // [2, 5].
             sortedExecOrders.Sort((first, second) => (int)(first - second));

            var tasksList = new List<IEnumerable<VUEMUserAssignedExtTask>>();

            // Each batch is a lazy Where over assignedActions, so it is evaluated when enumerated
            // and reflects the list's contents at that time.
            sortedExecOrders.ForEach(execOrder => tasksList.Add(assignedActions.Where(x => x.ExecOrder == execOrder)));

            return tasksList;
        }

        protected override void BeforeActionsProcessing()
        {
            // Marks the current process with NV_VUEM_RUNNING_TASK while tasks are processed; child
            // processes created afterwards with the default environment inherit it.
            Environment.SetEnvironmentVariable("NV_VUEM_RUNNING_TASK", "true", EnvironmentVariableTarget.Process);
        }
        protected override void OnTasksCompletion()
        {
            // Setting the variable to null removes it from the process environment once tasks
            // complete.
            Environment.SetEnvironmentVariable("NV_VUEM_RUNNING_TASK", null, EnvironmentVariableTarget.Process);
        }

        /// <summary>
        /// Event-triggered runs do not store anything, so the list saved by the last non-event run
        /// stays in the repository.
        /// </summary>
        protected override void SaveActionsToDataRepo()
        {
            if (IsEventTriggered)
            {
                return;
            }
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"Saving {ActionList.Count} Vuem external tasks on file.");
            // Each ActionList entry is converted to a (task, item) tuple, and the whole list
            // replaces AssignedExternalTaskList.
            var externalTasksList = new List<Tuple<VUEMUserAssignedExtTask, VUEMItem>>();
            foreach (var extTask in ActionList)
            {
                externalTasksList.Add(
                    new Tuple<VUEMUserAssignedExtTask, VUEMItem>(extTask.Key, extTask.Value));
            }
            AgentSettings.DataRepository.AssignedExternalTaskList = externalTasksList;
        }

        /// <summary>
        /// Returns true only when this task has a live association with the live event trigger of
        /// the given built-in type; None, missing data or any exception all give false.
        /// </summary>
        private bool IsTaskTriggered(BuiltinTriggerType triggerType, VUEMUserAssignedExtTask task)
        {
            if (triggerType == BuiltinTriggerType.None)
            {
                return false;
            }

            try
            {
                var triggerAssociations = new List<EventTriggerAssociation>();

                // Associations being deleted are ignored; ActionType strings that do not parse
                // into the enum are skipped, and only ExternalTask associations for this IdExtTask
                // are kept.
                foreach (var association in AgentSettings.DataRepository.EventTriggerAssociations.Where(x => x.DeleteInProgress == 0).ToList())
                {
                    VuemValues.ActionType associationActionType;
                    if (Enum.TryParse(association.ActionType, out associationActionType))
                    {
                        if ((associationActionType == VuemValues.ActionType.ExternalTask)
                            && (association.ActionId == task.IdExtTask))
                        {
                            triggerAssociations.Add(association);
                        }
                    }
                }

                if (triggerAssociations.IsNullOrEmpty())
                {
                    return false;
                }

                // Only the first non-deleted trigger whose IdTriggerId maps to the requested type
                // is considered.
                EventTrigger currentTask = AgentSettings.DataRepository.EventTriggers
                    .Where(x => ((BuiltinTriggerType)x.IdTriggerId) == triggerType && x.DeleteInProgress == 0).FirstOrDefault();
                if (currentTask == null)
                {
                    return false;
                }

                if (triggerAssociations.Where(x => currentTask.IdEventTrigger == x.IdEventTrigger).Any())
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // Errors are swallowed here, are logged only in debug mode, and lead to the final
                // false.
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"Error while trying to determine if the {triggerType.ToString()} was triggered for user: {e.ToString()}");
                }
            }

            return false;
        }

        /// <summary>
        /// Decides from the task's advanced settings and the current event flags whether the task
        /// should run now; the first event check that fails returns false.
        /// </summary>
        private bool IsTaskApplicable(VUEMUserAssignedExtTask action)
        {
            var appSetting = ExtractEntityAdvancedSettings(action);

            // Setup default action settings
            var runOnLogon = true;
            // With no settings the task runs on logon, refresh and reconnect but not at logoff.
            var runOnNextLogon = false;
            var runOnRefresh = true;
            var runOnReconnect = true;

            // Next-generation settings can only turn off refresh and reconnect; logon stays
            // enabled and the logoff flag stays off in that branch.
            if (IsVuemNextGeneration(appSetting))
            {
                if (appSetting.Any(x => x.SettingName == VuemValues.ActionAdvSettings.NxtGenApplyOnNxtLogon))
                {
                    var option = appSetting.Find(x => x.SettingName == VuemValues.ActionAdvSettings.NxtGenApplyOnNxtLogon);
                    // When NxtGenApplyOnNxtLogon converts to true, refresh and reconnect are both
                    // disabled; a non-numeric value makes int.Parse throw, and nothing in this
                    // method catches it.
                    runOnReconnect = runOnRefresh = !MiscUtils.IntToBool(int.Parse(option.Value));
                }
            }
            else
            {
                // In the legacy branch each present setting overrides its own default
                // independently, and LogoffEvt drives the logoff check through runOnNextLogon.
                if (appSetting.Any(x => x.SettingName == VuemValues.ActionAdvSettings.LogonEvt))
                {
                    var option = appSetting.Find(x => x.SettingName == VuemValues.ActionAdvSettings.LogonEvt);
                    runOnLogon = MiscUtils.IntToBool(int.Parse(option.Value));
                }

                if (appSetting.Any(x => x.SettingName == VuemValues.ActionAdvSettings.LogoffEvt))
                {
                    var option = appSetting.Find(x => x.SettingName == VuemValues.ActionAdvSettings.LogoffEvt);
                    runOnNextLogon = MiscUtils.IntToBool(int.Parse(option.Value));
                }

                if (appSetting.Any(x => x.SettingName == VuemValues.ActionAdvSettings.RefreshEvt))
                {
                    var option = appSetting.Find(x => x.SettingName == VuemValues.ActionAdvSettings.RefreshEvt);
                    runOnRefresh = MiscUtils.IntToBool(int.Parse(option.Value));
                }

                if (appSetting.Any(x => x.SettingName == VuemValues.ActionAdvSettings.ReconnectEvt))
                {
                    var option = appSetting.Find(x => x.SettingName == VuemValues.ActionAdvSettings.ReconnectEvt);
                    runOnReconnect = MiscUtils.IntToBool(int.Parse(option.Value));
                }
            }

            // This line is logged on every call, not only in debug mode.
            Logger.AddEvent(MiscUtils.GetCodePath(), $@"Applicable Refreshes : logon {runOnLogon}, logoff {runOnNextLogon}, refresh {runOnRefresh}, reconnect {runOnReconnect}");

            // Checks run in fixed order (logon, logoff, refresh, reconnect, then disconnect, lock
            // and unlock) and the first mismatch rejects the task.
            if (IsLogin && !runOnLogon)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"{EntityFriendlyName} - Item {action.Name} will not be processed at logon, based on setting being set to false");
                }
                return false;
            }
            if (IsLogoff && !runOnNextLogon)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"{EntityFriendlyName} - Item {action.Name} will not be processed at logoff, based on setting being set to false");
                }
                return false;
            }
            if (IsRefresh && !runOnRefresh)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"{EntityFriendlyName} - Item {action.Name} will not be processed at refresh, based on setting being set to false");
                }
                return false;
            }
            if (IsReconnect && !runOnReconnect)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"{EntityFriendlyName} - Item {action.Name} will not be processed at reconnect, based on setting being set to false");
                }
                return false;
            }
            // Disconnect, lock and unlock do not use the settings; they need an explicit event
            // trigger association for this task, looked up by IsTaskTriggered.
            if (IsDisconnect && !IsTaskTriggered(BuiltinTriggerType.Disconnect, action))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"{EntityFriendlyName} - Item {action.Name} will not be processed as disconnect event is not triggered for this item");
                }
                return false;
            }
            if (IsLock && !IsTaskTriggered(BuiltinTriggerType.Lock, action))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"{EntityFriendlyName} - Item {action.Name} will not be processed as Lock event is not triggered for this item");
                }
                return false;
            }
            if (IsUnlock && !IsTaskTriggered(BuiltinTriggerType.Unlock, action))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $@"{EntityFriendlyName} - Item {action.Name} will not be processed as Unlock event is not triggered for this item");
                }
                return false;
            }
            return true;
        }
    }
}
