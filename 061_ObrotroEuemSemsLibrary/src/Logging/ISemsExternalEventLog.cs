/*
 * Abstracts writing one event-log entry from an id, insertion values and severity.
 */
using System.Diagnostics;

namespace Obrotro.Euem.Sems.Library.Logging
{
    internal interface ISemsExternalEventLog
    {
        void WriteEvent(long instanceId, object[] values, EventLogEntryType type);
    }
}
