/*
 * Reports whether the agent cache is ready, and a nullable time of its last sync.
 */
using System;

namespace Dravenor.Common.Data.Agent
{
    public interface IAgentCacheHelper
    {
        bool IsAgentCacheReady { get; }

        DateTime? GetAgentCacheLastSyncTime();
    }
}
