/*
 * Builds and maintains the current user's application tasks for the agent. The base tasks
 * controller drives the work: it asks this class for the user's assigned applications per
 * working-set item, runs or reverts each one through a VuemApplicationExecutor, and calls the
 * completion hooks. Assigned applications come from two sources in the data repository. One is the
 * direct assignment list; the other is application action groups whose bit-flag properties set the
 * shortcut options. After all tasks finish, applications found in the history file that are
 * neither executed nor already reverted are reverted, and the UI agent's self-service application
 * list is rebuilt from the executed actions.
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
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    ///     Defines the methods a controller for applications must have.
    /// </summary>
    public class VuemApplicationController : VuemTasksController<VUEMUserAssignedApplication>
    {
        /// <summary>
        /// A pseudo working-set item standing for the logged-on user, with the user's SID as Name
        /// and all ids and priority set to zero. It is paired with the formatted domain and user
        /// name, passed as the associated item when reverting removed applications, and shown in
        /// log messages.
        /// </summary>
        private readonly KeyValuePair<VUEMItem, string> _logonItemFullAssignedApps;

        /// <summary>
        ///     Creates the applications controller for the current user.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="agentSettings"></param>
        /// <param name="vuemUsrWorkingSet"></param>
        /// <param name="executionContext"></param>
        /// <param name="refreshType"></param>
        public VuemApplicationController(ILogger logger, IAgentSettings agentSettings, ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, AgentExecutionContext executionContext, AgentRefreshType refreshType)
            : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
        {
            Entity = VuemEntityType.Application;
            TaskType = VuemAgentTaskType.Application;
            // Formats Environment.UserDomainName and Environment.UserName into one string, and
            // uses it as the key for looking up the user's SID in the runtime name dictionary.
            string userFullName = string.Format(LogMessages.ea(-1409290351), Environment.UserDomainName, Environment.UserName);
            string userSid = AgentSettings.RuntimeValues.GetSidFromItemsNamesDictionary(userFullName);
            var logonItem = new VUEMItem
            {
                Description = LogMessages.ea(-1409290337),
                IdItem = 0L,
                IdSite = 0L,
                Name = userSid,
                Priority = 0L
            };
            _logonItemFullAssignedApps = new KeyValuePair<VUEMItem, string>(logonItem, userFullName);
        }

        #region Auxiliary methods

        /// <summary>
        ///     Executes Entity Task
        /// </summary>
        /// <param name="action"></param>
        /// <param name="item"></param>
        /// <param name="previouslyProcessed"></param>
        /// <returns></returns>
        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedApplication action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // Each call builds a new executor bound to this action and to the working-set item
            // that assigned it. previouslyProcessed tells the executor whether the action already
            // ran in an earlier pass, and the base class's ProcessEntityTaskExecution runs it and
            // turns the outcome into an EntityTaskResult.
            IVuemApplicationExecutor executor = new VuemApplicationExecutor(Logger, AgentSettings, action, previouslyProcessed) { AssociatedItem = item };
            return ProcessEntityTaskExecution(executor);
        }

        /// <summary>
        ///     Executes a task for a removed action, i.e., reverts it.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="item"></param>
        /// <returns>A boolean value which indicates whether the task has been executed successfully.</returns>
        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedApplication action, KeyValuePair<VUEMItem, string> item)
        {
            // Revert executors are always created with previouslyProcessed set to false.
            IVuemApplicationExecutor executor = new VuemApplicationExecutor(Logger, AgentSettings, action, false) { AssociatedItem = item };
            return ProcessEntityRevertTaskExecution(executor);
        }

        /// <summary>
        ///     Returns a boolean value which indicates whether or not the retrieval of assigned tasks list succeeded.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="assignedActions"></param>
        /// <returns></returns>
        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item,
            out IList<VUEMUserAssignedApplication> assignedActions)
        {
            // Assigned before the try so the out parameter has a value on every path. If an
            // exception occurs after the repository call, the caller gets false along with
            // whatever was collected up to that point.
            assignedActions = new List<VUEMUserAssignedApplication>();
            try
            {
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedAppsList(item.Name).ToList();
                if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"[VuemApplicationController.RetrieveAssignedEntityTasksList] Assigned applications list for {item.IdSite}.{item.Name}: {assignedActions.Count}.");
                // Only action-group properties whose GroupType equals "application", compared
                // case-insensitively, are kept.
                List<VUEMAssignedActionGroupProperty> actionProperties = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(r => r.GroupType.ToLowerInvariant() == "application").ToList();
                if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"[VuemApplicationController.RetrieveAssignedEntityTasksList] Assigned applications properties list for {item.IdSite}.{item.Name}: {actionProperties.Count}.");
                List<VUEMAssignedActionGroupProperty> assignedActionProperties = new List<VUEMAssignedActionGroupProperty>();
                foreach (var actionProperty in actionProperties)
                {
                    // Removes duplicates by DistinctName, keeping the first property seen for each
                    // name. For example, two properties named "G1" leave one entry.
                    if (!assignedActionProperties.Any(r => r.DistinctName == actionProperty.DistinctName)) assignedActionProperties.Add(actionProperty);
                }
                if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"[VuemApplicationController.RetrieveAssignedEntityTasksList] Final assigned applications properties list for {item.IdSite}.{item.Name}: {assignedActionProperties.Count}.");
                List<VUEMApplication> allApps = AgentSettings.DataRepository.GetVuemAppsList().Where(r => r.Type.ToLowerInvariant() == "application").ToList();
                List<VUEMAssignedActionGroup> assignedGroups = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();
                foreach (var actionProperty in assignedActionProperties)
                {
                    // Finds the application definition whose Id matches the group property's Id.
                    // The lookup is limited to repository applications whose Type is
                    // "application".
                    var app = allApps.FirstOrDefault(r => r.Id == actionProperty.Id);
                    if (!app.Equals(default(VUEMApplication)))
                    {
                        // Properties is parsed as an integer bit mask, and each flag keeps the
                        // masked bit value rather than 0 or 1. For example, "37" (32+4+1) gives
                        // isAutoStart=32, isDesktop=1, isStartMenu=4, and zero for quick launch,
                        // taskbar and start-menu pins. A non-numeric Properties throws, so the
                        // method returns false. The filter rule and revision come from the
                        // assigned group with the same DistinctName.
                        var assignedApp = new VUEMUserAssignedApplication
                        {
                            IdSite = app.IdSite,
                            IdApplication = app.IdApplication,
                            ActionType = app.ActionType,
                            AppType = app.AppType,
                            Description = app.Description,
                            Name = app.Name,
                            DisplayName = app.DisplayName,
                            State = 1,
                            StartMenuTarget = app.StartMenuTarget,
                            IconIndex = app.IconIndex,
                            IconLocation = app.IconLocation,
                            IconStream = app.IconStream,
                            WindowStyle = app.WindowStyle,
                            WorkingDirectory = app.WorkingDirectory,
                            TargetPath = app.TargetPath,
                            Parameters = app.Parameters,
                            Hotkey = app.Hotkey,
                            Reserved01 = app.Reserved01,
                            isAutoStart = int.Parse(actionProperty.Properties) & 32,
                            isDesktop = int.Parse(actionProperty.Properties) & 1,
                            isStartMenu = int.Parse(actionProperty.Properties) & 4,
                            isPinToTaskBar = int.Parse(actionProperty.Properties) & 8,
                            isPinToStartMenu = int.Parse(actionProperty.Properties) & 16,
                            isQuickLaunch = int.Parse(actionProperty.Properties) & 2,
                            IdFilterRule = assignedGroups.FirstOrDefault(r => r.DistinctName == actionProperty.DistinctName).IdFilterRule,
                            RevisionId = assignedGroups.FirstOrDefault(r => r.DistinctName == actionProperty.DistinctName).RevisionId
                        };
                        // Skips an application whose IdApplication is already in the list.
                        // Directly assigned applications and the first group-derived copy
                        // therefore win over later duplicates.
                        if (!assignedActions.Any(r => r.IdApplication == assignedApp.IdApplication)) assignedActions.Add(assignedApp);
                    }
                }
                if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), $"[VuemApplicationController.RetrieveAssignedEntityTasksList] Assigned applications list size for {item.IdSite}.{item.Name}: {assignedActions.Count}.");
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Things that should be processed at the completion of an Application Task
        /// </summary>
        protected override void OnTasksCompletion()
        {
            // Removed applications are reverted before the self-service list is rebuilt.
            RevertUserSelfAssignedApplicationsIfNeeded();
            ProcessApplicationListForSelfServices();
        }

        /// <summary>
        ///     Raised when Application Task is completed
        /// </summary>
        protected override void OnSingleEntityTaskCompletion(VUEMUserAssignedApplication action)
        {
            // Auto-launch is checked only during a logon run. Refreshes only log a debug message.
            if (IsLogin) //Only on logon
            {
                //Checks if application requires to be launched
                bool res = ((IVuemApplicationExecutor)new VuemApplicationExecutor(Logger, AgentSettings, action, false)).ProcessApplicationAutolaunch();
                if (!res) Logger.AddException(MiscUtils.GetCodePath(), $"Failed checking if application '{action.Name}' requires to be auto-launched. LogonItem: {_logonItemFullAssignedApps}.");
            }
            else if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), "NOT Only on logon, so skipping ProcessApplicationAutolaunch.");
        }

        /// <summary>
        ///     Reverts applications that have been removed since last execution.
        /// </summary>
        protected void RevertUserSelfAssignedApplicationsIfNeeded()
        {
            // Exits early if reverting of unassigned actions is off or the reverted-actions
            // history is empty. The lock is released before the history file is read.
            lock (RevertHistoryLock)
            {
                if (!RevertUnassignedEntityActions || RevertedActionsHistory.Count == 0)
               {
                    return;
                }
            }
            List<VUEMUserAssignedApplication> assignedAppsHistory;
            // Reads the stored application history. If the read fails, the error is logged and
            // nothing is reverted.
            if (!AgentHistoryController.GetTaskHistory<VUEMUserAssignedApplication>(VuemAgentTaskType.ApplicationActions, out assignedAppsHistory))
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"Error retrieving applications history for user: {_logonItemFullAssignedApps.Value}, {_logonItemFullAssignedApps.Key.Name}.");
                return;
            }
            if (assignedAppsHistory.Count == 0) return;

            IList<VUEMUserAssignedApplication> appsToBeReverted;
            // Both locks are held, in this order, so the executed and reverted histories are read
            // as one consistent snapshot. Apps to revert are those in the history file but in
            // neither list. For example, history ids {1,2,3} with reverted {2} and executed {3}
            // give {1}.
            lock (ActionsHistoryLock)
            {
                lock (RevertHistoryLock)
                {
                    //If any of the current assigned applications is not in the WEM User Applications History file, then it shouldn't be reverted, even if its id is in the WEM User Applications History file.
                    appsToBeReverted = assignedAppsHistory.Where(a => RevertedActionsHistory.Cast<VUEMUserAssignedApplication>().ToList().All(b => b.IdApplication != a.IdApplication)).ToList().Where(a => ActionsExecutionHistory.Cast<VUEMUserAssignedApplication>().ToList().All(b => b.IdApplication != a.IdApplication)).ToList();
                }
            }
            if (appsToBeReverted.Count == 0)
            {
                return;
            }
            if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), "Reverting user self-assigned application/s removed since last time it was executed.");
            // The history file is updated even when the revert reports failure.
            if (!RevertUnassignedEntityTaskList(appsToBeReverted, _logonItemFullAssignedApps)) Logger.AddException(MiscUtils.GetCodePath(), "Error reverting removed assigned applications.");

            //Updates WEM User Applications History file
            var appsInHistory = assignedAppsHistory.Where(a => RevertedActionsHistory.Cast<VUEMUserAssignedApplication>().ToList().All(b => b.IdApplication != a.IdApplication)).ToList();
            // An empty result clears the history entry instead of writing an empty list.
            if (appsInHistory.Count > 0)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), "Updating user assigned applications history file after reverting removed assigned applications.");
                AgentHistoryController.SetTaskHistory(VuemAgentTaskType.ApplicationActions, appsInHistory);
            }
            else
            {
                if (AgentSettings.AgentLogs.AgentDebugMode) Logger.AddEvent(MiscUtils.GetCodePath(), "Skip updating WEM user assigned applications history file after reverting removed assigned applications.");
                AgentHistoryController.ClearTaskHistory(VuemAgentTaskType.ApplicationActions);
            }
        }

        /// <summary>
        ///     Process app list for Self-Services
        /// </summary>
        protected void ProcessApplicationListForSelfServices()
        {
            //If not agent UI, do not process
            if (AgentSettings.RuntimeValues.RunningAgentType != VuemAgentType.Ui) return;

            //If neither start menu, desktop or app panel, do not process
            if (!AgentSettings.UiAgentOptions.AgentEnableApplicationsShortcuts && !AgentSettings.Kiosk.General.EnableAppPanel) return;

            //If silent refresh is enabled, do not process
            if (IsSilentRefresh) return;

            // The shared list is cleared before the empty-history check, so with no executed
            // applications it stays empty rather than keeping stale entries.
            AgentSettings.CompleteApplicationList.Clear();
            var atl = new ApplicationsSelfServiceHelper(Logger, AgentSettings, VuemUsrWorkingSet);
            IList<VUEMUserAssignedApplication> userSelfServices;
            lock (ActionsHistoryLock)
            {
                if (ActionsExecutionHistory.Count == 0)
                {
                    //There are no assigned apps to list, returning
                    return;
                }

                // Takes a snapshot, under the lock, of executed applications that the helper's
                // ShowInSelfServices predicate accepts.
                userSelfServices = ActionsExecutionHistory.Cast<VUEMUserAssignedApplication>().Where(atl.ShowInSelfServices).ToList();
            }

            // Filtering and appending run outside the lock, on the snapshot taken above.
            atl.FilterApplicationList(userSelfServices).ToList().ForEach(app => AgentSettings.CompleteApplicationList.Add(app));
        }

        #endregion
    }
}
