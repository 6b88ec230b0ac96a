/*
 * Updates the update service itself from a package list that may hold only the self-update
 * executable and the agent MSI. OnDownloadAndValidate rejects the whole list if any other name
 * appears. It then downloads and checks each package into a per-release folder and points
 * manager.UpdateFile at the self-update executable there. OnInstall starts that executable without
 * waiting, sets Resume and ends the current process. The follow-up check happens in OnResume,
 * which compares the installed MSI product version with each MSI package's version.
 */
using Obrotro.Install;
using Obrotro.UpdateServices.UpdateAgent.Model;
using System;
using System.IO;
using System.Linq;

namespace Obrotro.UpdateServices.UpdateAgent
{
    internal class VusUpdateConfig : IInstallConfig
    {
        private static class Constants
        {
            /// <summary>
            /// These are the only two package names OnDownloadAndValidate accepts, compared
            /// ignoring case; the first is also the file OnInstall launches.
            /// </summary>
            public const string SelfUpdateFileName = "Obrotro.UpdateServices.SelfUpdate.exe";
            public const string UpgradeAgentMsiName = "ObrotroUpgradeAgent_x64.msi";
        }

        /// <summary>
        /// Launch VUS to upgrade VDA tools
        /// </summary>
        /// <param name="manager">contains package information</param>
        public void OnInstall(IInstallManager manager)
        {
            if (manager == null)
            {
                CustomLogger.TraceError("Null installation manager parameter.");
                throw new ArgumentNullException("manager");
            }

            //Launch the installer Async for the msi's.
            string installerExePath = manager.UpdateFile;
            // Started with empty arguments and not awaited; Resume is set next, before
            // Environment.Exit ends this process with code 0, so nothing after that call runs.
            Utility.RunProcessAsync(installerExePath, string.Empty);
            manager.Resume = true;
            Environment.Exit(0);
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

        public void OnResume(IInstallManager manager)
        {
            if (manager == null)
            {
                CustomLogger.TraceError("Null installation manager parameter.");
                throw new ArgumentNullException("manager");
            }

            //Validate VDA tools
            foreach (Installer patch in manager.UpgradeInfo.VDAPackageInfo.Installers)
            {
                // Only names containing ".msi" are checked, so the self-update executable is
                // skipped; the installed version is read again for each MSI package.
                if (patch.PackageName.Contains(".msi"))
                {
                    //Get Product Version of the installed tools.
                    var componentConfiguration = Model.ComponentConfiguration.GetAll().Where(s =>(s.ComponentType == Model.ComponentType.VUS)).Single();
                    string installedVersion = MsiSupport.EnumRelatedProducts(componentConfiguration.UpgradeCode).First().ProductVersion;

                    //Compare Installed and Patch version
                    if (string.Compare(installedVersion, patch.PackageVersion, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        //Set package upgrade failed for corresponding patch.
                        manager.State = InstallManager.InstallManagerState.Failure;
                        break;
                    }
                }
            }

            // With no MSI package or no mismatch, State becomes Done unless a failure state was
            // already present.
            if (manager.State != InstallManager.InstallManagerState.Failure && manager.State != InstallManager.InstallManagerState.DownloadFailure && manager.State != InstallManager.InstallManagerState.ValidationFailure)
                manager.State = InstallManager.InstallManagerState.Done;
        }

        /// <summary>
        /// Method to Download installer files and Validate thumbprint.
        /// Download Path: "%PROGRAMDATA%\Obrotro\UpgradeServices\Downloads"
        /// </summary>
        /// <param name="manager"></param>
        public void OnDownloadAndValidate(IInstallManager manager)
        {
            UpdateControllerClient.GetInstance();

            if (manager == null)
            {
                CustomLogger.TraceError("Null installation manager parameter.");
                throw new ArgumentNullException("manager");
            }

            VDAPackageInfo vdaPackageInfo = manager.UpgradeInfo.VDAPackageInfo;
            foreach (Installer installer in vdaPackageInfo.Installers)
            {
                // Every name must match one of the two constants before anything is downloaded;
                // one unknown name fails the whole list as ValidationFailure, and an empty list
                // passes.
                if (!(String.Equals(installer.PackageName, Constants.SelfUpdateFileName, StringComparison.InvariantCultureIgnoreCase)
                    || String.Equals(installer.PackageName, Constants.UpgradeAgentMsiName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    CustomLogger.TraceError("VusUpdateConfig.OnDownloadAndValidate: PackageName: " + installer.PackageName + " is Invalid. Setting the InstallManagerState to Validation Failure ");                    
                    CustomLogger.EventLogManager.DetectedError("Obrotro VDA Upgrade Agent Service", EventIds.UpdateFailed, Utility.GetMemberName(this, "OnDownloadAndValidate"), "PackageName: " + installer.PackageName + " is Invalid. Setting the InstallManagerState to Validation Failure ");
                    manager.State = InstallManager.InstallManagerState.ValidationFailure;
                    return;
                }
            }

            //Time for file Download activity
            int totalDownloadTime = 0;

            // Packages are downloaded and validated one at a time in list order; the first failure
            // returns and leaves files already downloaded in place.
            foreach (Installer installer in vdaPackageInfo.Installers)
            {
                string url = manager.UpgradeInfo.DownloadLink + "/" + installer.DownloadPath + "?" + manager.UpgradeInfo.SASToken;
                    
                CustomLogger.TraceInfo("Downloading file: " + manager.UpgradeInfo.DownloadLink + "/" + installer.DownloadPath + ", file: " + installer.PackageName);
                
                var startDownload = DateTime.UtcNow;
                string downloadFile = string.Empty;

                try
                {
                    // The folder is BaseDownloadPath\<ComponentType>\<ReleaseVersion>, so each
                    // release has its own folder, and a same-named file from an earlier try is
                    // replaced.
                    downloadFile = DownloadManager.DownloadFile(url, Path.Combine(manager.UpgradeInfo.ComponentType.ToString(), manager.UpgradeInfo.ReleaseVersion), installer.PackageName);
                }
                catch (Exception ex)
                {
                    CustomLogger.TraceError("Failed to Download file " + installer.PackageName + " Message: " + ex.Message + " " + ex.StackTrace);
                    CustomLogger.EventLogManager.DetectedError("Obrotro VDA Upgrade Agent Service", EventIds.UpdateFailed, Utility.GetMemberName(this, "OnDownloadAndValidate"), "Failed to Download file " + installer.PackageName + " Message: " + ex.Message + " " + ex.StackTrace);
                    manager.State = InstallManager.InstallManagerState.DownloadFailure;
                    return;
                }

                // Each download's minutes are rounded to the nearest whole number, halves to the
                // even one, before adding, so 20 seconds adds 0 and 90 seconds adds 2.
                totalDownloadTime += Convert.ToInt32(DateTime.UtcNow.Subtract(startDownload).TotalMinutes);

                CustomLogger.TraceInfo("Download completed: " + downloadFile);                
                CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.DownloadSucceded, new object[] { });
                // Checks the returned path before hashing; this path sets DownloadFailure without
                // writing manager.Error.
                if (downloadFile == string.Empty || !File.Exists(downloadFile))
                {
                    CustomLogger.TraceError("Update file not found or not accessible, file: " + downloadFile);
                    CustomLogger.EventLogManager.DetectedWarning("Obrotro VDA Upgrade Agent Service", EventIds.DownloadFailed, Utility.GetMemberName(this, "OnDownloadAndValidate"), "Update file not found or not accessible, file: " + downloadFile);
                    manager.State = InstallManager.InstallManagerState.DownloadFailure;
                    return;
                }

                //Validate Hash and Certificates
                bool packageHashValidation = PackageHashValidation.CompareHash(PackageHashValidation.CalculateSHA256Hash(downloadFile), installer.PackageHash);
                bool packageVerifyValidation = PackageSignatureValidation.VerifyThumbprint(downloadFile, installer);
                bool packageCertificateValidation = PackageSignatureValidation.CheckIfCertificateIsValid(downloadFile);

                CustomLogger.TraceInfo(string.Format("Package Hash Validation: {0}", packageHashValidation));
                CustomLogger.TraceInfo(string.Format("Package Certificate Thumbprint Validation: {0}", packageVerifyValidation));
                CustomLogger.TraceInfo(string.Format("Package Certificate Validation: {0}", packageCertificateValidation));

                if (!packageHashValidation || !packageVerifyValidation || !packageCertificateValidation)
                {
                    CustomLogger.TraceError("Package validation failed, "
                    + "ReleaseName: " + manager.UpgradeInfo.ReleaseVersion
                    + " File: " + installer.PackageName);
                    CustomLogger.EventLogManager.DetectedWarning("Obrotro VDA Upgrade Agent Service", EventIds.ValidationFailed, Utility.GetMemberName(this, "OnDownloadAndValidate"), "Package validation failed, "
                        + "ReleaseName: " + manager.UpgradeInfo.ReleaseVersion
                        + " File: " + installer.PackageName);
                    manager.State = InstallManager.InstallManagerState.ValidationFailure;
                    return;
                }
            }

            //The self-update executable will be the one to upgrade VUS.
            manager.UpdateFile = Path.Combine(DownloadManager.BaseDownloadPath, manager.UpgradeInfo.ComponentType.ToString(), manager.UpgradeInfo.ReleaseVersion,
                Constants.SelfUpdateFileName);
        }
    }
}
