namespace Dravenor.Common.Data
{
    /// <summary>
    /// The broker's admin service host.
    /// </summary>
    public interface IAdminBrokerWcfHost : IWcfServiceHost
    {
    }
}
