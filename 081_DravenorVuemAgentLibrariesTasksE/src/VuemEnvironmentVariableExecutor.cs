
/*
 * Applies and reverts a user-assigned environment variable action. ExecuteAssociatedTaskMethod and
 * ProcessAssociatedRevertTaskMethod override hooks of VuemTaskExecutor. On execute, the configured
 * value has environment variables expanded, then dynamic tokens replaced, and is then written at
 * the scope named by VariableType. On revert, the same variable is deleted at that scope by
 * writing null. Both paths log any exception and return false, and otherwise return true.
 */
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using System;
using System.Diagnostics;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Agents.Configuration;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    public class VuemEnvironmentVariableExecutor : VuemTaskExecutor<VUEMUserAssignedEnvVariable>
    {
        public VuemEnvironmentVariableExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedEnvVariable action, bool previouslyProcessed = false)
            : base(logger, agentSettings, action, previouslyProcessed)
        {
            Entity = VuemEntityType.EnvVariableTask;
        }

        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            // This entry log is written whether or not debug mode is on; only the detail line
            // below depends on it.
            Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("[REVERT] Entering method for Env Variable. Name: '{0}' Id: {1}", CurrentAction.Name, CurrentAction.IdEnvVariable));

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("[DEBUG] Task details for Env Variable. Name: '{0}' Id: {1} Action: {2}", CurrentAction.Name,
                                                                        CurrentAction.IdEnvVariable, CurrentAction.ActionType));
            }

            // ...the only supported action for the 'Revert' sequence is 'DELETE' variable...
            return RemoveExistingEnvironmentVariableIfAny();
        }

        /// <summary>
        /// Removing a variable that does not exist is not an error, so this returns true in that
        /// case as well.
        /// </summary>
        protected bool RemoveExistingEnvironmentVariableIfAny()
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("[DEBUG] Deleting Env Variable. Name: '{0}' Id: {1}", CurrentAction.Name, CurrentAction.IdEnvVariable));
                }

                // A null value makes Environment.SetEnvironmentVariable delete the variable at the
                // target scope instead of setting it to an empty string.
                SetEnvironmentVariable(CurrentAction, null);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack, and false reports the
                // failure to the caller.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }


            return true;
        }

        protected override bool ExecuteAssociatedTaskMethod()
        {
            // ExpandEnvironmentVariables runs on the raw configured value, and
            // ReplaceDynamicTokens then runs on its result.
            string envVarValue = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.VariableValue));

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("[DEBUG] Task details for Env Variable. Name: '{0}' Id: {1} Action: {2}", CurrentAction.Name,
                                                                       CurrentAction.IdEnvVariable, CurrentAction.ActionType));
            }

            // Only supported Action Type is 'SET'...
            return ExecuteSetEnvironmentVariable(envVarValue);
        }

        protected bool ExecuteSetEnvironmentVariable(string enVarValue)
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("[DEBUG] Trying to apply Env Variable settings. Name: '{0}' Id: {1}", CurrentAction.Name, CurrentAction.IdEnvVariable));
                }

                SetEnvironmentVariable(CurrentAction, enVarValue);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

            return true;
        }

        protected void SetEnvironmentVariable(VUEMUserAssignedEnvVariable myEnvVar, string enVarValue)
        {
            // The match is exact and case-sensitive: "Process" and "Machine" pick those scopes,
            // while anything else, including null or "machine", falls back to User.
            var target = myEnvVar.VariableType == "Process" ? EnvironmentVariableTarget.Process :
                        (myEnvVar.VariableType == "Machine" ? EnvironmentVariableTarget.Machine : EnvironmentVariableTarget.User);

            // Machine scope writes machine-wide settings and usually needs administrator rights; a
            // refusal throws, and the calling method catches it and returns false.
            Environment.SetEnvironmentVariable(myEnvVar.VariableName, enVarValue, target);
        }
    }
}
