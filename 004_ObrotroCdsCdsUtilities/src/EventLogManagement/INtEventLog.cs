using System.Diagnostics;

namespace Obrotro.Cds.CdsUtilities.EventLogManagement
{
    /// <summary>
    /// Used to write entries to the NT Event Log for sinks targeting the NT Windows Event Log
    /// </summary>
    public interface INtEventLog
    {
        /// <summary>
        /// Writes an event to the Windows Event Log (local server)
        /// </summary>
        /// <param name="type">Event log entry type</param>
        /// <param name="id">Event Id</param>
        /// <param name="args">Event log parameter arguments</param>
        void LogEvent(EventLogEntryType type, long id, params object[] args);
    }
}
