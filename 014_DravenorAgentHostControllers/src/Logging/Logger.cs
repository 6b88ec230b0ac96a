/*
 * Routes agent log entries to the Windows event log and, in debug mode, to a text file under the
 * components path. Settings must be assigned before anything is written; until then every entry is
 * dropped. The first entry handled in debug mode calls InitLog, which recreates the file with a
 * header. Events and exceptions always reach the event log, while warnings go either to the file
 * or to the event log depending on debug mode.
 */
namespace Dravenor.Agent.Host.Controllers.Logging
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    using Dravenor.Agents.Configuration;
    using Dravenor.Utilities.Common;

    /// <summary>
    /// The Agent Logger service.
    /// </summary>
    public sealed class Logger : BaseLogger
    {
        /// <summary>
        /// Null until the Settings property is assigned. Both ProcessLogEntry and InitLog return
        /// immediately while it is null.
        /// </summary>
        private IAgentServiceSettings agentServiceSettings;

        private readonly EventLog eventLog;

        private bool logInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="Logger"/> class.
        /// </summary>
        public Logger()
        {
            // Every event log entry from this logger is written under this fixed source name.
            this.eventLog = new EventLog
            {
                Source = "Dravenor.Agent.Host.Controllers"
            };
        }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public IAgentServiceSettings Settings
        {
            get
            {
                return this.agentServiceSettings;
            }
            set
            {
                this.agentServiceSettings = value;
            }
        }

        private string LogPath
        {
            get
            {
                var agentPath = this.Settings.RuntimeValues.ComponentsPath;

                // Rebuilt on every access from the components path, a backslash and the log file
                // name. Environment variables are then expanded, so "%ProgramData%\Agent" plus
                // "svc.log" resolves to that folder's svc.log.
                string fullLogPath = string.Format("{0}\\{1}", agentPath, this.Settings.AgentServiceValues.AgentSvcDebugLogFile);

                return Environment.ExpandEnvironmentVariables(fullLogPath);
            }
        }

        private bool LogInitialized
        {
            get
            {
                return this.logInitialized;
            }
            set
            {
                this.logInitialized = value;
            }

        }
        /// <summary>
        /// Processes the log entry.
        /// </summary>
        /// <param name="logParam">The log parameter.</param>
        protected override void ProcessLogEntry(LogParam logParam)
        {
            if (this.Settings == null)
            {
                return;
            }

            // If InitLog fails, LogInitialized stays false, so the next entry in debug mode tries
            // again and may recreate the file.
            if (this.Settings.ServiceAdvancedOptions.AgentServiceDebugMode && !LogInitialized)
            {
                this.InitLog();
            }

            switch (logParam.Ltype)
            {
                case LogParam.LogType.CodeEvent:
                    // Outside debug mode only the message is recorded. In debug mode it is
                    // prefixed with the entry's Obj and " - ".
                    this.WriteAsEvent(
                        this.eventLog,
                        !this.Settings.ServiceAdvancedOptions.AgentServiceDebugMode
                            ? logParam.Msg
                            : string.Format("{0} - {1}", logParam.Obj, logParam.Msg),
                        EventLogEntryType.Information);
                    if (this.Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        this.WriteToLog(this.LogPath, string.Format("{0}\t{1}\t{2}", LogTimeStamp(), logParam.Obj, logParam.Msg));
                    }

                    break;
                case LogParam.LogType.CodeWarning:
                    // Warnings go to exactly one destination: the file in debug mode, otherwise
                    // the event log.
                    if (this.Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        this.WriteToLog(this.LogPath, string.Format("{0}\t{1}\t{2}", LogTimeStamp(), logParam.Obj, logParam.Msg));
                    }
                    else
                    {
                        // Debug mode is off in this branch, so the event text is always the bare
                        // message.
                        this.WriteAsEvent(
                            this.eventLog,
                            !this.Settings.ServiceAdvancedOptions.AgentServiceDebugMode
                                ? logParam.Msg
                                : string.Format("{0} - {1}", logParam.Obj, logParam.Msg),
                            EventLogEntryType.Warning);
                    }

                    break;
                case LogParam.LogType.CodeException:
                    // Exceptions always reach the event log as errors, and in debug mode they are
                    // also appended to the file.
                    this.WriteAsEvent(
                        this.eventLog,
                        !this.Settings.ServiceAdvancedOptions.AgentServiceDebugMode
                            ? logParam.Msg
                            : string.Format("{0} - {1}", logParam.Obj, logParam.Msg),
                        EventLogEntryType.Error);

                    if (this.Settings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        this.WriteToLog(this.LogPath, string.Format("{0}\t{1}\t{2}", LogTimeStamp(), logParam.Obj, logParam.Msg));
                    }
                    // Log types not listed in this switch are dropped without output.
                    break;
            }

        }

        /// <summary>
        /// Initializes the log.
        /// </summary>
        public override void InitLog()
        {
            if (this.Settings == null)
            {
                return;
            }

            try
            {
                lock (this.LogFileLocker)
                {
                    // CreateText truncates any existing file, so each initialization starts a
                    // fresh log. The lock is held while the file is recreated.
                    using (StreamWriter sw = File.CreateText(this.LogPath))
                    {
                        sw.WriteLine("Dravenor VUEM Agent Service Logfile");
                        sw.WriteLine("==================================");
                        sw.WriteLine("Format: Date Time [Method] [Appdomain] [Thread] - [Message]\r\n====================================");
                        sw.WriteLine(
                            "[{0}] {1}Logging begins...",
                            LogTimeStamp(),
                            DateTime.Now.ToLongDateString() + Environment.NewLine);
                        sw.WriteLine("Version: {0}", Assembly.GetExecutingAssembly().GetName().Version);
                        sw.Flush();
                        sw.Close();
                    }
                }

                // Set only after the header has been written successfully.
                this.LogInitialized = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
