/*
 * Sets one process's IO priority through ProcessUtilities. The value comes from SetPriority, which
 * defaults to Normal and returns this for chaining, and SetProcessIoPriority applies it. On
 * failure it logs a warning and returns false; on success it logs only in debug mode. Unlike the
 * CPU controller, it records no flag in the optimization values and restores nothing.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    /// <summary>
    /// Changes the IO priority of one process.
    /// </summary>
    public class ProcessIoPriorityController
    {
        private readonly ProcessData _processData;
        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private ProcessIoPriority _priority = ProcessIoPriority.Normal;

        public ProcessIoPriorityController(ProcessData processData, ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            _processData = processData;
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;
        }

        public ProcessIoPriorityController SetPriority(ProcessIoPriority priority)
        {
            _priority = priority;
            return this;
        }

        public bool SetProcessIoPriority()
        {
            // The result is handed back unchanged, so callers decide whether a refusal matters.
            if (!ProcessUtilities.SetProcessIoPriority(_processData.Id, _priority))
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to set * {_processData.Name} ({_processData.Id}) * io priority to {_priority}");
                return false;
            }
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Io priority of * {_processData.Name} ({_processData.Id}) * set to {_priority}");
            return true;
        }
    }
}
