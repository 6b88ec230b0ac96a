namespace Dravenor.Common.Data
{
    /// <summary>
    /// Licensing information handed over by the broker.
    /// </summary>
    public interface ILicensingInformation
    {
    }
}
