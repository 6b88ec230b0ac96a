namespace Obrotro.Wem.Common.Data
{
    /// <summary>
    /// Names of the agent host service's named pipes, shared by the service endpoints and the
    /// clients in the sessions. The product keeps them hidden; these are plain names of this
    /// build. The cache sync name is the one CacheSyncInterfaceClient connects to.
    /// </summary>
    public static class AgentServicesSetupInfo
    {
        public const string PipeName4AgentProxy = "AgentProxyService";

        public const string PipeName4CacheSync = "CacheSyncService";

        public const string PipeName4Messaging = "AgentMessagingService";
    }
}
