/*
 * Sends log output from an EF Core DbContext to a text file. DbContextLoggerProvider creates a
 * DbContextFileLogger for each category, and each logger appends formatted entries to
 * db_context_debug.log in the application base directory.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Obrotro.Wem.Common.Data.Sqlite
{
    internal class DbContextFileLogger : ILogger
    {
        private readonly string _name;
        private static readonly string _base = AppDomain.CurrentDomain.BaseDirectory;
        private const string LogFile = "db_context_debug.log";
        /// <summary>
        /// This lock is static, so all logger instances in the process share it, and appends from
        /// different threads never interleave in the file.
        /// </summary>
        private static readonly object _logLock = new object();

        public DbContextFileLogger(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Scopes are not tracked: the call is handed to NullLogger, so scope state never appears
        /// in the file.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state)
        {
            return NullLogger.Instance.BeginScope(state);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level except None is enabled, so trace and debug output is written as well.
            return logLevel != LogLevel.None;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            if (formatter == null)
            {
                return;
            }

            // An entry reads '<local time> [category] Information : message', followed on the next
            // line by the exception's full text when one is given.
            var sb = new StringBuilder();
            sb.Append(DateTime.Now);
            sb.Append(" [");
            sb.Append(_name);
            sb.Append("] ");
            sb.Append(logLevel);
            sb.Append(" : ");
            sb.AppendLine(formatter(state, exception));

            if (exception != null)
            {
                sb.AppendLine(exception.ToString());
            }

            WriteFile(sb.ToString());
        }

        private void WriteFile(string text)
        {
            lock (_logLock)
            {
                try
                {
                    // Write failures, such as a locked or read-only file, are swallowed and that
                    // entry is lost.
                    File.AppendAllText(Path.Combine(_base, LogFile), text);
                }
                catch
                {
                    //  ignored
                }
            }
        }
    }

    internal class DbContextLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName)
        {
            return new DbContextFileLogger(categoryName);
        }

        public void Dispose()
        {
        }
    }
}
