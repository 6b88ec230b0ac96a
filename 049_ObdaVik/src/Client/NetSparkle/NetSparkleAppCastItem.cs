using System;

namespace ShareFile.Client.Windows.NetSparkle
{
    /// <summary>
    /// One release listed in the appcast feed.
    /// </summary>
    public class NetSparkleAppCastItem
    {
        public Version Version { get; set; }

        public string DownloadLink { get; set; }

        public string DsaSignature { get; set; }
    }
}
