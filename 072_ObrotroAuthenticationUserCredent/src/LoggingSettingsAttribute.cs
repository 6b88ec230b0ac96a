using System;

namespace Obrotro.Authentication.UserCredentialServices.Tracing
{
    /// <summary>
    /// Attribute to specify logging configurations for a component e.g. log levels, file names
    /// etc
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LoggingSettingsAttribute : Attribute
    {

        /// <summary>
        /// Key required for security logging file location
        /// </summary>
        public string LogFileKey { get; set; }

        /// <summary>
        /// Key required for setting event source name
        /// </summary>
        public string EventSourceKey { get; set; }

        /// <summary>
        /// Attribute level default event source name
        /// </summary>
        public string DefaultEventSourceName { get; set; }

        /// <summary>
        /// Comma-delimited codes that should be logged as errors in the event log
        /// </summary>
        public string ErrorCodes { get; set; }

        /// <summary>
        /// Error codes without having to use configuration keys, so security critical
        /// code can be compiled rather than specified via configuration
        /// </summary>
        public int[] ErrorCodesArray { get; set; }

        /// <summary>
        /// Comma-delimited codes that should be logged as warnings in the event log
        /// </summary>
        public string WarningCodes { get; set; }

        /// <summary>
        /// Warning codes without having to use configuration keys, so security critical
        /// code can be compiled rather than specified via configuration
        /// </summary>
        public int[] WarningCodesArray { get; set; }

        /// <summary>
        /// Key required for resolving suppressed logging codes
        /// </summary>
        public string SuppressedCodesKey { get; set; }

        /// <summary>
        /// Key required for setting the log level
        /// </summary>
        public string LogLevelKey { get; set; }

        /// <summary>
        /// Log to console
        /// </summary>
        public bool UseConsole { get; set; }
    }
}
