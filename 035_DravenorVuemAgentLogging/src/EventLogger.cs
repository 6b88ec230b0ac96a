/*
 * Formats log entries as tab-separated lines and passes them to subscribers of NewLogEntry;
 * nothing is written to a file here. ProcessLogEntry receives entries from BaseLogger and drops
 * them while Settings is null. For the rest it builds a line from a timestamp and the entry's Obj
 * and Msg, then sends it through WriteToProcess. Assigning settings that have debug mode on first
 * raises a header banner through the same path.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using System;
using System.Reflection;

namespace Dravenor.Vuem.Agent.Logging
{
    /// <summary>
    /// Logger implementation
    /// </summary>
    public sealed class EventLogger : BaseLogger
    {
        private IAgentSettings _settings;

        public EventLogger() { }

        /// <summary>
        /// Gets or sets the vuem agent settings.
        /// </summary>
        /// <value>The vuem agent settings.</value>
        public IAgentSettings Settings
        {
            get { return _settings; }

            set
            {
                // InitLog does not read Settings, so the banner goes out before _settings changes,
                // even when the previous value was null.
                if (value != null && value.AgentLogs.AgentDebugMode)
                    InitLog();

                _settings = value;
            }
        }

        /// <summary>
        /// Occurs when [new log entry].
        /// </summary>
        public event Action<string> NewLogEntry;

        /// <summary>
        /// Processes the log entry.
        /// </summary>
        /// <param name="logParam">The log parameter.</param>
        protected override void ProcessLogEntry(LogParam logParam)
        {
            if (Settings == null)
                return;

            string output;
            // Error entries put one tab between fields, while every other type, including
            // LineBreak and unknown values, puts two.
            switch (logParam.Ltype)
            {
                case LogParam.LogType.Normal:
                    output = $"{LogTimeStamp()}\t\t{logParam.Obj}\t\t{logParam.Msg}";
                    break;
                case LogParam.LogType.Error:
                    output = $"{LogTimeStamp()}\t{logParam.Obj}\t{logParam.Msg}";
                    break;
                case LogParam.LogType.LineBreak:
                    output = $"{LogTimeStamp()}\t\t{logParam.Obj}\t\t{logParam.Msg}";
                    break;
                default:
                    output = $"{LogTimeStamp()}\t\t{logParam.Obj}\t\t{logParam.Msg}";
                    break;
            }

            WriteToProcess(output);
        }

        private void WriteToProcess(string output)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value
            // even if subscribers change in between; with no subscribers the line is dropped.
            var handler = NewLogEntry;
            handler?.Invoke(output);
        }

        /// <summary>
        /// Initializes the log.
        /// </summary>
        public override void InitLog()
        {
            // The banner is built as one string, so subscribers receive it as a single event
            // rather than line by line.
            var initMsgs = new System.Text.StringBuilder("*****************************************************************************************");
            initMsgs.AppendLine();
            initMsgs.AppendLine("*** Logging Started for Dravenor Vuem Agent ***");
            initMsgs.AppendLine("*****************************************************************************************");
            initMsgs.AppendLine($"{LogTimeStamp()}  DCS Agent Version: {DateTime.Now.ToLongDateString()}{Environment.NewLine}");
            initMsgs.AppendLine($"Agent Version: {System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion}");

            WriteToProcess(initMsgs.ToString());
        }
    }
}
