/*
 * Connects the agent to its data sources. OpenDataConnection uses the broker service when the
 * agent is online and not forced to use the cache. Otherwise it falls back to the agent cache
 * database, but only if that cache is ready. OpenSqliteLocalDatabase opens the local SQLite
 * database separately, registers it with the settings and trims it. Both methods report problems
 * through the logger instead of throwing for the cases they check. Only the broker path signals
 * ConfigurationInitializedEvent.
 */
namespace Dravenor.Agent.Host.Controllers
{
    using Obrotro.Wem.Common.Data.Agent.Sqlite;

    using Dravenor.Agents.Configuration;
    using Dravenor.Common.Data;
    using Dravenor.Common.Data.Agent;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Utils;

    public class AgentServiceHelper
    {
        private readonly ILogger logger;
        private readonly IAgentServiceSettings agentServiceSettings;
        private readonly ConfigurationDataSourcesHelper configurationDataSourcesHelper;

        /// <summary>
        /// Stores the dependencies as given, without checking any of them.
        /// </summary>
        public AgentServiceHelper(
            ILogger logger, 
            IAgentServiceSettings agentServiceSettings, 
            ConfigurationDataSourcesHelper configurationDataSourcesHelper)
        {
            this.agentServiceSettings = agentServiceSettings;
            this.configurationDataSourcesHelper = configurationDataSourcesHelper;
            this.logger = logger;
        }

        /// <summary>
        /// Opens the data remote connection.
        /// </summary>
        public void OpenDataConnection(AgentBrokerClient brokerClient, AgentCacheDataProvider cacheClient)
        {
            // The broker is used only when both conditions hold. For example, Online with
            // UseCacheEvenIfOnline set to true takes the cache branch.
            if (this.agentServiceSettings.RuntimeValues.ConnectivityState == ConnectivityState.Online
                && !this.agentServiceSettings.ServiceAdvancedOptions.UseCacheEvenIfOnline)
            {
                // Name and port must be assigned before Open so that the connection targets the
                // configured broker endpoint.
                brokerClient.ServiceName = this.agentServiceSettings.BrokerSvcName;
                brokerClient.ServicePort = this.agentServiceSettings.BrokerSvcPort;
                brokerClient.Open();
                // The repository is bound only after a successful Open. If Open throws, nothing is
                // registered.
                this.agentServiceSettings.InitializeDataRepository(brokerClient);

                if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    this.logger.AddEvent(
                        MiscUtils.GetCodePath(),
                        $"Connected to the Broker Service (hosted on the Connector) via the {brokerClient.ServiceCredentialsType} service credentials");
                }

                // Signalled only on the broker path. The cache branch leaves this event untouched.
                this.agentServiceSettings.ConfigurationInitializedEvent.Set();
            }
            else
            {
                // If the cache is not ready, no client is opened and no data repository is
                // initialized.
                if (AgentSqliteHelper.Instance.IsAgentCacheReady)
                {
                    if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        this.logger.AddEvent(
                            MiscUtils.GetCodePath(), 
                            $@"Connected to the Agent Cache Database located at [{AgentSqliteHelper.Instance.AgentCacheFilePath}]");
                    }

                    // Opened before being handed to the settings, matching the order used for the
                    // broker client.
                    cacheClient.Open();
                    this.agentServiceSettings.InitializeDataRepository(cacheClient);
                }
                else
                {
                    this.logger.AddException(
                        MiscUtils.GetCodePath(),
                        "The Agent Cache file is not ready, perhaps, the Agent has never retrieved data from the server");
                }
            }
        }

        /// <summary>
        /// Opens the local sqlite database.
        /// </summary>
        public void OpenSqliteLocalDatabase()
        {
            // When the local database file is missing, nothing is opened and no local repository
            // is registered.
            if (AgentSqliteHelper.Instance.AgentLocalDbExists)
            {
                if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    this.logger.AddEvent(
                        MiscUtils.GetFuncName(), 
                        "The Agent Local File is located at [" + AgentSqliteHelper.Instance.AgentLocalDbFilePath);
                }

                AgentLocalDatabaseProvider localDataProvider = AgentSqliteHelper.Instance.CreateLocalDatabaseProvider();
                // The provider is opened before it is registered, as with the remote clients
                // above.
                localDataProvider.Open(false);
                this.agentServiceSettings.InitializeLocalDatabaseRepository(localDataProvider);

                // Trimming runs through the settings' LocalDataRepository right after
                // registration. The returned count is only logged, in debug mode.
                int trimResult = this.agentServiceSettings.LocalDataRepository.TrimLocalDatabase();

                if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    this.logger.AddEvent(MiscUtils.GetFuncName(), $"The Agent Local file trim result is [{trimResult}]");
                }
            }
            else
            {
                // Logged as an exception instead of thrown, so service startup continues without a
                // local database.
                this.logger.AddException(
                    MiscUtils.GetFuncName(),
                    "The Agent local sqlite database file does not exist, this file should be processed by the Native Library Helpers");
            }
        }
    }
}
