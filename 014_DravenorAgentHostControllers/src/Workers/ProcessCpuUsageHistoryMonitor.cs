using System;
using System.Linq;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Utils;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    /// <summary>
    /// Keeps the CPU usage history of every tracked process: after each CPU sample it adds the
    /// processes' current usage to SampledProcesses and signals the history listeners.
    /// </summary>
    public class ProcessCpuUsageHistoryMonitor : BaseWorker
    {
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly CpuOptimizationValues _cpuOptimizationValues;

        public ProcessCpuUsageHistoryMonitor(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
            _cpuOptimizationValues = agentServiceSettings.CpuOptimizationValues;
        }

        protected int SampleIntervalInSeconds => _agentServiceSettings.ActivityMonitoringTimerPeriod;

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                _cpuOptimizationValues.CpuStatsPopulated += OnCpuStatsPopulated;
                token.WaitHandle.WaitOne();
                _cpuOptimizationValues.CpuStatsPopulated -= OnCpuStatsPopulated;
            }
            catch (ThreadAbortException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected void OnCpuStatsPopulated()
        {
            try
            {
                foreach (var process in _cpuOptimizationValues.Processes.Values.ToList())
                {
                    _cpuOptimizationValues.SampledProcesses
                        .GetOrAdd(process.Id, id => new ProcessDataSampledInfos(id, process.Name, SampleIntervalInSeconds))
                        .AddProcessDataRecord(process.CpuUsage);
                }

                // Processes no longer tracked lose their history.
                foreach (var processId in _cpuOptimizationValues.SampledProcesses.Keys.Except(_cpuOptimizationValues.Processes.Keys).ToList())
                {
                    _cpuOptimizationValues.SampledProcesses.TryRemove(processId, out _);
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            finally
            {
                _cpuOptimizationValues.OnCpuStatsHistoryPopulated();
            }
        }
    }
}
