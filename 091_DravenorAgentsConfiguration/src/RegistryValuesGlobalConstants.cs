namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Names of the agent's own registry values that the agent settings read and write.
    /// </summary>
    public static class RegistryValuesGlobalConstants
    {
        /// <summary>
        /// The name AutomaticRefresh reads its fallback delay under.
        /// </summary>
        public const string AgentRegistryUiAgentAutomaticRefreshDelayValueName = "UiAgentAutomaticRefreshDelay";

        public const string AgentRegistryProcessWatcherPollingIntervalValueName = "ProcessWatcherPollingInterval";

        public const string AgentRegistryProcessMonitorRawPollingValueName = "ProcessMonitorRawPolling";
    }
}
