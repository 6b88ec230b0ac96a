/*
 * Updates the installed VDA by downloading, checking and running one installer package chosen for
 * this machine. OnDownloadAndValidate compares the registry version with the released one and
 * picks the server or workstation package. It then downloads that package, checks its hash, signer
 * thumbprint and certificate, and leaves its path in manager.UpdateFile. OnInstall runs that file
 * with quiet switches, and OnResume reruns the setup copy kept under ProgramData if it still
 * exists. Both pass the installer's exit code to SetManagerState, which sets the manager's State,
 * Reboot or Resume; OnReboot ends the run as Done unless a failure is already recorded.
 */
using System;
using Obrotro.UpdateServices.UpdateAgent.Model;
using System.Diagnostics;
using System.Linq;
using System.IO;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// Holds no fields, so each step works only on the manager it is given.
    /// </summary>
    internal class CvadUpdateConfig : IInstallConfig
    {
   
        /// <summary>
        /// RunProcessSync's integer is cast straight to this enum, numbered from Success = 0 upward
        /// in declaration order with Exit at -1, so a code outside the list, such as 42, becomes an
        /// unnamed value that SetManagerState treats as failure.
        /// </summary>
        private enum InstallerResult { Success = 0, Failed, PartialSuccess, PartialSuccessAndRebootNeeded, FailureAndRebootNeeded, UserCanceled, MissingCommandLineArgument, NewerVersionFound, SuccessRebootNeeded, FileLockReboot, Aborted, FailedMedia, FailedLicense, FailedPrecheck, Exit = -1 }
     
        /// <summary>
        /// Launch VDA Upgarde Installer 
        /// </summary>
        /// <param name="manager">contains package information</param>
        public void OnInstall(IInstallManager manager)
        {
            // The trailing space lets /servervdi be appended with no extra separator, giving "
            // /noreboot /noresume /quiet /servervdi ".
            string cmdArgs = " /noreboot /noresume /quiet ";

            if (manager == null)
            {
                CustomLogger.TraceError("Null installation manager parameter.");
                throw new ArgumentNullException("manager");
            }

            // Only a ServerVDI value of exactly 1 adds the switch; a missing value falls back to
            // default(int), which is 0.
            if (VersionHelper.GetRegistryKeyValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Obrotro\\Obrotro Virtual Desktop Agent", "ServerVDI", default(int)) == 1)
            {
                cmdArgs = cmdArgs + "/servervdi ";
            }

            CustomLogger.TraceInfo(string.Format("default command is {0}", cmdArgs));

            // manager.UpdateFile must already hold the path that OnDownloadAndValidate downloaded;
            // the returned code is cast without a range check, so for example 8 becomes
            // SuccessRebootNeeded.
            InstallerResult result = (InstallerResult) Utility.RunProcessSync(manager.UpdateFile, cmdArgs,true,null, ProcessWindowStyle.Normal);

            SetManagerState(manager, result);
        }

        public void OnReboot(IInstallManager manager)
        {
            if (manager == null)
            {
                CustomLogger.TraceError("Null installation manager parameter.");
                throw new ArgumentNullException("manager");
            }

            //The agent is going to die on reboot, so we mark the install as done without checking for component upgrade.
            //This is done only when we haven't already marked Update as Failure in previous steps.
            if (manager.State != InstallManager.InstallManagerState.Failure && manager.State != InstallManager.InstallManagerState.DownloadFailure && manager.State != InstallManager.InstallManagerState.ValidationFailure)
            {
                manager.State = InstallManager.InstallManagerState.Done;
            }
        }

        /// <summary>
        /// Launch VDA Upgarde Installer and Cleanup once done.
        /// </summary>
        /// <param name="manager">contains package information</param>
        public void OnResume(IInstallManager manager)
        {
            // Unlike OnInstall, this path never adds /servervdi, whatever the ServerVDI registry
            // value is.
            string cmdArgs = " /noreboot /noresume /quiet ";

            if (manager == null)
            {
                CustomLogger.TraceError("Null installation manager parameter.");
                throw new ArgumentNullException("manager");
            }

            // Example: with ProgramData at C:\ProgramData this is
            // C:\ProgramData\Obrotro\XenDesktopSetup\XenDesktopVDASetup.exe, a fixed location
            // rather than manager.UpdateFile.
            string filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotro", "XenDesktopSetup", "XenDesktopVDASetup.exe");
            if (!File.Exists(filepath))
            {
                //This means that machine need to reboot and install was already successful,
                //because temporary files are cleared after successful installation (by location XenDesktopSetup).
                CustomLogger.TraceError("Temporary files are cleared after successful installation.");
                manager.State = InstallManager.InstallManagerState.Done;
                return;
            }

            // A setup file that is still present is rerun, and its exit code is mapped the same
            // way as in OnInstall, so another reboot-needed result sets Reboot or Resume again.
            InstallerResult result = (InstallerResult)Utility.RunProcessSync(filepath, cmdArgs, true, null, ProcessWindowStyle.Normal);

            SetManagerState(manager, result);

        }

        /// <summary>
        /// Method to Download installer files and Validate thumbprint.
        /// Download Path: "%PROGRAMDATA%\Obrotro\UpgradeServices\Downloads"
        /// </summary>
        /// <param name="manager"></param>
        public void OnDownloadAndValidate(IInstallManager manager)
        {
            if (manager == null)
            {
                CustomLogger.TraceError("Null installation manager parameter.");
                throw new ArgumentNullException("manager");
            }

            string error;

            //Get VDA version from registry
            var componentConfiguration = Model.ComponentConfiguration.GetAll().Find(component =>(component.ComponentType == Model.ComponentType.VDA));
            var vdaInstalledVersion = new Version(VersionHelper.GetStringRegistryKeyValue(componentConfiguration.RegKey, componentConfiguration.ValueName));
            var releasedVersion = new Version(manager.UpgradeInfo.ReleaseVersion);          
            CustomLogger.TraceInfo("Installed Version on VDA "  + vdaInstalledVersion.ToString() + " Released Version "+releasedVersion.ToString());

            if (releasedVersion.CompareTo(vdaInstalledVersion) <= 0)
            {
                CustomLogger.TraceError("Already at the most recent version.");
                manager.State = InstallManager.InstallManagerState.Done;
                return;
            }

            CustomLogger.TraceInfo("Download the Installers for version " + releasedVersion.ToString());
            
            UpdateControllerClient.GetInstance();

            VDAPackageInfo vdaPackageInfo = manager.UpgradeInfo.VDAPackageInfo;
            Installer installer = null;
            //Installer which matches package.
            var workStationInstaller = vdaPackageInfo.Installers.FirstOrDefault(i => i.PackageName.StartsWith("VDAWorkstationSetup", StringComparison.InvariantCulture));
            var serverInstaller = vdaPackageInfo.Installers.FirstOrDefault(i => i.PackageName.StartsWith("VDAServerSetup", StringComparison.InvariantCulture));
            // ProductType TS selects the server package and WS the workstation package; an empty,
            // missing or other value, or no matching package, leaves installer null and the run
            // ends as Failure below.
            var osproductType = VersionHelper.GetRegistryKeyValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Obrotro\\Install\\HDX", "ProductType", String.Empty);
            if (!string.IsNullOrEmpty(osproductType))
            {
                if (osproductType.Equals("TS", StringComparison.InvariantCulture))
                {
                    installer = serverInstaller;
                }
                else
                if (osproductType.Equals("WS", StringComparison.InvariantCulture))
                {
                    installer = workStationInstaller;
                }
            }

            if (installer == null)
            {
                error = "No update package found matching this machine type.";
                CustomLogger.TraceError(error);
                manager.Error = error;
                manager.State = InstallManager.InstallManagerState.Failure;
                return;
            }

            // The token goes after '?' as the query string; the trace line below logs the URL
            // without it.
            string url = manager.UpgradeInfo.DownloadLink + "/" + installer.DownloadPath + "?" + manager.UpgradeInfo.SASToken;
            CustomLogger.TraceInfo("Downloading file: " + manager.UpgradeInfo.DownloadLink + "/" + installer.DownloadPath + ", file: " + installer.PackageName);

            var startDownload = DateTime.UtcNow;

            try
            {
                // The file lands in BaseDownloadPath\<ComponentType>\<PackageName>, replacing any
                // earlier copy, and this path is what OnInstall runs.
                manager.UpdateFile = DownloadManager.DownloadFile(url, manager.UpgradeInfo.ComponentType.ToString(), installer.PackageName);
            }
            catch (Exception ex)
            {
                // Any exception from the download, including one rethrown by DownloadManager, ends
                // the run as DownloadFailure with message and stack in manager.Error.
                error = "Download Failed: " + ex.Message + " " + ex.StackTrace;
                CustomLogger.TraceError(error);
                CustomLogger.EventLogManager.DetectedError("Obrotro VDA Upgrade Agent Service", EventIds.CvadUpdateFailed, Utility.GetMemberName(this, "OnDownloadAndValidate"), error);
                manager.Error = error;
                manager.State = InstallManager.InstallManagerState.DownloadFailure;
                return;
            }

            var downloadMinutes =
                Convert.ToInt32(DateTime.UtcNow.Subtract(startDownload).TotalMinutes);

            CustomLogger.TraceInfo("Download completed: " + manager.UpdateFile);

            CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.CvadDownloadSucceded, new object[] { });

            if (string.IsNullOrEmpty(manager.UpdateFile) || !File.Exists(manager.UpdateFile))
            {
                error = "Update file not found or not accessible, file: " + manager.UpdateFile;
                CustomLogger.TraceError(error);
                CustomLogger.EventLogManager.DetectedWarning("Obrotro VDA Upgrade Agent Service", EventIds.CvadDownloadFailed, Utility.GetMemberName(this, "OnDownloadAndValidate"), error);
                manager.Error = error;
                manager.State = InstallManager.InstallManagerState.DownloadFailure;
                return;
            }

            // All three checks run before any is tested, so each outcome is traced even when an
            // earlier one failed.
            bool packageHashValidation = PackageHashValidation.CompareHash(PackageHashValidation.CalculateSHA256Hash(manager.UpdateFile), installer.PackageHash);
            bool packageVerifyValidation = PackageSignatureValidation.VerifyThumbprint(manager.UpdateFile, installer);
            bool packageCertificateValidation = PackageSignatureValidation.CheckIfCertificateIsValid(manager.UpdateFile);

            CustomLogger.TraceInfo(string.Format("Package Hash Validation: {0}", packageHashValidation));
            CustomLogger.TraceInfo(string.Format("Package Certificate Thumbprint Validation: {0}", packageVerifyValidation));
            CustomLogger.TraceInfo(string.Format("Package Certificate Validation: {0}", packageCertificateValidation));

            // A single false check is enough for ValidationFailure; when all pass the method
            // returns without changing State, leaving UpdateFile for OnInstall.
            if (!packageHashValidation || !packageVerifyValidation || !packageCertificateValidation)
            {
                error = "Package validation failed, "
                    + "ReleaseName: " + manager.UpgradeInfo.ReleaseVersion
                    + " File: " + installer.PackageName;
                CustomLogger.TraceError(error);
                CustomLogger.EventLogManager.DetectedWarning("Obrotro VDA Upgrade Agent Service", EventIds.CvadValidationFailed, Utility.GetMemberName(this, "OnDownloadAndValidate"), error);
                manager.Error = error;
                manager.State = InstallManager.InstallManagerState.ValidationFailure;
                return;
            }


        }

        private bool SetManagerState(IInstallManager manager, InstallerResult result)
        {
            if (manager == null)
            {
                CustomLogger.TraceError("Null installation manager parameter.");
                throw new ArgumentNullException("manager");
            }

            // Example: code 3 (PartialSuccessAndRebootNeeded) only sets Resume and 8
            // (SuccessRebootNeeded) only sets Reboot, leaving State as it was; 0 and 7
            // (NewerVersionFound) both give Done.
            switch (result)
            {
                case InstallerResult.PartialSuccessAndRebootNeeded:
                    manager.Resume = true;
                    return true;
                case InstallerResult.SuccessRebootNeeded:
                    manager.Reboot = true;
                    return true;
                case InstallerResult.Success:
                    manager.State = InstallManager.InstallManagerState.Done;
                    return true;
                case InstallerResult.NewerVersionFound:
                    manager.State = InstallManager.InstallManagerState.Done;
                    return true;
                // Every other result, including PartialSuccess, FileLockReboot, Exit and unnamed
                // codes, sets Failure and returns false.
                default:
                    manager.State = InstallManager.InstallManagerState.Failure;
                    return false;
            }
        }
    }
}
