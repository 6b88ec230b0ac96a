using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Values shared by the writers and the reader of the local database: the queue of entries
    /// waiting to be written, and the lock held around each database access.
    /// </summary>
    public class AgentLocalDatabaseValues
    {
        /// <summary>
        /// Entries (monitoring samples, statistics, optimisation history) waiting for the local database writer.
        /// </summary>
        public BlockingCollection<StrongBox<object>> LocalDatabaseWriteQueue { get; } = new BlockingCollection<StrongBox<object>>();

        /// <summary>
        /// Held around each read or write of the local database.
        /// </summary>
        public object LocalDatabaseLocker { get; } = new object();
    }
}
