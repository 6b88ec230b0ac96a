using System;
using System.Diagnostics;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    /// <summary>
    /// Keeps one process on a number of cores: an affinity of N is the mask of the first N cores.
    /// </summary>
    public class ProcessAffinityController
    {
        private readonly ProcessData _processData;
        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private int _affinity = Environment.ProcessorCount;

        public ProcessAffinityController(ProcessData processData, ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            _processData = processData;
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;
        }

        /// <summary>
        /// Mask of the first coreCount cores, capped at the cores of the machine.
        /// </summary>
        public static long GetAffinityMask(int coreCount)
        {
            var cores = Math.Max(1, Math.Min(coreCount, Math.Min(Environment.ProcessorCount, 63)));
            return (1L << cores) - 1;
        }

        public ProcessAffinityController SetAffinity(int affinity)
        {
            _affinity = affinity;
            return this;
        }

        public bool SetProcessAffinity()
        {
            try
            {
                using (var process = Process.GetProcessById((int)_processData.Id))
                    process.ProcessorAffinity = (IntPtr)GetAffinityMask(_affinity);
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Affinity of * {_processData.Name} ({_processData.Id}) * set to {_affinity} cores");
                return true;
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to set * {_processData.Name} ({_processData.Id}) * affinity to {_affinity} cores: {ex.Message}");
                return false;
            }
        }
    }
}
