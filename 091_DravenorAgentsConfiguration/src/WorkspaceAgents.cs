/*
 * Holds registered workspace agents in one concurrent dictionary keyed by uint.
 */
using System.Collections.Concurrent;

using Dravenor.Common.Data.Agent;

namespace Dravenor.Agents.Configuration
{
    public class WorkspaceAgents
    {
        private readonly ConcurrentDictionary<uint, WorkspaceAgentRegistration> connectedListeningAgents = new ConcurrentDictionary<uint, WorkspaceAgentRegistration>();
        /// <summary>
        /// Returns the field itself, not a copy, so callers add and remove entries directly.
        /// </summary>
        public ConcurrentDictionary<uint, WorkspaceAgentRegistration> ConnectedListeningAgents => connectedListeningAgents;
    }
}
