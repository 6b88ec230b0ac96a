/*
 * Writes agent log entries to a file whose path comes from the settings, with environment
 * variables expanded on every access. The first entry processed creates the file with a header
 * banner, and later entries are added through BaseLogger's WriteToLog. When the configured path
 * differs from AgentValues' initial log file, a one-time notice is written to the initial file
 * pointing readers to the continuation. Normal, Error and unknown entry types are written only
 * when EnableAgentLogging is set, while LineBreak entries are always written.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
namespace Dravenor.Vuem.Agent.Logging
{

    /// <summary>
    /// Logger implementation
    /// </summary>
    public sealed class Logger : BaseLogger
    {
        private IAgentSettings _settings;
        /// <summary>
        /// Becomes true once the switch notice has gone to the initial file. InitLog clears it when
        /// the configured file is the initial file itself.
        /// </summary>
        private bool _preFileSwitch;
        /// <summary>
        /// Re-evaluated on each use, so replacing Settings redirects later writes; it dereferences
        /// Settings, which is why both entry points return early on null.
        /// </summary>
        private string LogFile => Environment.ExpandEnvironmentVariables(Settings.AgentLogs.VuemAgentLogFile);
        private bool _firstLog;

        public Logger() { }

        /// <summary>
        /// Gets or sets the vuem agent settings.
        /// </summary>
        /// <value>The vuem agent settings.</value>
        public IAgentSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Processes the log entry.
        /// </summary>
        /// <param name="logParam">The log parameter.</param>
        protected override void ProcessLogEntry(LogParam logParam)
        {
            // Assert settings is not null
            if (Settings == null)
                return;

            // If InitLog fails, its exception is swallowed and _firstLog stays false, so the next
            // entry tries to create the file again.
            if (!_firstLog)
                InitLog();
           
            // For example, if the configured file expands to a different path than the initial
            // file, the notice is written once; an empty configured path, or one equal to the
            // initial file, skips it.
            if (!_preFileSwitch && !LogFile.Equals(string.Empty) && !Environment.ExpandEnvironmentVariables(new AgentValues().InitLogFile).Equals(LogFile))
            {
                WriteToLog(new AgentValues().InitLogFile, $"{LogTimeStamp()}\t\t{General.AgentLogFileChangedDesc}\t\t{General.ContinuationLogMsg}");
                Thread.Sleep(400);
                _preFileSwitch = true;
            }

            switch (logParam.Ltype)
            {
                case LogParam.LogType.Normal:
                    if (Settings.AgentLogs.EnableAgentLogging)
                        WriteToLog(LogFile, $"{LogTimeStamp()}\t\t{logParam.Obj}\t\t{logParam.Msg}");
                    break;
                case LogParam.LogType.Error:
                    if (Settings.AgentLogs.EnableAgentLogging)
                        WriteToLog(LogFile, $"{LogTimeStamp()}\t{logParam.Obj}\t{logParam.Msg}");
                    break;
                // Unlike the other types, LineBreak does not check EnableAgentLogging.
                case LogParam.LogType.LineBreak:
                    WriteToLog(LogFile, $"{LogTimeStamp()}\t\t{logParam.Obj}\t\t{logParam.Msg}");
                    break;
                default:
                    if (Settings.AgentLogs.EnableAgentLogging)
                        WriteToLog(LogFile, $"{LogTimeStamp()}\t\t{logParam.Obj}\t\t{logParam.Msg}");
                    break;
            }
        }

        /// <summary>
        /// Initializes the log.
        /// </summary>
        public override void InitLog()
        {
            if (Settings == null)
                return;
            
            try
            {
                // Takes BaseLogger's LogFileLocker so that creating the header does not interleave
                // with other code holding the same lock.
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

                // Re-arms the switch notice, so a later move away from the initial file writes the
                // notice again.
                if (Environment.ExpandEnvironmentVariables(new AgentValues().InitLogFile).Equals(LogFile))
                    _preFileSwitch = false;
            }
            catch (Exception)
            {}
        }
    }
}
