/*
 * Runs a profile-container monitoring task. InternalRun checks the task type, times one call to
 * GetProfileContainerMonitoringStatus, and wraps its bool, the trace and the UTC start and end in
 * a TaskResult. That method reads the user SID and volume id from the JSON in LocalParameter and
 * passes them to the host service. The message from the service is logged on every exit path.
 */
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using System;
using Dravenor.Agents.Configuration;
using Obrotro.Wem.JsonUtilities;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    /// <summary>
    /// Updates the monitoring status of a user's profile container through the host service. The
    /// user SID and the volume id come, as JSON (UserSID, VolumeGuid), in the task's LocalParameter.
    /// </summary>
    public class ProfileContainerMonitoringTaskRunner : TaskRunner
    {
        private readonly IAgentHostService _agentHostService;
        public ProfileContainerMonitoringTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService) : base(logger, agentServiceSettings)
        {
            _agentHostService = agentHostService;
        }

        protected override Dravenor.Common.Data.Tasks.TaskResult InternalRun(Dravenor.Common.Data.Tasks.Task task)
        {
            // Any other task type is a caller error, so it throws instead of returning a failed
            // result.
            if (!(task is RefreshProfileContainerMonitoringStatusTask profileContainerMonitoringStatusTask))
            {
                throw new ArgumentException("Expecting a RefreshProfileContainerMonitoringStatusTask", nameof(task));
            }

            var startTime = DateTime.UtcNow;
            var result = GetProfileContainerMonitoringStatus(profileContainerMonitoringStatusTask);
            var endTime = DateTime.UtcNow;
            return new Dravenor.Common.Data.Tasks.TaskResult(result, GetTrace(), startTime, endTime);
        }

        private bool GetProfileContainerMonitoringStatus(RefreshProfileContainerMonitoringStatusTask profileContainerMonitoringStatusTask)
        {
            var msg = string.Empty;
            try
            {
                LogEvent("GetProfileContainerMonitoringStatus invoked");
                // The parameter is read through dynamic, so UserSID and VolumeGuid are bound by
                // name at run time.
                dynamic parameter = JsonHelper.DeserializeObject(profileContainerMonitoringStatusTask.LocalParameter as string);
                // With no parameter the host service is not called, and the finally block logs the
                // message set here before false is returned.
                if (parameter == null)
                {
                    msg = "The profile container information is missing.";
                    return false;
                }

                string userSid = parameter.UserSID;
                string volumeGuid = parameter.VolumeGuid;
                // The service's bool becomes the task result, and msg, filled through the out
                // argument, is logged by the finally block after this value is taken.
                return _agentHostService.GetProfileContainerMonitoringStatus(userSid, volumeGuid, out msg);
            }
            catch (Exception e)
            {
                // Any exception in the try block is logged and leads to the false below, with msg
                // logged as it stood when the exception was thrown.
                LogEvent($"ProfileContainerMonitoringTaskRunner exception: {e}");
            }
            finally
            {
                LogEvent(msg);
            }
            return false;
        }
    }
}
