/*
 * Wraps the SQL CE base agent client, passing its logger through and adding no behaviour of its
 * own.
 */
using System;
using Dravenor.Utilities.Common;
using System.Data.Common;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// The true argument makes any reference to this class a compile error, not a warning.
    /// </summary>
    [Obsolete("SQL CE functions are obsolete", true)]
    public class AgentLocalDatabaseClient : SqlServerCe.BaseAgentLocalDataClient
    {
        public AgentLocalDatabaseClient(ILogger logger)
            : base(logger)
        {}
    }
}
