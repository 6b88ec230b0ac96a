/*
 * Turns the stream of raw counter samples queued by the sampling worker into averaged monitoring
 * records for the local database. InternalRun blocks on the shared sample queue until cancelled
 * and hands each sample to ProcessQueuedSample, which folds it into a MonitoredSystemCounters
 * accumulator. Once 60 samples have been folded in, an entry is built from the accumulator's
 * averages, placed on the local database write queue, and the count and accumulator are reset. The
 * count and accumulator are plain fields, so they rely on samples being processed one at a time
 * from this loop.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
  public class SystemMonitoringConsumer : BaseWorker
  {
    private readonly SystemMonitoringValues _systemMonitoringValues;
    private readonly IAgentServiceSettings _agentServiceSettings;
    private readonly AgentLocalDatabaseValues _localDatabaseValues;
    /// <summary>
    /// Number of samples combined into one stored entry; fixed at 60 in the constructor.
    /// </summary>
    private readonly int _samplesToAverage;
    private int _currentSamplesAveraged;
    private MonitoredSystemCounters _counters;
    /// <summary>
    /// Holds the most recently finalized entry; it is read only after GetFinalizedEntry has set it.
    /// </summary>
    private LocalSystemMonitoringEntry? _currentPeriodMonitoringEntry;

    public SystemMonitoringConsumer(ILogger logger, IAgentServiceSettings agentServiceSettings)
      : base(logger)
    {
      _agentServiceSettings = agentServiceSettings;

      _systemMonitoringValues = _agentServiceSettings.SystemMonitoringValues;
      _localDatabaseValues = _agentServiceSettings.AgentLocalDatabaseValues;

      _samplesToAverage = 60;
    }

    protected override void InternalRun(CancellationToken token)
    {
      try
      {
        // GetConsumingEnumerable removes items as it yields them and waits while the queue is
        // empty; cancelling the token ends the wait with OperationCanceledException, which is
        // swallowed below so the worker simply stops.
        foreach (StrongBox<CounterSampleData> entry in _systemMonitoringValues.LocalSystemMonitoringEntryQueue.GetConsumingEnumerable(token))
        {
          ProcessQueuedSample(entry.Value);
          // Clears the box after processing so it no longer holds the sample.
          entry.Value = null;
        }
      }
      catch (ThreadAbortException) { }
      catch (OperationCanceledException) { }
      catch (Exception ex)
      {
        Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
      }
    }

    protected void ProcessQueuedSample(CounterSampleData queuedSample)
    {
      try
      {
        // Turning monitoring off discards a partly filled period, so averaging starts again from
        // zero when it is turned back on.
        if (!_agentServiceSettings.SystemMonitoring.SystemMonitoringEnabled)
        {
          ResetSamples();
          return;
        }

        // The count is raised before the sample is added and never passes 60: samples 1 to 59
        // return early, and sample 60 produces an entry and resets the count to 0.
        if (_currentSamplesAveraged < _samplesToAverage)
        {
          _currentSamplesAveraged++;
        }

        UpdateSamples(queuedSample);

        if (_currentSamplesAveraged != _samplesToAverage)
        {
          return;
        }

        // The entry must be built from the averages before ResetSamples clears the accumulator.
        GetFinalizedEntry();

        AddEntryToQueue();

        if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
        {
          Logger.AddEvent(MiscUtils.GetCodePath(), String.Format("System monitoring entry sampled at {0}.", _currentPeriodMonitoringEntry.GetValueOrDefault().SampleTimeStamp));
        }

        ResetSamples();
      }
      catch (ThreadAbortException) { }
      catch (OperationCanceledException) { }
      catch (Exception ex)
      {
        Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
      }
    }

    private void GetFinalizedEntry()
    {
      _currentPeriodMonitoringEntry = GetFinalizedSystemMonitoringEntry();
    }

    private void ResetSamples()
    {
      _currentSamplesAveraged = 0;
      _counters.Reset();
    }

    private void AddEntryToQueue()
    {
      _localDatabaseValues.LocalDatabaseWriteQueue.Add(new StrongBox<object>(_currentPeriodMonitoringEntry));
    }

    /// <summary>
    /// The accumulator is created from the first sample it sees and updated in place afterwards.
    /// </summary>
    private void UpdateSamples(CounterSampleData counterSampleData)
    {
      if (_counters == null)
      {
        _counters = new MonitoredSystemCounters(counterSampleData);
      }
      else
      {
        _counters.UpdateSample(counterSampleData);
      }
    }

    private LocalSystemMonitoringEntry GetFinalizedSystemMonitoringEntry()
    {
      return new LocalSystemMonitoringEntry
      {
        SampleTimeStamp = _counters.LastUpdate,
        InstanceGuid = _agentServiceSettings.RuntimeValues.InstanceGuid.GetValueOrDefault(),
        PercentProcessorTime = _counters.PercentProcessorTimeAverage,
        ProcessorQueueLength = _counters.ProcessorQueueLengthAverage,
        AvailableMBytes = _counters.AvailableMBytesAverage,
        PercentCommittedBytesInUse = _counters.PercentCommittedBytesInUseAverage,
        ContextSwitchesPerSecond = _counters.ContextSwitchesPerSecondAverage,
        FileReadOperationsPerSecond = _counters.FileReadOperationsPerSecondAverage,
        FileWriteOperationsPerSecond = _counters.FileWriteOperationsPerSecondAverage,
        DiskQueueLength = _counters.DiskQueueLengthAverage,
        PageFileUsage = _counters.PageFileUsageAverage,
        ProcessTotalPercentProcessorTime = _counters.ProcessTotalPercentProcessorTimeAverage,
        ProcessTotalWorkingSetPrivate = _counters.ProcessTotalWorkingSetPrivateAverage,
        ProcessTotalWorkingSet = _counters.ProcessTotalWorkingSetAverage,
        TotalSessions = _counters.TotalSessionsAverage,
      };
    }
  }
}
