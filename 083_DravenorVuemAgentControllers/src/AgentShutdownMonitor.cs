/*
 * Narrows the base shutdown monitor's power-saving check: kiosk mode always disables it, and
 * otherwise it is enabled when idle-based or timed shutdown is enabled.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;




namespace Dravenor.Vuem.Agent.Controllers
{
	public class AgentShutdownMonitor : BaseShutdownMonitor
	{
		public AgentShutdownMonitor(ILogger logger, IAgentSettings agentSettings, IPowerSavingSettings powerSavingSettings)
			: base(logger, agentSettings, powerSavingSettings)
		{
		}

		protected override bool IsPowerSavingEnabled()
		{
			if (AgentSettings.Kiosk.Enabled)
			{
				return false;
			}
			return Power.ShutdownAfterIdleEnabled || Power.ShutdownAfterEnabled;
		}
	}
}
