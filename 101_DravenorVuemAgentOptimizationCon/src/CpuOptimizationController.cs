/*
 * Watches per-process CPU samples and, when a process stays busy over a configured window, starts
 * a ProcessCpuPriorityController task for it. The PID is held in _processesOptimized so it is not
 * picked again until that task ends. InternalRun starts a thread that reads machine-wide CPU time
 * once a second into _totalCpuUsage, then subscribes to CpuStatsPopulated so that each raise runs
 * AnalyzeSamples. A process is chosen either against a fixed per-process threshold or, in auto
 * mode, against two limits chosen by core count and compared with its own average and the machine
 * total. Each selection may also queue a report row for the local database.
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
using Dravenor.Utilities.Microsoft;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    public class CpuOptimizationController : BaseWorker
    {
        /// <summary>
        /// Guards _processesOptimized, which the analysis pass reads and writes and which task
        /// continuations on other threads also write.
        /// </summary>
        private readonly ReaderWriterLockSlim _cpuOptExcludedProcessesLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Local process CPU Optimization controller
        /// </summary>
        /// <param name="logger">Logger instance</param>
        public CpuOptimizationController(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
            _cpuOptimizationValues = _agentServiceSettings.CpuOptimizationValues;
            _systemMonitoringValues = _agentServiceSettings.SystemMonitoringValues;
            _localDatabaseValues = _agentServiceSettings.AgentLocalDatabaseValues;
        }

        /// <summary>
        /// PIDs with a CPU priority task still running. A PID is added before its task starts and
        /// removed in the task's continuation, so later passes skip it while it is listed.
        /// </summary>
        private readonly IList<uint> _processesOptimized = new List<uint>();
        /// <summary>
        /// Seconds between entries in each process's sample list. It turns a detection time in
        /// seconds into a count of trailing samples.
        /// </summary>
        protected int SampleIntervalInSeconds => _agentServiceSettings.ActivityMonitoringTimerPeriod;
        private readonly CpuOptimizationValues _cpuOptimizationValues;
        private readonly SystemMonitoringValues _systemMonitoringValues;
        private readonly AgentLocalDatabaseValues _localDatabaseValues;
        private readonly IAgentServiceSettings _agentServiceSettings;

        /// <summary>
        /// Function will aquire the lock to access the optimizer list 
        /// for exclusions from the CPU optimizer.
        /// </summary>
        internal IList<uint> GetOptimizedProcessIds()
        {
            using (_cpuOptExcludedProcessesLock.GetReadLock())
            {
                return _processesOptimized;
            }
        }


        private Thread _cpuPerfCounterRefreshThread;
        /// <summary>
        /// Latest machine-wide % Processor Time, written by the refresh thread and read during
        /// analysis. It is 0 until the first reading and is set back to 0 if the counter fails.
        /// </summary>
        private float _totalCpuUsage;
        /// <summary>
        /// Stop signal for the refresh thread. Its one-second Wait returns true once this is set,
        /// which ends the loop.
        /// </summary>
        private readonly ManualResetEventSlim _cpuTimerMre = new ManualResetEventSlim();

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                // Reset first so that a run after an earlier stop does not find the event still
                // set and end the refresh thread at once.
                _cpuTimerMre.Reset();
                _cpuPerfCounterRefreshThread = new Thread(start: PopulateTotalCpuUsageInformations);
                _cpuPerfCounterRefreshThread.Start();

                // From here on, each CpuStatsPopulated raise runs a full analysis pass on the
                // thread that raised it.
                _cpuOptimizationValues.CpuStatsPopulated += OnSamplingUpdated;

                // Blocks this worker until cancellation. All real work happens meanwhile in the
                // event handler and the refresh thread.
                token.WaitHandle.WaitOne();

                // Unsubscribes before stopping the refresh thread, so no new analysis pass starts
                // once shutdown begins.
                _cpuOptimizationValues.CpuStatsPopulated -= OnSamplingUpdated;

                _cpuTimerMre.Set();
                // Waits at most two seconds. The thread checks the event every second, so it
                // normally ends well within that time.
                _cpuPerfCounterRefreshThread.Join(2000);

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
                // Read on every raise, so switching the setting off takes effect at the next
                // sample without a restart.
                if (_agentServiceSettings.CpuManagement.CpuOptimizationEnabled == false)
                    return;

                if (_cpuOptimizationValues.SampledProcesses.Count > 0)
                    //'s check if process is 'spinning' and need cpu priority reduction
                    this.AnalyzeCpuStatsforHighUsageBehavior();

            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected void AnalyzeCpuStatsforHighUsageBehavior()
        {
            // The detection window can't be shorter than one sample interval. For example, a 3 s
            // window with a 5 s interval becomes 5 s, so at least one sample is averaged.
            int detectionSampleTimeinSecond = _agentServiceSettings.CpuManagement.ProcessHighCpuThresholdSampleTime;
            if (detectionSampleTimeinSecond < SampleIntervalInSeconds)
                detectionSampleTimeinSecond = SampleIntervalInSeconds;

            // Iterates a copy of the keys. A key whose entry is gone by the time it is reached is
            // skipped by TryGetValue.
            foreach (var procid in _cpuOptimizationValues.SampledProcesses.Keys.ToList())
            {
                try
                {
                    uint cPid;
                    if (!_cpuOptimizationValues.SampledProcesses.TryGetValue(procid, out var sampledlist))
                        continue;

                    cPid = sampledlist.ProcessId;

                    var currentTools = sampledlist.ProcessName;
                    // Copies the samples so the window sum below works on a fixed list.
                    var toolCpuUsage = sampledlist.ProcessData.ToList();

                    // Excluded names are dropped before any averaging.
                    if (IsProcessNameNotEligibleCpuOptimization(currentTools))
                        continue;

                    // Number of trailing samples in the window. For example, 60 s / 5 s = 12, and
                    // a process with fewer than 12 samples waits for a later pass.
                    int nbroffset = (detectionSampleTimeinSecond / SampleIntervalInSeconds);
                    if (toolCpuUsage.Count < nbroffset) continue;
                    // Start index of the window. With 20 samples and a window of 12, the loop sums
                    // indexes 8 to 19.
                    int currentList = toolCpuUsage.Count - nbroffset;
                    int nonIdleAccumulator = 0;
                    for (; currentList < toolCpuUsage.Count; currentList++)
                    {
                        nonIdleAccumulator += toolCpuUsage[currentList];
                    }

                    float averageUsage;
                    // With the clamp above, nbroffset is at least 1 for a positive interval, so
                    // this branch only guards the division.
                    if (nbroffset == 0)
                        averageUsage = 0;
                    else
                        averageUsage = (float)nonIdleAccumulator / (float)nbroffset;

                    int threshold = 0;
                    // Auto mode needs the machine total and the process average both at or above
                    // the pair chosen by core count. For example, with 4 cores the pair is (23,
                    // 15): a process averaging 20 is skipped while the total is 18 and chosen at
                    // 30.
                    if (_agentServiceSettings.CpuManagement.AutoCpuOptimization)
                    {
                        Tuple<int, int> au = new Tuple<int, int>(0, 0);
                        if (_totalCpuUsage >= 0)
                        {
                            au = GetAutoThreshold();
                            if (_totalCpuUsage < au.Item1 || averageUsage < au.Item2)
                                continue;
                        }
                        else
                        {
                            // A negative total falls back to the fixed per-process threshold, as
                            // in manual mode.
                            threshold = _agentServiceSettings.CpuManagement.ProcessHighCpuThreshold;
                            if (averageUsage < threshold)
                                continue;
                        }
                    }
                    else
                    {
                        threshold = _agentServiceSettings.CpuManagement.ProcessHighCpuThreshold;
                        if (averageUsage < threshold)
                            continue;
                    }

                    // Re-read inside the loop, so a switch-off seen partway through a pass stops
                    // any further selections.
                    if (_agentServiceSettings.CpuManagement.CpuOptimizationEnabled == false)
                        continue;


                    // A PID whose task is still running is skipped. Its samples are kept, because
                    // the clear at the end of the loop is not reached.
                    if (IsProcessaAlreadyOptimized(cPid))
                        continue;
                    ProcessData measure;
                    // Only PIDs also found in Processes get a task. The others still have their
                    // samples cleared below.
                    if (_cpuOptimizationValues.Processes.TryGetValue(cPid, out measure))
                    {
                        // Added before the task starts so the continuation's removal can never run
                        // ahead of the add.
                        this.AddProcessToOptimizedList(cPid);

                        if (_agentServiceSettings.CpuManagement.AutoCpuOptimization)
                            Logger.AddWarning(MiscUtils.GetCodePath(), string.Format(VuemAgentResources.CpuOptAddedProcessAutoThreshold, Environment.ProcessorCount, currentTools, cPid, averageUsage, _totalCpuUsage));
                        else
                            Logger.AddWarning(MiscUtils.GetCodePath(), string.Format(VuemAgentResources.CpuOptAddedProcessThreshold, currentTools, cPid, averageUsage));

                        var ctask = new ProcessCpuPriorityController(measure, Logger, _agentServiceSettings);
                        // LongRunning gives the controller its own thread. The continuation runs
                        // however Run ends, including with an exception, and makes the PID
                        // selectable again.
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
                    // Errors are caught per process so one failure does not stop the rest of the
                    // pass. They are logged only in debug mode.
                    if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }
            }
        }

        /// <summary>
        /// Queues one HighCpuUsage row. Nothing is queued when reporting is off, when no monitored
        /// entry matches, when the file's company equals VuemValues.DravenorSoftwareCompanyName, or
        /// when the lower-cased name is on the report exclusion list.
        /// </summary>
        private void StoreOptimizedProcessHistory(ProcessData data, float averageUsage)
        {
            if (!_agentServiceSettings.SystemMonitoring.UsageAndOptReportEnabled)
                return;
            // Local time, taken before the lookups, becomes the row's action time.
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
                OptimizationType = (int)OptimizationType.HighCpuUsage,
                DetectedAverage = averageUsage,
                ProcessName = monitoredEntry.Name,
                ProcessFileName = monitoredEntry.DetailedInformations.FileInformations.FileName,
                ProcessFileVersion = monitoredEntry.DetailedInformations.FileInformations.FileVersion,
                ProcessUserName = monitoredEntry.DetailedInformations.UserInformations.UserSid,
                ActionTaken = true
            };
            // The row is wrapped in a StrongBox<object> and placed on LocalDatabaseWriteQueue
            // instead of being written here.
            _localDatabaseValues.LocalDatabaseWriteQueue.TryAdd(new System.Runtime.CompilerServices.StrongBox<object>(optEntry));
        }

        /// <summary>
        /// True when the name is on the system exclusion list, or on the configured list while
        /// CpuOptimizationExcludeProcesses is on. Both checks ignore case, so 'App.EXE' matches
        /// 'app.exe'.
        /// </summary>
        bool IsProcessNameNotEligibleCpuOptimization(string process)
        {
            bool exluded = false;
            var storedExlusions = new List<string>(_agentServiceSettings.CpuManagement.CpuOptimizationSystemExcludedProcesses).Contains(process, System.StringComparer.OrdinalIgnoreCase);


            if (_agentServiceSettings.CpuManagement.CpuOptimizationExcludeProcesses)
                exluded = new List<string>(_agentServiceSettings.CpuManagement.CpuOptimizationExcludedProcesses).Contains(process, System.StringComparer.OrdinalIgnoreCase);
            bool rData = storedExlusions | exluded;
            return rData;
        }

        /// <summary>
        /// Function will check that the optimized process is 
        /// not already in the optimized process list
        /// </summary>
        bool IsProcessaAlreadyOptimized(uint procid)
        {
            // A linear scan under the read lock. It can run alongside other readers but waits
            // while an add or remove holds the write lock.
            using (_cpuOptExcludedProcessesLock.GetReadLock())
            {
                //check if process is already in optimized process list
                return _processesOptimized.Any(d => d == procid);
            }
        }


        /// <summary>
        /// This functions add process to the list of processes already optimized
        /// Will prevent already optimized process to be sampled
        /// After the selected time of inactivity, they will be removed and already sampled to be checked for idle status
        /// </summary>
        void AddProcessToOptimizedList(uint procid)
        {
            using (_cpuOptExcludedProcessesLock.GetWriteLock())
            {
                _processesOptimized.Add(procid);
            }
        }

        /// <summary>
        /// This functions will remove the process from the excluded list
        /// </summary>
        void RemoveProcessToOptimizedList(uint procid)
        {
            using (_cpuOptExcludedProcessesLock.GetWriteLock())
            {
                // List.Remove drops the first matching PID and does nothing when the PID is
                // absent.
                _processesOptimized.Remove(procid);
            }
        }

        /// <summary>
        /// Runs on its own thread until _cpuTimerMre is set, refreshing _totalCpuUsage once a
        /// second.
        /// </summary>
        void PopulateTotalCpuUsageInformations()
        {
            try
            {
                // The first NextValue on this rate counter returns 0, so the total stays 0 for
                // about the first second.
                PerformanceCounter _totalCpuUsageCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                while (!_cpuTimerMre.Wait(1000))
                {
                    _totalCpuUsage = _totalCpuUsageCounter.NextValue();
                }
            }
            catch (Exception ex)
            {
                // On any counter failure the total is fixed at 0 and the thread ends. That is
                // below every total limit in GetAutoThreshold, so auto mode then selects no
                // process.
                _totalCpuUsage = 0;
                if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddException(MiscUtils.GetCodePath(), "Error while calculating Total Cpu Usage : " + ex.Message);
                return;
            }

        }
        /// <summary>
        /// Reads an integer from the agent control key under HKLM. It returns 0 when the key or the
        /// value is absent, and throws when Convert.ToInt32 can't parse the stored value.
        /// </summary>
        public int GetMachineSavedStringRegistryValue(string value)
        {
            using (var localkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VuemValues.AgentControlKey))
            {
                if (localkey == null) return 0;
                return Convert.ToInt32(localkey.GetValue(value, 0));
            }
        }

        /// <summary>
        /// Maps core count to (minimum machine total, minimum process average) for auto mode. Both
        /// limits fall as cores rise, and 16 or more cores share (5, 5).
        /// </summary>
        private Tuple<int, int> GetAutoThreshold()
        {
            switch (Environment.ProcessorCount)
            {
                case 1:
                    return new Tuple<int, int>(75, 64);
                case 2:
                    return new Tuple<int, int>(45, 32);
                case 3:
                    return new Tuple<int, int>(40, 20);
                case 4:
                    return new Tuple<int, int>(23, 15);
                case 5:
                    return new Tuple<int, int>(18, 10);
                case 6:
                    return new Tuple<int, int>(18, 10);
                case 7:
                    return new Tuple<int, int>(17, 9);
                case 8:
                    return new Tuple<int, int>(11, 8);
                case 9:
                    return new Tuple<int, int>(11, 8);
                case 10:
                    return new Tuple<int, int>(10, 8);
                case 11:
                    return new Tuple<int, int>(10, 7);
                case 12:
                    return new Tuple<int, int>(9, 7);
                case 13:
                    return new Tuple<int, int>(8, 6);
                case 14:
                    return new Tuple<int, int>(8, 6);
                case 15:
                    return new Tuple<int, int>(8, 5);
                default:
                    return new Tuple<int, int>(5, 5);

            }
        }
    }
}
