/*
 * Declares two logging contracts: ILog, with format-string trace methods including one that takes
 * a severity level, and ILogger, which exposes three settable Logger delegates that take a format
 * string and arguments.
 */
namespace Obrotro.Monitor.Common
{
    public interface ILog
    {
        void TraceEntryExit(string format, params object[] args);
    
        void TraceMsg(string format, params object[] args);

        void TraceMsg(Diagnostics.Trace.SeverityLevel logLevel, string format, params object[] args);

        void TraceErr(string format, params object[] args);

    }

    public delegate void Logger(string format, params object[] args);

    public interface ILogger
    {
        Logger MessageLogger { get; set; }
        Logger ErrorLogger { get; set; }
        Logger SplunkLogger { get; set; }
    }
}
