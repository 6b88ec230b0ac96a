/*
 * A scheduled worker that records which processes CPU optimization is currently limiting, passing
 * a snapshot of them to a history controller for storage. Each timer run, and once more on stop,
 * stores that snapshot only when CPU optimization is enabled and at least one process is limited.
 * How often it runs depends on whether the runtime reports an RDS host.
 */
namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
	using System.Linq;
	using Dravenor.Agents.Configuration;
	using Dravenor.Vuem.Agent.History.Controllers;
	using Dravenor.Utilities.Common;

	public class CpuBehaviorHistoryController : BaseScheduledWorker
	{
		private readonly CpuOptimizationValues cpuOptimizationValues;
		protected int SampleIntervalInSeconds {
			get {
				// Uses the desktop period unless the runtime reports an RDS host.
				if (!settings.RuntimeValues.IsRdsHost)
					return settings.DesktopCpuBehaviorUpdaterTimerPeriod;
				return settings.RdsCpuBehaviorUpdaterTimerPeriod;
			}
		}
		private readonly IAgentServiceSettings settings;
		private readonly OptimizationHistoryController optimizationHistoryController;
		private readonly VuemAgentServiceHistoryController serviceHistoryController;
		public CpuBehaviorHistoryController(ILogger logger, IAgentServiceSettings agentServiceSettings)
			: base(logger) {
			settings = agentServiceSettings;
			cpuOptimizationValues = settings.CpuOptimizationValues;
			optimizationHistoryController = new OptimizationHistoryController(Logger, settings);
			serviceHistoryController = new VuemAgentServiceHistoryController(Logger, settings);
		}
		protected override void InternalRun() {
			if (Stopped)
				return;
			ProcessKnownLimitedProcessHistoryUpdate();
		}
		protected override void OnStop() {
			// Unlike InternalRun, this skips the Stopped check, so a final snapshot is stored
			// while stopping.
			ProcessKnownLimitedProcessHistoryUpdate();
		}
		protected void ProcessKnownLimitedProcessHistoryUpdate() {
			if (!settings.CpuManagement.CpuOptimizationEnabled)
				return;
			// Builds a new dictionary, so the stored map is a point-in-time copy of the entries.
			var cpuOptimizationProcessMap = cpuOptimizationValues.CpuOptLimitedProcesses.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			if (cpuOptimizationProcessMap.Count == 0)
				return;
			optimizationHistoryController.StoreHistoryData(cpuOptimizationProcessMap);
		}
		#region NonRelevant
		protected override int TimerPeriod() {
			// The settings give seconds and the timer needs milliseconds, so a period of 60
			// becomes 60000.
			return SampleIntervalInSeconds * 1000;
		}
		protected override int TimerDueTime() {
			return 30000;
		}
		#endregion
	}
}
