namespace Obrotro.Cds.CdsUtilities.EventLogManagement
{
    /// <summary>
    /// Used to log back to vda event log
    /// Wraps CDF Traces
    /// </summary>
    public interface ILogSink
    {
        /// <summary>
        /// Every message carries the module that logged it, so callers must pass a LogSourceModule.
        /// </summary>
        void DebugMsg(string message, LogSourceModule source);

        void TraceEntryExit(string message, LogSourceModule source);
        /// <summary>
        /// Overloads without a level leave the severity to the sink.
        /// </summary>
        void TraceEntryExit(Diagnostics.Trace.SeverityLevel logLevel, string message, LogSourceModule source);

        void TraceMsg(string message, LogSourceModule source);
        void TraceMsg(Diagnostics.Trace.SeverityLevel logLevel, string message, LogSourceModule source);

        void TraceErr(string message, LogSourceModule source);
    }
}
