/*
 * Finds processes that have stayed nearly idle for a configured number of minutes and starts a
 * ProcessMemoryWorkingSetOptimizer task for each one. Each PID is kept in _memOptProcesses until
 * its task ends. InternalRun subscribes to CpuStatsHistoryPopulated and blocks until cancellation,
 * so each raise runs AnalyzeSamples on the raising thread. That pass checks the feature switch,
 * and the available-memory gate when both threshold settings are on, before scanning the shared
 * SampledProcesses samples. Each selection may also queue a MemoryWorkingSeTrim report row for the
 * local database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Utilities.Microsoft;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    public class MemoryOptimizationController : BaseWorker
    {
        /// <summary>
        /// Guards _memOptProcesses, which the analysis pass and task continuations touch from
        /// different threads.
        /// </summary>
        private readonly ReaderWriterLockSlim _memoryOptExcludedProcessesLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Created once in the constructor. It reads the Memory 'Available KBytes' counter, so the
        /// configured threshold is compared in KB.
        /// </summary>
        private readonly PerformanceCounter _memOptAvailableMemCounter;
        private readonly IAgentSettings _vuemAgentRegSettings;

        /// <summary>
        /// Instantiate new instance with specific logger
        /// </summary>
        /// <param name="logger">Logger</param>
        public MemoryOptimizationController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
            _cpuOptimizationValues = _agentServiceSettings.CpuOptimizationValues;
            _systemMonitoringValues = _agentServiceSettings.SystemMonitoringValues;
            _localDatabaseValues = _agentServiceSettings.AgentLocalDatabaseValues;
            _memOptAvailableMemCounter = new PerformanceCounter("Memory", "Available KBytes", true);
            _vuemAgentRegSettings = new AgentSettings(logger);

        }

        /// <summary>
        /// PIDs with a working-set task still running. Each is added before its task starts and
        /// removed by the task's continuation.
        /// </summary>
        private readonly IList<uint> _memOptProcesses = new List<uint>();
        protected int SampleIntervalInSeconds => _agentServiceSettings.ActivityMonitoringTimerPeriod;
        private readonly CpuOptimizationValues _cpuOptimizationValues;
        private readonly SystemMonitoringValues _systemMonitoringValues;
        private readonly AgentLocalDatabaseValues _localDatabaseValues;
        private readonly IAgentServiceSettings _agentServiceSettings;

        /// <summary>
        /// Function will aquire the lock to access the optimizer list 
        /// for exclusions from the Memory optimizer.
        /// </summary>
        internal IList<uint> GetOptimizedProcessIds()
        {
            using (_memoryOptExcludedProcessesLock.GetReadLock())
            {
                return _memOptProcesses;
            }
        }

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                // Uses CpuStatsHistoryPopulated rather than the CpuStatsPopulated event that
                // CpuOptimizationController handles.
                _cpuOptimizationValues.CpuStatsHistoryPopulated += OnSamplingUpdated;
                // Blocks until cancellation. Unsubscribing afterwards stops any further passes.
                token.WaitHandle.WaitOne();
                _cpuOptimizationValues.CpuStatsHistoryPopulated -= OnSamplingUpdated;
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected void OnSamplingUpdated()
        {
            AnalyzeSamples();
        }

        protected void AnalyzeSamples()
        {
            try
            {
                if (_agentServiceSettings.MemoryManagement.MemoryOptimizationEnabled == false)
                    return;

                // The memory gate applies only when both the feature toggle and the threshold
                // setting are on. Otherwise every pass goes straight to the idle check.
                if (_agentServiceSettings.MemoryManagement.MemoryOptThresholdFeatureToggleEnabled && _agentServiceSettings.MemoryManagement.MemOptAvailableMemThresholdEnabled)
                {
                    if (!IsSystemAvailableMemoryLessThanThreshold())
                        return;
                }

                if (_cpuOptimizationValues.SampledProcesses.Count > 0)
                    //* check for processes idle and reduce memory working set
                    this.AnalyzeCpuStatsforIdleBehavior();
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected bool IsSystemAvailableMemoryLessThanThreshold()
        {

            try
            {
                // Convert.ToInt32 rounds the counter's float value to the nearest whole KB.
                int avlbleMem = Convert.ToInt32(_memOptAvailableMemCounter.NextValue());
                int threshold = _agentServiceSettings.MemoryManagement.ProcessMemOptAvailableMemThreshold;

                // The test is strict. For example, with a 500000 KB threshold and exactly 500000
                // KB free, it returns false and the pass is skipped.
                if (avlbleMem < threshold)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                //Should operate in all circumstances
                return true;
            }
        }

        protected void AnalyzeCpuStatsforIdleBehavior()
        {
            // Iterates a copy of the keys. Entries gone by the time they are reached are skipped
            // by TryGetValue.
            foreach (var procid in _cpuOptimizationValues.SampledProcesses.Keys.ToList())
            {
                try
                {
                    uint cPid;

                    if (!_cpuOptimizationValues.SampledProcesses.TryGetValue(procid, out var sampledlist))
                        continue;

                    cPid = sampledlist.ProcessId;

                    var currentTools = sampledlist.ProcessName;
                    var toolCpuUsage = sampledlist.ProcessData.ToList();

                    // Uses the memory exclusion lists, which are separate from the CPU ones.
                    if (IsProcessNameNotEligibleMemoryOptimization(currentTools)) continue;

                    //* Convert Idle delay minúte to idx sampling list
                    int nbroffset = _agentServiceSettings.MemoryManagement.ProcessIdleStateDelay * 60 / SampleIntervalInSeconds;

                    // The delay in minutes becomes a sample count: 5 min * 60 / 10 s = 30. Because
                    // the check is strict, at least 31 samples are needed.
                    if (toolCpuUsage.Count <= nbroffset) continue; ///Need enough samples to be representative, will wait next sample..

                    // The window is the last nbroffset samples. With 40 samples and a window of
                    // 30, the loop sums indexes 10 to 39.
                    int currentList = toolCpuUsage.Count - nbroffset; //* array index
                    int nonIdleAccumulator = 0;
                    for (; currentList < toolCpuUsage.Count; currentList++)
                    {
                        nonIdleAccumulator += toolCpuUsage[currentList];
                    }

                    // With an idle delay of 0 the window is empty and 0/0 gives NaN. NaN fails the
                    // test below, so no process is picked.
                    var averageUsage = (float)nonIdleAccumulator / nbroffset;

                    // Idle means the window average is at or below ProcessIdleStateLimitPercent.
                    // For example, a limit of 2 picks an average of 1.5 and skips 2.5.
                    if (!(averageUsage <= _agentServiceSettings.MemoryManagement.ProcessIdleStateLimitPercent))
                        continue;

                    // A PID whose task is still running is skipped without clearing its samples.
                    if (IsProcessaAlreadyOptimized(cPid))
                        continue;
                    ProcessData measure;
                    // Only PIDs found in Processes get a task. The samples are cleared below
                    // either way.
                    if (_cpuOptimizationValues.Processes.TryGetValue(cPid, out measure))
                    {
                        // Listed before the task starts so the continuation's removal always
                        // follows the add.
                        this.AddProccessToOptimizedList(cPid);

                        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Process '{currentTools}' PID '{cPid}' is in IDLE status set it MemPriority to LOW && Reduce workingSet");

                        //* Start task of memory optimization....

                        var ctask = new ProcessMemoryWorkingSetOptimizer(measure, Logger, _agentServiceSettings);
                        // The continuation runs however Run ends and makes the PID eligible again.
                        var task = Task.Factory.StartNew(ctask.Run, TaskCreationOptions.LongRunning).ContinueWith(t =>
                        {
                            this.RemoveProcessToOptimizedList(cPid);
                        });
                        //* store optimized process history
                        StoreOptimizedProcessHistory(measure, averageUsage);
                    }

                    //removeit from monitored list, not needed anymore to be analysed..it will be updated during a new cpu analyze
                    sampledlist.ClearProcessDataRecord();
                }

                catch (Exception ex)
                {
                    // Per-process errors are logged whether or not debug mode is on, and the pass
                    // moves on to the next process.
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }

            }
        }

        /// <summary>
        /// Applies the same filters as the CPU report path. The row type is MemoryWorkingSeTrim,
        /// and DetectedAverage holds the idle average.
        /// </summary>
        private void StoreOptimizedProcessHistory(ProcessData data, float averageUsage)
        {
            if (!_agentServiceSettings.SystemMonitoring.UsageAndOptReportEnabled)
                return;
            var currentTimeStamp = DateTime.Now;

            var monitoredEntry = _systemMonitoringValues.GetRelatedMonitoredProcessEntry(data);

            if (monitoredEntry == null)
                return;
            var excludedProcessesNames = _agentServiceSettings.SystemMonitoring.ExcludedProcessesFromApplicationReports;
            if ((string.Equals(monitoredEntry.DetailedInformations.FileInformations.Company, VuemValues.DravenorSoftwareCompanyName)) || (excludedProcessesNames != null && excludedProcessesNames.Contains(monitoredEntry.Name.ToLower())))
                return;
            var optEntry = new LocalProcessOptimizationEntry()
            {
                ActionTimeStamp = currentTimeStamp,
                InstanceGuid = monitoredEntry.Guid,
                OptimizationType = (int)OptimizationType.MemoryWorkingSeTrim,
                DetectedAverage = averageUsage,
                ProcessName = monitoredEntry.Name,
                ProcessFileName = monitoredEntry.DetailedInformations.FileInformations.FileName,
                ProcessFileVersion = monitoredEntry.DetailedInformations.FileInformations.FileVersion,
                ProcessUserName = monitoredEntry.DetailedInformations.UserInformations.UserSid,
                ActionTaken = true
            };
            // Handed to the database write queue instead of being written here.
            _localDatabaseValues.LocalDatabaseWriteQueue.TryAdd(new System.Runtime.CompilerServices.StrongBox<object>(optEntry));
        }

        /// <summary>
        /// True when the name is on the memory system exclusion list, or on the configured list
        /// while MemoryOptimizationExcludeProcesses is on. Matching ignores case.
        /// </summary>
        bool IsProcessNameNotEligibleMemoryOptimization(string process)
        {
            bool exluded = false;
            var storedExlusions = new List<string>(_agentServiceSettings.MemoryManagement.MemoryOptimizationSystemExcludedProcesses).Contains(process, System.StringComparer.OrdinalIgnoreCase);


            if (_agentServiceSettings.MemoryManagement.MemoryOptimizationExcludeProcesses)
                exluded = new List<string>(_agentServiceSettings.MemoryManagement.MemoryOptimizationExcludedProcesses).Contains(process, System.StringComparer.OrdinalIgnoreCase);
            bool rData = storedExlusions | exluded;
            return rData;
        }

        /// <summary>
        /// Function will check that the optimized process is 
        /// not already in the optimized process list
        /// </summary>
        bool IsProcessaAlreadyOptimized(uint procid)
        {
            // The read lock lets several checks run together but waits while an add or remove
            // holds the write lock.
            using (_memoryOptExcludedProcessesLock.GetReadLock())
            {
                //check if process is already in optimized process list
                return _memOptProcesses.Any(d => d == procid);
            }
        }


        /// <summary>
        /// This functions add process to the list of processes already optimized
        /// Will prevent already optimized process to be sampled
        /// After the selected time of inactivity, they will be removed and already sampled to be checked for idle status
        /// </summary>
        void AddProccessToOptimizedList(uint procid)
        {
            using (_memoryOptExcludedProcessesLock.GetWriteLock())
            {
                _memOptProcesses.Add(procid);
            }
        }

        /// <summary>
        /// This functions will remove the process from the excluded list
        /// </summary>
        void RemoveProcessToOptimizedList(uint procid)
        {
            using (_memoryOptExcludedProcessesLock.GetWriteLock())
            {
                // Removing a PID that is not in the list has no effect.
                _memOptProcesses.Remove(procid);
            }

        }
    }
}
