namespace Dravenor.Common.Data.SqlServerCe
{
    using System;
    using Utilities.Common;

    /// <summary>
    /// Base of the agent's local database client (021 AgentLocalDatabaseClient). Opens the local
    /// database the same way the cache and UX test clients open theirs.
    /// </summary>
    [Obsolete("SQL CE functions are obsolete", true)]
    public class BaseAgentLocalDataClient : BaseCachedDataClient
    {
        public BaseAgentLocalDataClient(ILogger logger) : base(logger)
        {
        }

        protected override void InternalOpen()
        {
            InternalClose();

            CachedDataClient = new AgentLocalDataClient {ConnectionString = ConnectionString};
            CachedDataClient.Open();
        }
    }
}
