namespace Dravenor.Common.Data
{
    /// <summary>
    /// Marks the WCF proxies of the data clients.
    /// </summary>
    public interface IWcfProxy
    {
    }
}
