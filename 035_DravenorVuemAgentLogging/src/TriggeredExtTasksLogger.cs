/*
 * Writes log entries to a file chosen per context, whose path is fixed at construction from the
 * AgentValues template. The first entry creates the file (truncating it) with a header banner, and
 * every entry is then added through BaseLogger's WriteToLog. No settings are consulted, so there
 * is no enable flag and no null guard. Error entries use single tabs between fields and all other
 * types use double tabs.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Dravenor.Vuem.Agent.Logging
{
    /// <summary>
    /// Logger implementation
    /// </summary>
    public sealed class TriggeredExtTasksLogger : BaseLogger
    {
        /// <summary>
        /// Computed once in the constructor with variables already expanded, so later environment
        /// changes don't move the file.
        /// </summary>
        private readonly string _logFile;
        private bool _firstLog;

        /// <summary>
        /// A null, empty or whitespace context becomes "Unknown", so every unnamed caller shares
        /// the same file.
        /// </summary>
        public TriggeredExtTasksLogger(string context)
        {
            // adding default context, for safety
            if (string.IsNullOrWhiteSpace(context))
            {
                context = "Unknown";
            }

            // The template's {0} placeholder takes the context; the path is fixed for this
            // logger's lifetime.
            _logFile = Environment.ExpandEnvironmentVariables(string.Format(new AgentValues().TriggeredExtTasksLogFileTemplate, context));
        }

        private string LogFile => _logFile;

        /// <summary>
        /// Processes the log entry.
        /// </summary>
        /// <param name="logParam">The log parameter.</param>
        protected override void ProcessLogEntry(LogParam logParam)
        {
            // _firstLog is set only after InitLog succeeds, so a failed creation is retried on the
            // next entry.
            if (!_firstLog)
                InitLog();
          
            // All types are written unconditionally; the only difference is the tab spacing used
            // for Error.
            switch (logParam.Ltype)
            {
                case LogParam.LogType.Normal:
                    WriteToLog(LogFile, $"{LogTimeStamp()}\t\t{logParam.Obj}\t\t{logParam.Msg}");
                    break;
                case LogParam.LogType.Error:
                    WriteToLog(LogFile,  $"{LogTimeStamp()}\t{logParam.Obj}\t{logParam.Msg}");
                    break;
                case LogParam.LogType.LineBreak:
                    WriteToLog(LogFile, $"{LogTimeStamp()}\t\t{logParam.Obj}\t\t{logParam.Msg}");
                    break;
                default:
                    WriteToLog(LogFile, $"{LogTimeStamp()}\t\t{logParam.Obj}\t\t{logParam.Msg}");
                    break;
            }
        }

        /// <summary>
        /// Initializes the log.
        /// </summary>
        public override void InitLog()
        {
            // Any exception, such as a missing directory or a locked file, is swallowed and leaves
            // _firstLog false.
            try
            {
                // Holds the shared LogFileLocker while the file is recreated so the header lines
                // stay together.
                lock (LogFileLocker)
                {
                    //create new log file
                    using (StreamWriter sw = File.CreateText(LogFile))
                    {
                        sw.WriteLine("*****************************************************************************************");
                        sw.WriteLine("*** Logging Started for Dravenor Vuem Agent ***");
                        sw.WriteLine("*****************************************************************************************");
                        sw.WriteLine($"{LogTimeStamp()}  DCS Agent Version: {DateTime.Now.ToLongDateString() + Environment.NewLine}");
                        sw.WriteLine($"Agent Version: {FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion}");
                        sw.Flush();
                        sw.Close();
                    }
                }
                
                _firstLog = true;
            }
            catch (Exception)
            {}
        }
    }
}
