/*
 * Supplies the log level, the file name prefix and the log folder for the service's logger. The
 * preferred constructor reads the level from the "LogLevel" app setting and builds a folder under
 * the temp directory, creating it if needed. The other constructor takes all three values as given
 * and reads neither the configuration nor the file system.
 */
using System.IO;
using System.IO.Abstractions;
using ObdaVik.Services;
using GalaSoft.MvvmLight.Ioc;
using Serilog.Events;

namespace ObdaVik.Logger
{
    public class LoggerSettings : ILoggerSettings
    {
        public const string DefaultLogFileNamePrefix = "CFWinService";

        private const string LogFolderName = "ServiceLogs";

        private readonly IConfigurationService configurationService;

        private readonly IFileSystem fileSystem;

        public LogEventLevel LogLevel { get; }

        public string LogFileNamePrefix { get; }

        public string LogFolder { get; }

        /// <summary>
        /// PreferredConstructor marks this as the constructor the MvvmLight container uses when it
        /// resolves the type.
        /// </summary>
        [PreferredConstructor]
        public LoggerSettings(IConfigurationService configurationService, IFileSystem fileSystem)
        {
            this.configurationService = configurationService;
            this.fileSystem = fileSystem;
            LogLevel = GetLogLevel();
            LogFileNamePrefix = DefaultLogFileNamePrefix;
            LogFolder = GetLogPath();
        }

        public LoggerSettings(IConfigurationService configurationService, IFileSystem fileSystem, LogEventLevel logLevel, string logFileNamePrefix, string logFolderPath)
        {
            this.configurationService = configurationService;
            this.fileSystem = fileSystem;

            LogLevel = logLevel;
            LogFileNamePrefix = logFileNamePrefix;
            LogFolder = logFolderPath;
        }

        private LogEventLevel GetLogLevel()
        {
            // A missing setting becomes an empty string, which fails to parse, so the default of 4
            // applies.
            if (!configurationService.TryGetAppSetting("LogLevel", out var logLevel))
            {
                logLevel = string.Empty;
            }

            if (!int.TryParse(logLevel, out var logLevelValue))
            {
                logLevelValue = 4;
            }

            // Values 1 to 6 map from Fatal down to Verbose. Anything else, such as 0 or 9, falls
            // back to Information. Example: "5" gives Debug.
            switch (logLevelValue)
            {
                case 1:
                    return LogEventLevel.Fatal;
                case 2:
                    return LogEventLevel.Error;
                case 3:
                    return LogEventLevel.Warning;
                case 4:
                    return LogEventLevel.Information;
                case 5:
                    return LogEventLevel.Debug;
                case 6:
                    return LogEventLevel.Verbose;
                default:
                    return LogEventLevel.Information;
            }
        }

        /// <summary>
        /// Returns the ServiceLogs folder under the temp path and creates it when absent, so
        /// callers always receive a folder that exists.
        /// </summary>
        private string GetLogPath()
        {
            var logFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Obrotro", "Obrotro Files", LogFolderName);

            if (!fileSystem.Directory.Exists(logFolderPath))
            {
                fileSystem.Directory.CreateDirectory(logFolderPath);
            }

            return logFolderPath;
        }
    }
}
