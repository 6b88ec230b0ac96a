namespace Dravenor.Common.Data
{
    /// <summary>
    /// The broker's monitoring service host.
    /// </summary>
    public interface IMonitoringBrokerWcfHost : IWcfServiceHost
    {
    }
}
