using System;

namespace ShareFile.Client.Windows.Cbfs.Helpers
{
    /// <summary>
    /// Registry overrides of the update service's defaults.
    /// </summary>
    public interface IUpdateServiceRegistryWrapper
    {
        bool IsDsaSignatureCheckDisabled();
        /// <summary>
        /// Null or empty when no override is set.
        /// </summary>
        string GetAppCastUrl();
        /// <summary>
        /// Null when no override is set.
        /// </summary>
        Version GetMaxCanaryVersion();
    }
}
