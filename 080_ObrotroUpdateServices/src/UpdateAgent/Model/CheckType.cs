namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    /// <summary>
    /// Check type
    /// </summary>
    internal enum CheckType
    {
        /// <summary>
        /// Check MSI key to get product version
        /// </summary>
        Msi,

        /// <summary>
        /// Check HKLM key to get build number
        /// </summary>
        Registry
    }
}
