/*
 * Supplies the minimum Serilog level, log file name prefix and log folder.
 */
using Serilog.Events;

namespace ObdaVik.Logger
{
    public interface ILoggerSettings
    {
        LogEventLevel LogLevel { get; }
        string LogFileNamePrefix { get; }
        string LogFolder { get; }

    }
}
