/*
 * Scheduled worker that runs only when both system monitoring and user experience monitoring are
 * enabled. It runs a timed sequence of steps against a temporary local test database in the user's
 * application data folder and records how long each stage took. Each step starts and stops its own
 * stopwatch, while a global stopwatch covers the whole sequence except the one-second pauses
 * between steps. If the run finishes without an exception, the timings are packed into one entry
 * and added to the shared LocalUxMonitoringEntryQueue that UxMonitorConsumer drains. Whatever
 * happens, the finally block resets the stopwatches, closes the repository, deletes the temporary
 * folder and drops the loaded lists.
 */
namespace Dravenor.Vuem.Agent.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Dravenor.Agents.Configuration;
    using Dravenor.Common.Data.Agent;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Extensions;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Common.Libraries;

    public class UxMonitor : BaseScheduledWorker
    {
        // Declarations
        private readonly IAgentSettings _agentSettings;
        /// <summary>
        /// Shared monitoring state; its LocalUxMonitoringEntryQueue is the hand-off point to
        /// UxMonitorConsumer.
        /// </summary>
        private readonly SystemMonitoringValues _monitoringValues;
        private readonly ConfigurationDataSourcesHelper _configurationDataSourcesHelper;
        /// <summary>
        /// Closed and set to null at the end of every run; the null-conditional call in
        /// CleanUpResources tolerates a run that never assigned it.
        /// </summary>
        private IAgentUxTestDataRepository _consolidationDataRepository;

        /// <summary>
        /// Measures the whole run minus the pauses inserted by ShortBreak; each of the other six
        /// stopwatches times one stage.
        /// </summary>
        private readonly Stopwatch _globalExecutionTimer;
        private readonly Stopwatch _dataCopyTimer;
        private readonly Stopwatch _dataOpenTimer;
        private readonly Stopwatch _dataReadTimer;
        private readonly Stopwatch _dataCreationTimer;
        private readonly Stopwatch _dataComputingTimer;
        private readonly Stopwatch _dataWritingTimer;
        /// <summary>
        /// Rebuilt at the start of every run from the user's application data folder and the
        /// configured temp folder name.
        /// </summary>
        private string _uxmonTempDbPath;

        /// <summary>
        /// Fixed at construction as the runtime session GUID if present, otherwise a fresh random
        /// one, so every entry from this instance carries the same value even if the runtime value
        /// changes later.
        /// </summary>
        private readonly Guid _thisSessionGuid;
        private long _sessionId;
        private string _userSid;
        /// <summary>
        /// Set when any step throws; ShortEnd reads it to skip queuing a timing entry for an
        /// incomplete run.
        /// </summary>
        private bool _faulted;
        private DateTime _runBeginTime;
        private System.Collections.Generic.List<LocalSystemMonitoringEntry> _localTestEntries;
        private List<LocalSystemMonitoringEntry> _localLocalTestConsolidation;
        /// <summary>
        /// Bounds of the window set in GetLocalTestConsolidationDateRange and used when deleting
        /// entries; null outside a run.
        /// </summary>
        private DateTime? _consolidationFromDate;
        private DateTime? _consolidationToDate;
        /// <summary>
        /// Both flags must be true; turning off either one makes InternalRun return at once without
        /// touching the file system.
        /// </summary>
        private bool IsSystemMonitoringEnabled { get { return _agentSettings.SystemMonitoring.SystemMonitoringEnabled && _agentSettings.SystemMonitoring.UserExperienceMonitoringEnabled; } }

        public UxMonitor(ILogger logger, IAgentSettings agentSettings)
            : base(logger)
        {
            // Initialize declarations
            _agentSettings = agentSettings;
            _monitoringValues = _agentSettings.SystemMonitoringValues;
            _configurationDataSourcesHelper = new ConfigurationDataSourcesHelper(this.Logger);

            _globalExecutionTimer = new Stopwatch();
            _dataCopyTimer = new Stopwatch();
            _dataOpenTimer = new Stopwatch();
            _dataReadTimer = new Stopwatch();
            _dataComputingTimer = new Stopwatch();
            _dataCreationTimer = new Stopwatch();
            _dataWritingTimer = new Stopwatch();

            _thisSessionGuid = _agentSettings.RuntimeValues.SessionGuid ?? Guid.NewGuid();
        }

        protected override void InternalRun()
        {
            if (!IsSystemMonitoringEnabled)
            {
                return;
            }

            // For example, an app data folder of AppData and a temp folder name of UxTemp give
            // AppData\UxTemp.
            _uxmonTempDbPath = $"{_agentSettings.RuntimeValues.UserAppDataFolder}\\{_agentSettings.AgentValues.UxMonitorTempFolder}";
            _sessionId = _agentSettings.RuntimeValues.RdsSessionId;
            _userSid = _agentSettings.RuntimeValues.CurrentUserSid;

            // Removes any folder left by an earlier run before the new copy is created.
            ClearLocalTestEntries();

            // Captured before the first step, so the entry's timestamp marks when the run began
            // rather than when it ended.
            _runBeginTime = DateTime.UtcNow;
            _faulted = false;
            try
            {
                // Starts the global stopwatch; each ShortBreak stops it, sleeps one second and
                // restarts it, so the five breaks keep about five seconds of sleep out of
                // GlobalExecution.
                this.ShortStart();
                CopyConsDatabase();
                this.ShortBreak();
                GetConsolidationDataSource();
                this.ShortBreak();
                GetLocalTestConsolidatedEntries();
                this.ShortBreak();
                GetLocalTestConsolidationDateRange();
                this.ShortBreak();
                ComputeUxAverage();
                this.ShortBreak();
                DestroyLocalTestConsolidationDatabase();
            }
            catch (System.Threading.ThreadAbortException threadAbortException)
            {
                // Marking the run faulted stops ShortEnd from queuing partial timings.
                _faulted = true;
            }
            catch (OperationCanceledException cancelledException)
            {
                _faulted = true;
            }
            catch (Exception exception)
            {
                _faulted = true;
                this.Logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
            finally
            {
                // The global stopwatch must be stopped before ShortEnd reads ElapsedMilliseconds,
                // and ShortEnd must run before Reset zeroes the stopwatches.
                this.ShortPause();
                this.ShortEnd();
                Reset();
                // Runs last so the temporary folder and loaded lists are released even after a
                // failed step.
                CleanUpResources();
            }
        }

        private void ShortPause()
        {
            _globalExecutionTimer.Stop();
        }

        private void ShortBreak()
        {
            this.ShortPause();
            // The sleep happens while the global stopwatch is stopped, so it does not count toward
            // GlobalExecution.
            Thread.Sleep(1000);
            this.ShortStart();
        }

        private void ShortStart()
        {
            _globalExecutionTimer.Start();
        }

        protected override int TimerPeriod()
        {
            return _agentSettings.UxMonitorTimerPeriod * 1000;
        }

        protected override int TimerDueTime()
        {
            // Uses the period value as the first delay too, so the first run waits one full
            // period; a setting of 300 gives 300000 ms for both.
            return _agentSettings.UxMonitorTimerPeriod * 1000;
        }

        private void Reset()
        {
            // Stopwatch.Reset stops and zeroes the count; without it, Start in the next run would
            // keep adding to this run's totals.
            _globalExecutionTimer.Reset();
            _dataCopyTimer.Reset();
            _dataComputingTimer.Reset();
            _dataCreationTimer.Reset();
            _dataReadTimer.Reset();
            _dataOpenTimer.Reset();
            _dataWritingTimer.Reset();
        }

        private void ShortEnd()
        {
            if (_faulted) return;

            // Copies each stopwatch's accumulated milliseconds; a stage that never ran reports
            // zero because Reset zeroed it after the previous run.
            var monitoringElement = new LocalUxMonitoringEntry
            {
                SampleTimeStamp = _runBeginTime,
                SessionId = (int) _sessionId,
                SessionGuid = _thisSessionGuid,
                GlobalExecution = _globalExecutionTimer.ElapsedMilliseconds,
                DataCopy = _dataCopyTimer.ElapsedMilliseconds,
                DataOpen = _dataOpenTimer.ElapsedMilliseconds,
                DataRead = _dataReadTimer.ElapsedMilliseconds,
                DataCreate = _dataCreationTimer.ElapsedMilliseconds,
                DataCompute = _dataComputingTimer.ElapsedMilliseconds,
                DataWrite = _dataWritingTimer.ElapsedMilliseconds,
                UserName = _userSid
            };

            // Wrapped in a StrongBox so the consumer can set its Value to null once the entry is
            // processed.
            _monitoringValues.LocalUxMonitoringEntryQueue.TryAdd(
                new StrongBox<LocalUxMonitoringEntry?>(monitoringElement)
            );
        }

        private void DestroyLocalTestConsolidationDatabase()
        {
            _dataWritingTimer.Start();
            // GetValueOrDefault turns a null bound into the default DateTime value,
            // DateTime.MinValue.
            _consolidationDataRepository.DeleteLocalTestEntries(_consolidationFromDate.GetValueOrDefault(), _consolidationToDate.GetValueOrDefault());
            _dataWritingTimer.Stop();
        }

        private void CleanUpResources()
        {
            if (_localLocalTestConsolidation != null)
            {
                _localLocalTestConsolidation.Clear();
                // Setting Capacity to zero after Clear releases the backing array instead of
                // keeping it allocated until the list itself is collected.
                _localLocalTestConsolidation.Capacity = 0;
            }
            if (_localTestEntries != null)
            {
                _localTestEntries.Clear();
                _localTestEntries.Capacity = 0;
            }
            _consolidationDataRepository?.CloseDataRepositoryConnection();
            ClearLocalTestEntries();
            _consolidationToDate = null;
            _consolidationFromDate = null;
            _localLocalTestConsolidation = null;
            _localTestEntries = null;
            _consolidationDataRepository = null;
        }

        private void ClearLocalTestEntries()
        {
            // Recursive delete removes the folder and everything in it. A failure is logged
            // instead of thrown, so this can run inside the finally block without replacing the
            // original exception.
            if (Directory.Exists(_uxmonTempDbPath))
            {
                try
                {
                    Directory.Delete(_uxmonTempDbPath, true);
                }
                catch (Exception e)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                }
            }
        }

        private void GetLocalTestConsolidationDateRange()
        {
            _dataCreationTimer.Start();

            // Throwing here keeps the [0] indexing below from running on an empty list, and the
            // exception marks the run faulted.
            if (!this._localTestEntries.Any())
            {
                throw new InvalidDataException("UxMonitor database table LocalTest doesn't soncontain any entries!");
            }

            // Only the first group returned by Partition(2000) is used to build the window.
            var partedCollection = this._localTestEntries.ToList().Partition(2000).ToList();

            this._localLocalTestConsolidation = new List<LocalSystemMonitoringEntry>();
            foreach (var localTestEntry in partedCollection[0])
            {
                this._localLocalTestConsolidation.Add(localTestEntry);
            }
            // Sorting ascending by SampleTimeStamp puts the earliest sample at index 0.
            this._localLocalTestConsolidation.Sort((a, b) => a.SampleTimeStamp.CompareTo(b.SampleTimeStamp));
            this._consolidationFromDate = this._localLocalTestConsolidation[0].SampleTimeStamp;
            // The window spans 1000 minutes from the earliest sample; for example, 08:00 gives an
            // end of 00:40 the next day.
            this._consolidationToDate = this._consolidationFromDate.GetValueOrDefault().AddMinutes(1000);

            _dataCreationTimer.Stop();
        }

        private void ComputeUxAverage()
        {
            // Only the loop below is timed; each metric of every entry goes through
            // ValueAcceleration before being added to the running sum.
            _dataComputingTimer.Start();
            LocalSystemMonitoringEntry localAggregation;
			localAggregation = new LocalSystemMonitoringEntry();
                        foreach (var localTestEntry in this._localLocalTestConsolidation)
            {
                localAggregation.AvailableMBytes += ValueAcceleration(localTestEntry.AvailableMBytes);
                localAggregation.ContextSwitchesPerSecond += ValueAcceleration(localTestEntry.ContextSwitchesPerSecond);
                localAggregation.DiskQueueLength += ValueAcceleration(localTestEntry.DiskQueueLength);
                localAggregation.FileReadOperationsPerSecond += ValueAcceleration(localTestEntry.FileReadOperationsPerSecond);
                localAggregation.FileWriteOperationsPerSecond += ValueAcceleration(localTestEntry.FileWriteOperationsPerSecond);
                localAggregation.PageFileUsage += ValueAcceleration(localTestEntry.PageFileUsage);
                localAggregation.PercentCommittedBytesInUse += ValueAcceleration(localTestEntry.PercentCommittedBytesInUse);
                localAggregation.PercentProcessorTime += ValueAcceleration(localTestEntry.PercentProcessorTime);
                localAggregation.ProcessTotalPercentProcessorTime += ValueAcceleration(localTestEntry.ProcessTotalPercentProcessorTime);
                localAggregation.ProcessTotalWorkingSet += ValueAcceleration(localTestEntry.ProcessTotalWorkingSet);
                localAggregation.ProcessTotalWorkingSetPrivate += ValueAcceleration(localTestEntry.ProcessTotalWorkingSetPrivate);
                localAggregation.ProcessorQueueLength += ValueAcceleration(localTestEntry.ProcessorQueueLength);
                localAggregation.TotalSessions += ValueAcceleration(localTestEntry.TotalSessions);
            }

            _dataComputingTimer.Stop();
        }


        private void GetLocalTestConsolidatedEntries()
        {
            _dataOpenTimer.Start();
            // Passing DateTime.MinValue to DateTime.MaxValue loads every local test entry
            // regardless of timestamp.
            _localTestEntries = this._consolidationDataRepository.GetLocalTestEntries(DateTime.MinValue, DateTime.MaxValue).ToList();
            _dataOpenTimer.Stop();
        }

        private void GetConsolidationDataSource()
        {
            throw new NotSupportedException("UxMonitor consolidation database data source support not implemented!");
        }

        private void CopyConsDatabase()
        {
            _dataCopyTimer.Start();

            // CreateDirectory does nothing if the folder already exists; the components path and
            // the temp folder are then passed to CreateLocalTestDabase.
            Directory.CreateDirectory(_uxmonTempDbPath);
            _configurationDataSourcesHelper.CreateLocalTestDabase(_agentSettings.RuntimeValues.ComponentsPath, _uxmonTempDbPath);

            _dataCopyTimer.Stop();
        }


        private static float ValueAcceleration(float value)
        {
            return (float)Math.Pow(value, 100);
        }
    }
}
