using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Obrotro.VirtApp.Studio.PowerShellManager;

namespace Obrotro.Service.PackageDiscovery
{
    /// <summary>
    /// Wraps a package object returned by the remote discovery command and reads its properties on
    /// demand.
    /// </summary>
    public class DiscoveredDualAdminPackage : DiscoveredPackage
    {
        internal const string PSProperty_Name = "Name";
        internal const string PSProperty_Description = "Description";
        internal const string PSProperty_PackageUrl = "PackageUrl";
        internal const string PSProperty_PackageGuid = "PackageGuid";
        internal const string PSProperty_Enabled = "Enabled";
        internal const string PSProperty_VersionGuid = "VersionGuid";
        internal const string PSProperty_Version = "Version";
        internal const string PSProperty_Applications = "Applications";
        internal const string PSProperty_Entitlaments = "Entitlements";
        internal const string PSProperty_Application_AppId = "AppId";
        internal const string PSProperty_Entitlament_GroupName = "GroupName";

        private PSObject pSDiscoveredPackage;

        #region Public Interface
        
        /// <summary>
        /// The Name of the application aa reported by Dual Admin systems
        /// </summary>
        public string Name
        {
            // Throws if the property is missing, since the indexer then yields null before Value
            // is read.
            get { return (string)pSDiscoveredPackage.Properties[PSProperty_Name].Value; }
        }

        /// <summary>
        /// The Description of the application as reported by Dual Admin systems
        /// </summary>
        public string Description
        {
            get { return (string)pSDiscoveredPackage.Properties[PSProperty_Description].Value; }
        }

        /// <summary>
        /// Fully Qualified URL for the package as reported by Dual Admin Systems
        /// </summary>
        public string PackageUrl
        {
            get{ return (string)pSDiscoveredPackage.Properties[PSProperty_PackageUrl].Value;}
        }

        /// <summary>
        /// Admin Database package ID of the application 
        /// </summary>
        public Guid PackageGuid
        {
            // Direct casts fail with InvalidCastException if the remote value is not an unboxed
            // Guid or bool.
            get { return (Guid)pSDiscoveredPackage.Properties[PSProperty_PackageGuid].Value; }
        }
        
        /// <summary>
        /// Flag indicating if the published application is enabled for use.
        /// </summary>
        public bool Enabled
        {
            get { return (bool)pSDiscoveredPackage.Properties[PSProperty_Enabled].Value; }
        }

        /// <summary>
        /// Admin Database version ID of the application package
        /// </summary>
        public Guid VersionGuid
        {
            get { return (Guid)pSDiscoveredPackage.Properties[PSProperty_VersionGuid].Value; }
        }
        
        /// <summary>
        /// Human Readable version string as reported by the publishing server
        /// </summary>
        public string Version
        {
            get { return (string)pSDiscoveredPackage.Properties[PSProperty_Version].Value; }
        }

        /// <summary>
        /// Active Directory security group that have access to the resource.
        /// </summary>
        /// <see cref="Entitlements"/>
        internal List<string> EntitlementList { get; } = new List<string>();

        /// <summary>
        /// Comma serperated list of Active Directory Security Groups that have access to the resource
        /// </summary>
        public string Entitlements
        {
            // An empty list gives an empty string.
            get {return string.Join(",", this.EntitlementList);}
        }

        #endregion Public Interface

        private DiscoveredDualAdminPackage()
        { }

        internal DiscoveredDualAdminPackage(PSObject pSDiscoveredPackage)
        {
            this.pSDiscoveredPackage = pSDiscoveredPackage;
            // The manifest reader is built from the same URL the discovery loop later reads again.
            this.PackageManifest = new AppVPackageManifest(this.PackageUrl, "AppxManifest.xml");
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
            foreach(var icon in CompressedIcons.Where(v => v.Value.Length > maxDataSize).ToList())
            {
                // An icon larger than the limit can never fit any part, so it is dropped instead
                // of split.
                CompressedIcons.Remove(icon.Key);
                CompressedDataSize -= icon.Value.Length;
            }

            //No need to split up the package
            if (CompressedDataSize <= maxDataSize)
                return null;

            // From here on this part is no longer the last, and the receiver should expect another
            // one.
            More = true;

            //Create smaller packages until we fit contraints
            var remainingPackage = new DiscoveredDualAdminPackage(pSDiscoveredPackage)
            {
                pSDiscoveredPackage = pSDiscoveredPackage,
                PackageManifest = PackageManifest,
                //Do not copy the whole manifest to the oversize packages.
                ZippedManifestBytes = new byte[1],
                OversizePart = OversizePart + 1
            };

            // Icons are moved from the end until this part fits; anything left over in
            // remainingPackage is split again on the next call.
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

            // Example: limit 100, manifest 40, icons 50, 50, 50 make 190; the last two move out,
            // leaving 90 here and 100 in the next part.
            return remainingPackage;
        }
    }
}
