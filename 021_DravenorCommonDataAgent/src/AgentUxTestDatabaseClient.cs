/*
 * Database client that only hands a logger to its base; the UX test repository closes it after a
 * type check.
 */
using System;
using Dravenor.Common.Data.SqlServerCe;
using Dravenor.Utilities.Common;

namespace Dravenor.Common.Data.Agent
{
    [Obsolete("SQL CE functions are obsolete", true)]
    public class AgentUxTestDatabaseClient : BaseAgentUxTestDataClient
    {
        public AgentUxTestDatabaseClient(ILogger logger) : base(logger)
        {
        }
    }
}
