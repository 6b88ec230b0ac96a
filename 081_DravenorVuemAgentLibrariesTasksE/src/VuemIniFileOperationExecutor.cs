using Dravenor.Vuem.Common.Libraries;
using System;
using Dravenor.Utilities.Utils;
using Dravenor.Utilities.Common;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Represents a VuemIniFileOperationExecutor object
    /// </summary>
    public class VuemIniFileOperationExecutor : VuemTaskExecutor<VUEMUserAssignedIniFileOp>
    {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="VuemIniFileOperationExecutor"/> class.
        /// </summary>
        public VuemIniFileOperationExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedIniFileOp action, bool previouslyProcessed = false) : base(logger, agentSettings, action, previouslyProcessed)
        {
            Entity = VuemEntityType.IniFileOp;
        }
        #endregion

        #region overridden and protected methods
        /// <summary>
        /// Process the execution of the associated task
        /// </summary>
        /// <returns>Returns True on success, False otherwise</returns>
        protected override bool ExecuteAssociatedTaskMethod()
        {
            //needed to account for the dynamic token values.
            string dstPath = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);
            // Expansion runs before token replacement here too, matching the order used by the
            // file system executor.
            dstPath = DynamicTokensController.ReplaceDynamicTokens(dstPath);
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemIniFileOperationExecutor001, CurrentAction.Name, CurrentAction.IdIniFileOp, CurrentAction.ActionType));
            }
            try
            {
                // Write is the only operation; any other type value is handled as a write.
                switch (CurrentAction.ActionType)
                {
                    case VUEMIniFileOperationTypes.Write:
                    default:
                        return ExecuteWriteIniFile(dstPath);
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Executes the Write operation of the INI file
        /// </summary>
        /// <param name="iniTgPath">Target INI file path</param>
        /// <returns>Returns True on success otherwise False</returns>
        protected bool ExecuteWriteIniFile(string iniTgPath)
        {
            // Always returns true, because WriteIniFileValue reports nothing back; only an
            // exception, caught by the caller, produces false.
            WriteIniFileValue(iniTgPath);
            //method globally succeeded
            return true;
        }

        /// <summary>
        /// Process Write operation on the target INI file
        /// </summary>
        /// <param name="iniTgPath">Target INI file path</param>
        protected void WriteIniFileValue(string iniTgPath)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemIniFileOperationExecutor002, CurrentAction.Name, CurrentAction.IdIniFileOp));
            }
            INIHelper MyIni = new INIHelper(iniTgPath);
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(Resources.Strings.VuemIniFileOperationExecutor003, CurrentAction.Name, CurrentAction.IdIniFileOp));
            }
            // The section, key and value each get token replacement, but unlike the path they do
            // not get environment variable expansion.
            MyIni.Write(DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetSectionName), DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetValueName), DynamicTokensController.ReplaceDynamicTokens(CurrentAction.TargetValue));
        }
        #endregion
    }
}
