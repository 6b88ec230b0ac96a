namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// The agent's own WCF service host (IAgentWcfService over net.tcp).
    /// </summary>
    public interface IAgentWcfServiceHost : IWcfServiceHost
    {
    }
}
