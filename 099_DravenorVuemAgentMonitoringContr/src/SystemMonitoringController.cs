/*
 * Samples the machine's Windows performance counters on a timer and passes each raw sample to the
 * shared system monitoring queue, where a consumer averages them. Each run checks that both the
 * local and the global monitoring switches are on, creates the counters on the first run that gets
 * that far, checks that all of them exist, and then reads one sample of each. Whatever happens in
 * a run, including an early return, OnGlobalSamplingUpdated is raised at its end. The counters
 * live as long as the worker and are disposed with it.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
  public class SystemMonitoringController : BaseScheduledWorker
  {
    private readonly IAgentServiceSettings _agentServiceSettings;
    private readonly SystemMonitoringValues _systemMonitoringValues;
    /// <summary>
    /// Created by InitializeCounters; any of them can still be null if creation failed part way,
    /// and the private working set counter is null on systems older than Vista.
    /// </summary>
    private PerformanceCounter _performanceCounterCpuTotal, _performanceCounterProcessorQueueLength, _performanceCounterAvailableMBytes, _performanceCounterPercentCommittedBytesInUse,
      _performanceCounterContextSwitchesPerSecond, _performanceCounterIOReadOperationsPerSecond, _performanceCounterIOWriteOperationsPerSecond, _performanceCounterCurrentDiskQueueLength,
      _performanceCounterPageFileUsagePercent, _performanceCounterProcessTotalProcessTotalCpuUsageTime, _performanceCounterProcessTotalWorkingSetPrivate, _performanceCounterProcessTotalWorkingSet,
      _performanceCounterIdleProcessCpu, _performanceCounterTotalSessions;
    /// <summary>
    /// Holds 0 or 1 and is read and written only through CountersInitialized, so each access is an
    /// atomic Interlocked operation.
    /// </summary>
    private int _counterInitialized;

    public SystemMonitoringController(ILogger logger, IAgentServiceSettings agentServiceSettings)
      : base(logger)
    {
      _agentServiceSettings = agentServiceSettings;
      _systemMonitoringValues = _agentServiceSettings.SystemMonitoringValues;
    }

    protected override void InternalRun()
    {
      try
      {
        if (!_agentServiceSettings.SystemMonitoring.SystemMonitoringEnabled)
        {
          return;
        }

        if (!_agentServiceSettings.SystemMonitoring.GlobalSystemMonitoringEnabled)
        {
          return;
        }

        // The flag is set even when InitializeCounters logged a failure, so creation is tried only
        // once; later runs after a failed creation are caught by the null check below and log the
        // message again.
        if (!CountersInitialized)
        {
          // Keep this here to keep the counters initialization until required. .
          InitializeCounters();
          CountersInitialized = true;
        }

        // True when any required counter is null, for example when one category is missing and its
        // counter was never created; no sample is taken in that case.
        if (NativePerformanceCounters())
        {
          Logger.AddException(MiscUtils.GetCodePath(), "The performance counters are not enabled on this system, in order to use monitoring you need to enable performance counters on the system and/or the system has performance counter corruption. Visit http://msdn.microsoft.com/en-us/library/bb980770(v=vs.80).aspx.");
          return;
        }

        CounterSampleData counterSampleData = CreateNewSample();

        // TryAdd returns at once instead of waiting when a bounded queue is full; its result is
        // not checked, so such a sample is not queued.
        _systemMonitoringValues.LocalSystemMonitoringEntryQueue.TryAdd(new StrongBox<CounterSampleData>(counterSampleData));

        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
        {
          Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("System Monitoring Sampled: {0}", counterSampleData.SampleTimeStamp));
        }
      }
      catch (ThreadAbortException) { }
      catch (OperationCanceledException) { }
      catch (InvalidOperationException ex)
      {
        // Invalid operations are logged only in debug mode, while every other exception is always
        // logged.
        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
        {
          Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
        }
      }
      catch (Exception ex)
      {
        Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
      }
      finally
      {
        // Raised in finally so listeners are notified after every run, even when monitoring is
        // disabled or sampling failed.
        _systemMonitoringValues.OnGlobalSamplingUpdated();
      }
    }

    /// <summary>
    /// Counters are disposed before the base class tears down the worker.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      DisposeCounters();

      base.Dispose(disposing);
    }

    protected override int TimerPeriod()
    {
      // The setting is multiplied by 1000, so a setting of 5 gives 5000.
      return (_agentServiceSettings.SystemMonitoringTimerPeriod * 1000);
    }

    /// <summary>
    /// Each counter is opened read-only through the final true argument. The first failure ends
    /// creation and is only logged, leaving that counter and every later one null, which
    /// NativePerformanceCounters then reports.
    /// </summary>
    protected void InitializeCounters()
    {
      try
      {
        _performanceCounterCpuTotal = new PerformanceCounter(PerformanceCounterCategories.Processor, PerformanceCounterNames.PercentProcessorTime, PerformanceCounterInstances.Total, true);
        _performanceCounterProcessorQueueLength = new PerformanceCounter(PerformanceCounterCategories.System, PerformanceCounterNames.ProcessorQueueLength, true);
        _performanceCounterAvailableMBytes = new PerformanceCounter(PerformanceCounterCategories.Memory, PerformanceCounterNames.AvailableMBytes, true);
        _performanceCounterPercentCommittedBytesInUse = new PerformanceCounter(PerformanceCounterCategories.Memory, PerformanceCounterNames.PercentCommittedBytesInUse, true);
        _performanceCounterContextSwitchesPerSecond = new PerformanceCounter(PerformanceCounterCategories.System, PerformanceCounterNames.ContextSwitchesPerSecond, true);
        _performanceCounterIOReadOperationsPerSecond = new PerformanceCounter(PerformanceCounterCategories.System, PerformanceCounterNames.FileReadOperationsPerSecond, true);
        _performanceCounterIOWriteOperationsPerSecond = new PerformanceCounter(PerformanceCounterCategories.System, PerformanceCounterNames.FileWriteOperationsPerSecond, true);
        _performanceCounterCurrentDiskQueueLength = new PerformanceCounter(PerformanceCounterCategories.PhysicalDisk, PerformanceCounterNames.CurrentDiskQueueLength, PerformanceCounterInstances.Total, true);
        _performanceCounterPageFileUsagePercent = new PerformanceCounter(PerformanceCounterCategories.PagingFile, PerformanceCounterNames.PercentUsage, PerformanceCounterInstances.Total, true);
        _performanceCounterProcessTotalProcessTotalCpuUsageTime = new PerformanceCounter(PerformanceCounterCategories.Process, PerformanceCounterNames.PercentProcessorTime, PerformanceCounterInstances.Total, true);
        _performanceCounterIdleProcessCpu = new PerformanceCounter(PerformanceCounterCategories.Process, PerformanceCounterNames.PercentProcessorTime, PerformanceCounterInstances.IdleProcess, true);

        // This Performance Counter is only supported on Vista and above
        if (VersionInfo.IsWindowsVistaOrGreater())
        {
          _performanceCounterProcessTotalWorkingSetPrivate = new PerformanceCounter(PerformanceCounterCategories.Process, PerformanceCounterNames.WorkingSetPrivate, PerformanceCounterInstances.Total, true);
        }
        else
        {
          // Null here is expected: the same version check in NativePerformanceCounters and
          // CreateNewSample skips this counter on older systems.
          _performanceCounterProcessTotalWorkingSetPrivate = null;
        }

        _performanceCounterProcessTotalWorkingSet = new PerformanceCounter(PerformanceCounterCategories.Process, PerformanceCounterNames.WorkingSet, PerformanceCounterInstances.Total, true);
        _performanceCounterTotalSessions = new PerformanceCounter(PerformanceCounterCategories.TerminalServices, PerformanceCounterNames.TotalSessions, true);
      }
      catch (Exception ex)
      {
        Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
      }
    }

    /// <summary>
    /// Disposes the counters in field order; an exception from any Dispose call ends the sequence
    /// and is discarded, so counters later in the list are then left undisposed.
    /// </summary>
    protected void DisposeCounters()
    {
      try
      {
        _performanceCounterCpuTotal.Dispose();
        _performanceCounterProcessorQueueLength.Dispose();
        _performanceCounterAvailableMBytes.Dispose();
        _performanceCounterPercentCommittedBytesInUse.Dispose();
        _performanceCounterContextSwitchesPerSecond.Dispose();
        _performanceCounterIOReadOperationsPerSecond.Dispose();
        _performanceCounterIOWriteOperationsPerSecond.Dispose();
        _performanceCounterCurrentDiskQueueLength.Dispose();
        _performanceCounterPageFileUsagePercent.Dispose();
        _performanceCounterProcessTotalProcessTotalCpuUsageTime.Dispose();
        _performanceCounterIdleProcessCpu.Dispose();
        _performanceCounterProcessTotalWorkingSetPrivate.Dispose();
        _performanceCounterProcessTotalWorkingSet.Dispose();
        _performanceCounterTotalSessions.Dispose();
      }
      catch
      {
        // Ignore completly
      }
    }

    protected CounterSampleData CreateNewSample()
    {
      // NextSample returns raw counter data rather than a calculated value, since rate and
      // percentage counters give a value only when two raw samples are compared. The time stamp is
      // taken in UTC before the counters are read, and on systems older than Vista the private
      // working set field gets a default CounterSample because that counter is not created there.
      return new CounterSampleData
      {
        SampleTimeStamp = DateTime.UtcNow,
        PercentProcessorTime = _performanceCounterCpuTotal.NextSample(),
        ProcessorQueueLength = _performanceCounterProcessorQueueLength.NextSample(),
        AvailableMBytes = _performanceCounterAvailableMBytes.NextSample(),
        PercentCommittedBytesInUse = _performanceCounterPercentCommittedBytesInUse.NextSample(),
        ContextSwitchesPerSecond = _performanceCounterContextSwitchesPerSecond.NextSample(),
        FileReadOperationsPerSecond = _performanceCounterIOReadOperationsPerSecond.NextSample(),
        FileWriteOperationsPerSecond = _performanceCounterIOWriteOperationsPerSecond.NextSample(),
        DiskQueueLength = _performanceCounterCurrentDiskQueueLength.NextSample(),
        PageFileUsage = _performanceCounterPageFileUsagePercent.NextSample(),
        ProcessTotalPercentProcessorTime = _performanceCounterProcessTotalProcessTotalCpuUsageTime.NextSample(),
        ProcessTotalWorkingSetPrivate = (VersionInfo.IsWindowsVistaOrGreater() ? _performanceCounterProcessTotalWorkingSetPrivate.NextSample() : new CounterSample()),
        ProcessTotalWorkingSet = _performanceCounterProcessTotalWorkingSet.NextSample(),
        IdleProcessTotalCpu = _performanceCounterIdleProcessCpu.NextSample(),
        TotalSessions = _performanceCounterTotalSessions.NextSample(),
      };
    }

    /// <summary>
    /// Checks every counter field; the private working set counter counts as required only on Vista
    /// or later, matching InitializeCounters.
    /// </summary>
    private bool NativePerformanceCounters()
    {
      return (_performanceCounterCpuTotal == null || _performanceCounterProcessorQueueLength == null || _performanceCounterAvailableMBytes == null || _performanceCounterPercentCommittedBytesInUse == null || _performanceCounterContextSwitchesPerSecond == null || 
        _performanceCounterIOReadOperationsPerSecond == null || _performanceCounterIOWriteOperationsPerSecond == null || _performanceCounterCurrentDiskQueueLength == null || _performanceCounterPageFileUsagePercent == null || 
        _performanceCounterProcessTotalProcessTotalCpuUsageTime == null || (VersionInfo.IsWindowsVistaOrGreater() && _performanceCounterProcessTotalWorkingSetPrivate == null) || _performanceCounterProcessTotalWorkingSet == null || 
        _performanceCounterIdleProcessCpu == null || _performanceCounterTotalSessions == null);
    }
    
    private bool CountersInitialized
    {
      // CompareExchange with 1 as both comparand and replacement never changes the field; it only
      // returns the current value atomically, so 1 means initialized.
      get { return (Interlocked.CompareExchange(ref _counterInitialized, 1, 1) == 1); }
      // Stores 1 for true and 0 for false atomically.
      set { Interlocked.Exchange(ref _counterInitialized, (value ? 1 : 0)); }
    }
  }
}
