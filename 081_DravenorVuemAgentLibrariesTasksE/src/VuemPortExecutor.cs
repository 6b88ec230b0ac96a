/*
 * Maps a printer or device port for a user and removes it on revert. The action's target path is
 * expanded for environment variables first and then for dynamic tokens, and the port named by the
 * action is connected to it. Every ActionType, including Delete, takes the connect path on execute
 * and the disconnect path on revert. Exceptions from the port calls are logged and reported as
 * false, so the caller sees only success or failure.
 */
using System;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    public class VuemPortExecutor : VuemTaskExecutor<VUEMUserAssignedPort>
    {


        /// <summary>
        /// Entity is fixed to PortMapping; everything else comes from the base executor.
        /// </summary>
        public VuemPortExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedPort action, bool previouslyProcessed = false) :
            base(logger, agentSettings, action, previouslyProcessed)
        {
            Entity = VuemEntityType.PortMapping;
        }

        protected override bool ExecuteAssociatedTaskMethod()
        {
            var portTarget = DynamicTokensController.ReplaceDynamicTokens(DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath));

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $"Entered ExecuteAssociatedTaskMethod Name:{CurrentAction.Name} ID:{CurrentAction.IdPort} ActionType:{CurrentAction.ActionType}");
            }

            
            switch (CurrentAction.ActionType)
            {
                case PortActionType.Map:
                    return ExecuteConnectPort(portTarget);
                case PortActionType.Delete:
                    // Delete still connects because the target may have been changed; removal
                    // happens only through revert.
                    return ExecuteConnectPort(portTarget); // same action as the user has the option to modify the portTarget
                default:
                    return ExecuteConnectPort(portTarget);
            }
        }

        protected bool ExecuteConnectPort(string portTarget)
        {
            return ConnectPort(portTarget);
        }

        /// <summary>
        /// The entry line is always logged and the one with ActionType only in debug mode; every
        /// ActionType disconnects the port.
        /// </summary>
        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            Logger.AddEvent(MiscUtils.GetCodePath(),
                            $"Entered ProcessAssociatedRevertTaskMethod Name:{CurrentAction.Name} ID:{CurrentAction.IdPort}");

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $"Entered ProcessAssociatedRevertTaskMethod Name:{CurrentAction.Name} ID:{CurrentAction.IdPort} ActionType:{CurrentAction.ActionType}");
            }

            switch (CurrentAction.ActionType)
            {
                case PortActionType.Map:
                    return RemoveExistingPortIfAny();
                case PortActionType.Delete:
                    return RemoveExistingPortIfAny();
                default:
                    return RemoveExistingPortIfAny();
            }
        }

        protected bool RemoveExistingPortIfAny()
        {
            return DisconnectPort();
        }

        /// <summary>
        /// A normal return from NetPortMapping.ConnectPort counts as success; any exception is
        /// logged and gives false.
        /// </summary>
        protected bool ConnectPort(string portTarget)
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Trying to map port for {CurrentAction.Name} ID:{CurrentAction.IdPort}");
                }

                NetPortMapping.ConnectPort(CurrentAction.PortName, portTarget);
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disconnect needs only the port name, so revert does not expand the target path; an
        /// exception is logged and gives false.
        /// </summary>
        protected bool DisconnectPort()
        {
            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Trying to remove port for {CurrentAction.Name} ID:{CurrentAction.IdPort}");
                }
                NetPortMapping.DisconnectPort(CurrentAction.PortName, true);
            }
            catch (Exception exc)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exc.Message);
                return false;
            }
            return true;
        }
    }
}
