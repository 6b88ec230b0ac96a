/*
 * Samples the running processes on each timer tick and passes snapshots to the optimization and
 * monitoring consumers. A run fetches the process list only when CPU optimization, memory
 * optimization or usage and optimization reporting is on. It then puts a timestamped sample on the
 * CPU optimization queue, the system monitoring queue, or both, depending on those settings. The
 * latest list is held in a field shared by the retrieval and the two enqueue methods. Every run
 * ends by raising the process sampling update on the system monitoring values.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    public class ProcessActivityMonitor : BaseScheduledWorker
    {
        private readonly CpuOptimizationValues _cpuOptValues;
        private readonly SystemMonitoringValues _systemMonitoringValues;
        private readonly IAgentServiceSettings _agentServiceSettings;
        private readonly ProcessManager _processManager;
        private IList<ProcessInfo> _processInformationList;

        public ProcessActivityMonitor(ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger)
        {
            _agentServiceSettings = agentServiceSettings;
            _cpuOptValues = _agentServiceSettings.CpuOptimizationValues;
            _systemMonitoringValues = _agentServiceSettings.SystemMonitoringValues;
            _processManager = new ProcessManager(Logger);
        }

        protected int SampleIntervalInSeconds => _agentServiceSettings.ActivityMonitoringTimerPeriod;

        protected override void InternalRun()
        {
            try
            {
                var monitorReportActivity = _agentServiceSettings.SystemMonitoring.UsageAndOptReportEnabled;
                var heuristicsEnabledAndOptimizeUser = _agentServiceSettings.CpuManagement.CpuOptimizationEnabled
                                                       && _agentServiceSettings.CpuManagement.IntelligentCpuOptimizationEnabled
                                                       && _agentServiceSettings.EnableUserCentricIntelligentOptimization;

                // Each enqueue condition below implies this one, because the user-centric
                // heuristics also require CPU optimization. So a sample is only queued after the
                // list was fetched in the same run.
                if (_agentServiceSettings.CpuManagement.CpuOptimizationEnabled
                    || _agentServiceSettings.MemoryManagement.MemoryOptimizationEnabled
                    || monitorReportActivity)
                {
                    RetrieveProcessInformation();
                }

                if (_agentServiceSettings.CpuManagement.CpuOptimizationEnabled ||
                    _agentServiceSettings.MemoryManagement.MemoryOptimizationEnabled)
                {
                    EnQueueListForOptimizationControllers();
                }

                if (monitorReportActivity || heuristicsEnabledAndOptimizeUser)
                {
                    EnQueueListForMonitoringControllers();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            finally
            {
                // Runs in finally, so the update is signalled after every run, including runs that
                // sampled nothing or caught an exception.
                SetProcessSamplingUpdated();
            }
        }

        protected override int TimerPeriod()
        {
            // Converts seconds to milliseconds, so a period of 30 gives 30,000.
            return SampleIntervalInSeconds * 1000;
        }

        protected void RetrieveProcessInformation()
        {
            _processInformationList = _processManager.GetRunningProcesses();
            // An empty list is logged but still kept in the field, so the enqueue steps that
            // follow in the same run queue an empty sample.
            if (_processInformationList.Count == 0)
            {
                Logger.AddException(MiscUtils.GetCodePath(), "Retrieved process info missing from process list");
                return;
            }

            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode && _agentServiceSettings.EnableOptimizationProcessListDebug)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format("Process Information Total Count: {0} ", _processInformationList.Count));
            }
        }

        protected void EnQueueListForMonitoringControllers()
        {
            // Each queue gets the result of its own Clone call and its own UtcNow timestamp, so
            // the two samples from one run may carry slightly different times.
            var activityMonitoringSample = new LocalActivityMonitoringSample(DateTime.UtcNow, _processInformationList.Clone());

            // StrongBox exposes a settable Value field, which lets a consumer clear the sample
            // once it is done, as the local database writer does with its queue items.
            var queueItem = new StrongBox<LocalActivityMonitoringSample?>(activityMonitoringSample);

            // The bool returned by TryAdd is ignored, so a sample the queue refuses is dropped
            // without a log.
            _systemMonitoringValues.ProcessInfoQueue.TryAdd(queueItem);
        }

        protected void EnQueueListForOptimizationControllers()
        {
            var activityMonitoringSample = new LocalActivityMonitoringSample(DateTime.UtcNow, _processInformationList.Clone());

            var queueItem = new StrongBox<LocalActivityMonitoringSample?>(activityMonitoringSample);

            _cpuOptValues.ProcessInfoQueue.TryAdd(queueItem);
        }

        private void SetProcessSamplingUpdated()
        {
            _systemMonitoringValues.OnProcessSamplingUpdated();
        }
    }
}
