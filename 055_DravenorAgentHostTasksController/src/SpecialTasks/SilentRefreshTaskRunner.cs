/*
 * Sends a SilentRefresh command to every agent in the settings' ConnectedListeningAgents, running
 * the sends in parallel. It reports success however many sends failed; each failure is only logged
 * as a warning with the agent's port. The Task alias picks the project's task type over
 * System.Threading.Tasks.Task, which the Parallel import would otherwise make ambiguous.
 */
using System;
using System.Threading.Tasks;
using Obrotro.Wem.JsonUtilities;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Contracts;
using Dravenor.Common.Data.Tasks;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using Task = Dravenor.Common.Data.Tasks.Task;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    public class SilentRefreshTaskRunner
        : TaskRunner
    {
        public SilentRefreshTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings)
            : base(logger, agentServiceSettings)
        {
        }

        protected override TaskResult InternalRun(Task task)
        {
            var silentRefreshTask = task as AgentsSilentRefreshTask;
            if (silentRefreshTask == null)
            {
                throw new ArgumentException(@"silentRefreshTask Is null or wrong type", nameof(task));
            }
            
            var start = DateTime.UtcNow;
            var isPingCompleted = InternalSilentRefreshTask(silentRefreshTask);
            var end = DateTime.UtcNow;

            return new TaskResult(isPingCompleted, GetTrace(), start, end);
        }

        private bool InternalSilentRefreshTask(AgentsSilentRefreshTask silentRefreshTask)
        {
            // One lock is shared by all workers of this call, so only one writes to the runner's
            // log at a time. The command itself runs outside the lock, so the sends are not
            // serialised.
            var lockObject = new object();
            var connectedListeningAgents = AgentServiceSettings.WorkspaceAgents.ConnectedListeningAgents;
            // Parallel.ForEach returns only after every entry is handled, so the true below comes
            // after all sends finished or failed. An empty collection returns true at once.
            Parallel.ForEach(connectedListeningAgents, (keyValue) =>
            {
                var port = keyValue.Key;
                var agent = keyValue.Value;
                var agentCommands = agent.CallbackChannel;
                SendSilentRefreshRequest(port, agentCommands, lockObject);
            });

            return true;
        }

        private void SendSilentRefreshRequest(uint port, IAgentCommands agentCommands, object lockObject)
        {
            try
            {
                lock (lockObject)
                {
                    LogEvent($"Sending Silent refresh request to port {port}");
                }

                // An exception here is caught and logged, so one unreachable agent does not stop
                // the others.
                agentCommands.ExecuteCommand(AgentCommand.SilentRefresh);
            }
            catch (Exception ex)
            {
                lock (lockObject)
                {
                    LogWarning($"Failed to send refresh request to port {port}. Exception: {ex.Message}");
                }
            }
        }
    }
}
