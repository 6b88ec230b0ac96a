/*
 * Shape of a successful schedules reply, deserialized from JSON; properties missing from the reply
 * keep their defaults, so references stay null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    /// <summary> Upgrade info. </summary>
    [ExcludeFromCodeCoverage]
    public class UpgradeInfo
    {
        public VDAPackageInfo VDAPackageInfo { get; set; }

        public string DownloadLink { get; set; }

        public string ReleaseVersion { get; set; }

        public string SASToken { get; set; }

        public string PublicKeyCert { get; set; }   

        public ComponentType ComponentType { get; set; }

        public string UpgradeId { get; set; }
    }
}
