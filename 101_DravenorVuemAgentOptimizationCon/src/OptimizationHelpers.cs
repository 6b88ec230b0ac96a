using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    /// <summary>
    /// Lookups of ProcessCreationMonitor: what the configuration asks for a process name, what a
    /// running process already has, and how often the optimization history saw a process limited.
    /// Names are short names: lower case, without ".exe", as the configured lists are keyed.
    /// </summary>
    public class OptimizationHelpers
    {
        // Limitation counts from which a process is known as bad, really bad and really really bad.
        private const int KnownAsBadRecords = 1;
        private const int KnownAsReallyBadRecords = 5;
        private const int KnownAsReallyReallyBadRecords = 10;

        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly Lazy<HashSet<string>> _internalProcesses;

        public OptimizationHelpers(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;
            _internalProcesses = new Lazy<HashSet<string>>(LoadInternalProcesses);
        }

        public string GetProcessShortName(string processName)
        {
            if (string.IsNullOrEmpty(processName)) return string.Empty;
            var name = processName.ToLower();
            return name.EndsWith(".exe") ? name.Substring(0, name.Length - 4) : name;
        }

        /// <summary>
        /// The agent's own programs (the executables beside the running service, and the service
        /// itself) are never optimized.
        /// </summary>
        public bool IsInternalProcess(string processName)
        {
            return _internalProcesses.Value.Contains(GetProcessShortName(processName));
        }

        private HashSet<string> LoadInternalProcesses()
        {
            var names = new HashSet<string> { GetProcessShortName(Process.GetCurrentProcess().ProcessName) };
            try
            {
                foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.exe"))
                    names.Add(GetProcessShortName(Path.GetFileName(file)));
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), "Unable to list the agent executables: " + ex.Message);
            }
            return names;
        }

        #region Configured values

        public bool IsProcessActivelyPrioritized(string processName)
        {
            return _agentServiceSettings.CpuPriority.ProcessCpuPriorityEnabled &&
                   _agentServiceSettings.CpuPriority.ProcessCpuPriorityList.ContainsKey(processName);
        }

        public PriorityClass GetConfiguredPriority(string processName)
        {
            return ProcessUtilities.CpuPriorityValue[_agentServiceSettings.CpuPriority.ProcessCpuPriorityList[processName]];
        }

        public bool IsProcessIoActivelyPrioritized(string processName)
        {
            return _agentServiceSettings.IoPriority.ProcessIoPriorityEnabled &&
                   _agentServiceSettings.IoPriority.ProcessIoPriorityList.ContainsKey(processName);
        }

        public ProcessIoPriority GetConfiguredIoPriority(string processName)
        {
            return (ProcessIoPriority)Enum.Parse(typeof(ProcessIoPriority), _agentServiceSettings.IoPriority.ProcessIoPriorityList[processName]);
        }

        public bool IsProcessAffinityActivelyConfigured(string processName)
        {
            return _agentServiceSettings.Affinity.ProcessAffinityEnabled &&
                   _agentServiceSettings.Affinity.ProcessAffinityList.ContainsKey(processName);
        }

        public int GetConfiguredAffinity(string processName)
        {
            return _agentServiceSettings.Affinity.ProcessAffinityList[processName];
        }

        public bool IsProcessWorkingSetActivelyConfigured(string processName)
        {
            return _agentServiceSettings.MemoryManagement.MemoryLimitPerApplicationEnabled &&
                   _agentServiceSettings.MemoryManagement.ProcessWorkingSetList.ContainsKey(processName);
        }

        #endregion

        #region Current values

        public bool IsProcessPrioritySet(Process process, PriorityClass priority)
        {
            return ProcessUtilities.GetProcessPriority((uint)process.Id) == priority;
        }

        public bool IsProcessIoPrioritySet(Process process, ProcessIoPriority priority)
        {
            return ProcessUtilities.GetProcessIoPriority((uint)process.Id) == priority;
        }

        public bool IsProcessAffinitySet(Process process, int affinity)
        {
            try
            {
                return (long)process.ProcessorAffinity == ProcessAffinityController.GetAffinityMask(affinity);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsProcessAffinitySet(uint processId, int affinity)
        {
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                    return IsProcessAffinitySet(process, affinity);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the working set maximum or the maximum mode (QUOTA_LIMITS_HARDWS_MAX_*) differ
        /// from the wanted ones; minWorkingSetSize gets the current minimum and priority the
        /// current minimum mode bits, to be kept.
        /// </summary>
        public bool IsProcessWorkingSetChanged(string processName, uint processId, ref int minWorkingSetSize, int maxWorkingSetSize, uint mode, out uint priority)
        {
            priority = 0;
            if (!ProcessUtilities.GetProcessWorkingSet((int)processId, out var currentMin, out var currentMax, out var flags))
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to read working set of * {processName} ({processId}) *");
                return false;
            }
            minWorkingSetSize = currentMin;
            priority = flags & 0x3;
            return currentMax != maxWorkingSetSize || (flags & 0xC) != mode;
        }

        public bool IsProcessRunning(uint processId)
        {
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                    return !process.HasExited;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Exclusions

        public bool IsExcluded(string processName)
        {
            var cpuManagement = _agentServiceSettings.CpuManagement;
            return ContainsShortName(cpuManagement.CpuOptimizationSystemExcludedProcesses, processName) ||
                   (cpuManagement.CpuOptimizationExcludeProcesses && ContainsShortName(cpuManagement.CpuOptimizationExcludedProcesses, processName));
        }

        public bool IsWellKnown(string processName)
        {
            return ContainsShortName(_agentServiceSettings.CpuManagement.CpuOptimizationWellKnownExcludedProcesses, processName);
        }

        /// <summary>
        /// Processes of session 0 (services and the system) are left alone, as is a process that
        /// can no longer be read.
        /// </summary>
        public bool IsSystemProcess(uint processId)
        {
            if (processId <= 4) return true;
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                    return process.SessionId == 0;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private bool ContainsShortName(IEnumerable<string> names, string processName)
        {
            var shortName = GetProcessShortName(processName);
            return names.Any(n => GetProcessShortName(n) == shortName);
        }

        #endregion

        #region Optimization history

        /// <summary>
        /// Known at all: the history limited the process at least once for this user.
        /// </summary>
        public bool IsKnownAsBadGuy(string userSid, string processName)
        {
            return GetAdjustmentRecords(userSid, processName) >= KnownAsBadRecords;
        }

        public bool IsKnownAsBad(string userSid, string processName)
        {
            var records = GetAdjustmentRecords(userSid, processName);
            return records >= KnownAsBadRecords && records < KnownAsReallyBadRecords;
        }

        public bool IsKnownAsReallyBad(string userSid, string processName)
        {
            var records = GetAdjustmentRecords(userSid, processName);
            return records >= KnownAsReallyBadRecords && records < KnownAsReallyReallyBadRecords;
        }

        public bool IsKnownAsReallyReallyBad(string userSid, string processName)
        {
            return GetAdjustmentRecords(userSid, processName) >= KnownAsReallyReallyBadRecords;
        }

        /// <summary>
        /// How many times the optimization history limited the process for the user (0 if never).
        /// </summary>
        private long GetAdjustmentRecords(string userSid, string processName)
        {
            if (userSid == null ||
                !_agentServiceSettings.CpuOptimizationValues.CpuOptLimitedProcesses.TryGetValue(userSid, out var processes) ||
                processes == null)
                return 0;
            var shortName = GetProcessShortName(processName);
            return processes.Where(p => GetProcessShortName(p.ProcessName) == shortName).Select(p => p.AdjustementRecord).DefaultIfEmpty(0).Max();
        }

        #endregion
    }
}
