using System;
using System.Net;
using System.Reflection;

namespace ShareFile.Client.Windows.NetSparkle
{
    /// <summary>
    /// Where NetSparkle looks for updates, which version it compares them with, and how it downloads them.
    /// </summary>
    public class NetSparkleConfiguration
    {
        public string AppCastUrl { get; }

        /// <summary>
        /// Version the feed's items are compared with: the one given, else that of the reference assembly
        /// (a path), else that of the assembly NetSparkle runs in.
        /// </summary>
        public Version InstalledVersion { get; }

        /// <summary>
        /// Items newer than this are left out; null takes every item.
        /// </summary>
        public Version CanaryMaxVersion { get; set; }

        public bool RestartAppAfterUpdate { get; set; }

        public bool RequireDsaSignatureCheck { get; set; } = true;

        /// <summary>
        /// Manifest resource name (in any loaded assembly) or file path of the DSA public key, as XML.
        /// </summary>
        public string DsaPublicKeyPath { get; set; }

        public string InstallerDirectory { get; set; }

        public bool EnableSilentMode { get; set; }

        public IWebProxy WebProxy { get; set; }

        public string DotNetVersion { get; set; }

        public NetSparkleConfiguration(string appCastUrl, string referenceAssembly, Version installedVersion)
        {
            AppCastUrl = appCastUrl;
            InstalledVersion = installedVersion
                ?? (referenceAssembly != null ? AssemblyName.GetAssemblyName(referenceAssembly).Version : typeof(NetSparkleConfiguration).Assembly.GetName().Version);
        }
    }
}
