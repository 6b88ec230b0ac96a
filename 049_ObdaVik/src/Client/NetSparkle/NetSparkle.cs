/*
 * Checks an appcast feed and fetches the chosen installer for the host. IsUpdateRequired downloads
 * and parses the feed synchronously, applies the canary ceiling and returns the highest remaining
 * item. The caller passes that item to DownloadInstaller, which starts an asynchronous download
 * and reports progress and the final result only through the two events. Every step reads the same
 * configuration, and the webClient field holds the download in flight until Dispose or the next
 * DownloadInstaller call replaces it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace ShareFile.Client.Windows.NetSparkle
{
    /// <summary>
    /// Reads a Sparkle appcast feed, picks the newest release allowed, and downloads its installer.
    /// </summary>
    public class NetSparkle : IDisposable
    {
        /// <summary>
        /// The version and dsaSignature attributes are read in this XML namespace; the url
        /// attribute is read without one.
        /// </summary>
        private static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        private readonly NetSparkleConfiguration config;
        /// <summary>
        /// Kept so Dispose can cancel the running download; each DownloadInstaller call releases
        /// the previous client before creating a new one.
        /// </summary>
        private WebClient webClient;

        /// <summary>
        /// Forwards WebClient's own progress args unchanged, with this instance as sender.
        /// </summary>
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChangedEvent;
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompletedEvent;

        public NetSparkle(NetSparkleConfiguration config)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// True when the feed holds a release newer than the installed version and not above CanaryMaxVersion.
        /// A feed that can't be read is logged and counts as no update.
        /// </summary>
        public bool IsUpdateRequired(out NetSparkleAppCastItem latestVersion)
        {
            // An out parameter must be assigned before any return, including the catch path, which
            // therefore hands back null.
            latestVersion = null;
            try
            {
                // Items whose version failed to parse are dropped. Example: items 2.1, 2.3 and 3.0
                // with CanaryMaxVersion 2.5 leave 2.1 and 2.3, so 2.3 is chosen.
                latestVersion = ReadAppCast()
                    .Where(item => item.Version != null && (config.CanaryMaxVersion == null || item.Version <= config.CanaryMaxVersion))
                    .OrderByDescending(item => item.Version)
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Error, "Failed to read appcast " + config.AppCastUrl, ex);
                return false;
            }

            // Continuing the example, installed 2.3 gives false because the versions are equal,
            // while installed 2.2 gives true.
            if (latestVersion == null || latestVersion.Version <= config.InstalledVersion)
            {
                NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Info, $"Installed version {config.InstalledVersion} is up to date");
                return false;
            }

            NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Info, $"Update {latestVersion.Version} available (installed {config.InstalledVersion})");
            return true;
        }

        /// <summary>
        /// Downloads the item's installer into InstallerDirectory; DownloadCompletedEvent tells the outcome.
        /// </summary>
        public void DownloadInstaller(NetSparkleAppCastItem latestVersion)
        {
            // Uri.LocalPath leaves out the query, so a link ending in /files/setup.exe?x=1 saves
            // as setup.exe in the chosen folder.
            var downloadUri = new Uri(latestVersion.DownloadLink);
            var folder = config.InstallerDirectory ?? Path.GetTempPath();
            var installerPath = Path.Combine(folder, Path.GetFileName(downloadUri.LocalPath));

            // Only releases the earlier client; cancelling a running download is left to Dispose.
            webClient?.Dispose();
            webClient = new WebClient { Proxy = config.WebProxy };
            webClient.DownloadProgressChanged += (sender, args) => DownloadProgressChangedEvent?.Invoke(this, args);
            // The lambda captures this call's path and item, so the completion handler checks the
            // file this download wrote.
            webClient.DownloadFileCompleted += (sender, args) => OnDownloadFileCompleted(args, installerPath, latestVersion);

            NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Info, $"Downloading {downloadUri} to {installerPath}");
            // Returns at once; the outcome arrives later through DownloadFileCompleted.
            webClient.DownloadFileAsync(downloadUri, installerPath);
        }

        private void OnDownloadFileCompleted(AsyncCompletedEventArgs args, string installerPath, NetSparkleAppCastItem item)
        {
            // A transport error wins; a cancellation with no error becomes
            // OperationCanceledException.
            Exception error = args.Error ?? (args.Cancelled ? new OperationCanceledException("Download cancelled") : null);
            // The signature is checked only after a clean download and only when the configuration
            // asks, which it does by default.
            if (error == null && config.RequireDsaSignatureCheck && !VerifyDsaSignature(installerPath, item.DsaSignature))
            {
                error = new CryptographicException("DSA signature check failed for " + installerPath);
                // The file that failed the check is removed from the installer folder.
                File.Delete(installerPath);
            }

            if (error != null)
            {
                NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Error, "Installer download failed", error);
                // A failure always reports a null path, so subscribers must test Success first.
                DownloadCompletedEvent?.Invoke(this, new DownloadCompletedEventArgs(false, null, error));
                return;
            }

            DownloadCompletedEvent?.Invoke(this, new DownloadCompletedEventArgs(true, installerPath));
        }

        /// <summary>
        /// Blocking download and parse; any exception reaches the catch in IsUpdateRequired.
        /// </summary>
        private NetSparkleAppCastItem[] ReadAppCast()
        {
            string feed;
            using (var client = new WebClient { Proxy = config.WebProxy })
            {
                feed = client.DownloadString(config.AppCastUrl);
            }

            // Items without an enclosure element are skipped, and an unparsable version becomes
            // null instead of throwing.
            return XDocument.Parse(feed).Descendants("item")
                .Select(item => item.Element("enclosure"))
                .Where(enclosure => enclosure != null)
                .Select(enclosure => new NetSparkleAppCastItem
                {
                    Version = Version.TryParse((string)enclosure.Attribute(SparkleNamespace + "version"), out var version) ? version : null,
                    DownloadLink = (string)enclosure.Attribute("url"),
                    DsaSignature = (string)enclosure.Attribute(SparkleNamespace + "dsaSignature")
                })
                .ToArray();
        }

        /// <summary>
        /// Verifies the whole file's bytes against the Base64 signature; a missing key or signature
        /// returns false.
        /// </summary>
        private bool VerifyDsaSignature(string filePath, string signature)
        {
            var publicKey = ReadPublicKey();
            if (publicKey == null || string.IsNullOrEmpty(signature))
            {
                NetSparkleLogging.Write(NetSparkleLogging.LogLevel.Error, "DSA public key or signature missing");
                return false;
            }

            using (var dsa = new DSACryptoServiceProvider())
            {
                // FromXmlString expects the key in the XML form that ReadPublicKey supplies.
                dsa.FromXmlString(publicKey);
                return dsa.VerifyData(File.ReadAllBytes(filePath), Convert.FromBase64String(signature));
            }
        }

        /// <summary>
        /// Lookup order: no configured path gives null, an existing file is read as text, otherwise
        /// the path is tried as a manifest resource name.
        /// </summary>
        private string ReadPublicKey()
        {
            if (string.IsNullOrEmpty(config.DsaPublicKeyPath))
            {
                return null;
            }

            if (File.Exists(config.DsaPublicKeyPath))
            {
                return File.ReadAllText(config.DsaPublicKeyPath);
            }

            // Dynamic assemblies are skipped because GetManifestResourceStream is not supported on
            // them; the first assembly holding the resource wins.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                using (var stream = assembly.GetManifestResourceStream(config.DsaPublicKeyPath))
                {
                    if (stream != null)
                    {
                        return new StreamReader(stream).ReadToEnd();
                    }
                }
            }
            return null;
        }

        public void Dispose()
        {
            // Cancels any running download before the client is released.
            webClient?.CancelAsync();
            webClient?.Dispose();
            webClient = null;
        }
    }
}
