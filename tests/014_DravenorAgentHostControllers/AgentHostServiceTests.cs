using System;
using Dravenor.Agent.Host.Controllers;
using Dravenor.Agent.Host.Controllers.Workers;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Agent.Proxy;
using Dravenor.Common.Data.Agent.Proxy.GroupPolicy;
using Dravenor.Vuem.Agent.Upgrade.Controllers;
using Obrotro.Wem.Common.Data.Agent.Sqlite;
using Xunit;

namespace Tests.AgentHost014
{
    public class AgentHostServiceTests : SingletonResettingTests
    {
        // The start sets up the singletons the startup sequence and the workers call through
        // Instance, then builds the host service. Under Mono the build itself stops in 091's
        // SystemMonitoringValues, which lists the files of the empty Environment.SystemDirectory.
        [Fact]
        public void TheStartInitializesTheSingletonsTheServiceRunsOn()
        {
            var logger = new RecordingLogger();
            var error = Record.Exception(() => AgentHostWindowsService.CreateAgentHostService(logger, new AgentServiceSettings(logger)));

            Assert.True(error == null || (error is ArgumentException && Environment.SystemDirectory == string.Empty), error?.ToString());
            Assert.NotNull(AgentSqliteHelper.Instance);
            Assert.Same(AgentSqliteHelper.Instance, AgentCacheHelper.Instance);
            Assert.NotNull(GroupPolicyStore.Instance);
            Assert.NotNull(AgentUpgradeHelper.Instance);
            Assert.NotNull(AgentSwitchHelper.Instance);
            Assert.NotNull(AgentProcessHierarchyControlHelper.Instance);
            Assert.NotNull(ExecutableTaskController.Instance);
            Assert.NotNull(ObrotroOptimizerController.Instance);
            Assert.NotNull(UserProcessEventManager.Instance);
        }

        // With the broker unreachable the refresh falls back to the agent cache; with no cache
        // either, it reports failure, records the disconnection and logs the missing cache.
        [Fact]
        public void RefreshWithUnreachableBrokerAndNoCacheReportsFailureAndLogs()
        {
            var logger = new RecordingLogger();
            var settings = new AgentServiceSettings(logger) { BrokerSvcName = "localhost", BrokerSvcPort = "1" };
            AgentSqliteHelper.Initialize(logger);
            var monitor = new CentralConfigurationMonitor(logger, settings, new AgentCacheSyncWorker(logger, settings));

            Assert.False(monitor.RefreshAgentHostConfiguration(out _));
            Assert.Equal(ConnectivityState.Disconnected, settings.RuntimeValues.ConnectivityState);
            Assert.True(logger.Has("Exception", "The Agent Cache file is not ready"));
        }
    }
}
