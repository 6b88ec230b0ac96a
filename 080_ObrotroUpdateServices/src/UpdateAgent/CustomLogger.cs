using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Obrotro.UpdateServices.EventLogManagement;
using Obrotro.Cds.CdsUtilities.EventLogManagement;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Custom Logger class.
    /// </summary>
    internal static class CustomLogger
    {
        /// <summary>
        /// Shared static instance; the source name is fixed for the whole process.
        /// </summary>
        public static IEventLogManager EventLogManager = new EventLogManager("Obrotro VDA Upgrade Agent Service");

        private enum Severity
        {
            Info,
            Warn,
            Error,
            Verb
        };

        /// <summary>
        /// Writes the Info log.
        /// </summary>
        /// <param name="message">Message for the log.</param>
        /// <param name="memberName">Method name.</param>
        /// <param name="sourceFilePath">File path.</param>
        /// <param name="sourceLineNumber">Line number.</param>
        public static void TraceInfo(
            string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Trace(Severity.Info, message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Writes the Warn log.
        /// </summary>
        /// <param name="message">Message for the log.</param>
        /// <param name="memberName">Method name.</param>
        /// <param name="sourceFilePath">File path.</param>
        /// <param name="sourceLineNumber">Line number.</param>
        public static void TraceWarn(
            string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Trace(Severity.Warn, message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Writes the Error log.
        /// </summary>
        /// <param name="message">Message for the log.</param>
        /// <param name="memberName">Method name.</param>
        /// <param name="sourceFilePath">File path.</param>
        /// <param name="sourceLineNumber">Line number.</param>
        public static void TraceError(
            string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Trace(Severity.Error, message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Writes the Verb log.
        /// </summary>
        /// <param name="message">Message for the log.</param>
        /// <param name="memberName">Method name.</param>
        /// <param name="sourceFilePath">File path.</param>
        /// <param name="sourceLineNumber">Line number.</param>
        public static void TraceVerb(
            string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Trace(Severity.Verb, message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Caller info is filled in by the compiler at the public entry points, so those must stay
        /// the only callers.
        /// </summary>
        private static void Trace
        (
            Severity severity,
            string message,
            string memberName,
            string sourceFilePath,
            int sourceLineNumber
        )
        {
            var logMessage = string.Format("[{0}][{1}][{2}]: {3}", memberName, sourceFilePath, sourceLineNumber,
                message);
            WriteLogToFile(severity, logMessage);
            // Echoes to the console only when run interactively, not as a service.
            if (Environment.UserInteractive)
            {
                Console.WriteLine(logMessage);
            }
        }

        private static void WriteLogToFile(Severity severity, string message)
        {
            // Each severity maps to one trace level; a new enum value would be silently dropped
            // until added here.
            switch (severity)
            {
                case Severity.Info:
                    Log.UpgradeAgent.TraceInformation(message);
                    break;
                case Severity.Warn:
                    Log.UpgradeAgent.TraceWarning(message);
                    break;
                case Severity.Error:
                    Log.UpgradeAgent.TraceError(message);
                    break;
                case Severity.Verb:
                    Log.UpgradeAgent.TraceVerbose(message);
                    break;
            }
        }
    }
}
