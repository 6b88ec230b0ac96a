namespace Obrotro.VirtApp.Vda.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Language;
    using System.Text.RegularExpressions;

    using Logger = Obrotro.VirtApp.Studio.PowerShellManager.Logger;
    using VirtualProcess = Obrotro.PZ.PowerShellManager.VirtualProcess;

    public class SingleAdminHelper : PowerShellRunner
    {
        public const char ApplicationStartDetailsPolicyElementSeparator = ';';
        public const char IsolationGroupPolicyElementSeparator = '|';
        public const char MsixStartDetailsPolicyElementSeparator = ';';
        public const char AppAttachStartDetailsPolicyElementSeparator = ';';
        public const string TempPackageFolderName = "ObrotroAppVPkgCache";
        public const string TempFolderNameTemp = "TEMP";
        public const string TempFolderShortName = "TMP";

        public SingleAdminHelper(RunScript runScript) : base(runScript)
        {
        }

        #region Package Methods
        /// <summary>
        /// Remove the package from the App-v client
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public bool RemovePackage(AppVApplication package)
        {
            List<string> pipelineErrorsEncountered = new List<string>();

            string poshScript = string.Format(CultureInfo.CurrentCulture, "Remove-AppvClientPackage -PackageGuid '{0}' -VersionGuid '{1}'", EscapeSingleQuoted(package.PackageGuid), EscapeSingleQuoted(package.VersionGuid));

            Dictionary<string, object> loggingContext = new Dictionary<string, object>
            {
                { "ApplicationId", package.ApplicationIdentifier },
                { "PackageGuid", package.PackageGuid },
                { "SourcePath", package.SourcePath }
            };

            try
            {
                this.RunScript.Invoke(poshScript, out pipelineErrorsEncountered);
         
                if (pipelineErrorsEncountered.Any())
                {
                    Logger.LogMessage(AsError(string.Format(CultureInfo.InvariantCulture, "Failed to remove package '{0}'", package.ApplicationIdentifier)), true, loggingContext, "RemovePackage");
                    
                    // Print stream of errors from PIPE
                    PrintPipeLineErrors(pipelineErrorsEncountered, package);
                    return false;
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Successfully removed package, '{0}' from app-v virtual file system ", package.ApplicationIdentifier), true, loggingContext, "RemovePackage");
            }
            catch (Exception ex)
            {
                Logger.LogError(AsError(string.Format(CultureInfo.InvariantCulture, "Failed to remove package '{0}'", package.ApplicationIdentifier)), ex, null, loggingContext);

                // Print stream of errors from PIPE
                PrintPipeLineErrors(pipelineErrorsEncountered, package);
                return false;
            }

            return true;
        }

        private static string EscapeSingleQuoted(string value)
        {
            return CodeGeneration.EscapeSingleQuotedStringContent(value ?? string.Empty);
        }

        private static void PrintPipeLineErrors(IEnumerable<string> pipelineErrorsEncountered, AppVApplication package)
        {
            foreach (string error in pipelineErrorsEncountered)
            {
                Logger.LogError(AsError(string.Format(CultureInfo.InvariantCulture, "Error for package '{0}' - {1}", package.ApplicationIdentifier, error)), null, "PrintPipeLineErrors", null);
            }
        }
        #endregion

        #region Misc. Static Methods
        public static bool IsProcessRunning(string processWithExtension)
        {
            return System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processWithExtension)).Length > 0;
        }

        public static List<KeyValuePair<string, string>> GetAppVPackageOptionalMetadata(PSObject rawPackage)
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Version", rawPackage.Properties["Version"].Value.ToString()),
                new KeyValuePair<string, string>("IsPublishedToUser", rawPackage.Properties["IsPublishedToUser"].Value.ToString()),
                new KeyValuePair<string, string>("UserPending", rawPackage.Properties["UserPending"].Value.ToString()),
                new KeyValuePair<string, string>("InUse", rawPackage.Properties["InUse"].Value.ToString()),
                new KeyValuePair<string, string>("InUseByCurrentUser", rawPackage.Properties["InUseByCurrentUser"].Value.ToString())
            };
        }

        public static string[] GetIsolationGroupMetadata(string[] isoParts)
        {
            return isoParts[0].Split(new char[] { ApplicationStartDetailsPolicyElementSeparator });
        }

        /// <summary>
        /// Determine if a string matches the GUID format specifications
        /// </summary>
        /// <param name="appGuid"></param>
        /// <returns></returns>
        public static bool IsGuid(string appGuid)
        {
            Regex guidRegEx = new Regex("^(\\{){0,1}[0-9a-fA-F]{8}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{12}(\\}){0,1}$", RegexOptions.Compiled);

            return (guidRegEx.IsMatch(appGuid));
        }

        public static string ExpandAppGuidToApplicationStartDetails(string applicationGuidInIsolationGroup)
        {
            string[] applicationStartDetails = PowerShellHelper.GetRegistryBinaryObjectStrings(BlobType.ApplicationStartDetails).ToArray();
            string applicationIdAndDetails = null;

            foreach (string asd in applicationStartDetails)
            {
                if (string.IsNullOrEmpty(asd))
                {
                    continue;
                }

                if (asd.StartsWith(applicationGuidInIsolationGroup, StringComparison.OrdinalIgnoreCase))
                {
                    applicationIdAndDetails = GetSpecificApplicationStartDetails(applicationGuidInIsolationGroup, applicationStartDetails);
                    break;
                }
            }

            return applicationIdAndDetails;
        }

        public static string GetSpecificApplicationStartDetails(string applicationGuid, IEnumerable<string> applicationStartDetails)
        {
            string result = string.Empty;

            foreach (string asd in applicationStartDetails)
            {
                var splitData = asd.Split(new char[] { ApplicationStartDetailsPolicyElementSeparator });

                if (string.Equals(applicationGuid, splitData[0], StringComparison.OrdinalIgnoreCase))
                {
                    result = asd;
                    break;
                }
            }

            return result;
        }

        public static string AsError(string message)
        {
            return string.Format(CultureInfo.InvariantCulture, "**ERROR: {0}", message);
        }

        /// <summary>
        /// Creates a code-safe string by replacing potentially harmful characters with Underscores
        /// </summary>
        /// <param name="unescapedName"></param>
        /// <returns></returns>
        public static string EscapeBrokerAppName(string unescapedName)
        {
            // First replace control characters with an underscore - as these are all unprintable - but check anyway
            string escapedName = Regex.Replace(unescapedName, @"\p{Cc}", "_");

            // Now replace the known characters in the whitelist
            char[] whitelist = new char[] { '/', ':', ';', '.', '*', '?', '=', '<', '>', '|', '[', ']', '(', ')', '"', '\'', '`' };

            var parts = escapedName.Split(whitelist);
            escapedName = string.Join("_", parts);

            return escapedName;
        }

        public static string GetTempPath
        {
            get
            {
                string tempFolder;
                var envVariables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);

                if (envVariables.Contains(SingleAdminHelper.TempFolderNameTemp))
                {
                    tempFolder = (string)envVariables[SingleAdminHelper.TempFolderNameTemp];
                }
                else if (envVariables.Contains(SingleAdminHelper.TempFolderShortName))
                {
                    tempFolder = (string)envVariables[SingleAdminHelper.TempFolderShortName];
                }
                else
                {
                    tempFolder = Path.GetTempPath();
                }

                return tempFolder;
            }
        }

        public static string MakeApplicationStartDetail(string applicationId, string sourcePath,
                                                        string packageGuid, string versionGuid,
                                                        string applicationIdentifier)
        {
          return string.Join(ApplicationStartDetailsPolicyElementSeparator.ToString(),
                                        new string[] {applicationId, sourcePath, packageGuid, versionGuid, applicationIdentifier});
        }

        public static AppVApplication MakeAppVApplication(string[] values)
        {
            var applicationId = values[1];
            var packageGuid = values[2];
            var versionId = values[3];
            var appvIdentifier = values[4];

            if (values.Length != 5)
            {
                var exc = new ArgumentException("Invalid format of values when creating appvapplication model object", "values");
                Logger.LogError(exc.Message, exc, "MakeAppVApplication", null);
                throw exc;
            }

            return new AppVApplication(packageGuid, versionId, appvIdentifier, applicationId)
            {
                 StartDetailsPolicy = String.Join(SingleAdminHelper.ApplicationStartDetailsPolicyElementSeparator.ToString(), values)
            };
        }

        public static bool IsPackageBeingUsedByXD(Collection<string> applicationStartDetails,  AppVApplication package, Collection<IsolationGroup> existingIsolationGroups)
        {
            bool hasStartDetails = applicationStartDetails.Any();
            bool packageIsInStartApps = false;

            // There are two ways a package could be enabled in XD/CVAD. The first is that the package is in the application start details policy of CVAD. 
            bool packageIsEnabledInXd = IsolationGroupHelper.IsApplicationInIsolationGroups(package.PackageGuid, package.VersionGuid, existingIsolationGroups.ToList());

            if (hasStartDetails)
            {
                string appEnabledInXd = applicationStartDetails.FirstOrDefault(asd =>
                {
                    AppVApplication tmpVirtualApplication = new AppVApplication(asd);
                    return tmpVirtualApplication.PackageGuid.Equals(package.PackageGuid, StringComparison.CurrentCultureIgnoreCase)
                           && tmpVirtualApplication.VersionGuid.Equals(package.VersionGuid, StringComparison.CurrentCultureIgnoreCase);
                });

                packageIsInStartApps = appEnabledInXd != null;
            }

            return packageIsInStartApps || packageIsEnabledInXd;
        }
        #endregion Misc. Static Methods

        #region Virtual Process Management
        public Collection<VirtualProcess> VirtualProcesses
        {
            get
            {
                Logger.LogEntry("VirtualProcesses");
                Collection<VirtualProcess> newMemberCollection = new Collection<VirtualProcess>();
                List<string> pipelineErrorsEncountered;

                try
                {
                    var results = this.RunScript.Invoke("Get-AppvVirtualProcess | select -expandproperty appvpackagedata", out pipelineErrorsEncountered);

                    #region error handling
                    if (pipelineErrorsEncountered.Any())
                    {
                        Logger.LogMessage(AsError(string.Format(CultureInfo.InvariantCulture, "The following errors were encountered whilst calling {0}", "Get-AppvVirtualProcess | select -expandproperty appvpackagedata")), "VirtualProcesses");
                        foreach (string error in pipelineErrorsEncountered)
                        {
                            Logger.LogMessage(AsError(error), "VirtualProcesses");
                        }
                    }
                    #endregion

                    foreach (PSObject rawProcess in results)
                    {
                        VirtualProcess vp = new VirtualProcess();
                        
                        // Double Check
                        if (rawProcess.Properties.Any(p => p.Name.Contains("ProcessId")))
                        {
                            var id = rawProcess.Properties["ProcessId"].Value.ToString();
                            int newId;

                            if (int.TryParse(id, out newId))
                            {
                                vp.ProcessId = newId;
                            }
                            else
                            {
                                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Unable to convert processId to int from string('{0}')", id), "VirtualProcesses");
                                vp.ProcessId = null;
                            }
                        }

                        if (rawProcess.Properties.Any(p => p.Name.Contains("PackageName"))) vp.PackageName = rawProcess.Properties["PackageName"].Value.ToString();
                        if (rawProcess.Properties.Any(p => p.Name.Contains("ProcessName"))) vp.ProcessName = rawProcess.Properties["ProcessName"].Value.ToString();
                        if (rawProcess.Properties.Any(p => p.Name.Contains("UserSid"))) vp.UserSid = rawProcess.Properties["UserSid"].Value.ToString();
                        if (rawProcess.Properties.Any(p => p.Name.Contains("PackageVersionId"))) vp.PackageVersionId = new Guid(rawProcess.Properties["PackageVersionId"].Value.ToString());
                        if (rawProcess.Properties.Any(p => p.Name.Contains("PackageId"))) vp.PackageId = new Guid(rawProcess.Properties["PackageId"].Value.ToString());

                        newMemberCollection.Add(vp);
                    }

                    return newMemberCollection;
                }
                catch (Exception exc)
                {
                    Logger.LogError("Unable to enumerate virtual processes", exc, "VirtualProcesses", null);
                    return newMemberCollection;
                }
                finally
                {
                    Logger.LogExit("VirtualProcesses");
                }
            }
        }

        #endregion Virtual Process Management
    }
}

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    public enum HashType
    {
        SHA1 = 20,
        SHA2 = 32,
        None = 0,

        // Application names travel hashed with SHA-256: the 44-character fields the launcher reads.
        AppName = SHA2
    }

    public enum HashEncodingType
    {
        UNICODE,
        BASE64,
    }

    [Flags]
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2600:ElementsMustBeDocumented", Justification = "Copied code.")]
    public enum AppDataRequests
    {
        None = 0,
        GetFtas = 1,
        GetIcon = 2,
        GetArgs = 4,
        GetSequenceLocation = 8,
        GetUsers = 16,
        GetPackageName = 32,
        GetWorkingDirectory = 64,
        GetVersion = 128,
        GetExecutablePath = 256,
        GetName = 512,
        GetTargetInPackage = 1024,
        GetPackageVersion = 2048,
        GetPackageVersionGuid = 4096,
        GetPackageDescription = 8192,
    }

    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2600:ElementsMustBeDocumented", Justification = "Copied code.")]
    public enum AppVXmlType
    {
        AppVManifest,
        DeploymentConfig,
        UserConfig,
        AppxManifest
    }

    [Flags]
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2600:ElementsMustBeDocumented", Justification = "Copied code.")]
    public enum ServiceCommands
    {
        None = 0,
        Stop = 1,
        Start = 2,
        Pause = 3,
    }

    [Flags]
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2600:ElementsMustBeDocumented", Justification = "Copied code.")]
    public enum ProfileValues
    {
        NoInterface = 1,
    }

    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2600:ElementsMustBeDocumented", Justification = "Copied code.")]
    public enum HResult
    {
        Ok = 0x0000,
        False = 0x0001,
        InvalidArguments = unchecked((int)0x80070057),
        OutOfMemory = unchecked((int)0x8007000E),
        NoInterface = unchecked((int)0x80004002),
        Fail = unchecked((int)0x80004005),
        ElementNotFound = unchecked((int)0x80070490),
        TypeElementNotFound = unchecked((int)0x8002802B),
        NoObject = unchecked((int)0x800401E5),
        Win32ErrorCanceled = 1223,
        Canceled = unchecked((int)0x800704C7),
        ResourceInUse = unchecked((int)0x800700AA),
        AccessDenied = unchecked((int)0x80030005)
    }

    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2600:ElementsMustBeDocumented", Justification = "Copied code.")]
    public enum SpecialFolderCSIDL
    {
        CSIDL_DESKTOP = 0x00000000,
        CSIDL_INTERNET = 0x00000001,
        CSIDL_PROGRAMS = 0x00000002,
        CSIDL_CONTROLS = 0x00000003,
        CSIDL_PRINTERS = 0x00000004,
        CSIDL_PERSONAL = 0x00000005,
        CSIDL_FAVORITES = 0x00000006,
        CSIDL_STARTUP = 0x00000007,
        CSIDL_RECENT = 0x00000008,
        CSIDL_SENDTO = 0x00000009,
        CSIDL_BITBUCKET = 0x0000000a,
        CSIDL_STARTMENU = 0x0000000b,
        CSIDL_DESKTOPDIRECTORY = 0x00000010,
        CSIDL_DRIVES = 0x00000011,
        CSIDL_NETWORK = 0x00000012,
        CSIDL_NETHOOD = 0x00000013,
        CSIDL_FONTS = 0x00000014,
        CSIDL_TEMPLATES = 0x00000015,
        CSIDL_COMMON_STARTMENU = 0x00000016,
        CSIDL_COMMON_PROGRAMS = 0X00000017,
        CSIDL_COMMON_STARTUP = 0x00000018,
        CSIDL_COMMON_DESKTOPDIRECTORY = 0x00000019,
        CSIDL_APPDATA = 0x0000001a,
        CSIDL_PRINTHOOD = 0x0000001b,
        CSIDL_LOCAL_APPDATA = 0x0000001c,
        CSIDL_ALTSTARTUP = 0x0000001d,
        CSIDL_COMMON_ALTSTARTUP = 0x0000001e,
        CSIDL_COMMON_FAVORITES = 0x0000001f,
        CSIDL_INTERNET_CACHE = 0x00000020,
        CSIDL_COOKIES = 0x00000021,
        CSIDL_HISTORY = 0x00000022,
        CSIDL_COMMON_APPDATA = 0x00000023,
        CSIDL_WINDOWS = 0x00000024,
        CSIDL_SYSTEM = 0x00000025,
        CSIDL_PROGRAM_FILES = 0x00000026,
        CSIDL_MYPICTURES = 0x00000027,
        CSIDL_PROFILE = 0x00000028,
        CSIDL_SYSTEMX86 = 0x00000029,
        CSIDL_PROGRAM_FILESX86 = 0x0000002a,
        CSIDL_PROGRAM_FILES_COMMON = 0x0000002b,
        CSIDL_PROGRAM_FILES_COMMONX86 = 0x0000002c,
        CSIDL_COMMON_TEMPLATES = 0x0000002d,
        CSIDL_COMMON_DOCUMENTS = 0x0000002e,
        CSIDL_COMMON_ADMINTOOLS = 0x0000002f,
        CSIDL_ADMINTOOLS = 0x00000030,
        CSIDL_CONNECTIONS = 0x00000031,
    }

    public static class PoshScripts
    {
        public const string GetPackageDetails =
            @"$output = @()
              
              for($i=0;$i -lt $a.count;$i++)
              {
                    $packagedata = New-Object PSObject |  select Id, PackageName, PackageGuid , VersionGuid, Version, Enabled, PackageLocation , AppName, AppId, Users, Description
                    $output += $packagedata   

                    $output[$i].AppName= $a[$i].applications.name
                    $output[$i].PackageGuid = $a[$i].PackageGuid
                    $output[$i].PackageName = $a[$i].Name
                    $output[$i].AppId= $a[$i].applications.appid
                    $output[$i].Users = $a[$i].Entitlements.GroupName
                    $output[$i].PackageLocation =  $a[$i].PackageUrl
                    $output[$i].Id =  $a[$i].Id
                    $output[$i].VersionGuid =  $a[$i].VersionGuid
                    $output[$i].Enabled = $a[$i].Enabled
                    $output[$i].Version = $a[$i].Version
                    $output[$i].Description = $a[$i].Description
              }
              Write-Output $output";
      
      public const string SetPackageId = "$a=Get-AppVServerPackage -PackageId {0}";

      public const string GetEnabledApps =
            @"$a=get-appvserverpackage 
                $output = @()

                $cnenabledpackage = 0


                for($i=0;$i -lt $a.count;$i++)
                {
                    if($a[$i].Enabled -eq $false -or $a[$i].Entitlements.GroupName.Count -eq 0 -or $a[$i].applications.count -eq 0)
                    {
                        #skip disabled apps. 
                        continue
                    }

                    $packagedata = New-Object PSObject |  select Id, PackageName, PackageGuid , VersionGuid, Version, Enabled, PackageLocation, AppName, AppId, Users, DisabledAppIds, Description
                    $output += $packagedata    
                    $output[$cnenabledpackage].AppName= $a[$i].applications.name
                    $output[$cnenabledpackage].PackageGuid = $a[$i].PackageGuid
                    $output[$cnenabledpackage].PackageName = $a[$i].Name
                    $output[$cnenabledpackage].AppId= $a[$i].applications.appid
                    $output[$cnenabledpackage].Users = $a[$i].Entitlements.GroupName
                    $output[$cnenabledpackage].PackageLocation =  $a[$i].PackageUrl
                    $output[$cnenabledpackage].Id =  $a[$i].Id
                    $output[$cnenabledpackage].VersionGuid =  $a[$i].VersionGuid
                    $output[$cnenabledpackage].Enabled = $a[$i].Enabled
                    $output[$cnenabledpackage].Version = $a[$i].Version
                    $output[$cnenabledpackage].Description = $a[$i].Description
    

                    #used to keep track whether all users had custom config or not.
                    $userconfigcount = 0

                    #Keeps track of applications disabled for earlier UserConfig runs
                    $prevlist = 'Begin'
                    $applist = $null

                    #Check if any of the user groups have associated config. If yes then skip to next package.
                    for($j=0;$j -lt $output[$cnenabledpackage].Users.count;$j++)
                    {
     
                        try 
                        {
            
                            if ($output[$cnenabledpackage].Users.count -eq 1)
                            {                
                                $usergroup = $output[$cnenabledpackage].Users
               
                            }
                            else
                            {
                                $usergroup = $output[$cnenabledpackage].Users[$j]
                            }

                            [xml]$userconfig = Get-AppvServerPackageUserConfiguration $output[$cnenabledpackage].PackageGuid   -VersionID $output[$cnenabledpackage].VersionGuid -Group $usergroup -ErrorAction Stop            

                            #list of applications disabled for this user group
                            $applist = $userconfig.UserConfiguration.Applications.application | where-object {$_.enabled -eq $false} | select-object @('id')            
                            $applist = $applist.Id

                            if ($prevlist -ne 'Begin')
                            {
                                #if given user config does not have any apps disabled then reset the prevlist
                                if($applist -eq $null)
                                {
                                    $prevlist = $null
                                }
                                else
                                {
                                    #select common applications
                                    $prevlist = foreach($appid in $prevlist)
                                                {                
                                                    $applist | Where-Object {$_ -eq $appid}
                                                }
                                }
                                
                            }
                            else 
                            {                    
                                #Set this only for the first iteration.             
                                $prevlist = $applist      
                            }

                            #we have not seen any exception
                            $userconfigcount += 1
                        
                        }
                        catch [Exception]
                        {            
                            $exception = $true
                        }

                        #last iteration. Do you work.
                        if( $j +1 -eq $output[$cnenabledpackage].Users.count)
                        {
                            #Here a package has no custom config for any user
                            if($userconfigcount -eq 0)
                            {
                                #last user record. This package does not have any custom users
                                #check which apps are enabled in default config. add only those
                                #applications to app list
                                [xml]$deployconfig = Get-AppvServerPackageDeploymentConfiguration $output[$cnenabledpackage].PackageGuid -VersionID $output[$cnenabledpackage].VersionGuid

                                #read DeployConfiguration.applications property and filter out apps who are disabled
                                $applist = $deployconfig.DeploymentConfiguration.UserConfiguration.Applications.application | where-object {$_.enabled -eq $false}

                                if($applist -ne $null)
                                {
                                    #we will add to disabled apps list
                                    $output[$cnenabledpackage].DisabledAppIds = $applist.Id
                                }
                                else
                                {
                                    $output[$cnenabledpackage].DisabledAppIds = $null
                                }
                             }
            
                            #Here a package has custom config for all users
                            #if an application is enabled in deploy config but disabled for all users. add it to disabledapplist
                            if($userconfigcount -eq $output[$cnenabledpackage].Users.count)
                            {
                                #all users have their custom config file. Search for a common application.
                                if($output[$cnenabledpackage].DisabledAppIds -ne $null)                                
                                {
                                    $enabledapps = Compare-Object $output[$cnenabledpackage].AppId $output[$cnenabledpackage].DisabledAppIds -PassThru
                                }
                                else
                                {
                                    $enabledapps = $output[$cnenabledpackage].AppId
                                }

                                #select common applications between enabledlist and prevlist.
                                $output[$cnenabledpackage].DisabledAppIds += 
                                foreach($appid in $prevlist)
                                            {                
                                                $enabledapps | Where-Object {$_ -eq $appid}
                                            }
                            }            
                        }        
                    }
                    #next package
                    $cnenabledpackage ++
                }
                Write-Output $output";

    }
}
