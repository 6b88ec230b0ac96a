/*
 * Narrows the base shutdown monitor's power-saving check so shutdown settings apply only on kiosk
 * machines.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Controllers
{
    public class KioskShutdownMonitor : BaseShutdownMonitor
    {
        public KioskShutdownMonitor(ILogger logger,
            IAgentSettings agentSettings, IPowerSavingSettings powerSavingSettings) : base(logger, agentSettings, powerSavingSettings) { }

        protected override bool IsPowerSavingEnabled()
        {
            // When kiosk mode is off, both shutdown settings are ignored.
            if (AgentSettings.Kiosk.Enabled == false)
            {
                return false;
            }
            // Either shutdown option alone is enough to enable power saving.
            return Power.ShutdownAfterIdleEnabled || Power.ShutdownAfterEnabled;
        }
    }
}
