/*
 * Writes the utility's log to a single file: in the all-users WEM folder for the system session,
 * or in the user profile otherwise. ProcessLogEntry filters the entries, so outside debug mode
 * only errors pass. The file is created lazily on the first entry that passes, overwriting the
 * previous run's log.
 */
using System;
using System.IO;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;

namespace Obrotro.Wem.Agent.UserSessionUtility
{
    internal class Logger : BaseLogger
    {
        private const string LogFileName = "Obrotro WEM Agent User Session Utility.log";
        private readonly string _logDirectory;
        /// <summary>
        /// Null means the file has not been set up yet, true means it was created, and false means
        /// setup failed, so later entries are dropped.
        /// </summary>
        private bool? _initialized;

        private string LogFile => Path.Combine(_logDirectory, LogFileName);

        public Logger()
        {
            _logDirectory = Environment.ExpandEnvironmentVariables(GlobalValues.IsSystemSession
                ? "%ALLUSERSPROFILE%\\Obrotro\\WEM"
                : "%USERPROFILE%");
        }

        public IAgentSettings AgentSettings { get; set; }

        /// <summary>
        /// Debug mode comes from the command-line flag or, once MainWorker has attached
        /// AgentSettings, from the agent's own log settings; with no settings attached, the second
        /// part is false.
        /// </summary>
        private bool DebugMode => GlobalValues.Debug || AgentSettings?.AgentLogs.AgentDebugMode == true;

        public override void InitLog()
        {
            try
            {
                // A failure creating the directory is ignored here; if the directory is still
                // missing, creating the file below fails and sets _initialized to false.
                if (!Directory.Exists(_logDirectory))
                {
                    Directory.CreateDirectory(_logDirectory);
                }
            }
            catch
            {
                // ignored
            }

            try
            {
                lock (LogFileLocker)
                {
                    using (var writer = File.CreateText(LogFile))
                    {
                        writer.WriteLine("------------------------------------------------------------------------------------------------");
                        writer.WriteLine($"{Environment.NewLine} Obrotro Workspace Environment Management Agent User Session Utility Log");
                        writer.WriteLine($"{Environment.NewLine}------------------------------------------------------------------------------------------------");
                        writer.WriteLine($"{Environment.NewLine}Start Time: {DateTime.Now}");
                        writer.WriteLine($"{Environment.NewLine}Version: {GlobalValues.AssemblyVersion}{Environment.NewLine}");
                        writer.Flush();
                        writer.Close();
                    }
                }

                _initialized = true;
            }
            catch
            {
                _initialized = false;
            }
        }

        protected override void ProcessLogEntry(LogParam logParam)
        {
            if (!DebugMode && logParam.Ltype != LogParam.LogType.ERROR)
            {
                return;
            }

            if (!_initialized.HasValue)
            {
                InitLog();
            }

            if (_initialized == false)
            {
                return;
            }

            WriteToLog(LogFile, $"{LogTimeStamp()} {logParam.LogLevel} -> {logParam.Obj} : {logParam.Msg}");
        }
    }
}
