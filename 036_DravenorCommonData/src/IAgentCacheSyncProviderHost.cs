namespace Dravenor.Common.Data
{
    /// <summary>
    /// The broker's agent cache sync provider service host.
    /// </summary>
    public interface IAgentCacheSyncProviderHost : IWcfServiceHost
    {
    }
}
