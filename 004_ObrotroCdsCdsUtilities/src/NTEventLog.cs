using System;
using System.Diagnostics;
using Obrotro.Cds.CdsUtilities.EventLogManagement;

namespace Obrotro.Cds.CdsUtilities
{
    /// <summary>
    /// EventLog with a single shared static instance. RegisterEventSource must set its Source
    /// before the static Log methods can write anything.
    /// </summary>
    public class NTEventLog : EventLog, INtEventLog
    {
        /// <summary>
        ///   Each identifier is a 32-bit value. An event identifier consists of the following fields:
        ///   
        ///   Bits  Description
        ///   31-30  Severity code. This parameter can be one of the NTSTATUS values described in the following table.
        ///             11 Error
        ///             10 Warning
        ///             01 Information
        ///             00 Success
        ///   29   Microsoft or customer code. Set to 0 for Microsoft-defined event identifiers and 1 for customer-defined event identifiers. Microsoft Event IDs - 0, Obrotro Event IDs - 1
        ///   28   Reserved; must be zero for publishing events using ReportEvent function.
        ///   16-27 Facility code.
        ///   0-15 Application specific status code.
        /// </summary>

        /// <summary>
        /// Writes an error event to the event log
        /// </summary>
        public static void LogError(Enum id, params object[] args)
        {
            // The enum's numeric value becomes the low bits of the event ID. WriteEvent then ORs
            // in the severity bits.
            var eventId = Convert.ToInt64(id, System.Globalization.CultureInfo.InvariantCulture);
            Instance.WriteEvent(eventId, args, EventLogEntryType.Error);
        }

        /// <summary>
        /// Writes an warning event to the event log
        /// </summary>
        public static void LogWarning(Enum id, params object[] args)
        {
            var eventId = Convert.ToInt64(id, System.Globalization.CultureInfo.InvariantCulture);
            Instance.WriteEvent(eventId, args, EventLogEntryType.Warning);
        }

        /// <summary>
        /// Writes an informational event to the event log
        /// </summary>
        public static void LogInfo(Enum id, params object[] args)
        {
            var eventId = Convert.ToInt64(id, System.Globalization.CultureInfo.InvariantCulture);
            Instance.WriteEvent(eventId, args, EventLogEntryType.Information);
        }

        /// <summary>
        /// INtEventLog implementation.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="args"></param>
        public void LogEvent(EventLogEntryType type, long id, params object[] args)
        {
            this.WriteEvent(id, args, type);
        }

        private static readonly NTEventLog Instance = new NTEventLog();

        public static void RegisterEventSource(string eventLogSource)
        {
            CdsUtilities.Log.TraceMsg("RegisterEventSource: eventLogSource = {0}", eventLogSource);
            // Checked only after the trace, so a null source is still logged before the throw.
            if (string.IsNullOrEmpty(eventLogSource)) throw new ArgumentNullException("eventLogSource");

            Instance.Source = eventLogSource;
        }

        private void WriteEvent(long eventId, object[] args, EventLogEntryType type)
        {
            try
            {
                long id = eventId;
                // Sets bits 31-30 from the entry type, as in the layout above. For example,
                // 0x20000001 as an Error becomes 0xE0000001. SuccessAudit and FailureAudit pass
                // through unchanged.
                switch (type)
                {
                    case EventLogEntryType.Warning:
                        id = id | 0x80000000L; break;
                    case EventLogEntryType.Information:
                        id = id | 0x40000000L; break;
                    case EventLogEntryType.Error:
                        id = id | 0xc0000000L; break;
                }
                // Category 0 means no category.
                EventInstance instance = new EventInstance(id, 0)
                {
                    EntryType = type
                };
                WriteEvent(instance, args);
            }
            catch (Exception ex)
            {
                // Failures are only traced and never rethrown, so logging cannot crash the caller.
                CdsUtilities.Log.TraceMsg("An error has occured while tracing error to event log. Original event id {0}, EventLog type {1}, Exception: \n{2}", eventId, type.ToString(), ex);
            }
        }

        /// <summary>
        /// Separate instance with its own source, independent of the shared static one.
        /// </summary>
        internal NTEventLog(string eventSource)
        {
            CdsUtilities.Log.TraceMsg("RegisterEventSource: eventLogSource = {0}", eventSource);
            if (string.IsNullOrEmpty(eventSource))
            {
                throw new ArgumentNullException("eventSource", "event source cannot be null or empty");
            }
            Source = eventSource;
        }

        private NTEventLog()
        {
        }
    }
}
