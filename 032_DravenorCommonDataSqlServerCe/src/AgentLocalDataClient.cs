namespace Dravenor.Common.Data.SqlServerCe
{
    using System;

    /// <summary>
    /// Connection to the agent's local database, opened by BaseAgentLocalDataClient.
    /// </summary>
    [Obsolete("SQL CE functions are obsolete", true)]
    public class AgentLocalDataClient : BaseSqlCeDataClient
    {
    }
}
