/*
 * Base for task runners: Run locks the instance, clears a shared trace buffer, then calls the
 * subclass's InternalRun, so each result's trace holds only messages logged during that run. The
 * log helpers write to the logger and append a typed line to the trace. Any exception from
 * InternalRun is logged and turned into a failed result.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Tasks;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using System;
using System.Text;

namespace Dravenor.Agent.Host.Tasks.Controllers
{
    public abstract class TaskRunner : ITaskRunner
    {
        protected readonly ILogger Logger;
        protected readonly IAgentServiceSettings AgentServiceSettings;

        private readonly StringBuilder _agentTrace = new StringBuilder();

        /// <summary>
        /// Guards _agentTrace, which belongs to the instance and is shared by every call to Run on
        /// it.
        /// </summary>
        private readonly object _syncRoot = new object();

        protected TaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            Logger = logger;
            AgentServiceSettings = agentServiceSettings;
        }

        public TaskResult Run(Dravenor.Common.Data.Tasks.Task task)
        {
            lock (_syncRoot)
            {
                _agentTrace.Clear();
                try
                {
                    return InternalRun(task);
                }
                catch (Exception ex)
                {
                    LogException($"{ex}");
                    // Start and end are the same instant, because the real start time is not known
                    // here.
                    return new Dravenor.Common.Data.Tasks.TaskResult(false, GetTrace(), DateTime.UtcNow, DateTime.UtcNow);
                }
            }
        }

        protected abstract TaskResult InternalRun(Dravenor.Common.Data.Tasks.Task task);

        protected void LogEvent(string message)
        {
            Logger.AddEvent(MiscUtils.GetCodePath(), message);
            AddToTrace("EVENT", message);
        }

        protected void LogWarning(string message)
        {
            Logger.AddWarning(MiscUtils.GetCodePath(), message);
            AddToTrace("WARNING", message);
        }

        protected void LogException(string message)
        {
            Logger.AddException(MiscUtils.GetCodePath(), message);
            AddToTrace("EXCEPTION", message);
        }

        protected string GetTrace()
        {
            return _agentTrace.ToString();
        }

        private void AddToTrace(string class_type, string message)
        {
            // For example, LogEvent("done") appends "EVENT: done" followed by a newline.
            _agentTrace.AppendFormat(class_type + ": {0}{1}", message, Environment.NewLine);
        }
    }
}
