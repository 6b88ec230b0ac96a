/*
 * Runs an upload-data task by asking the agent host service to upload local data. It wraps the
 * boolean outcome in a task result, together with this run's trace and the UTC times around the
 * upload. Failures inside the upload are logged and become a false result rather than an
 * exception.
 */
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using System;
using Dravenor.Agents.Configuration;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    public class UploadDataTaskRunner : TaskRunner
    {
        private readonly IAgentHostService _agentHostService;
        public UploadDataTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService) : base(logger, agentServiceSettings)
        {
            _agentHostService = agentHostService;
        }

        protected override Dravenor.Common.Data.Tasks.TaskResult InternalRun(Dravenor.Common.Data.Tasks.Task task)
        {
            // A wrong task type throws here, and the base Run catches that and returns a failed
            // result.
            if (!(task is UploadDataTask uploadDataTask))
            {
                throw new ArgumentException("Expecting a UploadDataTask", nameof(task));
            }

            var startTime = DateTime.UtcNow;
            var result = UploadData(uploadDataTask);
            var endTime = DateTime.UtcNow;
            return new Dravenor.Common.Data.Tasks.TaskResult(result, GetTrace(), startTime, endTime);
        }

        private bool UploadData(UploadDataTask uploadDataTask)
        {
            var msg = string.Empty;
            try
            {
                LogEvent("UploadData invoked");
                return _agentHostService.UploadLocalData(out msg);
            }
            catch (Exception e)
            {
                LogEvent($"UploadDataTaskRunner exception: {e}");
            }
            finally
            {
                // This runs on both paths, so the service's message is traced even after an
                // exception, when it may still be empty.
                LogEvent(msg);
            }
            return false;
        }
    }
}
