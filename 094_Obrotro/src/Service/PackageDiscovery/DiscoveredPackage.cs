using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.IO;
using Obrotro.VirtApp.Studio.PowerShellManager;

namespace Obrotro.Service.PackageDiscovery
{
    /// <summary>
    /// Base for packages that may need to be sent as several progress parts under one size limit.
    /// </summary>
    public abstract class DiscoveredPackage
    {
        /// <summary>
        /// Returns null when the package already fits, else a new part holding what did not fit.
        /// </summary>
        public abstract DiscoveredPackage SplitOversizePackage(int maxDataSize);

        public PackageManifest PackageManifest { get; internal set; }

        /// <summary>
        /// The Appx Manifest File for the package Base64 encoded
        /// </summary>
        internal byte[] ZippedManifestBytes { get; set; }

        /// <summary>
        /// The Appx Manifest File for the package
        /// </summary>
        public string CompressedManifestXml
        {
            // Throws if ZippedManifestBytes is null, so it must be set before this is read.
            get { return Convert.ToBase64String(ZippedManifestBytes); }
        }

        /// <summary>
        /// List of Application IDs associated with this package.
        /// Stored as individual field so the total collection can be 
        /// broken down and a progess update providing package details
        /// can be sent.
        /// </summary>
        internal List<string> AppIdList { get; } = new List<string>();

        /// <summary>
        /// Package Application Ids as a comma seperated string
        /// </summary>
        public string AppIds
        {
            get { return string.Join(",", this.AppIdList); }
        }

        /// <summary>
        /// Base64 encoded icons of applications contained within the package.
        /// </summary>
        public Dictionary<string, string> CompressedIcons { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Size of the Compressed Data so far.
        /// Used to prevent the data becoming too large to propogate accross gRPC connections.
        /// </summary>
        public int CompressedDataSize { get; set; }

        /// <summary>
        /// Unique identifieer if the application is broken atorund more than
        /// one progress update.
        /// Zero for the initial package.
        /// 1 for the second oversize package.
        /// Etc.
        /// </summary>
        public int OversizePart { get; set; }

        /// <summary>
        /// Flag indicating if there are additional oversized packages
        /// </summary>
        public bool More { get; set; }

    }
}
