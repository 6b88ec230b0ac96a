using System;
using System.ServiceProcess;
using Dravenor.Agent.Host.Controllers.Logging;
using Dravenor.Agent.Host.Controllers.Workers;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Agent.Proxy.GroupPolicy;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Upgrade.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Obrotro.Wem.Common.Data.Agent.Sqlite;

namespace Dravenor.Agent.Host.Controllers
{
    /// <summary>
    /// The Windows service that hosts the Dravenor Agent Host Service.
    /// </summary>
    public class AgentHostWindowsService : ServiceBase
    {
        private readonly Logger logger = new Logger();

        private AgentHostService agentHostService;

        public AgentHostWindowsService()
        {
            this.ServiceName = "Dravenor Agent Host Service";
            this.CanStop = true;
            this.CanShutdown = true;
        }

        /// <summary>
        /// Initializes the singletons the service and its workers use, then creates the service
        /// with its cache synchronization and central configuration monitor workers.
        /// </summary>
        public static AgentHostService CreateAgentHostService(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            AgentSqliteHelper.Initialize(logger);
            AgentCacheHelper.Initialize(AgentSqliteHelper.Instance);
            GroupPolicyStore.Initialize(logger, agentServiceSettings);
            AgentUpgradeHelper.Initialize(logger, agentServiceSettings);
            AgentSwitchHelper.Initialize(logger, agentServiceSettings);
            AgentProcessHierarchyControlHelper.Initialize(logger, agentServiceSettings);
            ExecutableTaskController.Initialize(logger, agentServiceSettings);
            ObrotroOptimizerController.Initialize(logger, agentServiceSettings);
            // The autologon and FSO mode helpers share the flag name their instance sets.
            new AutologonHelper();

            var localCacheSync = new AgentCacheSyncWorker(logger, agentServiceSettings);
            return new AgentHostService(logger, agentServiceSettings, new ConfigurationDataSourcesHelper(logger), localCacheSync,
                new CentralConfigurationMonitor(logger, agentServiceSettings, localCacheSync));
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                this.logger.Settings = new AgentServiceSettings(this.logger);
                this.agentHostService = CreateAgentHostService(this.logger, this.logger.Settings);
                this.agentHostService.Start();
            }
            catch (Exception ex)
            {
                // The service does not start; the reason goes to the service log first.
                this.logger.AddException(MiscUtils.GetCodePath(), ex.ToString());
                this.logger.TryCloseLogger(TimeSpan.FromSeconds(10));
                throw;
            }
        }

        protected override void OnStop()
        {
            this.agentHostService?.Stop();
            // The log entries still queued are written before the process ends.
            this.logger.TryCloseLogger(TimeSpan.FromSeconds(10));
        }

        protected override void OnShutdown()
        {
            this.OnStop();
        }
    }
}
