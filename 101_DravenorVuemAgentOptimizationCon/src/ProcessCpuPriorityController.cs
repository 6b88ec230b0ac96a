/*
 * Lowers one process's CPU priority for a configured number of seconds and then puts it back. Run
 * reads the current priority and applies the chosen one through SetProcessPriority. It may also
 * pin the process to fewer cores, records the process in the optimization history, then blocks the
 * calling thread for the wait before restoring affinity and priority. The lowered state is kept in
 * the shared CpuOptimizationValues.Processes map, keyed by process id, which UpdatePriorityFlag
 * replaces entry by entry. SetPriority should be called before SetProcessPriority or Run;
 * otherwise BelowNormal is used.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    /// <summary>
    /// Changes the CPU priority of one process. Run is the CPU spikes protection pass: the priority
    /// is lowered (and the process kept on fewer cores when so configured) for
    /// ProcessHighCpuThresholdPriorityChangeTime seconds, the limitation is counted in the
    /// optimization history, then the original values are put back.
    /// </summary>
    public class ProcessCpuPriorityController
    {
        private readonly ProcessData _processData;
        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _agentServiceSettings;
        /// <summary>
        /// Used when SetPriority is never called; BelowNormal counts as a lowered priority, so it
        /// sets the flag.
        /// </summary>
        private PriorityClass _priority = PriorityClass.BelowNormal;

        public ProcessCpuPriorityController(ProcessData processData, ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            _processData = processData;
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;
        }

        /// <summary>
        /// Returns this so the calls can be chained, e.g. new
        /// ProcessCpuPriorityController(...).SetPriority(PriorityClass.Idle).Run().
        /// </summary>
        public ProcessCpuPriorityController SetPriority(PriorityClass priority)
        {
            _priority = priority;
            return this;
        }

        /// <summary>
        /// Sets the chosen priority; a lowered process is flagged in the CPU optimization values.
        /// </summary>
        public bool SetProcessPriority()
        {
            // On failure the flag in the optimization values is left as it was.
            var done = ProcessUtilities.SetProcessPriority(_processData.Id, _priority);
            if (!done)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to set * {_processData.Name} ({_processData.Id}) * cpu priority to {_priority}");
                return false;
            }
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Cpu priority of * {_processData.Name} ({_processData.Id}) * set to {_priority}");
            // Only Idle or BelowNormal count as lowered; setting Normal or higher writes false,
            // clearing any earlier lowered record.
            UpdatePriorityFlag(_priority == PriorityClass.Idle || _priority == PriorityClass.BelowNormal);
            return true;
        }

        /// <summary>
        /// Blocks the caller for the whole wait. A thread abort is swallowed without logging, and
        /// any other exception only has its message logged.
        /// </summary>
        public void Run()
        {
            try
            {
                // Read before the change because it is the value put back after the wait.
                var originalPriority = ProcessUtilities.GetProcessPriority(_processData.Id);
                if (!SetProcessPriority())
                    return;

                // Zero also means there is nothing to restore, which is what LimitCores returns
                // when it fails.
                IntPtr originalAffinity = IntPtr.Zero;
                var cpuManagement = _agentServiceSettings.CpuManagement;
                if (cpuManagement.SpikesProtectionLimitCpuCoreNumber)
                    originalAffinity = LimitCores(cpuManagement.SpikesProtectionCpuCoreLimit);

                // Reached only when the priority change succeeded, so only applied limitations are
                // counted.
                new OptimizationHistoryController(_logger, _agentServiceSettings).UpdateProcessOptimizationMemoryCollection(_processData);

                // For example, a setting of 10 keeps the process lowered for 10 seconds on this
                // thread.
                Thread.Sleep(TimeSpan.FromSeconds(cpuManagement.ProcessHighCpuThresholdPriorityChangeTime));

                // Affinity is put back before priority.
                if (originalAffinity != IntPtr.Zero)
                    SetAffinity(originalAffinity);
                // The flag is cleared only when the restore succeeds; if it fails, the flag and
                // its timestamp stay as they were and no warning is logged.
                if (ProcessUtilities.SetProcessPriority(_processData.Id, originalPriority))
                    UpdatePriorityFlag(false);
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(), $"Cpu priority of * {_processData.Name} ({_processData.Id}) * restored to {originalPriority}");
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Keeps the process on its first cores; returns the affinity it had, or zero when unchanged.
        /// </summary>
        private IntPtr LimitCores(int coreLimit)
        {
            try
            {
                // The id is cast to int for Process; if the process has exited, GetProcessById
                // throws and the catch below handles it.
                using (var process = Process.GetProcessById((int)_processData.Id))
                {
                    var original = process.ProcessorAffinity;
                    // The mask comes from ProcessAffinityController.GetAffinityMask for the
                    // configured core count.
                    process.ProcessorAffinity = (IntPtr)ProcessAffinityController.GetAffinityMask(coreLimit);
                    return original;
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to limit * {_processData.Name} ({_processData.Id}) * to {coreLimit} cores: {ex.Message}");
                // Zero tells Run to skip the affinity restore.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Any error, such as the process having exited, is ignored and nothing is logged.
        /// </summary>
        private void SetAffinity(IntPtr affinity)
        {
            try
            {
                using (var process = Process.GetProcessById((int)_processData.Id))
                    process.ProcessorAffinity = affinity;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Clones the stored record instead of changing it in place. TryUpdate replaces the entry
        /// only if it still holds the instance read here, so a concurrent replacement wins and this
        /// change is dropped. A process absent from the map is left untouched.
        /// </summary>
        private void UpdatePriorityFlag(bool lowered)
        {
            var processes = _agentServiceSettings.CpuOptimizationValues.Processes;
            if (!processes.TryGetValue(_processData.Id, out var item)) return;
            var record = (ProcessData)item.Clone();
            record.PriorityChangedToIdleOrBelowNormal = lowered;
            // The timestamp is written only when lowering, so clearing the flag keeps the last
            // lowering time.
            if (lowered) record.TimeStampToChangePriority = DateTime.UtcNow;
            processes.TryUpdate(_processData.Id, record, item);
        }
    }
}
