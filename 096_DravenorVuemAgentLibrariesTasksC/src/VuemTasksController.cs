using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    /// Shared processing of one entity type for every item (user or group) of the working set:
    /// retrieves the assigned actions, reverts the ones removed since the last run (history kept
    /// per item by the agent history controller), evaluates each action's filter rule and runs
    /// the executor that the descendant controller builds, then stores the new history.
    /// </summary>
    public abstract class VuemTasksController<T> : IVuemTasksController where T : struct
    {
        /// <summary>
        /// Name of the advanced option that places an action in the advanced execution order.
        /// </summary>
        protected const string AdvancedExecOrderSettingName = "ExecOrder";

        private static readonly PropertyInfo[] EntityProperties = typeof(T).GetProperties();

        private static readonly PropertyInfo EntityIdProperty = EntityProperties.FirstOrDefault(p => p.PropertyType == typeof(long) && p.Name.StartsWith("Id") && p.Name != "IdSite" && p.Name != "IdFilterRule" && p.Name != "IdUiAction");

        private readonly Dictionary<string, KeyValuePair<VUEMItem, string>> _itemsByName = new Dictionary<string, KeyValuePair<VUEMItem, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Items whose assigned actions could not be read: their history is left as it is.
        /// </summary>
        private readonly HashSet<string> _failedItems = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        protected VuemTasksController(ILogger logger, IAgentSettings agentSettings, ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet, AgentExecutionContext executionContext, AgentRefreshType refreshType)
        {
            Logger = logger;
            AgentSettings = agentSettings;
            VuemUsrWorkingSet = vuemUsrWorkingSet ?? new ConcurrentDictionary<VUEMItem, string>();
            ExecutionContext = executionContext;
            RefreshType = refreshType;
            AgentHistoryController = new VuemAgentHistoryController(logger, agentSettings);
            FilterController = new VuemFilterController(logger, agentSettings);
            ActionList = new List<KeyValuePair<T, VUEMItem>>();
            ActionsExecutionHistory = new List<T>();
            RevertedActionsHistory = new List<T>();
        }

        #region Properties

        protected ILogger Logger { get; private set; }

        protected IAgentSettings AgentSettings { get; private set; }

        protected ConcurrentDictionary<VUEMItem, string> VuemUsrWorkingSet { get; private set; }

        protected AgentExecutionContext ExecutionContext { get; private set; }

        protected AgentRefreshType RefreshType { get; private set; }

        protected VuemEntityType Entity { get; set; }

        protected VuemAgentTaskType TaskType { get; set; }

        protected string EntityFriendlyName => Entity.ToString();

        protected VuemAgentHistoryController AgentHistoryController { get; private set; }

        protected IVuemFilterController FilterController { get; set; }

        /// <summary>
        /// Every assigned action retrieved for the working set, with the item it came from.
        /// </summary>
        protected List<KeyValuePair<T, VUEMItem>> ActionList { get; private set; }

        /// <summary>
        /// The actions applied (or found already applied) in this run, guarded by ActionsHistoryLock.
        /// </summary>
        protected List<T> ActionsExecutionHistory { get; private set; }

        /// <summary>
        /// The actions reverted in this run, guarded by RevertHistoryLock.
        /// </summary>
        protected List<T> RevertedActionsHistory { get; private set; }

        protected readonly object ActionsHistoryLock = new object();

        protected readonly object RevertHistoryLock = new object();

        /// <summary>
        /// The agent setting that reverts the actions of this entity that are no longer assigned.
        /// </summary>
        protected bool RevertUnassignedEntityActions
        {
            get
            {
                var revert = AgentSettings.RevertProcessing;
                switch (Entity)
                {
                    case VuemEntityType.Application: return revert.RevertUnassignedVuemApps;
                    case VuemEntityType.Printer: return revert.RevertUnassignedVuemPrinters;
                    case VuemEntityType.NetworkDrive: return revert.RevertUnassignedVuemNetDrives;
                    case VuemEntityType.VirtualDrive:
                    case VuemEntityType.AssignedVirtualDrive: return revert.RevertUnassignedVuemVirtualDrives;
                    case VuemEntityType.RegistryEntry: return revert.RevertUnassignedVuemRegValues;
                    case VuemEntityType.EnvironmentVariable: return revert.RevertUnassignedVuemEnvVariables;
                    case VuemEntityType.Port: return revert.RevertUnassignedVuemPorts;
                    case VuemEntityType.IniFile: return revert.RevertUnassignedVuemIniFilesOps;
                    case VuemEntityType.ExternalTask: return revert.RevertUnassignedVuemExtTasks;
                    case VuemEntityType.FileOrFolderOperation: return revert.RevertUnassignedVuemFileSystemOps;
                    case VuemEntityType.UserDsn:
                    case VuemEntityType.AssignedUserDsn: return revert.RevertUnassignedVuemUserDsNs;
                    case VuemEntityType.FileAssociation: return revert.RevertUnassignedVuemFileAssocs;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// The agent setting that reverts a previously applied action whose filter no longer
        /// passes.
        /// </summary>
        protected bool EnforceEntityFiltersProcessing
        {
            get
            {
                var filters = AgentSettings.FiltersProcessing;
                switch (Entity)
                {
                    case VuemEntityType.Application: return filters.EnforceAppsFiltersProcessing;
                    case VuemEntityType.Printer: return filters.EnforcePrintersFiltersProcessing;
                    case VuemEntityType.NetworkDrive: return filters.EnforceNetDrivesFiltersProcessing;
                    case VuemEntityType.VirtualDrive:
                    case VuemEntityType.AssignedVirtualDrive: return filters.EnforceVirtualDrivesFiltersProcessing;
                    case VuemEntityType.RegistryEntry: return filters.EnforceRegValuesFiltersProcessing;
                    case VuemEntityType.EnvironmentVariable: return filters.EnforceEnvVariablesFiltersProcessing;
                    case VuemEntityType.Port: return filters.EnforcePortsFiltersProcessing;
                    case VuemEntityType.IniFile: return filters.EnforceIniFilesOpsFiltersProcessing;
                    case VuemEntityType.ExternalTask: return filters.EnforceExtTasksFiltersProcessing;
                    case VuemEntityType.FileOrFolderOperation: return filters.EnforceFileSystemOpsFiltersProcessing;
                    case VuemEntityType.UserDsn:
                    case VuemEntityType.AssignedUserDsn: return filters.EnforceUserDsNsFiltersProcessing;
                    case VuemEntityType.FileAssociation: return filters.EnforceFileAssocsFiltersProcessing;
                    default: return false;
                }
            }
        }

        protected bool IsLogin => ExecutionContext == AgentExecutionContext.Login;

        protected bool IsLogoff => ExecutionContext == AgentExecutionContext.Logoff;

        protected bool IsRefresh => ExecutionContext == AgentExecutionContext.Refresh;

        protected bool IsReconnect => ExecutionContext == AgentExecutionContext.Reconnection;

        protected bool IsDisconnect => ExecutionContext == AgentExecutionContext.Disconnect;

        protected bool IsLock => ExecutionContext == AgentExecutionContext.Lock;

        protected bool IsUnlock => ExecutionContext == AgentExecutionContext.Unlock;

        /// <summary>
        /// Event-triggered and ad hoc runs process only the triggered actions, so they neither
        /// revert the others nor replace the stored history.
        /// </summary>
        protected bool IsEventTriggered => ExecutionContext == AgentExecutionContext.EventTriggered || ExecutionContext == AgentExecutionContext.AdhocRefresh;

        protected bool IsSilentRefresh => RefreshType == AgentRefreshType.Silent;

        #endregion

        #region IVuemTasksController

        /// <summary>
        /// Builds ActionList from every item of the working set and hands it to
        /// SaveActionsToDataRepo.
        /// </summary>
        public void RetrieveEntityActions()
        {
            ActionList.Clear();
            _itemsByName.Clear();
            _failedItems.Clear();
            foreach (var item in VuemUsrWorkingSet.OrderBy(i => i.Key.Priority).ToList())
            {
                IList<T> assignedActions;
                if (!RetrieveAssignedEntityTasksList(item.Key, out assignedActions))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - Unable to retrieve assigned actions for {item.Value}.");
                    _failedItems.Add(item.Key.Name ?? string.Empty);
                    continue;
                }

                assignedActions = ExpandGenericEntityTasks(assignedActions);
                SortActionsList(assignedActions, item);
                _itemsByName[item.Key.Name ?? string.Empty] = item;
                foreach (var action in assignedActions)
                    ActionList.Add(new KeyValuePair<T, VUEMItem>(action, item.Key));

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - {assignedActions.Count} assigned actions for {item.Value}.");
            }

            SaveActionsToDataRepo();
        }

        /// <summary>
        /// Reverts what is no longer assigned, then applies the assigned actions item by item, in
        /// the order SortActionsList and CreateGlobalItemEntityActionList give, and stores the new
        /// history of each item.
        /// </summary>
        public void ProcessEntityActions()
        {
            try
            {
                BeforeActionsProcessing();
                RetrieveEntityActions();
                AlignActions();

                var histories = new Dictionary<string, List<T>>(StringComparer.OrdinalIgnoreCase);
                if (!IsEventTriggered)
                {
                    EnsureHistoryLocation();
                    histories = ReadItemsHistories();
                    RevertUnassignedActions(histories);
                }

                foreach (var itemName in _itemsByName.Keys.ToList())
                {
                    List<T> history;
                    if (!histories.TryGetValue(itemName, out history))
                    {
                        history = new List<T>();
                        histories[itemName] = history;
                    }

                    ProcessItemActions(_itemsByName[itemName], history);
                }

                if (!IsEventTriggered)
                {
                    foreach (var history in histories)
                    {
                        if (history.Value.Count > 0)
                            AgentHistoryController.SetTaskHistory(TaskType, history.Key, history.Value);
                        else if (!AgentHistoryController.ClearRemovedWorkingSetItemHistory(history.Key, TaskType) && AgentSettings.AgentLogs.AgentDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - No history location to clear for {history.Key}.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - Processing failed: {ex.Message}");
            }
            finally
            {
                // Runs after a failure too, so the completion signals are always given.
                OnTasksCompletion();
            }
        }

        #endregion

        #region Descendant hooks

        protected abstract EntityTaskResult ExecuteEntityTask(T action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed);

        protected abstract bool ExecuteRevertEntityTask(T action, KeyValuePair<VUEMItem, string> item);

        protected abstract bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<T> assignedActions);

        /// <summary>
        /// Keeps the order the repository returned.
        /// </summary>
        protected virtual void SortActionsList(IList<T> assignedActions, KeyValuePair<VUEMItem, string> item)
        {
        }

        /// <summary>
        /// One sequence with every action, run in order.
        /// </summary>
        protected virtual IList<IEnumerable<T>> CreateGlobalItemEntityActionList(IList<T> assignedActions)
        {
            return new List<IEnumerable<T>> { assignedActions };
        }

        protected virtual void AlignActions()
        {
        }

        protected virtual void BeforeActionsProcessing()
        {
        }

        protected virtual void OnTasksCompletion()
        {
        }

        protected virtual void OnSingleEntityTaskCompletion(T action)
        {
        }

        protected virtual void SaveActionsToDataRepo()
        {
        }

        /// <summary>
        /// A generic task stands for a file of task lists bound to client or computer names.
        /// </summary>
        protected virtual bool IsEntityTaskGeneric(T entityTask)
        {
            return false;
        }

        protected virtual string GetGenericEntityFileName(T entityTask)
        {
            return null;
        }

        protected virtual bool ShouldProcessGenericEntityBoundObject(SerializableKeyValuePair<string, List<T>> obj)
        {
            return false;
        }

        #endregion

        #region Helpers for descendants

        protected EntityTaskResult ProcessEntityTaskExecution(IVuemTaskExecutor executor)
        {
            var result = executor.ProcessVuemTask();
            if (executor.RefreshRequired && AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - Task requires a {executor.RefreshType} refresh.");
            return result;
        }

        protected bool ProcessEntityRevertTaskExecution(IVuemTaskExecutor executor)
        {
            return executor.ProcessVuemRevertTask();
        }

        /// <summary>
        /// Reverts each action for the item; the ones reverted are added to RevertedActionsHistory.
        /// Returns false when any revert failed.
        /// </summary>
        protected bool RevertUnassignedEntityTaskList(IList<T> actions, KeyValuePair<VUEMItem, string> item)
        {
            var rVal = true;
            foreach (var action in actions)
            {
                bool reverted;
                try
                {
                    reverted = ExecuteRevertEntityTask(action, item);
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    reverted = false;
                }

                if (reverted)
                {
                    lock (RevertHistoryLock)
                    {
                        RevertedActionsHistory.Add(action);
                    }
                }
                else
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - Unable to revert '{GetValue<string>(action, "Name")}' for {item.Value}.");
                    rVal = false;
                }
            }
            return rVal;
        }

        /// <summary>
        /// The advanced options stored as xml in the action's Reserved01 (an optional leading "F"
        /// is dropped); empty when the action has none or they can't be read.
        /// </summary>
        protected List<VUEMActionAdvancedOption> ExtractEntityAdvancedSettings(T action)
        {
            var options = GetValue<string>(action, "Reserved01");
            if (!string.IsNullOrEmpty(options) && options.StartsWith("F"))
                options = options.Substring(1);
            if (string.IsNullOrEmpty(options))
                return new List<VUEMActionAdvancedOption>();

            try
            {
                return XmlSerialization.DeserializeObject<List<VUEMActionAdvancedOption>>(options) ?? new List<VUEMActionAdvancedOption>();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return new List<VUEMActionAdvancedOption>();
            }
        }

        /// <summary>
        /// Sorts by the ExecOrder advanced option (0 when missing); equal orders keep their place.
        /// </summary>
        protected void SortActionsListWithAdvancedExecOrder(IList<T> assignedActions, KeyValuePair<VUEMItem, string> item)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - Sorting actions by advanced execution order for: {item.Value}");

            assignedActions.Sort((first, second) => GetAdvancedExecOrder(first).CompareTo(GetAdvancedExecOrder(second)));
        }

        /// <summary>
        /// One sequence per advanced execution order, in ascending order.
        /// </summary>
        protected IList<IEnumerable<T>> CreateGlobalItemEntityActionListWithAdvancedExecOrder(IList<T> assignedActions)
        {
            return assignedActions.GroupBy(GetAdvancedExecOrder).OrderBy(g => g.Key).Select(g => (IEnumerable<T>)g.ToList()).ToList();
        }

        protected int GetEntityActionType(T entityTask)
        {
            return GetValue<int>(entityTask, "ActionType");
        }

        protected string GetEntityTargetPath(T entityTask)
        {
            return GetValue<string>(entityTask, "TargetPath");
        }

        #endregion

        #region Private methods

        private int GetAdvancedExecOrder(T action)
        {
            int order;
            var option = ExtractEntityAdvancedSettings(action).FirstOrDefault(o => o.Name == AdvancedExecOrderSettingName);
            return int.TryParse(option.Value, out order) ? order : 0;
        }

        private static TV GetValue<TV>(T action, string propertyName)
        {
            var property = EntityProperties.FirstOrDefault(p => p.Name == propertyName);
            return property == null ? default(TV) : (TV)property.GetValue(action, null);
        }

        private static long GetEntityId(T action)
        {
            return EntityIdProperty == null ? 0L : (long)EntityIdProperty.GetValue(action, null);
        }

        private static bool SameEntity(T first, T second)
        {
            return GetEntityId(first) == GetEntityId(second);
        }

        /// <summary>
        /// Replaces each generic task by the tasks of its file's lists that are bound to this
        /// session. A file that can't be read leaves the generic task out.
        /// </summary>
        private IList<T> ExpandGenericEntityTasks(IList<T> assignedActions)
        {
            if (!assignedActions.Any(IsEntityTaskGeneric))
                return assignedActions;

            var expanded = new List<T>();
            foreach (var action in assignedActions)
            {
                if (!IsEntityTaskGeneric(action))
                {
                    expanded.Add(action);
                    continue;
                }

                try
                {
                    var fileName = Environment.ExpandEnvironmentVariables(GetGenericEntityFileName(action) ?? string.Empty);
                    var boundObjects = XmlSerialization.DeserializeObject<List<SerializableKeyValuePair<string, List<T>>>>(File.ReadAllText(fileName));
                    foreach (var boundObject in boundObjects.Where(ShouldProcessGenericEntityBoundObject))
                        expanded.AddRange(boundObject.Value.Where(t => !expanded.Any(e => SameEntity(e, t))));
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - Unable to read generic entity file of '{GetValue<string>(action, "Name")}': {ex.Message}");
                }
            }
            return expanded;
        }

        private void EnsureHistoryLocation()
        {
            try
            {
                using (Registry.CurrentUser.CreateSubKey(AgentSettings.AgentValues.TasksExecCacheLocation))
                {
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// The stored history of every item processed now or in an earlier run, but for the items
        /// whose actions could not be read. Item names are compared as the registry does, ignoring
        /// case.
        /// </summary>
        private Dictionary<string, List<T>> ReadItemsHistories()
        {
            var histories = new Dictionary<string, List<T>>(StringComparer.OrdinalIgnoreCase);
            List<VUEMItem> previousItems;
            AgentHistoryController.GetPreviousTasksItems(TaskType, out previousItems);
            var names = _itemsByName.Keys.Union((previousItems ?? new List<VUEMItem>()).Select(i => i.Name), StringComparer.OrdinalIgnoreCase).Except(_failedItems, StringComparer.OrdinalIgnoreCase).ToList();
            foreach (var name in names)
            {
                List<T> history;
                try
                {
                    if (!AgentHistoryController.GetTaskHistory(TaskType, name, out history))
                        history = new List<T>();
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - Unable to read history of {name}: {ex.Message}");
                    history = new List<T>();
                }
                histories[name] = history;
            }
            return histories;
        }

        /// <summary>
        /// An action in an item's history that no item assigns any more is reverted (when the
        /// agent setting allows it) and leaves the history; one whose revert failed stays for the
        /// next run. Event-triggered runs don't come here.
        /// </summary>
        private void RevertUnassignedActions(Dictionary<string, List<T>> histories)
        {
            foreach (var history in histories)
            {
                // An action the item no longer assigns leaves its history; it is reverted only when
                // no other item assigns it either.
                history.Value.RemoveAll(h => !ActionList.Any(a => string.Equals(a.Value.Name, history.Key, StringComparison.OrdinalIgnoreCase) && SameEntity(a.Key, h)) && ActionList.Any(a => SameEntity(a.Key, h)));
                var unassigned = history.Value.Where(h => !ActionList.Any(a => SameEntity(a.Key, h))).ToList();
                if (unassigned.Count == 0)
                    continue;

                if (RevertUnassignedEntityActions)
                {
                    KeyValuePair<VUEMItem, string> item;
                    if (!_itemsByName.TryGetValue(history.Key, out item))
                        item = new KeyValuePair<VUEMItem, string>(new VUEMItem { Name = history.Key }, history.Key);

                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - Reverting {unassigned.Count} unassigned actions of {item.Value}.");

                    RevertUnassignedEntityTaskList(unassigned, item);
                    lock (RevertHistoryLock)
                    {
                        unassigned = unassigned.Where(u => RevertedActionsHistory.Any(r => SameEntity(r, u))).ToList();
                    }
                }

                history.Value.RemoveAll(h => unassigned.Any(u => SameEntity(u, h)));
            }
        }

        /// <summary>
        /// Applies the item's actions whose filter passes and keeps its history in step: applied
        /// actions replace their earlier entry, filter-denied ones are reverted when the filters
        /// are enforced.
        /// </summary>
        private void ProcessItemActions(KeyValuePair<VUEMItem, string> item, List<T> history)
        {
            var assignedActions = ActionList.Where(a => Equals(a.Value, item.Key)).Select(a => a.Key).ToList();
            foreach (var sequence in CreateGlobalItemEntityActionList(assignedActions))
            {
                foreach (var action in sequence.ToList())
                {
                    var result = ProcessEntityAction(action, item, history);
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - '{GetValue<string>(action, "Name")}' for {item.Value}: {result}");
                }
            }
        }

        private EntityTaskResult ProcessEntityAction(T action, KeyValuePair<VUEMItem, string> item, List<T> history)
        {
            var previous = history.Where(h => SameEntity(h, action)).ToList();
            try
            {
                if (!FilterController.GetFilterRuleState(GetValue<long>(action, "IdFilterRule")))
                {
                    if (previous.Count == 0 || IsEventTriggered)
                        return EntityTaskResult.FilterDenied;
                    if (!EnforceEntityFiltersProcessing)
                        return EntityTaskResult.FilterDenied | EntityTaskResult.EntityActionFilterRevertDisabled;

                    if (!RevertUnassignedEntityTaskList(previous, item))
                        return EntityTaskResult.FilterDenied | EntityTaskResult.EntityActionFilterRevertError;
                    history.RemoveAll(h => SameEntity(h, action));
                    return EntityTaskResult.FilterDenied | EntityTaskResult.EntityActionFilterRevertSuccess;
                }

                var previouslyProcessed = previous.Any(h => GetValue<long>(h, "RevisionId") == GetValue<long>(action, "RevisionId"));
                var result = ExecuteEntityTask(action, item, previouslyProcessed);
                if ((result & (EntityTaskResult.Success | EntityTaskResult.AlreadyExecuted)) != 0)
                {
                    history.RemoveAll(h => SameEntity(h, action));
                    history.Add(action);
                    lock (ActionsHistoryLock)
                    {
                        ActionsExecutionHistory.Add(action);
                    }
                    OnSingleEntityTaskCompletion(action);
                }
                return result | EntityTaskResult.FilterValidated;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), $"{EntityFriendlyName} - '{GetValue<string>(action, "Name")}' failed: {ex.Message}");
                return EntityTaskResult.ExceptionThrown;
            }
        }

        #endregion
    }
}
