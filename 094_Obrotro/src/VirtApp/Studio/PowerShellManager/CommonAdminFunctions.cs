using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Language;
using Obrotro.VirtApp.Vda.Common;
using System.Text.RegularExpressions;
using Obrotro.VirtApp.Vda;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;
using System.Collections;
using System.Net;
using System.Security.Principal;
using Obrotro.Service;
using Obrotro.Service.PackageDiscovery;
using System.Resources;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    public class CommonAdminFunctions : CommonFunctions
    {
        #region Constructors
        public CommonAdminFunctions(ref Runspace runspace)
            : base(ref runspace)
        {

        }
        #endregion

        #region Methods

        #region Add-AppVPublishingServer

        public void AddPublishingServer(string publishingServer)
        {
            Logger.LogEntry();

            try
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The PublishingServerURL passed is {0}", publishingServer));

                String serverUrl;
                String[] syncSettings = null;

                if (publishingServer.IndexOf(';') != -1)
                {
                    serverUrl = publishingServer.Substring(0, publishingServer.IndexOf(';'));
                    syncSettings = publishingServer.Substring(publishingServer.IndexOf(';') + 1).Split(';');
                }
                else
                {
                    serverUrl = publishingServer;
                }

                Uri url = null;
                if (!Uri.TryCreate(serverUrl, UriKind.Absolute, out url))
                {
                    throw new ArgumentException("The publishingServer path must be a valid http(s) address", "publishingServer");
                }

                // Only absolute http or https URLs are accepted. A file path or another scheme is
                // rejected before any script is built.
                if (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps)
                {
                    throw new ArgumentException("The publishingServer path must be a valid http(s) address", "publishingServer");
                }

                if (syncSettings != null)
                {
                    // Exactly eight values map to the eight refresh parameters below, in a fixed
                    // order. A trailing ';' yields an empty ninth entry and is rejected here.
                    if (syncSettings.Length != 8)
                    {
                        throw new ArgumentException("Exactly 8 publishing server settings values must be supplied", "publishingServer");
                    }

                    foreach (var setting in syncSettings)
                    {
                        int throwaway;
                        // Each setting must parse as an integer. The values are then written
                        // unquoted into the script, so this check keeps non-numeric text out of
                        // the command.
                        if (!int.TryParse(setting, out throwaway))
                        {
                            throw new ArgumentException("The publishingServer settings must be a valid list of integer values", "publishingServer");
                        }
                    }
                }

                // A fresh GUID is used as the server name on every call, so adding the same URL
                // twice registers two separately named servers.
                Guid serverGuid = Guid.NewGuid();
                var psName = serverGuid.ToString();

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The Publishing Server Name Guid is {0}", psName));

                StringBuilder addPublishingServerString = new StringBuilder();
                addPublishingServerString.Append("Add-AppVPublishingServer");
                addPublishingServerString.Append(" -URL '");
                // The URL is embedded inside single quotes with quote escaping, so a ' in the URL
                // cannot end the string early.
                addPublishingServerString.Append(EscapeSingleQuoted(serverUrl));
                addPublishingServerString.Append('\'');
                addPublishingServerString.Append(" -Name ");
                addPublishingServerString.Append(psName);
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Publishing Server configuration script is {0} {1}", addPublishingServerString.ToString(), syncSettings == null ? 0 : syncSettings.Length));

                // The eight values are appended as the Global and User refresh settings, in this
                // order: enabled, on logon, interval, interval unit.
                if (syncSettings != null && publishingServer.IndexOf(';') != -1)
                {
                    addPublishingServerString.Append(" -GlobalRefreshEnabled ");
                    addPublishingServerString.Append(syncSettings[0]);
                    addPublishingServerString.Append(" -GlobalRefreshOnLogon ");
                    addPublishingServerString.Append(syncSettings[1]);
                    addPublishingServerString.Append(" -GlobalRefreshInterval ");
                    addPublishingServerString.Append(syncSettings[2]);
                    addPublishingServerString.Append(" -GlobalRefreshIntervalUnit ");
                    addPublishingServerString.Append(syncSettings[3]);
                    addPublishingServerString.Append(" -UserRefreshEnabled ");
                    addPublishingServerString.Append(syncSettings[4]);
                    addPublishingServerString.Append(" -UserRefreshOnLogon ");
                    addPublishingServerString.Append(syncSettings[5]);
                    addPublishingServerString.Append(" -UserRefreshInterval ");
                    addPublishingServerString.Append(syncSettings[6]);
                    addPublishingServerString.Append(" -UserRefreshIntervalUnit ");
                    addPublishingServerString.Append(syncSettings[7]);
                }

                string script = addPublishingServerString.ToString();
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Publishing Server configuration script is {0}", script));

                try
                {
                    RunScript(ref _mRunspace, script);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Exception while calling RunScript", ex);
                    throw;
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        #endregion
        #region Remote Admin discovery & connection testing

        internal void TestConnection(Uri managementServerUri, bool isManagementServer)
        {
            Logger.LogEntry();

            try
            {
                // Only the host part of the URI is used. Any error record text from
                // Test-Connection becomes the message of the thrown exception.
                var script = "Test-Connection -ComputerName \"" + managementServerUri.Host + "\"";

                List<string> encountered;
                RunScript(ref _mRunspace, script, out encountered);

                if (encountered.Any())
                {
                    if (isManagementServer)
                    {
                        throw new InvalidAppVManagementServerException(encountered.First());
                    }
                    else
                    {
                        throw new InvalidAppVPublishingServerException(encountered.First());
                    }
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        internal Collection<PSObject> InitializeAppVServerDiscovery(string managementServerPowerShellHost, PSCredential credential)
        {
            // The -Credential switch is only put into the script when a credential is supplied.
            // Without it, Invoke-Command runs with the caller's identity.
            var psCredentialParameter = credential == null ? string.Empty : " -Credential $credential";

            // Remote values reach the script as bound parameters, not as spliced text. The `throw`
            // default makes a missing computerName fail inside PowerShell itself.
            var initializeCommand = "Param(\r\n" +
                    "[string]$computerName = $(throw \" - computerName is required.\"),\r\n" +
                    "[PSCredential]$credential\r\n" +
                    ")\r\n" +
                    "Invoke-Command -ComputerName $computerName" + psCredentialParameter + " -ScriptBlock {\r\n" +
                    "    return Get-AppVServerPackage |\r\n" +
                    "        Where { $_.Enabled -eq $true -and $_.Applications.Count -gt 0 -and $_.Entitlements.Count -gt 0} |\r\n" +
                    "        Select ID, Name, Description, PackageUrl, PackageGuid, Enabled, VersionGuid, Version\r\n" +
                    "}";

            var localParameters = new CommandParameterCollection();
            localParameters.Add(new CommandParameter("computerName", managementServerPowerShellHost));
            if (credential != null)
            {
                localParameters.Add(new CommandParameter("credential", credential));
            }

            List<string> encountered;
            Collection<PSObject> remotePackages = RunScript(ref _mRunspace, initializeCommand, out encountered, localParameters);
            if (encountered.Any())
            {
                throw new InvalidAppVManagementServerException(encountered.First());
            }

            return remotePackages;
        }

        internal void DiscoverAppVServerPackageDetails(DiscoveredDualAdminPackage discoveredDualAdminPackage, string managementServerPowerShellHost, PSCredential credential)
        {
            var psCredentialParameter = credential == null ? string.Empty : " -Credential $credential";

            var initializeCommand = "Param(\r\n" +
                "    [string]$computerName = $(throw \" - computerName is required.\"),\r\n" +
                "    [PSCredential]$credential,\r\n" +
                "    [System.Guid]$packageId = $(throw \" - packageId is required.\"),\r\n" +
                "    [System.Guid]$versionId = $(throw \" - versionId is required.\")\r\n" +
                ")\r\n" +
                "Invoke-Command -ComputerName $computerName" + psCredentialParameter + " -ScriptBlock {\r\n" +
                "Param(\r\n" +
                "    [System.Guid]$packageId,\r\n" +
                "    [System.Guid]$versionId\r\n" +
                ")\r\n" +
                "    $package = Get-AppVServerPackage -PackageId $packageId -VersionId $versionId | Select ID, Applications, Entitlements\r\n" +
                "\r\n" +
                "    $pSPackage = New-Object PSObject | Select Applications, Entitlements\r\n" +
                "\r\n" +
                "    $applications = New-Object System.Collections.Generic.List[PSObject]\r\n" +
                "    ForEach ($application in $package.Applications)\r\n" +
                "    {\r\n" +
                "        $pSApplication = New-Object PSObject | Select Id, Name, AppId, Enabled, Description, Target\r\n" +
                "        $pSApplication.Id = $application.Id\r\n" +
                "        $pSApplication.Name = $application.Name\r\n" +
                "        $pSApplication.AppId = $application.AppId\r\n" +
                "        $pSApplication.Enabled = $application.Enabled\r\n" +
                "        $pSApplication.Description = $application.Description\r\n" +
                "        $pSApplication.Target = $application.Target\r\n" +
                "\r\n" +
                "        $applications.Add($pSApplication)\r\n" +
                "    }\r\n" +
                "    $pSPackage.Applications = $applications\r\n" +
                "\r\n" +
                "    $entitlements = New-Object System.Collections.Generic.List[PSObject]\r\n" +
                "    ForEach ($entitlement in $package.Entitlements)\r\n" +
                "    {\r\n" +
                "        $pSEntitlement = New-Object PSObject | Select Id, GroupName\r\n" +
                "        $pSEntitlement.Id = $entitlement.Id\r\n" +
                "        $pSEntitlement.GroupName = $entitlement.GroupName\r\n" +
                "\r\n" +
                "        $entitlements.Add($pSEntitlement)\r\n" +
                "    }\r\n" +
                "    $pSPackage.Entitlements = $entitlements\r\n" +
                "\r\n" +
                "    return $pSPackage\r\n" +
                "} -ArgumentList $packageId, $versionId";

            var localParameters = new CommandParameterCollection();
            localParameters.Add(new CommandParameter("computerName", managementServerPowerShellHost));
            if (credential != null)
            {
                localParameters.Add(new CommandParameter("credential", credential));
            }
            localParameters.Add(new CommandParameter("packageId", discoveredDualAdminPackage.PackageGuid.ToString()));
            localParameters.Add(new CommandParameter("versionId", discoveredDualAdminPackage.VersionGuid.ToString()));

            List<string> encountered;
            // Single() throws if the script yields zero or more than one object. That happens
            // before the error list is checked, so a failed lookup surfaces as an
            // InvalidOperationException.
            var s = RunScript(ref _mRunspace, initializeCommand, out encountered, localParameters).Single();
            if (encountered.Any())
            {
                throw new InvalidAppVManagementServerException(encountered.First());
            }

            // The lists come back from remoting as ArrayLists wrapped in PSObjects, hence the
            // unwrap through BaseObject before iterating.
            var applications = (ArrayList)((PSObject)s.Members["Applications"].Value).BaseObject;
            foreach (PSObject application in applications)
            {
                discoveredDualAdminPackage.AppIdList.Add(application.Properties["AppId"].Value.ToString());
            }
            var entitlements = (ArrayList)((PSObject)s.Members["Entitlements"].Value).BaseObject;
            foreach (PSObject entitlement in entitlements)
            {
                discoveredDualAdminPackage.EntitlementList.Add(entitlement.Properties["GroupName"].Value.ToString());
            }
        }

        internal void ValidateAppVServerConfigurations(string managementServerPowerShellHost, string publishingServerPowerShellHost, PSCredential credential)
        {
            /* Check the Management Service */
            var localRegistryLocation = @"HKLM:\SOFTWARE\Microsoft\AppV\Server\ManagementService";
            var validationCommand =
                "Param(\r\n" +
                "    [string]$computerName = $(throw \" - computerName is required.\"),\r\n" +
                "    [PSCredential]$credential,\r\n" +
                "    [string]$registryLocation = $(throw \" - registryLocation is required.\")\r\n" +
                ")\r\n" +
                "Invoke-Command -ComputerName $computerName" + (credential == null ? string.Empty : " -Credential $credential") + " -ScriptBlock {\r\n" +
                "    Param($path)\r\n" +
                "    return Get-ItemProperty -Path $path\r\n" +
                "} -ArgumentList $registryLocation";

            var localParams = new CommandParameterCollection();
            localParams.Add(new CommandParameter("computerName", managementServerPowerShellHost));
            if (credential != null)
            {
                localParams.Add(new CommandParameter("credential", credential));
            }
            localParams.Add(new CommandParameter("registryLocation", localRegistryLocation));

            List<string> encountered;
            // A management server is recognised only when reading its service registry key
            // produces no errors.
            RunScript(ref _mRunspace, validationCommand, out encountered, localParams);

            if (encountered.Any())
            {
                throw new InvalidAppVManagementServerException("The machine was not recognized as an App-V Management Server: " + encountered.First());
            }

            /* Now check the Publishing Service */
            var publishingRegistryLocation = @"HKLM:\SOFTWARE\Microsoft\AppV\Server\PublishingService";
            localParams = new CommandParameterCollection();
            localParams.Add(new CommandParameter("computerName", publishingServerPowerShellHost));
            if (credential != null)
            {
                localParams.Add(new CommandParameter("credential", credential));
            }
            localParams.Add(new CommandParameter("registryLocation", publishingRegistryLocation));

            RunScript(ref _mRunspace, validationCommand, out encountered, localParams);

            if (encountered.Any())
            {
                // For the publishing host, WinRM processing errors are tolerated and only other
                // errors throw. That host may be reachable by remoting under different conditions
                // than the management host.
                if (!encountered.Any(e => e.Contains("WinRM cannot process the request")))
                {
                    throw new InvalidAppVManagementServerException("The machine was not recognized as an App-V Management Server: " + encountered.First());
                }
            }
        }

        internal string ResolveRemotePowerShellHost(Uri serverUri, PSCredential credential, bool isManagementServer)
        {
            Logger.LogEntry();

            try
            {
                string host = null;
                try
                {
                    host = ResolveHostOrAlias(serverUri.Host, credential);
                }
                catch (Exception ex)
                {
                    if (isManagementServer)
                    {
                        throw new InvalidAppVManagementServerException("No hostname could be resolved that could establish a remote powershell connection.", ex);
                    }
                    else
                    {
                        throw new InvalidAppVPublishingServerException("No hostname could be resolved that could establish a remote powershell connection.", ex);
                    }
                }

                // A failed session test throws only for a management server. For a publishing
                // server it is logged and the host is still returned.
                if (!CanConnectRemotePowerShellSession(host, credential))
                {
                    if (isManagementServer)
                    {
                        throw new InvalidAppVManagementServerException("No hostname could be resolved that could establish a remote powershell connection.");
                    }
                    Logger.LogMessage("No hostname could be resolved that could establish a remote powershell connection.");
                }
                return host;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        private bool CanConnectRemotePowerShellSession(String hostName, PSCredential credential)
        {
            var script =
                "param(\r\n" +
                "    [String]$computerName = $(throw \" - computerName is required.\"),\r\n" +
                "    [PSCredential]$credential\r\n" +
                ")\r\n" +
                "New-PSSession -ComputerName $computerName" + (credential == null ? string.Empty : " -Credential $credential");

            var localParams = new CommandParameterCollection();
            localParams.Add("computerName", hostName);
            if (credential != null)
            {
                localParams.Add("credential", credential);
            }

            List<string> encountered;

            RunScript(ref _mRunspace, script, out encountered, localParams);

            if (encountered.Any())
            {
                // A wrong user name or password throws at once instead of returning false. That
                // way alias resolution does not keep retrying with bad credentials.
                if (encountered.First().Contains("The user name or password is incorrect."))
                {
                    throw new InvalidAppVManagementServerException(encountered.First());
                }

                Logger.LogMessage("Could not connect to remote Powershell sesion: " + encountered.First());
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Attempts to connect to a remote powershell session, trying aliases if necesary.
        /// </summary>
        /// <param name="hostName">The target remote host</param>
        /// <returns>If successful, it returns an alias that can connect to the target remote host.  If not, it thows InvalidAppVManagementServerException.</returns>
        private string ResolveHostOrAlias(string hostName, PSCredential credential)
        {
            Logger.LogEntry();

            try
            {
                if (CanConnectRemotePowerShellSession(hostName, credential))
                {
                    // If we can connect using this name, there is no need to try further.
                    return hostName;
                }

                // otherwise proceed to attempt to resolve aliases.
                var hostEntry = Dns.GetHostEntry(hostName);
                // The DNS canonical name is tried only when it differs from the given name, which
                // avoids a second identical session attempt.
                var resolvedHostName = hostEntry.HostName;

                if (resolvedHostName != hostName)
                {
                    if (CanConnectRemotePowerShellSession(resolvedHostName, credential))
                    {
                        Logger.LogMessage("Resolved hostname for server as '" + resolvedHostName + "'");
                        return resolvedHostName;
                    }
                }

                Logger.LogMessage("Attempting to resolve host name aliases for '" + resolvedHostName + "'");

                // Loop over the alias IP addresses, attempting to resolve the actual host name.  If we can resolve that name - try to connect to it
                foreach (var aliasedAddress in hostEntry.AddressList)
                {
                    try
                    {
                        var aliasedHost = Dns.GetHostEntry(aliasedAddress).HostName;
                        Logger.LogMessage("Aliased host name: '" + aliasedHost + "'");

                        // Skipping names equal to the canonical name avoids retrying the host
                        // already tested above.
                        if (aliasedHost == resolvedHostName)
                        {
                            // Prevent pointless connections to the same host.
                            continue;
                        }

                        if (CanConnectRemotePowerShellSession(aliasedHost, credential))
                        {
                            Logger.LogMessage("Using aliased host name '" + aliasedHost + "' to contact the server");
                            return aliasedHost;
                        }

                        var secondLevelAlias = ResolveHostOrAlias(aliasedHost, credential);
                        // The recursive call returns its own input unless an alias connected, so
                        // only a different name counts as a found alias.
                        if (secondLevelAlias != aliasedHost)
                        {
                            Logger.LogMessage("A suitable alias '" + secondLevelAlias + "' was found from the hostname '" + aliasedHost + "'");
                            return secondLevelAlias;
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.LogError("A non terminating error occured whilst evaluating aliased host names: ", exception);
                    }
                }

                // Fallback behaviour - return the host answer regardless
                return resolvedHostName;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        #endregion
        #region Remote Publisher Business Logic


        internal FileInfo[] InitializePackageDiscovery(string discoveryRoot, bool recurse, bool discoverAppV, bool discoverMsix, bool discoverAppAttach)
        {
            // A path naming a file returns just that file, whatever its extension and whatever the
            // discover flags are.
            if (File.Exists(discoveryRoot))
            {
                return new[] { new FileInfo(discoveryRoot) };
            }

            var root = new DirectoryInfo(discoveryRoot);
            // Results are grouped by type in the order appv, msix, vhd, each found with the same
            // recurse setting. A missing directory throws.
            if (root.Exists)
            {
                var searchOption = recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                var files = new List<FileInfo>();
                if (discoverAppV)
                {
                    files.AddRange(root.GetFiles("*.appv", searchOption));
                }

                if (discoverMsix)
                {
                    files.AddRange(root.GetFiles("*.msix", searchOption));
                }

                if (discoverAppAttach)
                {
                    files.AddRange(root.GetFiles("*.vhd", searchOption));
                }

                return files.ToArray();
            }

            throw new DirectoryNotFoundException(string.Format(CultureInfo.InvariantCulture, "Could not access the discovery root directory '{0}'", discoveryRoot));
        }

        #endregion

        #region UpdateDeploymentConfigurationFiles

        public void UpdateDeploymentConfigurationFiles()
        {
            Logger.LogEntry();
            try
            {
                /*
                 * Acting upon a single package will add ALL configuration files for the package.
                 * It is only necessary to act upon a single entry for every package.
                 * Additionally, the update routine checks id the configuration has changed, and will not update unless it is necessary.
                 */
                var apps = PowerShellHelper.GetRegistryBinaryObjectStrings(BlobType.ApplicationStartDetails)
                    .Select(o => new AppVApplication(o))
                    .GroupBy(a => string.Format(CultureInfo.CurrentCulture, "{0}:{1}", a.PackageGuid, a.VersionGuid));
                foreach (var app in apps)
                {
                    var firstApp = app.First();
                    AddAppVPackageWithUpdatedDynamicDeploymentFile(firstApp);
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        public void AddAppVPackageWithUpdatedDynamicDeploymentFile(String applicationStartDetails)
        {
            var package = new AppVApplication(applicationStartDetails);
            AddAppVPackageWithUpdatedDynamicDeploymentFile(package);
        }

        private void AddAppVPackageWithUpdatedDynamicDeploymentFile(AppVApplication appVApplication)
        {
            FileSystemInfo temporaryFileToDelete = null;
            Logger.LogEntry();
            try
            {
                var candidateDeploymentConfigFilePath = DynamicConfigurationFileHelper.GetDynamicConfigFilePathOrDefault(appVApplication, DynamicConfigurationFileType.DeploymentConfiguration);

                /* If the package is not already added to the client then we can just do it in one go. */
                if (!new PowerShellHelper(RunScript).IsAppVPackageAddedToComputer(appVApplication.PackageGuid, appVApplication.VersionGuid))
                {
                    AddAppVClientPackage(appVApplication, string.IsNullOrEmpty(candidateDeploymentConfigFilePath) ? String.Empty : candidateDeploymentConfigFilePath);
                    return;
                }

                // The doubled braces print literal braces around each GUID. For example, package P
                // and version V give "...\Catalog\Packages\{P}\{V}\DeploymentConfiguration.xml"
                // under ProgramData.
                var existingDeploymentFilePath = string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}\\Microsoft\\AppV\\Client\\Catalog\\Packages\\{{{1}}}\\{{{2}}}\\DeploymentConfiguration.xml",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        appVApplication.PackageGuid,
                        appVApplication.VersionGuid);
                var existingConfigFile = new FileInfo(existingDeploymentFilePath);

                Logger.LogMessage(
                    string.Format(CultureInfo.InvariantCulture, "existingDeploymentFilePath= \"{0}\", candidateDeploymentConfigFilePath= \"{1}\"", existingDeploymentFilePath, candidateDeploymentConfigFilePath));

                /* For some reason the Add-AppvClientPackage CmdLet leaves behind a 417b file containing the text 'False'. So we just treat the file as not existing if it is less than 500b */
                if (existingConfigFile.Exists && existingConfigFile.Length < 500L)
                {
                    existingConfigFile = null;
                }

                // ConfigNeedsUpdating may hand back a temporary file through the out parameter.
                // That file is deleted in the finally block even when this method returns early or
                // throws.
                if (!DynamicConfigurationFileHelper.ConfigNeedsUpdating(existingConfigFile, candidateDeploymentConfigFilePath, out temporaryFileToDelete))
                {
                    Logger.LogMessage(string.Format(CultureInfo.CurrentCulture, "No change between \"{0}\" <--> \"{1}\" was detected", existingDeploymentFilePath ?? string.Empty, candidateDeploymentConfigFilePath ?? string.Empty));
                    return;
                }

                // First we unpublish the package for all users, then try to remove it so that it can be added again with the new configuration.
                var removalOfPackageIsNecessary = TryUnpublishPackageForAllUsers(appVApplication.PackageGuid, appVApplication.VersionGuid, appVApplication.ApplicationIdentifier, appVApplication.SourcePath) && TryRemoveSingleAdminPackage(appVApplication.PackageGuid, appVApplication.VersionGuid, string.Empty, new List<string>(), new List<IsolationGroup>());
                if (removalOfPackageIsNecessary)
                {
                    AddAppVClientPackage(appVApplication, candidateDeploymentConfigFilePath);
                    return;
                }

                Logger.LogMessage("Changes were detected in the Dynamic Depoyment Config file but it was not possible to apply them at this time.");

                // As a backstop we always to try to set the values even if we cannot remove the package and trigger it to be rebuilt.
                // It will do no harm, and might actually work (although it seems to typically not work for updating the refresh schedule
                // and package name.
                var results = SetAppVClientPackageDeploymentFile(appVApplication, candidateDeploymentConfigFilePath);
                // Any result object from Set-AppvClientPackage is taken as applied. An empty
                // result only gets a log line; nothing is thrown.
                if (results.Any())
                {
                    return;
                }

                Logger.LogMessage(
                    string.Format(CultureInfo.InvariantCulture, "No results when applying deployment configuration \"{0}\" to package \"{1}\"", candidateDeploymentConfigFilePath, appVApplication.SourcePath));
            }
            finally
            {
                // Deletion is restricted to files under the user temp path. A returned
                // FileSystemInfo pointing anywhere else is left untouched, and a failed delete is
                // only logged.
                if (temporaryFileToDelete != null && temporaryFileToDelete.Exists && temporaryFileToDelete.FullName.StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        temporaryFileToDelete.Delete();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(string.Format(CultureInfo.InvariantCulture, "An exeption was caught while attempting to delete temporrary File: '{0}'.", temporaryFileToDelete.FullName), ex);
                    }
                }
                Logger.LogExit();
            }
        }

        public void MountAppAttachDisk(String appAttachStartDetails)
        {
            var package = new AppAttachApplication(appAttachStartDetails);
            MountAppAttachDisk(package);
        }

        private void MountAppAttachDisk(AppAttachApplication package)
        {
            Logger.LogEntry();
            try
            {
                // A separate runspace is created and disposed for each mount, so this work does
                // not use or change the shared runspace.
                var runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                var powerShellHelper = new PowerShellHelper((string script, out List<string> encountered) => RunScript(ref runspace, script, out encountered));
                try
                {
                    var result = powerShellHelper.TryMountAppAttachDisk(package.SourcePath);
                    if (!result)
                    {
                        throw new Exception("The AppAttach Disk could not be mounted. See exception messages above for details.");
                    }
                }
                finally
                {
                    runspace.Dispose();
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        public void StageAppAttachMsixPackage(String appAttachStartDetails)
        {
            var package = new AppAttachApplication(appAttachStartDetails);
            StageAppAttachMsixPackage(package);
        }

        private void StageAppAttachMsixPackage(AppAttachApplication package)
        {
            Logger.LogEntry();
            try
            {
                // This uses its own runspace, disposed in the finally block, in the same way as
                // the disk mount above.
                var runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                var powerShellHelper = new PowerShellHelper((string script, out List<string> encountered) => RunScript(ref runspace, script, out encountered));
                try
                {
                    var result = powerShellHelper.TryStageAppAttachMsixPackage(package);
                    if (!result)
                    {
                        throw new Exception("The Msix AppAttach Package was not staged. See exception messages above for details.");
                    }
                }
                finally
                {
                    runspace.Dispose();
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        public void RegisterAppAttachMsixPackage(String appAttachStartDetails)
        {
            var package = new AppAttachApplication(appAttachStartDetails);
            RegisterAppAttachMsixPackage(package);
        }

        private Collection<PSObject> SetAppVClientPackageDeploymentFile(AppVApplication package, String candidateFilePath)
        {
            // All three values are single-quote escaped before being placed inside quoted
            // arguments.
            var command = string.Format(CultureInfo.CurrentCulture, @"Set-AppvClientPackage -Path '{0}' -PackageId '{1}' -VersionId '{2}'", EscapeSingleQuoted(package.SourcePath), EscapeSingleQuoted(package.PackageGuid), EscapeSingleQuoted(package.VersionGuid));
            if (!string.IsNullOrEmpty(candidateFilePath) && File.Exists(candidateFilePath))
            {
                /* The file is only passed when it exists. In the case where XenDesktop has deleted an invalid dynamic deployment config path (ie it will no longer be valid or exist on the client)
                 * then we want to just set it to no file.
                 */
                command = string.Format(CultureInfo.CurrentCulture, @"{0} -DynamicDeploymentConfiguration '{1}'", command, EscapeSingleQuoted(candidateFilePath));
            }

            List<string> encountered;
            var results = RunScript(ref _mRunspace, command, out encountered);
            if (encountered.Any())
            {
                foreach (var exception in encountered)
                {
                    Logger.LogMessage(exception);
                }
            }

            return results;
        }

        #endregion

        #region UpdateIsolationGroups
        /// <summary>
        /// Updates the set of current isolation  groups to the latest set
        /// </summary>
        public void UpdateIsolationGroups()
        {
            var isolationGroupHelper = new IsolationGroupHelper(RunScript);
            var connectionGroupsFromClient = isolationGroupHelper.GetExistingConnectionGroupsOnMachine();
            var connectionGroupsFromRegistry = IsolationGroupHelper.GetIsolationGroupsFromRegistry();
            // Client groups not present in the registry set are removed first, then each registry
            // group is synced. The list passed by ref is updated as groups change.
            isolationGroupHelper.RemoveRedundantIsolationGroupsOnVda(connectionGroupsFromClient, connectionGroupsFromRegistry);
            foreach (var connectionGroupFromRegistry in connectionGroupsFromRegistry)
            {
                // First() throws on a registry group with no packages.
                var package = connectionGroupFromRegistry.Packages.First();
                isolationGroupHelper.SyncIsolationGroup(connectionGroupFromRegistry, package, ref connectionGroupsFromClient);
            }
        }
        #endregion

        #region CleanupAppVCache

        private List<int> GetServerIdsforRemoval()
        {
            Logger.LogEntry();
            try
            {
                var removeCommand = @"Get-AppVPublishingServer";
                var serverIds = new List<int>();
                Collection<PSObject> psobject;
                try
                {
                    psobject = RunScript(ref _mRunspace, removeCommand);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Exception Caught while calling RunScript-GetAppVPublishingServer", ex);
                    throw;
                }

                if (psobject.Count > 0)
                {
                    foreach (PSObject p in psobject)
                    {
                        // Only servers not set by group policy are collected. Policy-set servers
                        // are left for policy to manage.
                        if(p.Properties["SetByGroupPolicy"].Value.ToString().Equals("False",StringComparison.OrdinalIgnoreCase))
                        { 
                           // Ids are parsed with the invariant culture. A non-numeric Id throws a
                           // FormatException.
                           serverIds.Add(Int32.Parse(p.Properties["Id"].Value.ToString(),CultureInfo.InvariantCulture.NumberFormat));
                           Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Server Id Added - {0}", p.Properties["Id"].Value.ToString()));
                        }
                    }
                }

                return serverIds;
            }
            finally
            {
                Logger.LogExit();
            }
        }
        #endregion

        #region Remove-AppServerPublishingServer
        /// <summary>
        /// Remove all App-V Publishing Servers that are not set by group policy
        /// </summary>
        public void RemoveAllPublishingServers()
        {
            Logger.LogEntry();
            try
            {
                var serverIdsForRemoval = GetServerIdsforRemoval();
                if (serverIdsForRemoval != null || serverIdsForRemoval.Count != 0)
                {
                   

                    var removeCommand = new StringBuilder();
                    // loop through the serverIDs and issue Remove-AppVPublishingServer for each
                    foreach (var serverId in serverIdsForRemoval)
                    {
                        // Resetting Length reuses one builder for each server command. Any failure
                        // rethrows and stops removal of the remaining servers.
                        removeCommand.Length = 0;
                        removeCommand.Append("Remove-AppVPublishingServer -ServerId ");
                        removeCommand.Append(serverId);
                        string script = removeCommand.ToString();
                        
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Publishing Server remove script is {0}", script));

                        try
                        {
                            RunScript(ref _mRunspace, script);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("Exception while calling RunScript", ex);
                            throw;
                        }

                    }
                }
            }

            finally
            {
                Logger.LogExit();
            }
        }
       
        #endregion

        public void CleanupAppVCache()
        {
            Logger.LogEntry();
            try
            {

                // "Before Obrotro Virtual Apps 7.9, cache & offline packages were stored in ProgramData\Microsoft\AppV\Cache and ProgramData\Microsoft\AppV\Client\AppPackages respectively.
                // These packages will be picked up by GetRegistryBinaryObjectStrings & IsPackageBeingUsedByXD routines and will eventually be flagged for removal so explicitely
                // trigger a cleanup of the legacy cache paths first, this needs to be done only once per VDA version uprade (MCS or PVS image)

                var legacyAppvCachePath = Path.Combine(SingleAdminHelper.GetTempPath, @"ObrotroAppVPkgCache");
                var isolationGroupHelper = new IsolationGroupHelper(RunScript);
                var powerShellHelper = new PowerShellHelper(RunScript);

                // Get the existing isolation groups
                var connectionGroupsFromClient = isolationGroupHelper.GetExistingConnectionGroupsOnMachine();
                var messagesEventLogs = PowerShellHelper.GetRegistryBinaryObjectStrings(BlobType.ApplicationStartDetails);

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Checking for legacy cache folder: {0}", legacyAppvCachePath));

                //check if the legacy folder is even present
                if (Directory.Exists(legacyAppvCachePath))
                {
                    Logger.LogMessage("The legacy cache folder exists");

                    // take a snapshot of the current appv content under the cache path
                    var directoryInfo = new DirectoryInfo(legacyAppvCachePath);
                    // The file list is copied with ToList before the loop, so deleting files
                    // inside the loop does not disturb the enumeration.
                    var cachedPackages = directoryInfo.GetFiles("*.appv", SearchOption.TopDirectoryOnly).Select(f=>f.FullName).ToList();

                    // now that we have a snapshot, cycle thru the list and try to remove it
                    foreach (var cachedPackage in cachedPackages)
                    {
                        // before attempting to remove the package, check if the filename is in the expected GUID format 
                        //The expected path is <parent>\<Name>_<PackageGUID>_<VersionGUID>.appv
                        var xdPackageRegEx = @"(?<Path>.*)\\(?<Name>.*)_(?<PackageGuid>[0-9A-Fa-f]{8}[-]?(?:[0-9A-Fa-f]{4}[-]?){3}[0-9A-Fa-f]{12})_(?<VersionGuid>[0-9A-Fa-f]{8}[-]?(?:[0-9A-Fa-f]{4}[-]?){3}[0-9A-Fa-f]{12}).appv$";
                        
                        //firstly, confirm the format
                        var regex = new Regex(xdPackageRegEx);
                        if (!regex.IsMatch(cachedPackage))
                        {
                            // this isn't for us, skip over it
                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "A package was found in the legacy cache folder but it does not appear to belong to Obrotro Virtual Apps. It is not being cleaned up: {0}", cachedPackage));
                            continue;
                        }

                        // now try to the retrieve the package name. This is needed by SetAppvPublishingServer and RemoveAppvClientPackage CMDlets; since the cache packages dont have a name.
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "A package was found in the legacy cache folder. Attempting clean up: {0}", cachedPackage));
                        var match = Regex.Match(cachedPackage, xdPackageRegEx, RegexOptions.IgnoreCase);
                        // Cached legacy files carry no source path, so null is passed. Removal by
                        // GUID does not need one.
                        var appv = new AppVApplication(match.Groups["PackageGuid"].Value, match.Groups["VersionGuid"].Value, match.Groups["Name"].Value, null);
                       
                        // Confirm that the package is NOT being used by xendesktop.
                        if (SingleAdminHelper.IsPackageBeingUsedByXD(new Collection<string>(messagesEventLogs), appv, new Collection<IsolationGroup>(connectionGroupsFromClient)))
                        {
                            // The package is being used by xendesktop so refrain from cleaning it up.
                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The package is in use by Obrotro Virtual Apps. Not cleaning up"));
                        }
                        else
                        {
                            // the package is not being used by XD, so try and remove it
                            // first try to unpublish it --> assume it IS being used by XD
                            var unpublishedPackage = TryUnpublishPackageForAllUsers(appv.PackageGuid, appv.VersionGuid, appv.ApplicationIdentifier, appv.SourcePath);
                            if (unpublishedPackage)
                            {
                                //the publish setting got updated, so Remove the package now
                                var removedPackage = TryRemoveSingleAdminPackage(appv.PackageGuid, appv.VersionGuid, appv.ApplicationIdentifier, messagesEventLogs, connectionGroupsFromClient);
                                if (removedPackage)
                                {
                                    try
                                    {
                                        // The cached file is deleted only after both the unpublish
                                        // and the package removal succeed. Otherwise the file
                                        // stays and is tried again on a later run.
                                        File.Delete(cachedPackage);
                                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Successfully deleted package, '{0}' from app-v legacy cache folder ", appv.ApplicationIdentifier));
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "the package could not be deleted: {0}", e.Message));
                                    }
                                }
                            }
                        }
                    }

                    // now check if the folder is empty (in which case we can go ahead and delete it)
                    if (!Directory.GetFiles(legacyAppvCachePath).Any() && !Directory.GetDirectories(legacyAppvCachePath).Any())
                    {
                        try
                        {
                            Directory.Delete(legacyAppvCachePath);
                            Logger.LogMessage("The legacy cache folder has been removed");
                        }
                        catch (Exception e)
                        {
                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "the legacy cache folder could not be removed: {0}", e.Message));
                        }
                    }
                }
                else
                {
                    // the folder is not even present, so this is a no-op
                    Logger.LogMessage("Legacy cache folder is not present");
                }

            
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Attempting to unpublish and remove packages no longer deployed...")); 

                // Everything after the legacy-cache step only runs when the CleanupPackages
                // feature is enabled. The legacy-cache cleanup above runs regardless.
                if (!AppVFeatureSupport.IsFeatureEnabled(AppVFeature.RedundantPackageCleanup))
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Redundant package cleanup is not explicitly enabled, aborting cleanup...")); 
                    return;
                }

                // Cleanup stops whenever any dual-admin entry exists or a publishing server is
                // configured. In those setups packages may have been added outside the
                // single-admin list, and removing them could remove something still wanted.
                if (PowerShellHelper.GetRegistryBinaryObjectStrings(BlobType.AppVServers).Any() || powerShellHelper.HasAppVPublishingServerConfigured())
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Cannot determine if packages are added by dual or single admin, aborting cleanup...")); 
                    return;
                }

                // Packages on the machine that do not appear in the communicated context list are
                // cleanup candidates. Except relies on AppVApplication equality, so whatever that
                // type compares decides which packages count as matching.
                var communicatedPackages = messagesEventLogs.Select(o => new AppVApplication(o));
                foreach (var appVApplication in powerShellHelper.ExistingPackages.Except(communicatedPackages))
                {
                    // Need to check if the package is being used first.
                    if (SingleAdminHelper.IsPackageBeingUsedByXD(new Collection<string>(messagesEventLogs), appVApplication, new Collection<IsolationGroup>(connectionGroupsFromClient)))
                    {
                        Logger.LogMessage(
                            string.Format(CultureInfo.InvariantCulture, "The package is in use by Obrotro Virtual Apps. Not cleaning up: '{0}'", appVApplication.ToString()));
                        continue;
                    }

                    /* We dont necessarily need to remove packages which are not in XenDesktop's list of valid packages, but we definitely need to unpublish them to make sure they are
                     * not revealed later, or browseable when unauthorised. This does not apply to packages which are deployed using the dual administrator model.
                     * If the package has been successfully unpublished, we can then go on to try to remove it.
                  */
                    var unpublishedPackage = TryUnpublishPackageForAllUsers(appVApplication.PackageGuid, appVApplication.VersionGuid, appVApplication.ApplicationIdentifier, appVApplication.SourcePath);
                    if (unpublishedPackage)
                    {
                        TryRemoveSingleAdminPackage(appVApplication.PackageGuid, appVApplication.VersionGuid, appVApplication.ApplicationIdentifier, messagesEventLogs, connectionGroupsFromClient);
                    }
                }


            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Tries to unpublish the application from any user that may have under non ObrotroCVAD authority (sync, step server) by looking at the <code>HKEY_USERS</code> SIDs whose <code>IdentifyingProperty.RegistryPath</code> is present. It will report an instance of failure yet continue trying loop to other SIDs.
        /// </summary>
        /// <param name="packageGuid">Package guid  to unpublish</param>
        /// <param name="versionGuid">Version of the package to unpublish</param>
        /// <returns><code>True</code> when either all SIDs have been successfully unpublished or when no such SIDS exist</returns>
        private bool TryUnpublishPackageForAllUsers(string packageGuid, string versionGuid, string applicationName, string sourcePath)
        {
            var powerShellHelper = new PowerShellHelper(RunScript);
            /* Not much use bothering to unpublish something that is not added for the machine anyway. */
            if (!powerShellHelper.IsAppVPackageAddedToComputer(packageGuid, versionGuid))
            {
                return true;
            }

             var app = new AppVApplication(packageGuid, versionGuid, applicationName, sourcePath);

            // record whether anything failed to unpublish
            var success = true;

            // under XD authority, we want to look through all registry HKEY_USERS SIDs to see if any is using the App-V package that we are trying to remove

            // firstly, get all of the user sids
            var hkeyUserSids = Microsoft.Win32.Registry.Users.GetSubKeyNames();

            // we are trying to get the computer sid so that it can be skipped
            var vdaSid = NativeMethods.LookupAccountName(String.Empty, Environment.MachineName, out var _, out var _);

            // now loop through the user sids, skipping the vdaSid
            foreach (var hkeyUsersid in hkeyUserSids)
            {
                try
                {
                    // quick check to winnow out the wheat from the chaff
                    if (hkeyUsersid.StartsWith(vdaSid.Value, StringComparison.CurrentCultureIgnoreCase) ||
                        hkeyUsersid.EndsWith("classes", StringComparison.CurrentCultureIgnoreCase) ||
                        QuickCheckIsWellKnownSid(hkeyUsersid))
                    {
                        // this is the local vda sid, skip it
                        continue;
                    }

                    // Next, check if the SID is a WellKnown sid; in which case, its not of any interest to us either
                    var hkeyUserSid = new SecurityIdentifier(hkeyUsersid);
                    // Every WellKnownSidType value is tested in turn, so a SID matching any one of
                    // them is skipped. This covers service and built-in identities that the
                    // exact-string list above does not match.
                    if ((Enum.GetValues(typeof(WellKnownSidType)).Cast<WellKnownSidType>()).Any(type => hkeyUserSid.IsWellKnown(type)))
                    {
                        // skip this sid
                        continue;
                    }

                    // now check if the sid is user accountID; in which case, cast it to NTAccount so that its easier to refer to it in messages
                    if (!hkeyUserSid.IsValidTargetType(typeof(NTAccount)) || !hkeyUserSid.IsAccountSid())
                    {
                        // no need to proceed if its not an identity that we can easily refer to
                        continue;
                    }

                    // so now we know we have a user account, translate it to an NT identity
                    var id = (NTAccount)hkeyUserSid.Translate(typeof(NTAccount));

                    // Check whether the package is still published to this user.
                    var isAppVPackageRequiredForUser = PowerShellHelper.IsPublishedToUser(app,id);
                    if(!isAppVPackageRequiredForUser)
                    {
                        Logger.LogMessage(
                            string.Format(CultureInfo.InvariantCulture, "Package '{0}' is already unpublished for user '{1}'", app.ApplicationIdentifier, id.Value));
                        continue;
                    }

                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Package {0} needs to be unpublished for user {1} as its no longer deployed via XenDesktop...", app.ApplicationIdentifier, id.Value));
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Attempting to unpublish package {0} for user {1}", app.ApplicationIdentifier, id.Value));
                    var hkeyUsersidUnpublished = powerShellHelper.TryUnpublishPackageForUser(packageGuid, versionGuid, hkeyUserSid.Value);
                    if (!hkeyUsersidUnpublished)
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Could not unpublish package {0} for user {1}", app.ApplicationIdentifier, id.Value));
                        success = false;
                    }
                }
                catch (MethodInvocationException)
                {
                    // binary SIDs are not supported by SecurityIdentifier - there will be an invocation exception - which we can safelyignore
                }
                catch (ArgumentException)
                {
                    // some hkey user SIDs cannot be parsed or translated; these are skipped.
                }
            }

             // success depends upon whether anything failed to unpublish
            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Package {0} has been successfully unpublished for all users. It can be removed.", app.ApplicationIdentifier));
            return success; 
        }



        private static bool QuickCheckIsWellKnownSid(string sid)
        {
            var wellKnownSids = new[]{
                "S-1-0-0", "S-1-1-0", "S-1-2-0", "S-1-3-0", "S-1-3-1", "S-1-5-1", "S-1-5-2", "S-1-5-3", "S-1-5-4",
                "S-1-5-5-X-Y", "S-1-5-6", "S-1-5-7", "S-1-5-8", "S-1-5-9", "S-1-5-10", "S-1-5-11", "S-1-5-12", "S-1-5-13", "S-1-5-18", "S-1-5-21", "S-1-5-32"
            };
            return wellKnownSids.Any(wellknown => sid.Equals(wellknown, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Attempts to remove the application package if it is not in use.  If there is an issue with the PowerShell async nature of the deletion, this function may produce a false negative
        /// even if the deletion is succesfull.  A subsequent call will typically remove the package again with no error however.
        /// </summary>
        /// <param name="packageGuid">The package guid to remove</param>
        /// <param name="versionGuid">The version guid to remove</param>
        /// <returns>True if possible to remove the package, otherwise false</returns>
        private bool TryRemoveSingleAdminPackage(string packageGuid, string versionGuid, String name, List<String> applicationStartDetails, List<IsolationGroup> existingIsolationGroups)
        {
            Logger.LogEntry();

            try
            {
                var helper = new SingleAdminHelper(RunScript);
                var powerShellHelper = new PowerShellHelper(RunScript);

                /*
                 * ManagementServer based loc status will always show for us. If it is the management server then
                 * it is only sensible to trust that normal management server routine will remove the old packages.
                 */
                var inUseByCAG = false;
                // Two things keep a package: a reference from an existing isolation group, or a
                // matching package and version in the start details. Either one makes this return
                // false without touching the package.
                var stillReferenced = IsolationGroupHelper.IsApplicationInIsolationGroups(packageGuid, versionGuid, existingIsolationGroups);
                if (applicationStartDetails.Any())
                {
                    inUseByCAG = applicationStartDetails.FirstOrDefault(asd =>
                    {
                        var app = new AppVApplication(asd);
                        return (app.PackageGuid.Equals(packageGuid, StringComparison.CurrentCultureIgnoreCase)
                    && app.VersionGuid.Equals(versionGuid, StringComparison.CurrentCultureIgnoreCase));
                    }) != null;
                }

                if (!inUseByCAG && !stillReferenced)
                {
                    try
                    {
                        var package = new AppVApplication(packageGuid, versionGuid, name, null);

                        /*
                         * Path not required for deletion of the item - this command must be run programatically to be async.
                         */
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Attempting to remove package"));

                        // A package that is already gone counts as removed and returns true. This
                        // keeps repeat calls idempotent.
                        if (powerShellHelper.IsAppVPackageAddedToComputer(package.PackageGuid, package.VersionGuid))
                        {
                            var packageRemoved = helper.RemovePackage(package);
                            if (packageRemoved)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Already removed package '{0}' skipping", package.ApplicationIdentifier));
                            return true;
                        }

                        Logger.LogMessage("Could not remove package.");
                        return false;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Could not delete file.", e);
                    }
                }

                return false;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        private void AddAppVClientPackage(AppVApplication package, string deploymentConfigFilePath)
        {
            Logger.LogEntry();
            try
            {
                var powerShellHelper = new PowerShellHelper(RunScript);
                // Adding is skipped when the same package and version are already on the client.
                // Callers that want a new configuration must remove the package first.
                if (powerShellHelper.IsAppVPackageAddedToComputer(package.PackageGuid, package.VersionGuid))
                {
                    FileLogger.TraceMessage(string.Format(CultureInfo.CurrentCulture, "package '{0}' already added to client.", package.ApplicationIdentifier), Globals.ModuleName);
                    return;
                }

                var script = string.Format(CultureInfo.InvariantCulture, @"Add-AppvClientPackage -Path '{0}'", EscapeSingleQuoted(package.SourcePath));
                // The dynamic deployment configuration is only passed when the file exists. An
                // empty or missing path adds the package with its default configuration.
                if (File.Exists(deploymentConfigFilePath))
                {
                    Logger.LogMessage("Adding deployment configuration during add-appvclient package...");
                    script =  string.Format(CultureInfo.InvariantCulture, @"{0} -DynamicDeploymentConfiguration '{1}'", script, EscapeSingleQuoted(deploymentConfigFilePath));
                }
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @" Calling Pipeline Invoke for script: {0}", script));
                
                // Need to import the appv module, since all dependecies will be loaded by now.
                // XA/XD 7.15 - Import-Module snapin is not required since the global state has the assembly import & startup:s disabled. Invoke default rather than snapin
                var state = InitialSessionState.CreateDefault();

                // Need to manually import the module for Redstone. Previously, it was already in scope and therefore this was redundant.
                state.ImportPSModule(new[] { @"C:\Program Files\Microsoft Application Virtualization\Client\AppvClient\AppvClient.psd1" });

                var pipeline = _mRunspace.CreatePipeline();
                pipeline.Commands.AddScript(script);
                var results = pipeline.Invoke();
                if (PipelineState.Failed == pipeline.PipelineStateInfo.State)
                {
                    Logger.LogMessage("Errors encountered in Pipeline invocation");
                }

                // This will throw an exception with the first failure, assuming the state isn't success.  THis means a custom log thrown with the details of the exception can catch it.
                CommonFunctions.PrintAnyPipelineErrorsAndThrowFirst(pipeline);
                Logger.LogMessage(results.Count > 0 ? "Pipeline Invoke for Add-AppvClientPackage was successful" : "Pipeline Invoke for Add-AppvClientPackage not successful");

            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Configures the App-V client Shared Content Store mode
        /// </summary>
        /// <param name="state">Flag indicating whether Shared Content Store mode is enabled</param>
        public static Collection<PSObject> ConfigureAppVSharedContentMode(ref Runspace poshRunspace, bool state)
        {
            Logger.LogEntry();
            try
            {
                // Initialize a result object
                Collection<PSObject> results = null;

                // Intialize a PowerShell command instance
                using (var local = PowerShell.Create())
                {
                    // Bind Runspace
                    local.Runspace = poshRunspace;

                    // Clear Commands
                    local.Commands.Clear();

                    // Set Command
                    local.AddCommand("Set-AppVClientConfiguration");

                    // Set command parameters for Set-AppVClientConfiguration cmdlet.
                    local.AddParameter(@"-SharedContentStoreMode", state);

                    // Invoke Command
                    try
                    {
                        results = local.Invoke();

                        // Handle an empty results collection        
                        if (0 == results.Count)
                        {
                            Logger.LogMessage("Failed to Configure SCSM");
                        }
                        else
                        {
                            Logger.LogMessage("Configure SCSM Succeeded");
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.LogError("Failed to Invoke Posh cmdlet for SCSM Configuration", exception);
                        throw;
                    }
                    return results;
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Runs a script on this instance's runspace, collecting any errors encountered.
        /// </summary>
        private Collection<PSObject> RunScript(string script, out List<string> encountered)
        {
            return RunScript(ref _mRunspace, script, out encountered);
        }

        /// <summary>
        /// Escapes a value for use inside a single quoted PowerShell string.
        /// </summary>
        private static string EscapeSingleQuoted(string value)
        {
            // Null passes through unchanged. Any other value has its quote characters escaped for
            // a single-quoted PowerShell string.
            return value == null ? null : CodeGeneration.EscapeSingleQuotedStringContent(value);
        }

        #endregion
    }
}
