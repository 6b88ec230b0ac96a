using System;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    /// <summary>
    /// Version type
    /// </summary>
    internal enum VersionType
    {
        /// <summary>
        /// Update family version
        /// </summary>
        UpdateFamilyVersion,

        /// <summary>
        /// Msi version
        /// </summary>
        MsiVersion
    }
}
