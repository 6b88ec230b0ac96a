/*
 * Gathers what one launch needs: the mode, the raw start details, the command-line parameters, and
 * an ApplicationWrapper built from the same start details. From these it derives the package root
 * folder. For App-V modes this is a catalog path built from the package and version GUIDs. For
 * Msix and AppAttach it is the install location of the package found through CommonFunctions. The
 * manifest and deployment-configuration paths are built under that root. ApplicationIdsAndNames
 * reads the id-to-name map from the wrapper's manifest, so ApplicationWrapper.LoadManifest (for
 * example with ManifestPath) must run first. The package root, the manifest path and a non-empty
 * id map are cached after the first computation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Obrotro.VirtApp.Studio.PowerShellManager;
using Obrotro.VirtApp.Vda.Common;
using System.Xml.XPath;
using System.Management.Automation;

namespace Obrotro.VirtApp.Vda.Launcher
{
    /// <summary>
    /// Class that contains most of the common details required
    /// for launching an application 
    /// </summary>
    public class LaunchingDetails : PowerShellRunner
    {
        /// <summary>
        /// Expanded once, when the type is initialised, and shared by all instances.
        /// </summary>
        private static readonly string MachineConfigRoot = Environment.ExpandEnvironmentVariables("%ProgramData%\\Microsoft\\AppV\\Client\\Catalog");

        /// <summary>
        /// An empty dictionary means "not loaded yet", so a manifest that yields no applications is
        /// read again on every access.
        /// </summary>
        private Dictionary<string, string> _applicationIdMappings = new Dictionary<string, string>();

        /// <summary>
        /// An empty string marks the path as not yet computed.
        /// </summary>
        private string _manifestPath = string.Empty;

        /// <summary>
        /// An empty string marks the root as not yet computed, in the same way as _manifestPath.
        /// </summary>
        private string _PackageRootPath = string.Empty;

        public LaunchingDetails(RunScript runScript, LaunchingMode launchingMode, 
            IEnumerable<string> cmdLineParameters, IEnumerable<string> startDetails)
            : base(runScript)
        {
            LaunchingMode = launchingMode;
            StartDetails = startDetails;
            // Copies the parameters into a new list, so later changes to the caller's sequence do
            // not show here.
            CmdLineParameters = new List<string>(cmdLineParameters);
            ApplicationWrapper = new ApplicationWrapper(RunScript, LaunchingMode, startDetails);
            // The first parameter is skipped. The rest are quoted when needed and joined with
            // commas: for ["app", "C:\My Docs\a.txt", "-x"] the result is "C:\My Docs\a.txt"
            // wrapped in double quotes, then ",-x".
            ApplicationWrapper.CmdLineParameters = string.Join(",", cmdLineParameters.Skip(1).Select(o => EnsureQuoted(o)));

            // In DualAdmin mode, index 1 of the start details holds the publishing server address.
            // The wrapper reads the same list under its default layout.
            if (launchingMode == LaunchingMode.DualAdmin)
            {
                PublishingServerAddress = startDetails.ElementAt<string>(1);
            }
        }

        public LaunchingMode LaunchingMode
        {
            get;
            private set;
        }

        public IEnumerable<string> StartDetails 
        {
            get;
            set;
        }

        public IReadOnlyList<string> CmdLineParameters { get; }

        public ApplicationWrapper ApplicationWrapper
        {
            get;
            private set;
        }

        public Shortcut Shortcut { get; set; }

        public bool IsShortcut
        {
            // True only in SingleAdmin mode and only once a Shortcut has been assigned.
            get { return this.LaunchingMode == LaunchingMode.SingleAdmin && this.Shortcut != null; }
        }

        public string PublishingServerAddress
        {
            get;
            set;
        }

        public bool SyncCompleted
        {
            get;
            set;
        }

        /// <summary>
        /// Method to get a map of virtual Application Ids against
        /// their corresponding virtual Application names
        /// </summary>
        public Dictionary<string, string> ApplicationIdsAndNames
        {
            get
            {
                Logger.LogEntry();
                try
                {
                    // A non-empty cached map is returned without reading the manifest again.
                    if (this._applicationIdMappings.Count > 0)
                    {
                        return this._applicationIdMappings;
                    }

                    this._applicationIdMappings = new Dictionary<string, string>();

                    /// The package manifest differs depending on whether it's single/dual admin or msix packages
                    if (LaunchingMode == LaunchingMode.SingleAdmin || LaunchingMode == LaunchingMode.DualAdmin)
                    {
                        // The "as" cast yields null when the manifest is not loaded or is of the
                        // other type. GetApplications then throws a NullReferenceException, which
                        // the handler below logs.
                        this._applicationIdMappings = (ApplicationWrapper.PackageManifest as AppVPackageManifest).GetApplications();
                    }
                    else
                    {
                        this._applicationIdMappings = (ApplicationWrapper.PackageManifest as AppxPackageManifest).GetApplications();
                    }

                    foreach (KeyValuePair<string, string> pair in this._applicationIdMappings)
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "{0} added to the list of appIds", pair.Key));
                    }

                    return this._applicationIdMappings;
                }
                catch (NullReferenceException ex)
                {
                    Logger.LogMessage("Exception Caught");
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "ex.Message-{0} ex.TARGETSITE-{1}", ex.Message, ex.TargetSite));
                    throw;
                }
                catch (XmlException ex)
                {
                    Logger.LogMessage("Exception Caught");
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "ex.Message-{0} ex.TARGETSITE-{1}", ex.Message, ex.TargetSite));
                    throw;
                }
                finally
                {
                    Logger.LogExit();
                }
            }
        }

        /// <summary>
        /// Method to get the path of the Manifest.xml file for the specific package
        /// </summary>
        public string ManifestPath
        {
            get
            {
                // Once cached, the path is returned before the entry and exit logging, so only the
                // first computation is traced.
                if (!string.IsNullOrEmpty(this._manifestPath))
                {
                    return this._manifestPath;
                }

                Logger.LogEntry();
                try
                {
                    // get the root folder of the package
                    if(LaunchingMode == LaunchingMode.SingleAdmin || LaunchingMode == LaunchingMode.DualAdmin)
                        this._manifestPath = Path.Combine(this.PackageRootPath, "Manifest.xml");
                    else
                        this._manifestPath = Path.Combine(this.PackageRootPath, "AppxManifest.xml");

                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The path to xml file is {0}", this._manifestPath));

                    return this._manifestPath;
                }
                finally
                {
                    Logger.LogExit();
                }
            }
        }

        public string PackageRootPath
        {
            get
            {
                // In any mode other than the three handled, the root stays empty and is recomputed
                // on every call.
                if (string.IsNullOrEmpty(_PackageRootPath))
                {
                    StringBuilder path = new StringBuilder();
                    if (LaunchingMode == LaunchingMode.SingleAdmin || LaunchingMode == LaunchingMode.DualAdmin)
                    {
                        // get the root folder of the package
                        path.Append(MachineConfigRoot);

                        // With package GUID A and version GUID B, the result is <catalog
                        // root>\Packages\{A}\{B}.
                        path.Append(@"\Packages\");
                        path.Append('{');
                        path.Append(this.ApplicationWrapper.PackageGuid);
                        path.Append('}');

                        path.Append('\\');
                        path.Append('{');
                        path.Append(this.ApplicationWrapper.VersionGuid);
                        path.Append('}');

                        _PackageRootPath = path.ToString();
                    }
                    else if (LaunchingMode == LaunchingMode.Msix)
                    {
                        // The Msix package is found from the raw start details, and its
                        // InstallLocation property is converted to the root path.
                        PSObject msixPackage = CommonFunctions.GetMsixPackage(StartDetails);
                        _PackageRootPath = msixPackage.Properties["InstallLocation"].Value.ToString();
                    }
                    else if (LaunchingMode == LaunchingMode.AppAttach)
                    {
                        // The AppAttach lookup uses the wrapper's parsed AppAttachApplication
                        // instead of the raw start details.
                        PSObject msixPackage = CommonFunctions.GetAppAttachMsixPackage(ApplicationWrapper.SingleAdminApplication as AppAttachApplication);
                        _PackageRootPath = msixPackage.Properties["InstallLocation"].Value.ToString();
                    }
                }
                return _PackageRootPath;
            }
        }

        /// <summary>
        /// Method to the the path of the DeploymentConfiguration.xml
        /// This xml will be required only for launching a Dual admin app
        /// </summary>
        public string DeploymentConfigurationPath
        {
            get
            {
                Logger.LogEntry();
                try
                {
                    // the directory where the resources of the package will be present
                    string xmlPath = Path.Combine(PackageRootPath, "DeploymentConfiguration.xml");

                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The path to xml file is {0}", xmlPath));

                    return xmlPath;
                }
                finally
                {
                    Logger.LogExit();
                }
            }
        }

        /// <summary>
        /// Text with no space is returned as is, and so is text already enclosed in matching double
        /// or single quotes. Anything else is wrapped in double quotes: a b becomes "a b", while 'a
        /// b' stays unchanged, and "a b' with mismatched quotes gets wrapped. A null value throws
        /// at IndexOf.
        /// </summary>
        private static string EnsureQuoted(string value)
        {
            if (value.IndexOf(" ", StringComparison.OrdinalIgnoreCase) == -1)
            {
                return value;
            }

            bool doubleQuoted = value.StartsWith("\"", StringComparison.OrdinalIgnoreCase) && value.EndsWith("\"", StringComparison.OrdinalIgnoreCase);
            bool singleQuoted = value.StartsWith("'", StringComparison.OrdinalIgnoreCase) && value.EndsWith("'", StringComparison.OrdinalIgnoreCase);
            if (doubleQuoted || singleQuoted)
            {
                return value;
            }

            return "\"" + value + "\"";
        }
    }
}
