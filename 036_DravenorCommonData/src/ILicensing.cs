namespace Dravenor.Common.Data
{
    /// <summary>
    /// License server settings; each Changed flag reports whether the matching setting changed.
    /// </summary>
    public interface ILicensing
    {
        string LicenseServer { get; set; }
        bool LicenseServerChanged { get; }
        uint LicenseServerPort { get; set; }
        bool LicenseServerPortChanged { get; }
        bool LicensingConfigurationChanged { get; }

        /// <summary>
        /// The birth date of the VUEM for burn-in licensing purposes.
        /// </summary>
        string ProductBurninDate { get; }

        string CacheFileLocation { get; }

        /// <summary>
        /// Settable, so licensing checks can update validity after each check interval.
        /// </summary>
        bool IsLicenseValid { get; set; }

        int LicenseCheckInterval { get; }

        bool UseSpecificLicenseServer { get; set; }
    }
}
