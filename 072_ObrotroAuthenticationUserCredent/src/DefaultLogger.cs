/*
 * Writes formatted trace messages to up to three sinks: the console, a text file named by an app
 * setting, and a CDF trace recorder set up from attributes on the module type. The four public
 * methods only pick a category and severity and pass through to the private Trace. Trace formats
 * once with the invariant culture, appends the current correlation and then sends the same text to
 * each enabled sink. The sinks are configured once in the constructor, and the recorder is the
 * resource released by Dispose.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;
using Obrotro.Diagnostics;
using Obrotro.Diagnostics.Recorder.Cdf;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    public sealed class DefaultLogger : ILogger, IDisposable
    {
        private readonly TraceRecorder _cdfRecorder;
        private readonly string _logFile;
        private readonly object _fileLock = new object();
        private readonly bool _useConsole;

        /// <summary>
        /// The module type must carry both TracingModuleAttribute and LoggingSettingsAttribute,
        /// because GetAttribute returns null for a missing one and both results are dereferenced
        /// here.
        /// </summary>
        public DefaultLogger(Type cdfModuleType)
        {
            TracingModuleAttribute module = GetAttribute<TracingModuleAttribute>(cdfModuleType);
            LoggingSettingsAttribute settings = GetAttribute<LoggingSettingsAttribute>(cdfModuleType);

            _cdfRecorder = new TraceRecorder();
            _cdfRecorder.Initialize(module.ModuleName, new Guid(module.ModuleGuid));

            if (settings.LogFileKey != null)
            {
                // Stays null when the setting is absent, which turns file logging off.
                _logFile = ConfigurationManager.AppSettings[settings.LogFileKey];
            }

            _useConsole = settings.UseConsole;
        }

        public void TraceInformation(string message, params object[] parameters)
        {
            Trace(Obrotro.Diagnostics.Trace.Category.Application | Obrotro.Diagnostics.Trace.Category.Informational, Obrotro.Diagnostics.Trace.SeverityLevel.Information, message, parameters);
        }

        public void TraceWarning(string message, params object[] parameters)
        {
            Trace(Obrotro.Diagnostics.Trace.Category.Application | Obrotro.Diagnostics.Trace.Category.Informational, Obrotro.Diagnostics.Trace.SeverityLevel.Warning, message, parameters);
        }

        public void TraceError(string message, params object[] parameters)
        {
            Trace(Obrotro.Diagnostics.Trace.Category.Error | Obrotro.Diagnostics.Trace.Category.Application, Obrotro.Diagnostics.Trace.SeverityLevel.Error, message, parameters);
        }

        public void TraceSecurity(int code, string message, params object[] inserts)
        {
            // The code is prefixed before formatting, so code 42 with "bad {0}" becomes "[S42] bad
            // {0}" ahead of substitution.
            Trace(Obrotro.Diagnostics.Trace.Category.Application | Obrotro.Diagnostics.Trace.Category.Informational, Obrotro.Diagnostics.Trace.SeverityLevel.Security, "[S" + code + "] " + message, inserts);
        }

        private void Trace(Obrotro.Diagnostics.Trace.Category category, Obrotro.Diagnostics.Trace.SeverityLevel level, string format, object[] args)
        {
            bool cdfRecorderEnabled = _cdfRecorder != null && _cdfRecorder.IsEnabled((int)category, (int)level);
            // A message is formatted only if at least one sink wants it. The recorder is asked per
            // category and level, while console and file take every level.
            bool diagnosticsEnabled = _useConsole || _logFile != null || cdfRecorderEnabled;

            // Skip the formatting if diagnostics are disabled completely but suppress if their formatting fails
            if (!diagnosticsEnabled)
            {
                return;
            }

            string formattedMessage;
            try
            {
                formattedMessage = String.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (Exception)
            {
                // Changing the level so that the internal log messages are not suppressed, it's better to track CommonLib errors
                category = Obrotro.Diagnostics.Trace.Category.Error | Obrotro.Diagnostics.Trace.Category.Application;
                level = Obrotro.Diagnostics.Trace.SeverityLevel.Error;
                // Invalid placeholders or too few arguments land here, and the raw format string
                // is kept so the text is not lost.
                formattedMessage = "THE MESSAGE FORMAT IS INCORRECT: " + format;
            }

            Correlation.AppendTo(ref formattedMessage);

            if (_useConsole)
            {
                Console.WriteLine("[{0}] {1}", Thread.CurrentThread.ManagedThreadId, formattedMessage);
            }

            if (_logFile != null)
            {
                try
                {
                    // Each line starts with the local time in the sortable yyyy-MM-ddTHH:mm:ss
                    // pattern and ends with CRLF.
                    var messageWithThreadInfo = DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo.SortableDateTimePattern) +
                                                " " +
                                                formattedMessage +
                                                "\r\n";
                    // Serializes appends from threads sharing this logger; other instances writing
                    // the same file are not covered by this lock.
                    lock (_fileLock)
                    {
                        File.AppendAllText(_logFile, messageWithThreadInfo);
                    }
                }
                catch (Exception)
                {
                    // oh well... not the end of the world
                }
            }

            if (cdfRecorderEnabled)
            {
                _cdfRecorder.RecordTrace((int)category, (int)level, formattedMessage);
            }
        }

        private static TAttribute GetAttribute<TAttribute>(Type cdfModuleType) where TAttribute : class
        {
            var attributes = cdfModuleType.GetCustomAttributes(typeof(TAttribute), false);
            // Only attributes declared directly on the type count, and the first one wins; if
            // there are none, the result is null.
            return attributes.Length != 0 ? (TAttribute)attributes[0] : null;
        }

        #region IDisposable Members

        /// <summary>Disposes the trace recorder.</summary>
        public void Dispose()
        {
            if (_cdfRecorder != null)
            {
                _cdfRecorder.Dispose();
            }
        }

        #endregion
    }
}
