/*
 * Holds the identity of one application to launch, read by position from a start-details list
 * whose layout depends on the launching mode. The constructor fills the matching properties and,
 * for the packaged modes, also builds a PackagedApplication from the same list. LoadManifest must
 * be called before PackageManifest is read; it picks an App-V or Appx manifest parser by mode.
 * InstallRoot is looked up once through PowerShell for the App-V modes and then cached, and
 * PackageInstallRoot builds on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obrotro.VirtApp.Studio.PowerShellManager;
using Obrotro.VirtApp.Vda.Common;

namespace Obrotro.VirtApp.Vda.Launcher
{
    public class ApplicationWrapper : PowerShellRunner
    {
        private readonly PowerShellHelper _powerShellHelper;

        private string _installRoot;

        private LaunchingMode _launchingMode;

        public ApplicationWrapper(RunScript runScript, LaunchingMode launchingMode, IEnumerable<string> startDetails)
            : base(runScript)
        {
            // The helper is built on the same RunScript given to the base runner, so its
            // PowerShell queries run through the same runner.
            _powerShellHelper = new PowerShellHelper(RunScript);
            _launchingMode = launchingMode;
            // Each case reads fixed indices with ElementAt, which throws
            // ArgumentOutOfRangeException when the list is too short: SingleAdmin needs 5 entries
            // (0 to 4), Msix needs 6, AppAttach needs 3, and the default case needs 5.
            switch(_launchingMode)
            {
                // Layout here: [0] library id, [1] source path, [2] package GUID, [3] version
                // GUID, [4] application id.
                case LaunchingMode.SingleAdmin:
                    SingleAdminApplication = new AppVApplication(startDetails);
                    AppLibraryId = startDetails.ElementAt<string>(0);
                    SourcePath = startDetails.ElementAt<string>(1);
                    PackageGuid = startDetails.ElementAt<string>(2);
                    VersionGuid = startDetails.ElementAt<string>(3);
                    ApplicationIdentifier = startDetails.ElementAt<string>(4);
                    break;
                case LaunchingMode.Msix:
                    SingleAdminApplication = new MsixApplication(startDetails);
                    AppLibraryId = startDetails.ElementAt<string>(0);
                    SourcePath = startDetails.ElementAt<string>(1);
                    PackageName = startDetails.ElementAt<string>(2);
                    Publisher = startDetails.ElementAt<string>(3);
                    PackageVersion = startDetails.ElementAt<string>(4);
                    ApplicationIdentifier = startDetails.ElementAt<string>(5);
                    // IsInTarget is set to true for Msix and AppAttach without reading any input;
                    // the default case parses it instead.
                    IsInTarget = true;
                    break;
                case LaunchingMode.AppAttach:
                    // SourcePath, ParentFolder and PackageName come from the parsed
                    // AppAttachApplication rather than from raw list entries, and the application
                    // id sits at index 2.
                    var appAttach = new AppAttachApplication(startDetails);
                    SingleAdminApplication = appAttach;
                    AppLibraryId = startDetails.ElementAt<string>(0);
                    SourcePath = appAttach.SourcePath;
                    ParentFolder = appAttach.ParentFolder;
                    PackageName = appAttach.PackageFullName;
                    ApplicationIdentifier = startDetails.ElementAt<string>(2);
                    IsInTarget = true;
                    break;
                // Any other mode, DualAdmin included, uses this layout and leaves
                // SingleAdminApplication null.
                default:
                    ApplicationIdentifier = startDetails.ElementAt<string>(0);
                    ApplicationName = startDetails.ElementAt<string>(4);
                    PackageGuid = startDetails.ElementAt<string>(2);
                    // Element 3 must be integer text: "0" gives false and any other integer, such
                    // as "1", gives true. Non-numeric text throws FormatException.
                    IsInTarget = Convert.ToBoolean(int.Parse(startDetails.ElementAt(3)));
                    break;
            }
        }

        public PackagedApplication SingleAdminApplication { get; }

        public PackageManifest PackageManifest { get; set; }

        public string AppLibraryId { get; set; }

        public string SourcePath { get; set; }

        public string PackageGuid { get; set; }

        public string ApplicationIdentifier { get; set; }

        public string ApplicationName { get; set; }

        public string FullExecutablePath { get; set; }

        public string CommandLineParameters { get; set; }

        public string WorkingDirectory { get; set; }

        public string CmdLineParameters { get; set; }

        public string VersionGuid { get; set; }

        public bool InIsolationGroup { get; set; }

        public bool IsInTarget { get; set; }

        public string PackageName { get; set; }

        public string PackageVersion { get; set; }

        public string Publisher { get; set; }

        public string ParentFolder { get; set; }

        /// <summary>
        /// The file stream is closed as soon as the manifest constructor returns, so the manifest
        /// object holds only what it reads there. A missing file throws from File.OpenRead.
        /// </summary>
        public void LoadManifest(string manifestPath)
        {
            using (FileStream fs = File.OpenRead(manifestPath))
            {
                if (_launchingMode == LaunchingMode.SingleAdmin ||
                    _launchingMode == LaunchingMode.DualAdmin)
                {
                    PackageManifest = new AppVPackageManifest(fs);
                }
                else
                {
                    PackageManifest = new AppxPackageManifest(fs);
                }
            }
        }

        /// <summary>
        /// A non-empty cached or assigned value is returned as is. In non-App-V modes nothing is
        /// looked up, so the result is whatever was assigned, possibly null.
        /// </summary>
        public string InstallRoot
        {
            get
            {
                if (!string.IsNullOrEmpty(_installRoot))
                {
                    return _installRoot;
                }

                if (_launchingMode == LaunchingMode.DualAdmin || _launchingMode == LaunchingMode.SingleAdmin)
                {
                    // The setting may contain environment variables, which are expanded before the
                    // value is cached.
                    _installRoot = _powerShellHelper.GetAppVConfigurationSetting("PackageInstallationRoot");
                    _installRoot = Environment.ExpandEnvironmentVariables(_installRoot);
                }

                return _installRoot;
            }

            internal set
            {
                _installRoot = value;
            }
        }

        /// <summary>
        /// Path.Combine throws ArgumentNullException if any part is null, for example VersionGuid
        /// in the Msix or AppAttach modes.
        /// </summary>
        public string PackageInstallRoot => Path.Combine(InstallRoot, PackageGuid, VersionGuid);

        /// <summary>
        /// Null fields are printed as empty text. The Name slot, {4}, is filled from
        /// ApplicationIdentifier.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Application(Name={4}, AppLibraryId={0}, PackageGuid={1}, VersionGuid={2},  ExePath={3})", 
                                                            AppLibraryId ?? "", PackageGuid ?? "", VersionGuid ?? "", FullExecutablePath ?? "", ApplicationIdentifier ?? "");
        }
    }
}
