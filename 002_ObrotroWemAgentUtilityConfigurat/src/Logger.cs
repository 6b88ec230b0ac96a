/*
 * Appends one line per message to a fixed log file under the all-users profile folder, creating
 * the folder when needed. Each line reads "<local time> <level> > <caller>(): <message>", and
 * caller defaults to the calling member's name through CallerMemberName. A static lock serializes
 * writes within the process, which matters because StopServices and StartServices log from
 * parallel threads. Any logging failure is swallowed, so logging never throws to its callers.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Obrotro.Wem.AgentUtility.Configuration
{
    class Logger
    {
        public const string LogFile = @"%ALLUSERSPROFILE%\Obrotro\WEM\Agent Configuration Utility.log";

        enum LogLevel
        {
            Info = 0,
            Warning,
            Exception,
        };

        static readonly object _lock = new object();

        public static string LogPath
        {
            get
            {
                return Environment.ExpandEnvironmentVariables(Logger.LogFile);
            }
        }

        static void Log(LogLevel level, object message, string caller)
        {
            try
            {
                // DateTime.Now is formatted with the current culture, so the timestamp layout can
                // differ between machines. The level prints by its enum name, for example
                // "Warning".
                var msg = $"{DateTime.Now} {level} > {caller}(): {message}";

                var logFp = Environment.ExpandEnvironmentVariables(Logger.LogFile);
                var directory = Path.GetDirectoryName(logFp);                

                lock (_lock)
                {
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // The file is opened and closed for each message, so no handle stays open
                    // between calls, and other processes can read the log while the tool runs.
                    using (var logWriter = File.AppendText(logFp)) //open or create
                    {
                        logWriter.WriteLine(msg);
                        logWriter.Flush();
                        logWriter.Close();
                    }
                }
            }
            catch
            {
            }
        }

        public static void LogInfo(object message, [CallerMemberName] string caller = null)
        {
            Log(LogLevel.Info, message, caller);
        }

        public static void LogWarning(object message, [CallerMemberName] string caller = null)
        {
            Log(LogLevel.Warning, message, caller);
        }

        public static void LogException(object message, [CallerMemberName] string caller = null)
        {
            Log(LogLevel.Exception, message, caller);
        }
    }
}
