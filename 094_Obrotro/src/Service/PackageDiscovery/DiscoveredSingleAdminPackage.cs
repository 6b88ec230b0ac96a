using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.IO;
using Obrotro.VirtApp.Studio.PowerShellManager;

namespace Obrotro.Service.PackageDiscovery
{
    public class DiscoveredSingleAdminPackage : DiscoveredPackage
    {
        /// <summary>
        /// The package file on disk; PackageUrl is its full path.
        /// </summary>
        internal FileInfo DiscoveredPackage { get; set; }

        #region Public Interface

        /// <summary>
        /// Friendly Name reported by the publishing server
        /// </summary>
        public string Name { get; }
        
        /// <summary>
        /// Friendly Description as reported by the publishing server
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Package Url as reported by the management server
        /// </summary>
        public string PackageUrl
        {
            get { return DiscoveredPackage.FullName; }
        }

        /// <summary>
        /// Publishing database ID
        /// </summary>
        public Guid PackageGuid { get; }
        
        /// <summary>
        /// Flag indicating if the published application is enabled for use.
        /// </summary>
        public bool Enabled { get; }

        /// <summary>
        /// Publishing database version GUID
        /// </summary>
        public Guid VersionGuid { get; }

        /// <summary>
        /// Human Readable version string as reported by the publishing server
        /// </summary>
        public string Version { get; }

        #endregion

        private DiscoveredSingleAdminPackage()
        { }

        public DiscoveredSingleAdminPackage(FileInfo discoveredPackage)
        {
            DiscoveredPackage = discoveredPackage;
            // Reads the manifest at construction, so a missing or unreadable file fails here.
            PackageManifest = new AppVPackageManifest(discoveredPackage.FullName, "AppxManifest.xml");

            // No applications leaves AppIdList empty, so no icons are gathered.
            if (((AppVPackageManifest)PackageManifest).GetApplications() == null)
            {
                Logger.LogMessage("The Package does not contain any applications.");
                return;
            }

            // The keys of the application map become the app ids, in their enumeration order.
            this.AppIdList.AddRange(((AppVPackageManifest)PackageManifest).GetApplications().Keys.Select(o => o.ToString()));
        }

        /// <summary>
        /// Splits a package into multiple packages if the package exceeds the progress result threshhold
        /// </summary>
        /// <returns></returns>
        public override DiscoveredPackage SplitOversizePackage(int maxDataSize)
        {
            //No need to split up the package
            if (CompressedDataSize <= maxDataSize)
                return null;

            //Try to trim data from the packages
            foreach (var icon in CompressedIcons.Where(v => v.Value.Length > maxDataSize).ToList())
            {
                CompressedIcons.Remove(icon.Key);
                CompressedDataSize -= icon.Value.Length;
            }

            //No need to split up the package
            if (CompressedDataSize <= maxDataSize)
                return null;

            More = true;

            //Create smaller packages until we fit contraints
            var remainingPackage = new DiscoveredSingleAdminPackage()
            {
                DiscoveredPackage = DiscoveredPackage,
                //Do not copy the whole manifest to the oversize packages.
                ZippedManifestBytes = new byte[1],
                OversizePart = OversizePart + 1
            };

            // Every part keeps the full app id list even though it carries only some of the icons.
            remainingPackage.AppIdList.AddRange(this.AppIdList);

            // Moves icons from the end until this part fits, leaving the rest for the next call.
            foreach (var icon in CompressedIcons.Reverse().ToList())
            {
                remainingPackage.CompressedIcons.Add(icon.Key, icon.Value);
                remainingPackage.CompressedDataSize += icon.Value.Length;
                CompressedDataSize -= icon.Value.Length;
                CompressedIcons.Remove(icon.Key);

                //Remaining Package is now small enough. Break the loop.
                if (CompressedDataSize <= maxDataSize)
                    break;
            }

            // The remaining part may still be too large; the caller keeps splitting until null
            // comes back.
            return remainingPackage;
        }
    }
}
