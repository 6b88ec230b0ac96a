using System;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// The agent cache helper of this process (the service start hands in the SQLite one), for the
    /// settings code that only asks whether the cache is ready and when it was last synchronised.
    /// </summary>
    public static class AgentCacheHelper
    {
        public static IAgentCacheHelper Instance { get; private set; }

        public static void Initialize(IAgentCacheHelper helper)
        {
            Instance = helper;
        }

        public static bool IsAgentCacheReady => Instance != null && Instance.IsAgentCacheReady;

        public static DateTime? GetAgentCacheLastSyncTime()
        {
            return Instance?.GetAgentCacheLastSyncTime();
        }
    }
}
