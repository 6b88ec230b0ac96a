using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    /// <summary>
    /// Keeps per-process CPU figures between snapshots for CPU and memory optimization; listeners
    /// are signalled after every sample.
    /// </summary>
    public class ProcessCpuMonitor:BaseWorker
    {
        #region Attributes
        readonly CpuOptimizationValues CpuOptimizationValues;
        private readonly IAgentServiceSettings AgentServiceSettings;

        #endregion Attributes

        #region Constructor/Destructor
        /// <summary>
        /// Initialisation of the object
        /// </summary>
        /// <param name="logger">logger instance</param>
        /// <param name="agentServiceSettings">Windows service configuration</param>
        public ProcessCpuMonitor(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            AgentServiceSettings = agentServiceSettings;
            CpuOptimizationValues = AgentServiceSettings.CpuOptimizationValues;
        }
        #endregion Constructor/Destructor

        #region Methods

        /// <summary>
        /// Overrid internal function to consume sample from the queue
        /// </summary>
        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                // No token is passed here, so the loop waits for the next sample even after
                // cancellation and stops only once the queue is completed.
                foreach (var queuedSample in CpuOptimizationValues.ProcessInfoQueue.GetConsumingEnumerable())
                {
                    // The first sample after cancellation completes the queue; samples still
                    // queued are then drained unprocessed.
                    if (!token.IsCancellationRequested) ProcessQueuedSample(queuedSample.Value.GetValueOrDefault());
                    else CpuOptimizationValues.ProcessInfoQueue.CompleteAdding();

                    queuedSample.Value = null;
                }
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception mainEx)
            {
                Logger.AddException(MiscUtils.GetCodePath(), mainEx.Message);
            }
        }

        protected  void ProcessQueuedSample(LocalActivityMonitoringSample queuedSample)
        {
            try
            {             
                
                // Perform CPU optimization no matter the type of workload.
                if (AgentServiceSettings.CpuManagement.CpuOptimizationEnabled || AgentServiceSettings.MemoryManagement.MemoryOptimizationEnabled)
                    ProcessCpuUsage(queuedSample);
                else CpuOptimizationValues.Processes.Clear();
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception mainEx)
            {
                Logger.AddException(MiscUtils.GetCodePath(), mainEx.Message);
            }
            finally
            {
                // Runs even when processing fails or is skipped, so listeners are always signalled
                // once per sample.
                CpuOptimizationValues.OnCpuStatsPopulated();
            }
        }

        /// <summary>
        /// This method processes the last process snapshot and checks
        /// the processes CPU usage from the current and the prior snap.
        /// </summary>
        protected void ProcessCpuUsage(LocalActivityMonitoringSample queuedSample)
        {
            var localSamples = queuedSample.Value.ToList();

            StringBuilder sb = new StringBuilder();
            // An empty snapshot returns early, keeping existing entries instead of treating every
            // process as ended.
            if (localSamples.Count == 0) return;

            HashSet<UInt32> currentProcessIds = new HashSet<UInt32>();

            foreach (var sample in localSamples)
            {
                var processId = (UInt32)sample.ProcessId;
                var processName = sample.ProcessName;
                var kernelTime = sample.KernelTime;
                var userTime = sample.UserTime;

                switch (processId)
                {
                    // Process IDs 0 and 4 are skipped and never tracked.
                    case 0:
                        continue;

                    case 4:
                        continue;
                }

                // All sample have to be treated.
                var processData = FindProcessData(processId);
                // Compared against a configured sentinel, which must equal what TryGetValue leaves
                // when the ID is absent.
                if (processData == AgentServiceSettings.AgentServiceValues.ProcessDataNotFound)
                {
                    // A new entry into the list.
                    CpuOptimizationValues.Processes.TryAdd(processId, new ProcessData(sample, sample.TimeStamp));
                    if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode && AgentServiceSettings.EnableOptimizationProcessListDebug)
                    {
                        sb.AppendLine($"Process name: {processName}, PID: {processId}, creation time: {kernelTime}, user time: {userTime}");
                    }
                }
                else
                {
                    // Update the current process data entry with the CPU usage
                    // of the current process snapshot.
                    processData.UpdateCpuUsage(userTime, kernelTime, sample.TimeStamp);
                    if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode && AgentServiceSettings.EnableOptimizationProcessListDebug)
                    {
                        sb.AppendLine($"Process name: {processName}, PID: {processId}, creation time: {kernelTime}, user time: {userTime}");
                    }
                }

                // Only processed IDs are added, so skipped IDs 0 and 4 are also removed from the
                // tracked list.
                currentProcessIds.Add(processId);
            }

            if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode && AgentServiceSettings.EnableOptimizationProcessListDebug)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), sb.ToString());
            }

            // Now fix the list of running process in computing the CPU usage.
            RemoveUnusedProcessInfos(currentProcessIds);
        }

        /// <summary>
        /// Looking for unused Process data information.
        /// </summary>
        /// <param name="currentProcessIds">list of the current process IDs</param>
        private void RemoveUnusedProcessInfos(ICollection<UInt32> currentProcessIds)
        {
            // Take the entries that have to be removed from the current process list to save.
            var itemsToRemove = CpuOptimizationValues.Processes.Keys.ToList().Where(currentKey => currentProcessIds.Any(value => currentKey == value) == false).ToList();
            // Entries for processes absent from this snapshot are removed, so a reused ID starts a
            // new entry once it has been missing for one sample.
            itemsToRemove.ForEach(key => CpuOptimizationValues.Processes.TryRemove(key, out ProcessData processData));
        }           

        /// <summary>
        /// Looking for process data from the tracking one by process ID.
        /// </summary>
        /// <param name="processId">the Process Id to look for</param>
        /// <returns>the process data snapshot found or null</returns>
        private ProcessData FindProcessData(UInt32 processId)
        {
            CpuOptimizationValues.Processes.TryGetValue(processId, out ProcessData currentProcessData);
            return currentProcessData;
        }
        #endregion Methods
    }
}
