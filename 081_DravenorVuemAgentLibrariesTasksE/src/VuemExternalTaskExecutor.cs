
/*
 * Launches an external program for a user-assigned external task. The target path and any
 * arguments have environment variables expanded, then dynamic tokens replaced. A missing or
 * unreachable target only logs a warning, and the start is still attempted. The process is started
 * through the shell, hidden or shown, and can optionally be waited on for up to TimeOut seconds.
 * Any exception reaches ExecuteAssociatedTaskMethod, which logs it and returns false.
 */
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Diagnostics;
using Dravenor.Agents.Configuration;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    public class VuemExternalTaskExecutor : VuemTaskExecutor<VUEMUserAssignedExtTask>
    {
        public VuemExternalTaskExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedExtTask action, bool previouslyProcessed = false)
            : base(logger, agentSettings, action, previouslyProcessed)
        {
            Entity = VuemEntityType.ExtTask;
        }

        protected override bool ExecuteAssociatedTaskMethod()
        {
            string extTaskTarget = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));

            // Null or empty arguments become String.Empty and skip expansion and token
            // replacement.
            string extTaskTargetArgs = string.IsNullOrEmpty(CurrentAction.TargetArgs) ? String.Empty : DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetArgs));

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("[DEBUG] Entering method for External Task. Name: '{0}' Id: {1} Action: {2}", CurrentAction.Name, CurrentAction.IdExtTask, CurrentAction.ActionType));
            }

            try
            {
                // Errors from Process.Start, such as a target the shell cannot open, are caught
                // here.
                return ExecuteExternalTask(extTaskTarget, extTaskTargetArgs);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }


        protected bool ExecuteExternalTask(string extTaskTarget, string extTaskTargetArgs)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("[DEBUG] Trying to start External Task. Name: '{0}' Id: {1}", CurrentAction.Name, CurrentAction.IdExtTask));
            }

            // The result of this check only decides whether a warning is logged; execution
            // continues either way.
            if (!IOHelper.FileExistsAsync(IOHelper.FindExePath(extTaskTarget, 1000), AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue))
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), String.Format(
                    "[WARNING] The task '{0}' with id '{1}' has an invalid target. file does not exist or is not accessible.", CurrentAction.Name, CurrentAction.IdExtTask));
            }

            ComputeInformationsAndStartProcess(extTaskTarget, extTaskTargetArgs);
            // True means the start was issued; the program's exit code does not affect the result.
            return true;
        }

        protected void ComputeInformationsAndStartProcess(string extTaskTarget, string extTaskTargetArgs)
        {
            // STARTS EXTERNAL TASK
            Process p = new Process();
            p.StartInfo.FileName = extTaskTarget;
            // The test uses the raw TargetArgs, so Arguments stays unset when nothing was
            // configured.
            if (!string.IsNullOrEmpty(CurrentAction.TargetArgs))
            {
                p.StartInfo.Arguments = extTaskTargetArgs;
            }

            if (CurrentAction.RunHidden.IntToBool())
            {
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;
            }
            else
            {
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                p.StartInfo.CreateNoWindow = false;
            }

            // With shell execute, the target can be resolved by file association, and
            // CreateNoWindow is ignored, so WindowStyle alone controls visibility.
            p.StartInfo.UseShellExecute = true;
            p.Start();

            if (CurrentAction.WaitforFinish.IntToBool())
            {
                // TimeOut is in seconds: a value of 30 waits at most 30000 ms, and 0 returns at
                // once.
                p.WaitForExit(CurrentAction.TimeOut * 1000);
                // If the program is still running after the wait, it is left running and no exit
                // code is logged.
                if (p.HasExited)
                {
                    int ExitCode = p.ExitCode;
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("[DEBUG] External Task '{0}' with id {1} sucessfully started and finished, with exit code '{2}'", CurrentAction.Name, CurrentAction.IdExtTask, ExitCode));
                    }
                }
            }

            // Close releases the Process component's resources but does not end the started
            // program.
            p.Close();
        }


    }
}
