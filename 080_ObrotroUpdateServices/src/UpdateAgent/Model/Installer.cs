/*
 * Plain data for one installer entry, filled by JSON deserialization as part of UpgradeInfo's
 * package info.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    [ExcludeFromCodeCoverage]
    public class Installer
    {
        public string DownloadPath { get; set; }

        public string PackageHash { get; set; }

        public string PackageName { get; set; }

        public string PackageVersion { get; set; }

        public string ReleaseDate { get; set; }
        
        public string TargetOS { get; set; }

        public string Thumbprint { get; set; }
    }
}
