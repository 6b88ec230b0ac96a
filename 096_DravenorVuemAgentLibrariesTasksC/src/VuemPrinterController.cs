/*
 * Builds the printer task list for one user item, runs or reverts each printer action through a
 * VuemPrinterExecutor, and decides which generic, name-bound printer entries apply to this
 * machine. Direct printer assignments come first. Printer-type action group properties are then
 * deduplicated, matched to the site's printer definitions, and added as new entries whose default
 * flag is read from the property text and whose filter rule and revision come from the group. When
 * the tasks finish, a shared event in the agent settings is signalled. Entries with action type 1
 * are handled as generic, keyed by their target path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Agent.Libraries;
using Dravenor.Common.Data;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{

    public class VuemPrinterController : VuemTasksController<VUEMUserAssignedPrinter>
    {

        #region CTR

        /// <summary>
        /// Sets the entity kind and task type that the base controller works with; the other
        /// arguments pass straight through to the base constructor.
        /// </summary>
        public VuemPrinterController(ILogger logger,
                                    IAgentSettings agentSettings,
                                    ConcurrentDictionary<VUEMItem, string> vuemUsrWorkingSet,
                                    AgentExecutionContext executionContext = AgentExecutionContext.AgentService,
                                    AgentRefreshType refreshType = AgentRefreshType.AgentStartup) : base(logger, agentSettings, vuemUsrWorkingSet, executionContext, refreshType)
        {
            Entity = VuemEntityType.VUEMPrinters;
            TaskType = VuemAgentTaskType.Printers;
        }

        #endregion

        #region Functions

        protected override EntityTaskResult ExecuteEntityTask(VUEMUserAssignedPrinter action, KeyValuePair<VUEMItem, string> item, bool previouslyProcessed)
        {
            // Each call makes a fresh executor tied to the working-set entry and passes on the
            // previouslyProcessed flag; the base helper runs it and returns its result.
            IVuemTaskExecutor executor = new VuemPrinterExecutor(Logger, AgentSettings, action, previouslyProcessed) { AssociatedItem = item };

            return ProcessEntityTaskExecution(executor);
        }

        protected override bool ExecuteRevertEntityTask(VUEMUserAssignedPrinter action, KeyValuePair<VUEMItem, string> item)
        {
            // Revert always builds its executor with the previously-processed flag set to false.
            IVuemTaskExecutor executor = new VuemPrinterExecutor(Logger, AgentSettings, action, false) { AssociatedItem = item };

            return ProcessEntityRevertTaskExecution(executor);
        }

        /// <summary>
        /// Returns true with the merged list, or false if any repository call, lookup or parse
        /// throws.
        /// </summary>
        protected override bool RetrieveAssignedEntityTasksList(VUEMItem item, out IList<VUEMUserAssignedPrinter> assignedActions)
        {
            assignedActions = new List<VUEMUserAssignedPrinter>();

            try
            {
                // Retrieve assigned Printers
                assignedActions = AgentSettings.DataRepository.GetVuemUserAssignedPrintersList(item.Name).ToList();

                // Logging
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.UserPrinterTaskPart1), item.IdSite, item.Name, assignedActions.Count));

                // Retrieve action group properties
                var assignedActionGroups = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsPropertiesList(item.Name).Where(_ => _.ActionType == (int)VuemValues.ActionType.Printers).ToList();

                // Logging
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.UserPrinterTaskPart2), item.IdSite, item.Name, assignedActionGroups.Count));

                // Remove duplicate action group properties
                List<VUEMAssignedActionGroupProperty> resultAssignedActionGroups = new List<VUEMAssignedActionGroupProperty>();

                foreach (var actionGroup in assignedActionGroups)
                {
                    // Only the first occurrence of each action group ID and printer ID pair is kept,
                    // so a group that lists several printers adds each of them.
                    if (!resultAssignedActionGroups.Any(_ => _.IdActionGroup == actionGroup.IdActionGroup && _.IdAction == actionGroup.IdAction))
                    {
                        resultAssignedActionGroups.Add(actionGroup);
                    }
                }

                // Logging
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.UserPrinterTaskPart3), item.IdSite, item.Name, resultAssignedActionGroups.Count));

                // Only printer definitions of the item's own site can be matched, so a group
                // property naming a printer of another site adds nothing.
                var printers = AgentSettings.DataRepository.GetVuemPrintersList().Where(_ => _.IdSite.Equals(item.IdSite)).ToList();

                var assignedActionGroupsList = AgentSettings.DataRepository.GetVuemUserAssignedActionGroupsList(item.Name).ToList();

                // Add remaining Printers from action groups to the list of assigned Printers
                foreach (var actionGroup in resultAssignedActionGroups)
                {
                    // The property's action ID is the printer ID; its Properties text holds the
                    // printer flags, read for the default bit below.
                    var printer = printers.FirstOrDefault(_ => _.IdPrinter == actionGroup.IdAction);

                    // FirstOrDefault yields the default value when no printer of this site has the
                    // ID, and such a property is skipped.
                    if (!printer.Equals(default(VUEMPrinter)))
                    {
                        // isDefault is the low bit of Properties parsed as an integer: "3" gives 3
                        // & 1 = 1 and "2" gives 0. Text that is not an integer throws, and the
                        // method returns false. Credentials and paths are copied from the
                        // definition; filter rule and revision come from the first assigned group
                        // entry with the same group ID.
                        var newAction = new VUEMUserAssignedPrinter
                        {
                            IdSite = printer.IdSite,
                            IdPrinter = printer.IdPrinter,
                            ActionType = printer.ActionType,
                            Description = printer.Description,
                            Name = printer.Name,
                            DisplayName = printer.DisplayName,
                            State = 1,
                            Reserved01 = printer.Reserved01,
                            UseExtCredentials = printer.UseExtCredentials,
                            TargetPath = printer.TargetPath,
                            ExtLogin = printer.ExtLogin,
                            ExtPassword = printer.ExtPassword,
                            isDefault = int.Parse(actionGroup.Properties) & 1,
                            IdFilterRule = assignedActionGroupsList.FirstOrDefault(_ => _.IdActionGroup.Equals(actionGroup.IdActionGroup)).IdFilterRule,
                            RevisionId = assignedActionGroupsList.FirstOrDefault(_ => _.IdActionGroup.Equals(actionGroup.IdActionGroup)).RevisionId
                        };

                        // A printer ID already present, whether assigned directly or added by an
                        // earlier group, is not added again. The first entry therefore decides the
                        // default flag and the filter rule.
                        if (!assignedActions.Any(_ => _.IdPrinter.Equals(newAction.IdPrinter)))
                        {
                            assignedActions.Add(newAction);
                        }
                    }
                }

                // Logging
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.UserPrinterTaskPart4), item.IdSite, item.Name, assignedActions.Count));
            }
            catch (Exception)
            {
                // The out list keeps whatever was assigned before the throw, so a false result can
                // come with the direct printers already in it.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Signals the VuemPrintersProcessingCompleted event held in the shared agent settings, so
        /// anything waiting on it can go on once printer tasks are done.
        /// </summary>
        protected override void OnTasksCompletion()
        {
            // Set phasing-out event
            AgentSettings.VuemPrintersProcessingCompleted.Set();
        }

        protected override bool IsEntityTaskGeneric(VUEMUserAssignedPrinter entityTask)
        {
            // An entry counts as generic only when its action type is exactly 1.
            return GetEntityActionType(entityTask) == 1;
        }

        protected override string GetGenericEntityFileName(VUEMUserAssignedPrinter entityTask)
        {
            // A generic printer entry is identified by its target path, which serves as its file
            // name.
            return GetEntityTargetPath(entityTask);
        }

        /// <summary>
        /// The key of the bound object is a machine or client name, and it is compared
        /// case-insensitively under the current culture. Example: a key "ws01" matches a runtime
        /// name "WS01".
        /// </summary>
        protected override bool ShouldProcessGenericEntityBoundObject(SerializableKeyValuePair<string, List<VUEMUserAssignedPrinter>> obj)
        {
            var entityObj = obj.Key;
            var isForComputer = string.Equals(entityObj, AgentSettings.RuntimeValues.ClientName, StringComparison.CurrentCultureIgnoreCase);
            var isForClient = string.Equals(entityObj, AgentSettings.RuntimeValues.ComputerName, StringComparison.CurrentCultureIgnoreCase);

            // A key that matches neither runtime name is skipped without any log entry.
            if (!isForClient && !isForComputer)
            {
                return false;
            }

            // Logging
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.PartOfSM30EntityProcessMessageTemplate), isForClient ? Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.PartOfSM30ForComputerEntityProcessMessage) : Resources.GetValue(Vuem.Agent.Libraries.Properties.Strings.PartOfSM30ForClientEntityProcessMessage), obj.Key));

            // The debug message variant depends only on whether the key matched the runtime
            // computer name; the key itself is logged either way.
            return true;
        }
        #endregion
    }

}
