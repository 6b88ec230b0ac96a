/*
 * Long-running worker that drains LocalUxMonitoringEntryQueue, which UxMonitor fills with one
 * timing entry per run. It blocks until entries arrive or the cancellation token fires. Entries
 * are folded one at a time into a single MonitoredUxSession. Once five have been folded in, an
 * entry built from the session's average properties is sent through a new AgentProxyClient, and
 * the count and session are reset. An error inside one sample is logged and the loop moves on to
 * the next entry.
 */
namespace Dravenor.Vuem.Agent.Controllers
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Dravenor.Agents.Configuration;
    using Dravenor.Common.Data.Agent;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Common.Libraries;

    public class UxMonitorConsumer : BaseWorker
    {
        // Declarations
        private readonly SystemMonitoringValues _monitoringValues;
        private readonly IAgentSettings _agentSettings;
        private readonly int _sessionRange;
        /// <summary>
        /// Counts entries folded into the current window, from 0 up to _sessionRange.
        /// </summary>
        private int _sessionsCounter;
        /// <summary>
        /// Created from the first entry and then reused; ResetSessionSamplingState calls its Reset
        /// instead of discarding it.
        /// </summary>
        private MonitoredUxSession _monitoredSession;
        private LocalUxMonitoringEntry? _currentMonitoredSample;
        public UxMonitorConsumer(ILogger logger, IAgentSettings agentSettings)
            : base(logger)
        {
            _agentSettings = agentSettings;
            _monitoringValues = _agentSettings.SystemMonitoringValues;
            // Number of entries folded together before one averaged entry is sent.
            _sessionRange = 5;
        }

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                // GetConsumingEnumerable removes each item as it is yielded and blocks while the
                // queue is empty; cancelling the token ends the loop with
                // OperationCanceledException, which is swallowed below.
                foreach (var sampleContainer in _monitoringValues.LocalUxMonitoringEntryQueue
                    .GetConsumingEnumerable(token))
                {
                    ProcessQueuedSample(sampleContainer.Value);
                    // Drops the box's reference to the entry once it has been processed.
                    sampleContainer.Value = null;
                }
            }
            catch (System.Threading.ThreadAbortException threadAbortException)
            {
            }
            catch (OperationCanceledException cancelledException)
            {
            }
            catch (Exception e)
            {
                this.Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
        }

        protected void ProcessQueuedSample(LocalUxMonitoringEntry? queuedSample)
        {
            try
            {
                // Sampling state is reset only when both flags are off, and in that case the entry
                // is discarded.
                if (!_agentSettings.SystemMonitoring.SystemMonitoringEnabled && !_agentSettings.SystemMonitoring.UserExperienceMonitoringEnabled)
                {
                    this.ResetSessionSamplingState();
                    return;
                }

                // The guard caps the counter at _sessionRange; if an exception skips the reset,
                // the counter stays at 5 and the next entry triggers another send.
                if (_sessionsCounter < _sessionRange)
                {
                    _sessionsCounter++;
                }

                // A null entry becomes a default LocalUxMonitoringEntry through GetValueOrDefault
                // and is still folded in.
                UpdateMonitoringSample(queuedSample.GetValueOrDefault());

                // With a range of 5, entries one to four return here and the fifth goes on to
                // averaging and sending.
                if (_sessionsCounter != _sessionRange)
                {
                    return;
                }

                CreateAverageSample();
                SendSample();

                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Enqueued UXmon sample at {_currentMonitoredSample.GetValueOrDefault().SampleTimeStamp}");
                }

                // Zeroes the counter so the next window starts counting again from one.
                ResetSessionSamplingState();
            }
            catch (System.Threading.ThreadAbortException threadAbortException)
            {
            }
            catch (OperationCanceledException cancelledException)
            {
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
        }

        private void CreateAverageSample()
        {
            _currentMonitoredSample = SampleAverage;
        }

        private void ResetSessionSamplingState()
        {
            _sessionsCounter = 0;
            _monitoredSession?.Reset();
        }

        private void SendSample()
        {
            try
            {
                if (!_currentMonitoredSample.HasValue)
                {
                    return;
                }

                // A fresh client is opened and closed for each sample; any failure is logged and
                // that averaged sample is not resent.
                var agentProxyClient = new AgentProxyClient(Logger);
                agentProxyClient.Open();
                agentProxyClient.RegisterUserExperienceMonitoringData(_currentMonitoredSample.Value);
                agentProxyClient.Close();
            }
            catch (Exception exception)
            {
                Logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        private void UpdateMonitoringSample(LocalUxMonitoringEntry sample)
        {
            // The first entry seeds the session; later ones are passed to UpdateSample.
            if (_monitoredSession == null)
            {
                _monitoredSession = new MonitoredUxSession(sample);
            } else
            {
                _monitoredSession.UpdateSample(sample);
            }
        }

        /// <summary>
        /// Builds the outgoing entry from the session's last update time, identifiers, user name
        /// and per-stage average properties.
        /// </summary>
        private LocalUxMonitoringEntry SampleAverage
        {
            get
            {
                return new LocalUxMonitoringEntry
                {
                    SampleTimeStamp = _monitoredSession.LastUpdate,
                    SessionId = _monitoredSession.SessionId,
                    SessionGuid = _monitoredSession.SessionGuid,
                    GlobalExecution = _monitoredSession.GlobalExecutionAverage,
                    DataCopy = _monitoredSession.DataCopyAverage,
                    DataOpen = _monitoredSession.DataOpenAverage,
                    DataRead = _monitoredSession.DataReadAverage,
                    DataCreate = _monitoredSession.DataCreateAverage,
                    DataCompute = _monitoredSession.DataComputeAverage,
                    DataWrite = _monitoredSession.DataWriteAverage,
                    UserName = _monitoredSession.UserName
                };
            }
        }
    }
}
