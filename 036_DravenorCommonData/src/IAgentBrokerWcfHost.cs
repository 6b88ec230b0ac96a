namespace Dravenor.Common.Data
{
    /// <summary>
    /// The broker's agent service host.
    /// </summary>
    public interface IAgentBrokerWcfHost : IWcfServiceHost
    {
    }
}
