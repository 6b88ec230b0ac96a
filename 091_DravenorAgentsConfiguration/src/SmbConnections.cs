using System.Collections.Concurrent;


namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Holds SMB connections established by the agent agent.
    /// </summary>
    public class SmbConnections
    {
        /// <summary>
        /// Concurrent so that connections can be added and removed from several threads without
        /// locking.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _establishedConnections = new ConcurrentDictionary<string, string>();


        /// <summary>
        /// Constructor
        /// </summary>
        public SmbConnections()
        {
        }


        /// <summary>
        /// The list of all the SMB connections established by the agent agent.
        /// </summary>
        public ConcurrentDictionary<string, string> EstablishedSmbConnections => _establishedConnections;
    }
}
