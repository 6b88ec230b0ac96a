/*
 * Appends timestamped, levelled lines to one log file whose path is a decoded string with
 * environment variables expanded. The three public Log methods feed one private writer that
 * serializes file access through a shared lock and discards any error.
 */
using System;
using System.IO;

internal sealed class FileLogger {
    public FileLogger() {
    }

    private static readonly object SyncRoot = new object();


    public static string GetLogFilePath() {
        return Environment.ExpandEnvironmentVariables(StringDecoder.Decode(2086344038));
    }


    private static void WriteEntry(LogLevel level, object source, string message) {
        // Any failure, from formatting or from file I/O, is swallowed, so logging never throws to
        // the caller.
        try {
            string logFile, directory;
            // Arguments go in the order timestamp, level, message, source; the decoded format
            // string decides where each appears.
            string line = string.Format(StringDecoder.Decode(2086344023), new object[] {
                DateTime.Now,
                level,
                message,
                source
            });
            logFile = Environment.ExpandEnvironmentVariables(
                StringDecoder.Decode(2086344038));
            directory = Path.GetDirectoryName(logFile);
            // Holding the lock across directory creation and the append keeps writers in this
            // process from interleaving lines.
            lock (SyncRoot) {
                if (!Directory.Exists(directory)) {
                    Directory.CreateDirectory(directory);
                }
                using (StreamWriter writer = File.AppendText(logFile)) {
                    writer.WriteLine(line);
                    writer.Flush();
                    writer.Close();
                }
            }
        } catch {
        }
    }


    public static void LogInfo(object source, string message) {
        WriteEntry(LogLevel.Info, source, message);
    }


    public static void LogWarning(object source, string message) {
        WriteEntry(LogLevel.Warning, source, message);
    }


    public static void LogException(object source, string message) {
        WriteEntry(LogLevel.Exception, source, message);
    }

    private enum LogLevel {
        Info = 0,
        Warning = 1,
        Exception = 2
    }
}
