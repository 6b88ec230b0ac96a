using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Management.Automation.Runspaces;
using Obrotro.VirtApp.Studio.PowerShellManager;

namespace Obrotro.Service.PackageDiscovery
{
    /// <summary>
    /// Encapsulates Discovery of packages on an AppV Server
    /// </summary>
    public class AppVServerDiscoverySession : DiscoverySession
    {
        /// <summary>
        /// Gets or sets the management server URL.
        /// </summary>
        /// <value>  
        /// The management server URL.
        ///  </value>
        public string ManagementServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the publishing server URL.
        /// </summary>
        /// <value>  
        /// The publishing server URL.
        /// </value>
        public string PublishingServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the Credential information for the remote admin powershell connections
        /// </summary>
        /// <value>
        /// The username for authenticating with the remote PS host.
        /// </value>
        public CredentialManager Credential { get; set; }

        /// <summary>
        /// The asymmetric encryption algorithm used to secure credential data
        /// </summary>
        private RSACryptoServiceProvider RSAEncryptionAlgorithm = new RSACryptoServiceProvider(2048);

        /// <summary>
        /// Gets the RSA public key used to exchange credential data
        /// </summary>
        internal RSAParameters PublicKey
        {
            get
            {
               // Exports only the public half, so the caller can encrypt credentials that only
               // this session can decrypt.
               return RSAEncryptionAlgorithm.ExportParameters(false);
            }
        }

        private Runspace appVServerDiscoveryRunspace;

        /// <summary>
        /// The url of the Management.AppV server
        /// </summary>
        private Uri managementServerUri;

        /// <summary>
        /// Management server remote PS host
        /// </summary>
        private string managementServerPowerShellHost;

        /// <summary>
        /// The url of the Publishing server.
        /// </summary>
        private Uri publishingServerUri;

        /// <summary>
        /// Publishing server remote PS host
        /// </summary>
        private string publishingServerPowerShellHost;

        /// <summary>
        /// A collection of Microsoft.AppV.AppvDiscoveredPackage objects returned from
        /// Discover-AppVServerApplication
        /// </summary>
        private Collection<PSObject> pSDiscoveredPackages = new Collection<PSObject>();

        /// <summary>
        /// Credentails for authenticating with remote PS host
        /// </summary>
        private PSCredential pSCredential;

        /// <summary>
        /// The StartDiscovery() return object
        /// </summary>
        private StartDiscoveryResult startDiscoveryResult;

        private AppVServerDiscoverySession()
        { }

        /// <summary>
        /// Copies only the id and command name; URLs and credentials are set later through the
        /// public properties.
        /// </summary>
        private AppVServerDiscoverySession(PrepareAppVServerDiscoveryMessage prepareAppVServerDiscoveryMessage)
        {
            DiscoveryId = prepareAppVServerDiscoveryMessage.DiscoveryId;
            CommandName = prepareAppVServerDiscoveryMessage.CommandName;
        }

        /// <summary>
        /// Creates a <see cref="AppVServerDiscoverySession"/> from a PrepareAppVServerDiscoveryMessage
        /// </summary>
        /// <param name="prepareAppVServerDiscoveryMessage"></param>
        /// <returns></returns>
        public static AppVServerDiscoverySession Prepare(PrepareAppVServerDiscoveryMessage prepareAppVServerDiscoveryMessage)
        {
            return new AppVServerDiscoverySession(prepareAppVServerDiscoveryMessage);
        }

        /// <summary>
        /// Prepares the discovery session. This should be called imediately prior
        /// to starting the asyncronous discovery.
        /// </summary>
        private void InitializeDiscoverySession()
        {
            // Throws UriFormatException on a malformed or null URL, before any runspace is opened.
            managementServerUri = new Uri(ManagementServerUrl);
            publishingServerUri = new Uri(PublishingServerUrl);

            InitialSessionState initialSessionState = InitialSessionState.CreateDefault();
                
            // The AuthorizationManager specifies whether scripts need to be signed to run.
            // For DevTesting using a dummy AuthorizationManager enables PS scripts to run without signing.
            // Using a dummy name suppresses warning about the runtime Runspace overriding the AuthorizationManager
            initialSessionState.AuthorizationManager = new AuthorizationManager("MiteTo");

            appVServerDiscoveryRunspace = RunspaceFactory.CreateRunspace(initialSessionState);
            appVServerDiscoveryRunspace.Open();

            //Pass the PS Runspace to both this class and the studio managment objects
            commonAdminFunctions = new CommonAdminFunctions(ref appVServerDiscoveryRunspace);

            //Create the Credential object but do not attempt to authenticate with PS Remote host.
            if (Credential != null)
            {
                //Decrypt password
                var encryptedBytes = Convert.FromBase64String(Credential.Password);
                // The true flag selects OAEP padding, so the sender must encrypt with OAEP against
                // PublicKey.
                Byte[] decryptedBytes = RSAEncryptionAlgorithm.Decrypt(encryptedBytes, true);

                //Create Secure String
                SecureString secureInstallKey = new SecureString();

                // The decrypted bytes are read as UTF-8 and moved char by char into the
                // SecureString.
                foreach (char c in System.Text.Encoding.UTF8.GetChars(decryptedBytes))
                {
                    secureInstallKey.AppendChar(c);
                }

                //Create PS Credential Object
                pSCredential = new PSCredential(Credential.Username, secureInstallKey);

                //Destory crdential objects
                secureInstallKey.MakeReadOnly();
                // Dropping the message credential and the RSA provider leaves pSCredential as the
                // only copy, and a later call into this block would fail on the null provider.
                Credential = null;
                RSAEncryptionAlgorithm = null;
            }
        }

        /// <summary>
        /// Initiates the discovery session and sets the status to InitializingDiscovery
        /// </summary>
        /// <returns> A StartDiscoveryResult containig connection information for tracking the progress of the discovery
        /// </returns>
        public override StartDiscoveryResult StartDiscovery()
        {
            // Built before initialization so a result exists to return even when a step below
            // throws.
            startDiscoveryResult = new StartDiscoveryResult(this);
            // Sits outside the try, so a bad URL or decryption failure propagates to the caller
            // instead of setting Failed.
            InitializeDiscoverySession();

            //asynchrounsly start discoving packages
            try
            {
                // Order matters: each step uses state the previous one sets, ending with the
                // remote hosts and package list used by the async loop.
                TestConnection();
                TestRemotePowerShellConnection();
                ValidateServerConfiguration();
                InitializeDiscovery();
                // Not awaited: this returns once the loop is scheduled, and Status then moves from
                // Discovering to a finished state in the background.
                ProcessDiscoveryAsync();

            }
            catch (Exception exception)
            {
                Logger.LogError(exception);
                // Status and Message carry the failure back to the caller rather than an
                // exception.
                Status = DiscoveryStatus.Failed;
                Message = exception.Message;
            }

            return startDiscoveryResult;
        }

        /// <summary>
        /// Tests the connection to the management server and, when it is hosted
        /// elsewhere, to the publishing server.
        /// </summary>
        private void TestConnection()
        {
            commonAdminFunctions.TestConnection(managementServerUri, true);

            // Hosts are compared case-insensitively so the same server is not tested twice.
            if (managementServerUri.Host.Equals(publishingServerUri.Host, StringComparison.OrdinalIgnoreCase))
                return;

            commonAdminFunctions.TestConnection(publishingServerUri, false);
        }

        /// <summary>
        /// Resolves the remote PowerShell hosts of the management and publishing servers.
        /// </summary>
        private void TestRemotePowerShellConnection()
        {
            //Test the Remote Host on the management server
            managementServerPowerShellHost = commonAdminFunctions.ResolveRemotePowerShellHost(managementServerUri, pSCredential, true);

            if (managementServerUri.Host.Equals(publishingServerUri.Host, StringComparison.OrdinalIgnoreCase))
            {
                // A shared host reuses the management result and skips a second remote session.
                publishingServerPowerShellHost = managementServerPowerShellHost;
                return;
            }

            //Test the Remote Host on the publishing server.
            publishingServerPowerShellHost = commonAdminFunctions.ResolveRemotePowerShellHost(publishingServerUri, pSCredential, false);
        }

        /// <summary>
        /// Validates the server configurations like Certificate, Connection Group and ADGroups if any
        /// specified in the URI.
        /// </summary>
        private void ValidateServerConfiguration()
        {
            commonAdminFunctions.ValidateAppVServerConfigurations(managementServerPowerShellHost, publishingServerPowerShellHost, pSCredential);
        }

        /// <summary>
        /// Gets the list of packages currently present on the remote server
        /// and sets the expected package count.
        /// </summary>
        public void InitializeDiscovery()
        {
            // ExpectedPackageCount is known up front so progress can be reported against it.
            pSDiscoveredPackages = commonAdminFunctions.InitializeAppVServerDiscovery(managementServerPowerShellHost, pSCredential);
            //Set the Expected Package Count.
            ExpectedPackageCount = pSDiscoveredPackages.Count;
        }
        /// <summary>
        /// Recovers the package details.
        /// </summary>
        private async Task ProcessDiscoveryAsync()
        {
            try
            {
                //Set Discovery State to Discovering
                await Task.Run(() =>
                {
                    Status = DiscoveryStatus.Discovering;

                    //Recover the package information for every package found.
                    foreach (var pSDiscoveredPackage in pSDiscoveredPackages)
                    {
                        try
                        {
                            // Wrapping the PSObject also builds a manifest reader from the package
                            // URL.
                            var discoveredPackage = new DiscoveredDualAdminPackage(pSDiscoveredPackage);
                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "AppVServerDiscoverySession is discovering information for package {0}", discoveredPackage.Name));

                            commonAdminFunctions.DiscoverAppVServerPackageDetails(discoveredPackage, managementServerPowerShellHost, pSCredential);

                            //Recover and compress Manifest XML
                            var packageManifest = new AppVPackageManifest(discoveredPackage.PackageUrl, "AppxManifest.xml");
                            string manifestText = packageManifest.ToString();
                            // The compressed length is added as its Base64 form, since that is the
                            // size that gets transmitted.
                            discoveredPackage.ZippedManifestBytes = DataCompressor.Zip(manifestText);
                            discoveredPackage.CompressedDataSize += discoveredPackage.CompressedManifestXml.Length;
                            
                            //Recover and compress Icons for each App
                            foreach (var appId in discoveredPackage.AppIdList)
                            {
                                try
                                {
                                    // A failing icon is logged and skipped, so one bad app does
                                    // not drop the whole package.
                                    var compressedIcon = Convert.ToBase64String(DataCompressor.Zip(packageManifest.GetIcon(appId)));
                                    discoveredPackage.CompressedIcons.Add(appId, compressedIcon);
                                    discoveredPackage.CompressedDataSize += compressedIcon.Length;
                                }
                                catch (Exception exception)
                                {
                                    Logger.LogError(string.Format(CultureInfo.InvariantCulture, "Failed to get compressed icon data for AppId {0}.", appId), exception);
                                }
                            }

                            // Counted before any split, so a package sent in several parts still
                            // counts once.
                            TotalDiscoveredPackageCount++;

                            //If the data is too large to transmit via a single progress update then break it into sub-packages
                            if (discoveredPackage.CompressedDataSize > MaxProgressResultSize)
                            {
                                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "{0} is larger than the maximum reportable size and is being split into smaller sub-packages", discoveredPackage.Name));
                                DiscoveredPackage nextSubPackage = discoveredPackage;
                                // Each call trims this part to fit and returns the overflow, or
                                // null once nothing more is left over.
                                DiscoveredPackage savedPackage = nextSubPackage.SplitOversizePackage(MaxProgressResultSize);
                                OversizeDiscoveredPackages.Enqueue(nextSubPackage);

                                // Parts are queued in order; every part except the last has More
                                // set to true.
                                while (savedPackage != null)
                                {
                                    nextSubPackage = savedPackage;
                                    savedPackage = nextSubPackage.SplitOversizePackage(MaxProgressResultSize);
                                    OversizeDiscoveredPackages.Enqueue(nextSubPackage);
                                }
                            }
                            else
                            {
                                lock (queueLock)
                                {
                                    DiscoveredPackages.Enqueue(discoveredPackage);
                                }
                            }

                        }
                        catch (Exception exception)
                        {
                            // One failing package does not stop the loop; the shared Message flags
                            // that some failed.
                            Logger.LogError("An error occcured whist discovering the package details.", exception);
                            Message = "One ore more packages encountered an unexpected error during the discovery. Please check the VDA logs for details.";
                        }
                    }
                });



                //Set the state to finished.
                lock (queueLock)
                {
                    if (DiscoveredPackages.Any() || OversizeDiscoveredPackages.Any())
                        Status = DiscoveryStatus.FinishedWithDataWaiting;
                    else
                        Status = DiscoveryStatus.Finished;
                }
            }
            catch (Exception exception)
            {
                // Catches failures of the Task itself; per-package errors are handled inside the
                // loop.
                Status = DiscoveryStatus.Failed;
                Message = exception.Message;
            }
        }

        /// <summary>
        /// Represents Credentials as UTF8 encoded Base64 encoded encrypted strings 
        /// RSA PublicKey is populated by the VDA prior to transmitting the session Start command.
        /// </summary>
        public class CredentialManager
        {
            /// <summary>
            /// UTF8, Base64 encoded, RSA encryted Username on remote Hosts authentication service
            /// </summary>
            public string Username{get;set;}

            /// <summary>
            /// UTF8, Base64 encoded, RSA encryted Password on remote Hosts authentication service
            /// </summary>
            public string Password { get; set; }
        }
    }
}
