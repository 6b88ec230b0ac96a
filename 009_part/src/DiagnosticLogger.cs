using System.Diagnostics;
using Dravenor.Utilities.Common;

/// <summary>
/// A logger that also writes to the Windows event log; the program hosting the handlers gives
/// the concrete logger.
/// </summary>
public abstract class DiagnosticLogger : BaseLogger
{
    public void WriteEventLogEntry(string message, EventLogEntryType entryType)
    {
        EventLog.WriteEntry(ConstantStrings.EventLogSource, message, entryType);
    }
}
