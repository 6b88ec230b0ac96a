namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    /// Abstract class for application package manifest.
    /// </summary>
    public abstract class PackageManifest
    {
        /// <summary>
        /// Initializes a new instance of the PackageManifest class.
        /// </summary>
        protected PackageManifest()
        {
        }
    }
}
