/*
 * Sends ordinary traces to a wrapped DefaultLogger and also writes security events to the Windows
 * event log. At construction, each security code is mapped to Error, Warning or Suppressed from
 * attribute lists and app settings, and unmapped codes count as Verbose. An event reaches the
 * event log only if its level number is at most the configured threshold. The event source name is
 * cleared for the life of the instance once a write fails and the source turns out to be missing.
 */
using System;
using System.Configuration;
using System.Diagnostics;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    using System.Collections.Concurrent;

    public class SecurityLogger : ILogger
    {
        /// <summary>
        /// Guards _eventSourceName, which LogEvent may clear while other threads read it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Masks the log levels in order to avoid unnecessary string formattings.
        /// </summary>
        private enum LogLevel
        {
            /// <summary>
            /// Lower numbers are more severe, and a code is written when its number is at most
            /// _currentLogLevel.
            /// </summary>
            Error = 1,
            Warning = 2,
            Verbose = 3,
            Suppressed = 4
        }

        private readonly ILogger _cdfLogger;
        private string _eventSourceName;
        private readonly ConcurrentDictionary<int, LogLevel> _logLevelMap;
        private readonly LogLevel _currentLogLevel;

        /// <summary>
        /// The module type must carry LoggingSettingsAttribute, because the first match is indexed
        /// without a check.
        /// </summary>
        public SecurityLogger(Type cdfModuleType)
        {
            _cdfLogger = new DefaultLogger(cdfModuleType);

            // Parse attribute
            LoggingSettingsAttribute settingsAttribute = (LoggingSettingsAttribute)cdfModuleType.GetCustomAttributes(typeof(LoggingSettingsAttribute), false)[0];

            // Get event source name from config:
            if (settingsAttribute.EventSourceKey != null)
            {
                _eventSourceName = ConfigurationManager.AppSettings[settingsAttribute.EventSourceKey];
            }

            // Covers both a missing key and a key with no app setting. The default may itself be
            // null, which disables event logging.
            if (_eventSourceName == null)
            {
                // use default event name:
                _eventSourceName = settingsAttribute.DefaultEventSourceName;
            }

            _logLevelMap = new ConcurrentDictionary<int, LogLevel>();

            // set log levels:
            SetLogLevels(settingsAttribute.ErrorCodes, settingsAttribute.ErrorCodesArray, LogLevel.Error);
            // Order matters: later calls overwrite earlier ones, so a code in both the error and
            // warning lists ends as Warning, and a suppressed code overrides both.
            SetLogLevels(settingsAttribute.WarningCodes, settingsAttribute.WarningCodesArray, LogLevel.Warning);
            if (settingsAttribute.SuppressedCodesKey != null)
            {
                SetLogLevels(ConfigurationManager.AppSettings[settingsAttribute.SuppressedCodesKey] ?? string.Empty, null, LogLevel.Suppressed);
            }

            // Get current log level
            _currentLogLevel = LogLevel.Verbose; // default is logging everything
            if (settingsAttribute.LogLevelKey != null)
            {
                string logLevelSetting = ConfigurationManager.AppSettings[settingsAttribute.LogLevelKey];
                int logLevelNumber;
                if (int.TryParse(logLevelSetting, out logLevelNumber))
                {
                    // Any integer is accepted: 4 also lets Suppressed codes through as
                    // Information, while 0 or less blocks every event.
                    _currentLogLevel = (LogLevel)logLevelNumber;
                }
            }
        }

        public void TraceInformation(string message, params object[] parameters)
        {
            _cdfLogger.TraceInformation(message, parameters);
        }

        public void TraceWarning(string message, params object[] parameters)
        {
            _cdfLogger.TraceWarning(message, parameters);
        }

        public void TraceError(string message, params object[] parameters)
        {
            _cdfLogger.TraceError(message, parameters);
        }

        public void TraceSecurity(int code, string message, params object[] inserts)
        {
            // Always forwarded to the trace sinks first, so the event is traced even when it is
            // filtered out of the event log below.
            _cdfLogger.TraceSecurity(code, message, inserts);

            try
            {
                LogLevel logLevel;
                if (!_logLevelMap.TryGetValue(code, out logLevel))
                {
                    logLevel = LogLevel.Verbose;
                }

                // Only the prefix is interpolated. The message is still a format string, and a
                // mismatch with inserts throws here and is reported by the catch below.
                string fullMessage = String.Format($"[S{code}] " + message, inserts);
                TraceInformation("Logging Security Event: [LogLevel: {0}] {1}", (int)logLevel, fullMessage);
                // Example: with threshold Warning (2), Error and Warning codes are written, and
                // unmapped Verbose codes are not.
                if ((int)logLevel <= (int)_currentLogLevel)
                {
                    EventLogEntryType entryType;
                    switch (logLevel)
                    {
                        case LogLevel.Error:
                        {
                            entryType = EventLogEntryType.Error;
                            break;
                        }
                        case LogLevel.Warning:
                        {
                            entryType = EventLogEntryType.Warning;
                            break;
                        }
                        default:
                        {
                            entryType = EventLogEntryType.Information;
                            break;
                        }
                    }

                    // The correlation is appended after filtering, to the event log copy only; the
                    // trace above gets it from DefaultLogger instead.
                    Correlation.AppendTo(ref fullMessage);
                    LogEvent(fullMessage, entryType, code);
                }
            }
            catch (Exception exception)
            {
                TraceError("SecurityLogger.TraceSecurity Error: {0} {1} ",
                    exception.Message,
                    exception.StackTrace);
            }
        }

        private void SetLogLevels(string items, int[] additionalItems, LogLevel logLevel)
        {
            if (items != null)
            {
                // Entries are trimmed and unparsable ones skipped, so "101, 102,x" maps 101 and
                // 102.
                foreach (var code in items.Split(new[] { ',' }))
                {
                    int errorCode;
                    if (Int32.TryParse(code.Trim(), out errorCode))
                    {
                        _logLevelMap[errorCode] = logLevel;
                    }
                }
            }

            if (additionalItems != null)
            {
                foreach (int code in additionalItems)
                {
                    _logLevelMap[code] = logLevel;
                }
            }
        }

        /// <summary>
        /// Log the security event
        /// </summary>
        /// <param name="formattedMessage"></param>
        /// <param name="eventType"></param>
        /// <param name="code"></param>
        private void LogEvent(string formattedMessage, EventLogEntryType eventType, int code)
        {
            string eventSourceName = GetEventSourceName();
            // Null or empty means none was configured or an earlier failure cleared it.
            if (string.IsNullOrEmpty(eventSourceName))
            {
                // nothing configured so do nothing
                return;
            }

            try
            {
                // Try using existing source name.
                EventLog.WriteEntry(eventSourceName, formattedMessage, eventType, code);
            }
            catch (Exception)
            {
                try
                {
                    // A failed write with an existing source only drops this event. The name is
                    // cleared only when the source is missing or the check itself throws, and that
                    // stops all later event-log writes.
                    if (!EventLog.SourceExists(eventSourceName))
                    {
                        TraceError("Logging::TraceSecurity EventSource {0} does not exist - disabling event log",
                                   eventSourceName);
                        ClearEventSourceName();
                    }
                }
                catch (Exception)
                {
                    TraceError("Logging::TraceSecurity EventSource {0} does not exist - disabling event log", eventSourceName);
                    ClearEventSourceName();
                }
            }
        }

        private string GetEventSourceName()
        {
            lock (_lock)
            {
                return _eventSourceName;
            }
        }

        private void ClearEventSourceName()
        {
            lock (_lock)
            {
                _eventSourceName = null;
            }
        }
    }
}
