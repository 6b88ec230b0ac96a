using System;
using Dravenor.Utilities.Common;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Agent WCF configuration monitor interface contract.
    /// </summary>
    public interface IConfigurationMonitor : IBaseWorker
    {
        /// <summary>
        /// Occurs when cpu clamping settings change.
        /// </summary>
        event Action CpuClampingConfigurationChanged;

        /// <summary>
        /// Occurs when configuration refresh is completed.
        /// </summary>
        event Action ConfigurationRefreshed;

        /// <summary>
        /// Occurs when the delay of agent sql settings refresh changed.
        /// </summary>
        event Action AgentSqlSettingsRefreshDelayChanged;

        /// <summary>
        /// Occurs when the agent cache refresh delay is changed.
        /// </summary>
        event Action AgentCacheRefreshDelayChanged;

        /// <summary>
        /// Occurs when the system monitoring sampling delay is changed.
        /// </summary>
        event Action SystemMonitoringSamplingDelayChanged;

        /// <summary>
        /// Refreshes the Host configuration now.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        bool RefreshAgentHostConfiguration(out string message);
    }
}
