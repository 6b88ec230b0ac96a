/*
 * Routes NetSparkle's messages to whatever host subscribes: Write wraps level, text and optional
 * exception in event args and raises the static LogEvent with a null sender. With no subscriber,
 * messages are dropped.
 */
using System;

namespace ShareFile.Client.Windows.NetSparkle
{
    /// <summary>
    /// NetSparkle's log: the host subscribes to LogEvent and writes the messages to its own log.
    /// </summary>
    public static class NetSparkleLogging
    {
        /// <summary>
        /// Ordered from most to least severe.
        /// </summary>
        public enum LogLevel
        {
            Fatal,
            Error,
            Warn,
            Info,
            Debug,
            Trace
        }

        /// <summary>
        /// Static, so a subscriber stays referenced until it unsubscribes.
        /// </summary>
        public static event EventHandler<NetSparkleLoggingEventArgs> LogEvent;

        internal static void Write(LogLevel level, string message, Exception exception = null)
        {
            LogEvent?.Invoke(null, new NetSparkleLoggingEventArgs(level, message, exception));
        }
    }

    public class NetSparkleLoggingEventArgs : EventArgs
    {
        public NetSparkleLogging.LogLevel Level { get; }

        public string Message { get; }

        public Exception Exception { get; }

        public NetSparkleLoggingEventArgs(NetSparkleLogging.LogLevel level, string message, Exception exception)
        {
            Level = level;
            Message = message;
            Exception = exception;
        }
    }
}
