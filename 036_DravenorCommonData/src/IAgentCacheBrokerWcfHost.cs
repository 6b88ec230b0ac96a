namespace Dravenor.Common.Data
{
    /// <summary>
    /// The broker's agent cache service host.
    /// </summary>
    public interface IAgentCacheBrokerWcfHost : IWcfServiceHost
    {
    }
}
