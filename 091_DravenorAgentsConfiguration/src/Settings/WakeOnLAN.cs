using Dravenor.Utilities.Utils;

namespace Dravenor.Agents.Configuration.Settings

{
    /// <summary>
    /// Exposes all the wake-on-lan specific policy settings.
    /// </summary>
    public class WakeOnLAN
    {
        /// <summary>
        /// Both flags are set at runtime rather than read from policy. They are volatile so that
        /// writes from one thread are visible to readers on other threads.
        /// </summary>
        private volatile bool _wakeOnLANFeatureToggleEnabled;
        private volatile bool _agentEnableWakeOnLAN;

        /// <summary>
        /// Constructor
        /// </summary>
        public WakeOnLAN()
        {
        }

        /// <summary>
        /// Exposes the Wake-on-LAN feature toggle. This must be set to **True** in order for Wake-on-LAN to be enabled.
        /// </summary>
        public bool WakeOnLANFeatureToggleEnabled
        {
            get => _wakeOnLANFeatureToggleEnabled;
            set => _wakeOnLANFeatureToggleEnabled = value;
        }

        /// <summary>
        /// Checks if Wake-on-LAN is enabled for the agent.
        /// </summary>
        public bool AgentEnableWakeOnLAN
        {
            get => _agentEnableWakeOnLAN;
            set => _agentEnableWakeOnLAN = value;
        }
    }
}
