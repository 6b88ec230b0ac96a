/*
 * Runs PowerShell commands to query and change App-V packages, MSIX/Appx packages and App Attach
 * disk images, and reads string lists from policy registry values. Most methods follow one
 * pattern: escape each value that goes inside single quotes with EscapeForSingleQuotes, build a
 * script, invoke it, log the returned error strings, and reduce the output to a bool, a PSObject
 * or a string. App Attach setup has to run in order: TryMountAppAttachDisk, then
 * TryStageAppAttachMsixPackage, which needs the mounted volume, then
 * TryRegisterAppAttachMsixPackage, which needs the staged folder. The only shared state is the
 * static cached App-V package root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Obrotro.VirtApp.Studio.PowerShellManager;

namespace Obrotro.VirtApp.Vda.Common
{
    /// <summary>
    /// Instance members run their scripts through the RunScript handed to the base
    /// PowerShellRunner. The static methods receive their own invoker or none, so they can be
    /// called without an instance.
    /// </summary>
    public class PowerShellHelper : PowerShellRunner
    {
        /// <summary>
        /// Registry key names under the policies root. GetRegistryBinaryObjectStrings selects
        /// AppVServers only for BlobType.AppVServers and the AppLibrary key for every other blob
        /// type.
        /// </summary>
        public const string ApplicationLibraryPolicyValue = "AppLibrary";
        public const string AppVServersPolicyValue = "AppVServers";
        public const string ApplicationStartDetailsPolicySubkey = "ApplicationStartDetails";
        public const string MsixStartDetailsPolicySubkey = "MsixStartDetails";
        /// <summary>
        /// Value name read only for BlobType.IsolationGroup. Every other type reads
        /// ApplicationStartDetails.
        /// </summary>
        private const string IsolationGroupPolicySubkey = "IsolationGroup";

        /// <summary>
        /// App-V package installation root, filled by the first IsAppVPackageAddedToComputer call.
        /// Because it is static, every instance shares it for the life of the process. If the
        /// setting comes back empty, the field stays empty and the setting is queried again on the
        /// next call.
        /// </summary>
        private static string _packageCatalogLocation;

        /// <summary>
        /// Retrieves all ApplicationStartDetails saved via the provided BlobType registry key
        /// </summary>
        public static List<string> GetRegistryBinaryObjectStrings(BlobType toFetch)
        {
            // The key and the value name are chosen separately. For example, IsolationGroup reads
            // the IsolationGroup value under the AppLibrary key, and AppVServers reads
            // ApplicationStartDetails under the AppVServers key.
            var location = toFetch == BlobType.AppVServers
                ? AppVServersPolicyValue
                : ApplicationLibraryPolicyValue;

            var policySubkey = toFetch == BlobType.IsolationGroup
                ? IsolationGroupPolicySubkey
                : ApplicationStartDetailsPolicySubkey;

            var applicationStartDetails = new List<string>();
            try
            {
                // With a null default, Registry.GetValue yields null both when the key is missing
                // and when the value is missing, so both cases leave the list empty. The string[]
                // cast expects a multi-string value. Any other value type throws, and the catch
                // turns that, like any other failure, into an empty list.
                var value = Registry.GetValue(
                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Policies\\Obrotro\\" + location,
                    policySubkey, null);
                if (value != null)
                {
                    applicationStartDetails.AddRange((string[])value);
                }
            }
            catch (Exception)
            {
                return applicationStartDetails;
            }

            return applicationStartDetails;
        }

        public PowerShellHelper(RunScript runScript) : base(runScript)
        {
        }

        /// <summary>
        /// This getter queries PowerShell and walks the file system on every enumeration, which is
        /// why the design-rule warnings for a property are suppressed.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate",
            Justification = "Only operates if operation is setup correctly, not just a property lookup."), SuppressMessage(
            "Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods",
                        Justification = "Only operates if operation is setup correctly, not just a getter.")]
        public IEnumerable<AppVApplication> ExistingPackages
        {
            // This is a lazy iterator, so nothing runs until the caller enumerates, and each new
            // enumeration repeats the configuration query. An empty PackageInstallationRoot yields
            // no packages. A root that does not exist throws from GetDirectories during
            // enumeration.
            get
            {
                string packageRoot = GetAppVConfigurationSetting("PackageInstallationRoot");
                if (!string.IsNullOrEmpty(packageRoot))
                {
                    packageRoot = Environment.ExpandEnvironmentVariables(packageRoot);

                    // Expects a two-level layout, root\package\version. Each version subfolder
                    // yields one package/version pair, so a package with two versions appears
                    // twice.
                    foreach (var folder in new DirectoryInfo(packageRoot).GetDirectories())
                    {
                        foreach (var versionFolder in folder.GetDirectories())
                        {
                            yield return new AppVApplication(folder.Name, versionFolder.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static variant that takes its invoker as a parameter. The ref versionGuid is both an
        /// input filter and an output. When it is null or empty on entry, no -VersionId is passed,
        /// and on return it holds the version id of the first matching package.
        /// </summary>
        public static bool IsPublishedForUser(string packageGuid, ref string versionGuid, RunScript runScript)
        {
            Logger.LogEntry("IsPublishedForUser");
            try
            {
                var script = string.Format(
                    CultureInfo.CurrentCulture, "Get-AppvClientPackage -PackageId '{0}'", EscapeForSingleQuotes(packageGuid));
                if (!String.IsNullOrEmpty(versionGuid))
                {
                    script += String.Format(CultureInfo.CurrentCulture, " -VersionId '{0}'", EscapeForSingleQuotes(versionGuid));
                }
                else
                {
                    Logger.LogMessage("No versionID was sent to Get-AppVClientPackage", "IsPublishedForUser");
                }

                Logger.LogMessage(
                    String.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script {0}", script),
                    "IsPublishedForUser");
                List<string> pipelineErrorsEncountered;
                var results = runScript.Invoke(script, out pipelineErrorsEncountered);
                // Pipeline errors are only logged and do not change the result. A failed query
                // that returns no objects reads as "not published".
                pipelineErrorsEncountered.ForEach(delegate (string o) {
                    Logger.LogMessage(o, "IsPublishedForUser");
                });
                Logger.LogMessage(
                    String.Format(CultureInfo.InvariantCulture, "The Package count is {0}", results.Count),
                    "IsPublishedForUser");
                if (results.Count > 0)
                {
                    // Only the first returned package is inspected. The cast expects VersionId to
                    // hold a Guid, and throws otherwise.
                    var versionId = (Guid)results[0].Properties["VersionId"].Value;
                    // Example: if the caller passes an empty version and the package reports
                    // version V, versionGuid becomes V.ToString(). The comparison below then
                    // matches, and nothing is logged.
                    versionGuid = string.IsNullOrEmpty(versionGuid)? versionId.ToString(): versionGuid;
                    // Guid.ToString() gives the hyphenated form without braces. A caller value
                    // written with braces therefore logs a mismatch even for the same GUID. Either
                    // way the method still returns true, because a mismatch is only logged.
                    if(!string.IsNullOrEmpty(versionGuid) && !versionId.ToString().Equals(versionGuid, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, 
                            "Different version id returned in package sync status check. Package indicated itself as version {0} while we expected it to be {1}",
                            versionId.ToString(), versionGuid), "IsPublishedForUser");
                    }
                    return true;
                }
                return false;
            }
            finally
            {
                Logger.LogExit("IsPublishedForUser");
            }
        }

        /// <summary>
        /// Attempts to unpublish a package for the current user
        /// </summary>
        /// <returns>Whether the package was succesfully unpublished</returns>
        public bool TryUnpublishPackageForUser(string packageGuid, string versionGuid)
        {
            // Passes a null SID, so no -UserSID argument is added and the cmdlet acts for the user
            // running the script.
            return TryUnpublishPackageForUser(packageGuid, versionGuid, null);
        }

        /// <summary>
        /// Attempts to unpublish a package for a specific user, or the current user, if no user guid is passed
        /// </summary>
        /// <param name="userSid">Sid of the user for whom we are uninstalling the package, or null if we are doing it for the current user</param>
        /// <returns>Whether the package was succesfully unpublished</returns>
        public bool TryUnpublishPackageForUser(string packageGuid, string versionGuid, string userSid)
        {
            // Both GUIDs are always sent, even when empty. An empty value becomes an empty quoted
            // argument rather than being omitted.
            var unpublishPackageScript = String.Format(CultureInfo.InvariantCulture,
                "Unpublish-AppvClientPackage -PackageId '{0}' -VersionId '{1}'",
                EscapeForSingleQuotes(packageGuid), EscapeForSingleQuotes(versionGuid));

            if (!string.IsNullOrEmpty(userSid)) {
                unpublishPackageScript = String.Format(CultureInfo.InvariantCulture,
                    "{0} -UserSID '{1}'", unpublishPackageScript, EscapeForSingleQuotes(userSid));
            }
            
            // Pre-initialized so the catch block can loop over a list even when Invoke throws
            // before assigning the out parameter.
            var pipelineErrorsEncountered = new List<string>();

            try
            {
                RunScript.Invoke(unpublishPackageScript, out pipelineErrorsEncountered);
                // The "not published" check runs first. Any error containing either text is enough
                // to report success, even if other errors arrived alongside it, because the
                // package already has no publication for that target.
                if (pipelineErrorsEncountered.Any() &&
                    pipelineErrorsEncountered.Where(e => e.Contains("package is not published to the target of the operation") || e.Contains("0200000509")).Any())
                {
                    Logger.LogMessage(
                        String.Format(CultureInfo.InvariantCulture,
                        "Package '{0} {1}' is not published to user'", packageGuid, versionGuid));
                    return true;                
                }
                else if (pipelineErrorsEncountered.Any())
                {
                    Logger.LogMessage(
                        String.Format(CultureInfo.InvariantCulture,
                        "There were errors while trying to unpublished package '{0} {1}'. Aborting the package cleanup process until next time",
                        packageGuid, versionGuid));
                    return false;
                }
                else
                {
                    Logger.LogMessage(
                        String.Format(CultureInfo.InvariantCulture, 
                        "Successfully unpublished package '{0} {1}'", packageGuid, versionGuid));
                    return true;
                }
            }
            catch(Exception e)
            {

                // Exceptions carrying the same "not published" text are also treated as success.
                // Any other exception returns false, so callers hold off removing or deleting the
                // package.
                if (e.Message.Contains("package is not published to the target of the operation") || e.Message.Contains("0200000509"))
                {
                    Logger.LogError(String.Format(CultureInfo.InvariantCulture, "Failed to unpublish package '{0}'. Not attempting to remove or delete until this operation is successful", packageGuid), e);
                    return true;

                }

                Logger.LogMessage(
                    String.Format(CultureInfo.CurrentCulture,
                    String.Format(CultureInfo.CurrentCulture, 
                    "Failed to unpublish package '{0} {1}' - {2}. Not attempting to remove or delete until this operation is successful", packageGuid, versionGuid, e.Message)));
                foreach (String error in pipelineErrorsEncountered)
                {
                    Logger.LogError(error);
                }

                return false;
            }
        }

        /// <summary>
        /// Two checks must both pass. First, the folder root\packageGuid\versionGuid must exist
        /// under the package root. Then Get-AppvClientPackage -all must return the package. A
        /// missing folder returns false without running any PowerShell.
        /// </summary>
        public bool IsAppVPackageAddedToComputer(string packageGuid, string versionGuid)
        {
            // The setting is read once and reused through the static field. Expansion runs on
            // every call, but after the first expansion the text has no variables left, so it does
            // not change.
            _packageCatalogLocation = string.IsNullOrEmpty(_packageCatalogLocation)
                ? GetAppVConfigurationSetting("PackageInstallationRoot")
				: _packageCatalogLocation;

	        _packageCatalogLocation =
		        Environment.ExpandEnvironmentVariables(_packageCatalogLocation);

			// Example: root R with package P and version V gives R\P\V. The GUIDs are used exactly
			// as passed, so their format has to match the folder names on disk.
			var packagePath = Path.Combine(
                _packageCatalogLocation,
                String.Format(CultureInfo.CurrentCulture, "{0}\\{1}", packageGuid, versionGuid));

            var exists = Directory.Exists(packagePath);
            Logger.LogMessage(
                String.Format(CultureInfo.InvariantCulture, "Package Guid={0} Version={1} exists at package catalog ('{2}') = {3}",
                    packageGuid, versionGuid, packagePath, exists),
                "IsAppVPackageAddedToComputer");

            if (exists)
            {
                var scriptTocheck = String.Format(CultureInfo.CurrentCulture,
                    "Get-AppvClientPackage -all -PackageId '{0}' -VersionId '{1}'", EscapeForSingleQuotes(packageGuid), EscapeForSingleQuotes(versionGuid));
                Logger.LogMessage(
                    String.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script {0}", scriptTocheck),
                    "IsAppVPackageAddedToComputer");
                List<string> pipelineErrorsEncountered;
                var results = RunScript.Invoke(scriptTocheck, out pipelineErrorsEncountered);
                pipelineErrorsEncountered.ForEach(delegate (string o) {
                    Logger.LogMessage(o, "IsAppVPackageAddedToComputer");
                });
                // Success depends only on the returned objects. Pipeline errors are logged but do
                // not change the answer.
                if (results.Any())
                {
                    Logger.LogMessage("The package is present on the machine.", "IsAppVPackageAddedToComputer");
                    return true;
                }
                else
                {
                    Logger.LogMessage("The package is not present on the machine.", "IsAppVPackageAddedToComputer");
                }

                return false;
            }

            return false; //If the  version guid doesn't exist as a directory, the package isn't added
        }

        /// <summary>
        /// Checks only the current user's packages, because allUsers is false. Null or empty
        /// publisher and version arguments are simply left out of the query.
        /// </summary>
        public bool IsMsixPackageRegisteredForUser(string packageName, string publisher, string version)
        {
            Logger.LogEntry("IsMsixPackageRegisteredForUser");
            try
            {
                return GetMsixPackage(packageName, publisher, version, false) != null;
            }
            finally
            {
                Logger.LogExit("IsMsixPackageRegisteredForUser");
            }
        }

        /// <summary>
        /// Matches on the exact full package name through GetMsixPackageByFullName.
        /// </summary>
        public bool IsMsixPackageRegisteredForUser(string packageFullName)
        {
            Logger.LogEntry("IsMsixPackageRegisteredForUser");
            try
            {
                return GetMsixPackageByFullName(packageFullName) != null;
            }
            finally
            {
                Logger.LogExit("IsMsixPackageRegisteredForUser");
            }

        }

        /// <summary>
        /// A missing disk image throws instead of returning false. Callers therefore see an
        /// exception, not "not mounted", for a path that cannot be read.
        /// </summary>
        public bool IsAppAttachDiskMounted(string appAttachDiskPath)
        {
            Logger.LogEntry("IsAppAttachDiskMounted");
            try
            {
                var diskImage = GetDiskImage(appAttachDiskPath);
                if (diskImage == null)
                    throw new InvalidOperationException("The specified disk could not be read");

                // Single throws if the disk image object has no Attached property, or more than
                // one.
                return (bool)diskImage.Properties.Single(p => p.Name == "Attached").Value;
            }
            finally
            {
                Logger.LogExit("IsAppAttachDiskMounted");
            }
        }


        /// <summary>
        /// Materializes the start details into an array, builds an MsixApplication from it, and
        /// looks the package up for the current user only.
        /// </summary>
        public PSObject GetMsixPackage(IEnumerable<string> startDetails)
        {
            return GetMsixPackage(new MsixApplication(startDetails.ToArray()));
        }

        /// <summary>
        /// Forwards the name, publisher and version taken from the application object.
        /// </summary>
        public PSObject GetMsixPackage(MsixApplication msixApplication, bool AllUsers = false)
        {
            return GetMsixPackage(msixApplication.PackageName, msixApplication.Publisher, msixApplication.Version, AllUsers);
        }

        public PSObject GetMsixPackage(string packageName, string publisher, string version, bool allUsers = false)
        {
            Logger.LogEntry("GetMsixPackage");
            try
            {
                var getAppxPackageScript = "Get-AppxPackage -Name '" + EscapeForSingleQuotes(packageName) + "'";
                if(!string.IsNullOrEmpty(publisher)) {
                    getAppxPackageScript += " -Publisher '" + EscapeForSingleQuotes(publisher) + "'";
                }
                if(allUsers) {
                    getAppxPackageScript += " -AllUsers";
                }
                if(!string.IsNullOrEmpty(version)) {
                    getAppxPackageScript += " | Where { $_.Version -eq '" + EscapeForSingleQuotes(version) + "' }";
                }

                var logMessage = String.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script {0}", getAppxPackageScript);
                Logger.LogMessage(logMessage, MethodBase.GetCurrentMethod().Name);
                List<string> pipelineErrorsEncountered;
                var results = RunScript.Invoke(getAppxPackageScript, out pipelineErrorsEncountered);
                pipelineErrorsEncountered.ForEach(o =>
                {
                    Logger.LogMessage(o, "GetMsixPackage");
                });

                logMessage = String.Format(CultureInfo.InvariantCulture, "The Package count is {0}", results.Count);
                Logger.LogMessage(logMessage, MethodBase.GetCurrentMethod().Name);

                // Returns the first match, or null when nothing matched or the script failed.
                // Errors only reach the log.
                return results.FirstOrDefault();
            }
            finally
            {
                Logger.LogExit("GetMsixPackage");
            }
        }

        public PSObject GetMsixPackageByFullName(string packageFullName)
        {
            Logger.LogEntry("GetMsixPackageByFullName");
            try
            {
                // Full names are matched in a pipeline filter over every package of the current
                // user. The comparison is -eq, which PowerShell evaluates without regard to case.
                var getAppxPackageScript = "Get-AppxPackage | Where { $_.PackageFullName -eq '" + EscapeForSingleQuotes(packageFullName) + "' }";

                var logMessage = String.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script {0}", getAppxPackageScript);
                Logger.LogMessage(logMessage, MethodBase.GetCurrentMethod().Name);
                List<string> pipelineErrorsEncountered;
                var results = RunScript.Invoke(getAppxPackageScript, out pipelineErrorsEncountered);
                pipelineErrorsEncountered.ForEach(o =>
                {
                    Logger.LogMessage(o, "GetMsixPackageByFullName");
                });

                logMessage = String.Format(CultureInfo.InvariantCulture, "The Package count is {0}", results.Count);
                Logger.LogMessage(logMessage, MethodBase.GetCurrentMethod().Name);

                return results.FirstOrDefault();
            }
            finally
            {
                Logger.LogExit("GetMsixPackageByFullName");
            }
        }

        /// <summary>
        /// Returns the first disk image object for the path, or null when there is none. Callers
        /// read its Attached property.
        /// </summary>
        public PSObject GetDiskImage(string diskImagePath)
        {
            Logger.LogEntry("GetDiskImage");
            try
            {
                var getImagesScript = String.Format(CultureInfo.InvariantCulture, "Get-DiskImage -ImagePath '{0}'", EscapeForSingleQuotes(diskImagePath));

                var logMessage = String.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script {0}", getImagesScript);
                Logger.LogMessage(logMessage, MethodBase.GetCurrentMethod().Name);
                List<string> pipelineErrorsEncountered;
                var results = RunScript.Invoke(getImagesScript, out pipelineErrorsEncountered);
                pipelineErrorsEncountered.ForEach(o =>
                {
                    Logger.LogMessage(o, "GetDiskImage");
                });

                logMessage = String.Format(CultureInfo.InvariantCulture, "The diskImage count is {0}", results.Count);
                Logger.LogMessage(logMessage, MethodBase.GetCurrentMethod().Name);

                return results.FirstOrDefault();
            }
            finally
            {
                Logger.LogExit("GetDiskImage");
            }
        }

        /// <summary>
        /// Parses the start-details string into an MsixApplication and reuses the typed overload.
        /// </summary>
        public bool TryAddMsixPackage(string msixStartDetails)
        {
            MsixApplication package = new MsixApplication(msixStartDetails);

            return TryAddMsixPackage(package);
        }

        /// <summary>
        /// A package already registered for the current user counts as success, and the add step is
        /// skipped.
        /// </summary>
        bool TryAddMsixPackage(MsixApplication msixApplication)
        {

            if (IsMsixPackageRegisteredForUser(msixApplication.PackageName, msixApplication.Publisher, msixApplication.Version))
            {
                return true;
            }

            return TryAddAppxPackage(msixApplication);
        }

        /// <summary>
        /// Installs from the package's SourcePath. The presence of any error string decides
        /// failure, whatever objects the command returned.
        /// </summary>
        bool TryAddAppxPackage(MsixApplication package)
        {
            Logger.LogEntry("TryAddAppxPackage");
            try
            {
                var addAppPackage = String.Format(CultureInfo.InvariantCulture, "Add-AppPackage -Path '{0}'", EscapeForSingleQuotes(package.SourcePath));

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, " Calling Pipeline Invoke for script: {0}", addAppPackage), "TryAddAppxPackage");
                List<string> pipelineErrorsEncountered;
                var registeredPackages = RunScript.Invoke(addAppPackage, out pipelineErrorsEncountered);
                if (pipelineErrorsEncountered.Any())
                {
                    Logger.LogMessage("Errors were encountered when adding the package.", "TryAddAppxPackage");
                    pipelineErrorsEncountered.ForEach(o =>
                    {
                        Logger.LogMessage(o, "TryAddAppxPackage");
                    });
                    return false;
                }
                Logger.LogMessage("Package was added succusfully.", "TryAddAppxPackage");
                return true;
            }
            finally
            {
                Logger.LogExit("TryAddAppxPackage");
            }
        }

        /// <summary>
        /// Returns false, without throwing, when the image cannot be read. It returns true at once
        /// when the image is already attached, so repeated calls do not mount it twice.
        /// </summary>
        public bool TryMountAppAttachDisk(string diskImagePath)
        {
            Logger.LogEntry("TryMountAppAttachDisk");
            try
            {
                var diskImage = GetDiskImage(diskImagePath);
                if (diskImage == null)
                {
                    Logger.LogError("AppAttach disk could not be read.");
                    return false;
                }

                // Single throws when the image object has no Attached property or has more than
                // one. That exception is not caught here.
                if ((bool)diskImage.Properties.Single(p => p.Name.Equals("Attached", StringComparison.OrdinalIgnoreCase)).Value)
                {
                    return true;
                }
                // The image is mounted read-only and without a drive letter. The mounted volume
                // therefore has no letter path, and GetAppAttachVolumePath has to locate it
                // through its image path.
                var mountDiskImage = String.Format(CultureInfo.InvariantCulture, "Mount-DiskImage -ImagePath '{0}' -Access ReadOnly -NoDriveLetter", EscapeForSingleQuotes(diskImagePath));

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script: {0}", mountDiskImage), "TryMountAppAttachDisk");

                List<string> pipelineErrorsEncountered;
                RunScript.Invoke(mountDiskImage, out pipelineErrorsEncountered);
                if (pipelineErrorsEncountered.Any())
                {
                    Logger.LogMessage("Errors were encountered when mounting the AppAttach Disk.", "TryMountAppAttachDisk");
                    pipelineErrorsEncountered.ForEach(o =>
                    {
                        Logger.LogMessage(o, "TryMountAppAttachDisk");
                    });
                    return false;
                }
                Logger.LogMessage("AppAttach Disk was mounted succusfully.", "TryMountAppAttachDisk");

                return true;
            }
            finally
            {
                Logger.LogExit("TryMountAppAttachDisk");
            }
        }

        /// <summary>
        /// Stages a package from a mounted App Attach disk into the system package store. If the
        /// package folder already exists under WindowsApps, the method returns true with no further
        /// work.
        /// </summary>
        public bool TryStageAppAttachMsixPackage(AppAttachApplication package)
        {
            Logger.LogEntry("TryStageAppAttachMsixPackage");
            try
            {
                var msixFolder = Path.Combine(@"C:\Program Files\WindowsApps\", package.PackageFullName);
                if (Directory.Exists(msixFolder))
                    return true;

                // Throws when the disk is not mounted or its volume cannot be matched. The
                // exception propagates, because this method has only a finally block.
                var appAttachVolumePath = GetAppAttachVolumePath(package.SourcePath);
                // Example: volume path Vol, ParentFolder F and full name N give Vol\F\N. The
                // junction below points at this folder.
                var pbiParentFolderInVolume = Path.Combine(appAttachVolumePath, package.ParentFolder, package.PackageFullName);

                var junctionRootFolderPath = @"C:\temp\AppAttach";
                if (!Directory.Exists(junctionRootFolderPath))
                    Directory.CreateDirectory(junctionRootFolderPath);

                var junctionFolderPath = Path.Combine(junctionRootFolderPath, package.PackageFullName);
                var junctionFolder = new DirectoryInfo(junctionFolderPath);
                // The directory junction is created through cmd's mklink. The process exit code is
                // not read, and an existing junction folder is reused as it is.
                if (!junctionFolder.Exists)
                {
                    var process = new Process();
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = string.Format(CultureInfo.InvariantCulture, "/c mklink /j \"{0}\" \"{1}\"", junctionFolderPath, pbiParentFolderInVolume)
                    };
                    process.Start();
                    process.WaitForExit();
                }

                // The script loads the WinRT PackageManager and picks the AsTask overload for
                // IAsyncOperationWithProgress by its exact signature text. It closes that overload
                // over DeploymentResult and DeploymentProgress, and calls StagePackageAsync in
                // place on the junction path converted to a file URI. It then polls every 500 ms
                // until the task completes. In the C# literal, doubled braces and doubled quotes
                // produce single ones in the script.
                var stagePackageScript = $@"
[Windows.Management.Deployment.PackageManager,Windows.Management.Deployment,ContentType=WindowsRuntime] | Out-Null
Add-Type -AssemblyName System.Runtime.WindowsRuntime
$asTask = ([System.WindowsRuntimeSystemExtensions].GetMethods() | Where {{ $_.ToString() -eq 'System.Threading.Tasks.Task`1[TResult] AsTask[TResult,TProgress](Windows.Foundation.IAsyncOperationWithProgress`2[TResult,TProgress])'}})[0]
$asTaskAsyncOperation = $asTask.MakeGenericMethod([Windows.Management.Deployment.DeploymentResult], [Windows.Management.Deployment.DeploymentProgress])

$packageManager = [Windows.Management.Deployment.PackageManager]::new()
    
$path = '{EscapeForSingleQuotes(junctionFolderPath)}' # needed if we do the pbisigned.vhd
$path = ([System.Uri]$path).AbsoluteUri
  
$asyncOperation = $packageManager.StagePackageAsync($path, $null, ""StageInPlace"")
                                                                                                                    
$task = $asTaskAsyncOperation.Invoke($null, @($asyncOperation))
While(-Not $task.IsCompleted)
{{
    Start-Sleep -Milliseconds 500
}}";

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script: {0}", stagePackageScript), "TryStageAppAttachMsixPackage");
                List<string> pipelineErrorsEncountered;
                RunScript.Invoke(stagePackageScript, out pipelineErrorsEncountered);
                if (pipelineErrorsEncountered.Any())
                {
                    Logger.LogError("Errors were encountered when staging the Msix AppAttach Package.");
                    pipelineErrorsEncountered.ForEach(o =>
                    {
                        Logger.LogMessage(o, "TryStageAppAttachMsixPackage");
                    });
                    return false;
                }

                // The task's DeploymentResult is never read. Success is therefore judged only by
                // whether the package folder now exists in WindowsApps.
                if (Directory.Exists(msixFolder))
                {
                    Logger.LogMessage("The MSIX AppAttch Package was staged succusfully.", "TryStageAppAttachMsixPackage");
                    return true;
                }
                else
                {
                    Logger.LogError("The Msix AppAttach Package staging was not sucessful, but no specific error was encountered. Ensure that the appropriate certificates are installed on the machine.");
                    return false;
                }
            }
            finally
            {
                Logger.LogExit("TryStageAppAttachMsixPackage");
            }
        }

        /// <summary>
        /// Depends on staging having created WindowsApps\PackageFullName\AppxManifest.xml.
        /// Registration reuses the staged files instead of copying them. Unlike staging, any
        /// exception is caught here and reported as false.
        /// </summary>
        public bool TryRegisterAppAttachMsixPackage(AppAttachApplication package)
        {
            Logger.LogEntry("TryRegisterAppAttachMsixPackage");
            try
            {
                if (IsMsixPackageRegisteredForUser(package.PackageFullName))
                    return true;

                var manifestPath = Path.Combine(@"C:\Program Files\WindowsApps\", package.PackageFullName, "AppxManifest.xml");
                // -Register installs from the manifest in place, and -DisableDevelopmentMode
                // accompanies that switch.
                var registerPackageScript = "Add-AppxPackage -Path '" + EscapeForSingleQuotes(manifestPath) + "' -DisableDevelopmentMode -Register";
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script: {0}", registerPackageScript), "TryRegisterAppAttachMsixPackage");
                List<string> pipelineErrorsEncountered;
                RunScript.Invoke(registerPackageScript, out pipelineErrorsEncountered);
                if (pipelineErrorsEncountered.Any())
                {
                    Logger.LogError("Errors were encountered when registering the Msix AppAttach Package.");
                    pipelineErrorsEncountered.ForEach(o =>
                    {
                        Logger.LogMessage(o, "TryRegisterAppAttachMsixPackage");
                    });
                    return false;
                }

                Logger.LogMessage("The Msix AppAttach Package was registered succusfully.", "TryRegisterAppAttachMsixPackage");
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError("Errors were encountered when registering the Msix AppAttach Package.", e);
                return false;
            }
            finally
            {
                Logger.LogExit("TryRegisterAppAttachMsixPackage");
            }
        }

        /// <summary>
        /// Finds the mounted volume whose backing image is the given file. It first compares full
        /// image paths, then falls back to comparing only file names. Example: X:\a\app.vhdx and
        /// Y:\b\app.vhdx both reduce to app.vhdx.
        /// </summary>
        string GetAppAttachVolumePath(string diskImagePath)
        {
            Logger.LogEntry("GetAppAttachVolumePath");
            try
            {
                var getVolumeScript = string.Format(CultureInfo.InvariantCulture, "Get-Volume | Where {{ (Get-DiskImage -Volume $_).ImagePath -eq '{0}' }}", EscapeForSingleQuotes(diskImagePath));
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script: {0}", getVolumeScript), "GetAppAttachVolumePath");
                List<string> pipelineErrorsEncountered;
                var volumes = RunScript.Invoke(getVolumeScript, out pipelineErrorsEncountered);
                if (volumes.Count == 0)
                {
                    Logger.LogEntry("No volumes were found on the full image path. Falling back to matching just the actual VHD file Name");
                    getVolumeScript = string.Format(CultureInfo.InvariantCulture, "Get-Volume | Where {{ [System.IO.Path]::GetFileName((Get-DiskImage -Volume $_).ImagePath) -eq  [System.IO.Path]::GetFileName('{0}') }}", EscapeForSingleQuotes(diskImagePath));
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Calling Pipeline Invoke for script: {0}", getVolumeScript), "GetAppAttachVolumePath");
                    volumes = RunScript.Invoke(getVolumeScript, out pipelineErrorsEncountered);
                }

                // Only errors from the last query run are checked, which is the fallback query
                // when it ran. Any error throws, even when volumes were found.
                if (pipelineErrorsEncountered.Any())
                {
                    pipelineErrorsEncountered.ForEach(o =>
                    {
                        Logger.LogMessage(o, "GetAppAttachVolumePath");
                    });
                    throw new InvalidOperationException("Errors were encountered when trying to find the AppAttach volume path.");
                }
                if (volumes.Count == 0)
                    throw new InvalidOperationException("The AppAtach volume could not be found.");

                // Single throws when more than one volume matches, for example two mounted images
                // with the same file name under the fallback. The volume's Path string becomes the
                // root for staging.
                var volumePath = volumes.Single().Properties["Path"].Value.ToString();
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "AppAttach volume path is '{0}'", volumePath), "GetAppAttachVolumePath");
                return volumePath;
            }
            finally
            {
                Logger.LogExit("GetAppAttachVolumePath");
            }
        }

        /// <summary>
        /// Null or empty setting names throw. The result is an empty string when nothing is
        /// returned. If several objects carry a "Value" property, the last one wins. The property
        /// name is compared with ordinal, case-sensitive equality.
        /// </summary>
        public string GetAppVConfigurationSetting(string setting)
        {
            if (String.IsNullOrEmpty(setting))
            {
                throw new ArgumentNullException("setting");
            }

            var script = string.Format(CultureInfo.CurrentCulture, "Get-AppVClientConfiguration '{0}'", EscapeForSingleQuotes(setting));
            List<string> pipelineErrorsEncountered;
            var results = RunScript.Invoke(script, out pipelineErrorsEncountered);
            var value = string.Empty;

            foreach (var psObject in results)
            {
                foreach (var property in psObject.Properties)
                {
                    if (property.Name.Equals("Value"))
                    {
                        value = property.Value.ToString();
                    }
                }
            }

            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Got '{0}' as value for setting '{1}'", value, setting), "GetAppVConfigurationSetting");
            return value;
        }

        /// <summary>
        /// Whether or not there is a publishing server configuration
        /// </summary>
        public bool HasAppVPublishingServerConfigured()
        {
            // Any returned object means a publishing server is configured. Errors are ignored, so
            // a failing cmdlet reads as "none configured".
            var script = "Get-AppVPublishingServer";
            List<string> pipelineErrorsEncountered;
            var results = RunScript.Invoke(script, out pipelineErrorsEncountered);
            var hasPublishingServer = results.Any();
            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Publishing Server Configured = {0}", hasPublishingServer), "HasAppVPublishingServerConfigured");
            return hasPublishingServer;
        }

        /// <summary>
        /// Decides publication by whether the user's roaming App-V catalog contains the folder
        /// {packageGuid}\{versionGuid}. This is a file-system check only, without PowerShell.
        /// </summary>
        public static bool IsPublishedToUser(AppVApplication package, NTAccount user)
        {
            Logger.LogEntry("IsPublishedToUser");
            try
            {
                var userPackageCatalogLocation = @"%appdata%\Microsoft\AppV\Client\Catalog\Packages";
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "UserPackageCatalogLocation = '{0}'", userPackageCatalogLocation), "IsPublishedToUser");
                var publishPathExists = false;

                var username = Regex.Replace(user.ToString(), @".*\\(.*)", "$1", RegexOptions.None);
                var domain = Regex.Replace(user.ToString(), @"(.*)\\.*", "$1", RegexOptions.None);
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "username = '{0}' domain = '{1}'", username, domain), "IsPublishedToUser");

                using (var userWindowsIdentity = new WindowsIdentity(String.Format(CultureInfo.CurrentCulture,
                                "{0}@{1}",
                                  username,
                                  domain)))
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Successfully impersonated username = '{0}@{1}'", username, domain), "IsPublishedToUser");

                    // The identity's token lets %appdata% expand against that user's profile, not
                    // the caller's. The output buffer holds 256 characters.
                    var expandedVal = new StringBuilder(256);
                    var unexpandedVal = new StringBuilder(userPackageCatalogLocation);
                    NativeMethods.ExpandEnvironmentStringsForSpecificUser(userWindowsIdentity.Token, unexpandedVal, expandedVal,
                        expandedVal.Capacity);
                    userPackageCatalogLocation = expandedVal.ToString();
                    // The format doubles its braces so the GUIDs come out wrapped in literal
                    // braces. Example: package G and version V give ...\Packages\{G}\{V}.
                    var publishPath = Path.Combine(userPackageCatalogLocation, String.Format(CultureInfo.CurrentCulture, "{{{0}}}\\{{{1}}}", package.PackageGuid, package.VersionGuid));
                    publishPathExists = Directory.Exists(publishPath);
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "publish path to look for is '{0}'", publishPath), "IsPublishedToUser");
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "isPublished for user '{0}\\{1}'= '{2}'", domain, username, publishPathExists), "IsPublishedToUser");
                return publishPathExists;
            }
            finally
            {
                Logger.LogExit("IsPublishedToUser");
            }
        }

        /// <summary> 
        /// Returns a list of SIDS for all the users that can log-on to this machine</summary> 
        /// <returns>IEnumerable list of SIDs</returns>
        public IEnumerable<string> GetUserSids()
        {
            // Runs wmic through PowerShell to list the SIDs of enabled, non-local accounts. Each
            // output line arrives as one object.
            var script = "wmic userAccount Where \"LocalAccount = 'FALSE' and Disabled = 'FALSE'\" get sid";
            List<string> pipelineErrorsEncountered;
            var results = RunScript.Invoke(script, out pipelineErrorsEncountered);
            foreach (var psObject in results)
            {
                var sid = psObject.ToString().Trim();
                // Skips blank lines and the "SID" column header, so only the SID values are
                // yielded. The iterator is lazy, so the query runs only when enumeration starts.
                if (!string.IsNullOrEmpty(sid) && !sid.Equals("SID", StringComparison.OrdinalIgnoreCase))
                {
                    yield return psObject.ToString().Trim();
                }
            }
        }

        /// <summary>
        /// Prepares text to sit inside a PowerShell single-quoted string. Null or empty input
        /// returns an empty string. Each ASCII or typographic single quote is doubled, because
        /// PowerShell reads any of them as a quote delimiter and reads a doubled one as a literal.
        /// Example: it's becomes it''s.
        /// </summary>
        private static string EscapeForSingleQuotes(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var escaped = new StringBuilder(value.Length);
            foreach (var character in value)
            {
                escaped.Append(character);
                if (character == '\'' || character == '\u2018' || character == '\u2019' || character == '\u201A' || character == '\u201B')
                {
                    escaped.Append(character);
                }
            }
            return escaped.ToString();
        }
    }
}
