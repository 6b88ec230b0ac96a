using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Dravenor.Agent.Host.Controllers.Services;
using Dravenor.Agent.Host.Controllers.Logging;
using Dravenor.Agent.Host.Controllers.Workers;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Agent.Proxy;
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

        private readonly List<WcfServiceHost> serviceHosts = new List<WcfServiceHost>();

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
            UserProcessEventManager.Initialize(logger, agentServiceSettings);
            // The autologon and FSO mode helpers share the flag name their instance sets.
            new AutologonHelper();

            var localCacheSync = new AgentCacheSyncWorker(logger, agentServiceSettings);
            return new AgentHostService(logger, agentServiceSettings, new ConfigurationDataSourcesHelper(logger), localCacheSync,
                new CentralConfigurationMonitor(logger, agentServiceSettings, localCacheSync));
        }

        /// <summary>
        /// The hosts of the pipe services the session agents and the cache utility call, and the
        /// host's own TCP endpoint that serves the local monitoring data. No command has a
        /// processor here, so commands sent to it are refused and logged.
        /// </summary>
        public static IList<WcfServiceHost> CreateServiceHosts(ILogger logger, IAgentServiceSettings agentServiceSettings, IAgentHostService agentHostService)
        {
            return new List<WcfServiceHost>
            {
                new AgentHostProxyServiceHost(logger, new ServiceHostWrapper<AgentProxyService>(AgentHostProxyEndpoint.Create(),
                    new InstanceProviderBehavior<AgentProxyService>(() => new AgentProxyService(logger, agentServiceSettings)))),
                new AgentMessagingServiceHost(logger, new ServiceHostWrapper<AgentMessagingService>(AgentHostMessagingEndpoint.Create(),
                    new InstanceProviderBehavior<AgentMessagingService>(() => new AgentMessagingService(logger, agentServiceSettings)))),
                new CacheSyncInterfaceServiceHost(logger, new ServiceHostWrapper<CacheSyncProxyService>(AgentHostCacheSyncEndpoint.Create(),
                    new InstanceProviderBehavior<CacheSyncProxyService>(() => new CacheSyncProxyService(agentHostService)))),
                new AgentWcfServiceHost(logger, new ServiceHostWrapper<AgentWcfService>(new AgentWcfService(logger,
                    new AgentHostCommandProcessor(new Dictionary<AgentHostCommand, ICommandProcessor>()), agentServiceSettings.LocalDataRepository)),
                    new PortChecker(), AgentHostServiceEndpoint.DefaultPortForAgentWcfService),
            };
        }

        /// <summary>
        /// A host that does not open is logged and left out; the service runs on without it.
        /// </summary>
        private void StartServiceHosts()
        {
            foreach (var serviceHost in CreateServiceHosts(this.logger, this.logger.Settings, this.agentHostService))
            {
                try
                {
                    serviceHost.Start();
                    this.serviceHosts.Add(serviceHost);
                }
                catch (Exception ex)
                {
                    this.logger.AddException(MiscUtils.GetCodePath(), serviceHost.GetType().Name + " did not open: " + ex.Message);
                }
            }
        }

        private void StopServiceHosts()
        {
            foreach (var serviceHost in this.serviceHosts)
            {
                try
                {
                    serviceHost.Stop();
                }
                catch (Exception ex)
                {
                    this.logger.AddException(MiscUtils.GetCodePath(), serviceHost.GetType().Name + " did not close: " + ex.Message);
                }
            }
            this.serviceHosts.Clear();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                this.logger.Settings = new AgentServiceSettings(this.logger);
                this.agentHostService = CreateAgentHostService(this.logger, this.logger.Settings);
                this.agentHostService.Start();
                try
                {
                    UserProcessEventManager.Instance.Start();
                }
                catch (Exception ex)
                {
                    // Watchers that do not start (as under Mono) are logged; the service runs on.
                    this.logger.AddException(MiscUtils.GetCodePath(), "UserProcessEventManager did not start: " + ex.Message);
                }
                this.StartServiceHosts();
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
            this.StopServiceHosts();
            UserProcessEventManager.Instance.Stop();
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
