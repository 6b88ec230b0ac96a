/*
 * Resets persona settings through the agent host service for a matching task and returns a task
 * result. The result carries the success flag, this run's trace and the UTC times around the
 * reset. Logging and the trace buffer come from the base class, which clears the buffer before
 * InternalRun and catches anything it throws.
 */
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using System;
using Dravenor.Agents.Configuration;

namespace Dravenor.Agent.Host.Tasks.Controllers.SpecialTasks
{
    public class VmwarePersonaSettingsResetTaskRunner : TaskRunner
    {
        private readonly IAgentHostService _agentHostService;
        public VmwarePersonaSettingsResetTaskRunner(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService) : base(logger, agentServiceSettings)
        {
            _agentHostService = agentHostService;
        }

        protected override Dravenor.Common.Data.Tasks.TaskResult InternalRun(Dravenor.Common.Data.Tasks.Task task)
        {
            if (!(task is VmwarePersonaSettingsResetTask vmwarePersonaSettingsResetTask))
            {
                throw new ArgumentException("Expecting a VmwarePersonaSettingsResetTask", nameof(task));
            }

            // The times cover only the reset call, not the type check.
            var startTime = DateTime.UtcNow;
            var result = ResetVmwarePersonaSettings(vmwarePersonaSettingsResetTask);
            var endTime = DateTime.UtcNow;
            return new Dravenor.Common.Data.Tasks.TaskResult(result, GetTrace(), startTime, endTime);
        }

        private bool ResetVmwarePersonaSettings(VmwarePersonaSettingsResetTask vmwarePersonaSettingsResetTask)
        {
            var msg = string.Empty;
            try
            {
                LogEvent("ResetVmwarePersonaSettings invoked");
                return _agentHostService.ResetVmwarePersonaSettings(out msg);
            }
            catch (Exception e)
            {
                // Swallowing the exception lets the method fall through to return false, after
                // finally has logged msg.
                LogEvent($"VmwarePersonaSettingsResetTaskRunner exception: {e}");
            }
            finally
            {
                LogEvent(msg);
            }
            return false;
        }
    }
}
