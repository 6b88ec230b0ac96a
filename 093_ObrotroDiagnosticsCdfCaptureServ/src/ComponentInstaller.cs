/*
 * Installs and uninstalls the CDF capture Windows service through the .NET installer framework,
 * driven by parameters from the installer command line (Site, SizeLimit, TrailCount, LogsFolder,
 * SCM). Install first builds the child installer list in Setup and lets the base class run it. It
 * then rewrites default values in the executable's .config file, grants the NetworkService SID and
 * the service's own account access to log folders, provider files and registry keys, and creates
 * flush and rotate shortcuts. The fields filled by Setup are shared by every later step, and
 * TweakConfigFile may extend the logs folder before TweakAcls and CreateShortcuts read it.
 * Uninstall and Rollback undo these steps and swallow each failure so later cleanup still runs,
 * while the nested Win32ServiceInstaller stops and replaces any existing registration of the
 * service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Xml.Linq;
using Obrotro.Diagnostics.CdfCaptureService.Tracing;
using Obrotro.Diagnostics.CdfCaptureService.Utils;
using Obrotro.Diagnostics.Tracing;
using Microsoft.Win32;

namespace Obrotro.Diagnostics.CdfCaptureService
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find and create this class when
    /// they are run against the assembly. Install, Uninstall and Rollback are the entry points
    /// those tools call.
    /// </summary>
    [RunInstaller(true)]
    public class ComponentInstaller : Installer
    {
        /// <summary>
        /// Used both as the registered service name and to build the per-service account name "NT
        /// Service\CdfCaptureService" that TweakAcls grants access to.
        /// </summary>
        public static string ServiceName
        {
            get { return "CdfCaptureService"; }
        }

        public static string ServiceDisplayName
        {
            get { return "Obrotro CDF Capture Service"; }
        }

        public static string ServiceDescription
        {
            get { return "Captures CDF traces from all configured products and components."; }
        }

        /// <summary>
        /// These shortcut names are created by CreateShortcut next to the executable and in the
        /// parent of the logs folder, and Uninstall deletes the copies in that parent folder by the
        /// same names.
        /// </summary>
        private const string FlushLinkFilename = "Flush CDF.lnk";
        private const string RotateLinkFilename = "Rotate CDF.lnk";

        /// <summary>
        /// All four are raw install parameters read by Setup; null or blank means "keep the
        /// default". _logsFolder always ends up non-blank after Setup, and TweakConfigFile may
        /// append a machine subfolder to it.
        /// </summary>
        private string _site;
        private string _sizeLimit;
        private string _trailCount;
        private string _logsFolder;

        /// <summary>
        /// The trace factory is pointed at the console provider type before any installer work
        /// runs, so tracing from this process goes to the console; Setup briefly clears and
        /// restores this same setting.
        /// </summary>
        public ComponentInstaller()
        {
            TraceProviderFactory.ProviderType = typeof(ConsoleProvider).Name;
            Program.SetupDebuggerSupport();
            DebuggerSupport.ConsoleWaitForDebuggerAttached();
        }

        /// <summary>
        /// Setup must run before base.Install because it fills Installers, which the base class
        /// walks. TweakConfigFile must precede TweakAcls and CreateShortcuts because it may rewrite
        /// _logsFolder for UNC paths.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            Setup();
            base.Install(stateSaver);
            TweakConfigFile();
            TweakAcls();
            CreateShortcuts();
        }

        /// <summary>
        /// Rollback does not call Setup; after attempting the base rollback it relaunches
        /// InstallUtil with /u on the service executable, so the full Uninstall path (including
        /// Setup) runs in a new process. Both steps swallow exceptions so a failed rollback never
        /// masks the original install error.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            try { base.Rollback(savedState); }
            catch
            {
                // ignored
            }

            // Failed Installation
            try
            {
                var program = typeof(Program);
                var serviceExePath = program.Assembly.Location;
                InstallUtilHelper.LaunchInstallUtil(serviceExePath,
                    "/u /LogFile= /LogToConsole=true /ShowCallStack", true, true, true);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Setup runs first so the child installers exist for base.Uninstall and _logsFolder is
        /// known for the shortcut cleanup. Each following step sits in its own try block, so one
        /// failure does not stop the rest.
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            Setup();

            try { base.Uninstall(savedState); }
            catch
            {
                // ignored
            }

            try
            {
                // Passing false makes DeleteSubKeyTree skip a missing key instead of throwing.
                Registry.LocalMachine.DeleteSubKeyTree(DebuggerSupport.RegBasePath, false);
            }
            catch
            {
                // ignored
            }

            // The shortcuts were copied to the parent of the logs folder; for example, C:\Logs\CDF
            // resolves to C:\Logs, so C:\Logs\Flush CDF.lnk and C:\Logs\Rotate CDF.lnk are
            // removed. The logs folder itself is left in place.
            var configLogPath = Path.GetFullPath(Path.Combine(_logsFolder, ".."));
            try
            {
                File.Delete(Path.Combine(configLogPath, FlushLinkFilename));
            }
            catch
            {
                // ignored
            }

            try
            {
                File.Delete(Path.Combine(configLogPath, RotateLinkFilename));
            }
            catch
            {
                // ignored
            }

            try
            {
                // Only the Logs folder beside the executable is deleted, recursively, and only if
                // it exists.
                var loggerServiceLogPath = Path.Combine(
                    Path.GetDirectoryName(typeof(Program).Assembly.Location),
                    "Logs");
                if (Directory.Exists(loggerServiceLogPath))
                {
                    Directory.Delete(loggerServiceLogPath, true);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Reads the install parameters and builds the child installer list. Because it adds
        /// installers on each call, it is expected to run once per Install or Uninstall.
        /// </summary>
        private void Setup()
        {
            _site = Context.Parameters["Site"];
            _sizeLimit = Context.Parameters["SizeLimit"];
            _trailCount = Context.Parameters["TrailCount"];
            _logsFolder = Context.Parameters["LogsFolder"];
            // Fallback for LogsFolder: take the directory of TraceProvider.Csv.BaseFilename from
            // the executable's .config. For example, D:\Traces\CdfCapture.csv gives D:\Traces; if
            // that setting is missing or blank, C:\Logs\CDF is used.
            if (string.IsNullOrWhiteSpace(_logsFolder))
            {
                var fileName = GetAppSetting(typeof(Program).Assembly.Location + ".config",
                    "TraceProvider.Csv.BaseFilename");
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    _logsFolder = Path.GetDirectoryName(fileName);
                }

                if (string.IsNullOrWhiteSpace(_logsFolder))
                {
                    _logsFolder = @"C:\Logs\CDF";
                }
            }

            // The trace module installer is constructed while the factory's provider type is null,
            // and the console provider type set in the constructor is restored right after.
            var providerType = TraceProviderFactory.ProviderType;
            TraceProviderFactory.ProviderType = null;
            Installers.Add(new CdfCaptureServiceTraceModuleInstaller());
            TraceProviderFactory.ProviderType = providerType;

            // The service registration is added only when an SCM parameter is present, whatever
            // its value. Without it, only the trace module installer runs.
            if (Context.Parameters.ContainsKey("SCM"))
            {
                // The process installer runs the service as NetworkService, which is why TweakAcls
                // grants rights to the NetworkService SID.
                var winServiceInstaller = new Win32ServiceInstaller
                {
                    Account = ServiceAccount.NetworkService
                };
                winServiceInstaller.Installers.Add(new ServiceInstaller
                {
                    ServiceName = ServiceName,
                    DisplayName = ServiceDisplayName,
                    Description = ServiceDescription,
                    StartType = ServiceStartMode.Automatic
                });
                Installers.Add(winServiceInstaller);
            }
        }

        /// <summary>
        /// Edits the .config as plain text: each Replace matches only the exact shipped default
        /// line, with its quoting and spacing. So a value that was already changed, or a line
        /// formatted differently, is left untouched without any error.
        /// </summary>
        private void TweakConfigFile()
        {
            var appConfigPath = typeof(Program).Assembly.Location + ".config";
            var content = File.ReadAllText(appConfigPath);
            // Site replaces only the default value DDC; a blank parameter keeps the file's current
            // value.
            if (!string.IsNullOrWhiteSpace(_site))
            {
                content = content.Replace(
                    "<add key=\"Site\" value=\"DDC\" />",
                    $"<add key=\"Site\" value=\"{_site}\" />");
            }

            if (!string.IsNullOrWhiteSpace(_sizeLimit))
            {
                content = content.Replace(
                    "<add key=\"TraceProvider.Csv.SizeLimit\" value=\"100\" />",
                    $"<add key=\"TraceProvider.Csv.SizeLimit\" value=\"{_sizeLimit}\" />");
            }

            if (!string.IsNullOrWhiteSpace(_trailCount))
            {
                content = content.Replace(
                    "<add key=\"TraceProvider.Csv.TrailCount\" value=\"2500\" />",
                    $"<add key=\"TraceProvider.Csv.TrailCount\" value=\"{_trailCount}\" />");
            }

            // For a UNC logs folder a per-machine subfolder is appended; for example, \\srv\share
            // becomes \\srv\share\<MachineName>\CDF. This changes _logsFolder for the ACL and
            // shortcut steps that follow.
            if (new Uri(_logsFolder).IsUnc)
            {
                _logsFolder = Path.Combine(_logsFolder, Environment.MachineName + "\\CDF");
            }

            // The CSV and both ETL file names are always retargeted into _logsFolder, even when
            // LogsFolder was not supplied, provided the lines still hold the C:\Logs\CDF defaults.
            content = content.Replace(
                "<add key=\"TraceProvider.Csv.BaseFilename\" value=\"C:\\Logs\\CDF\\CdfCapture.csv\" />",
                $"<add key=\"TraceProvider.Csv.BaseFilename\" value=\"{Path.Combine(_logsFolder, "CdfCapture.csv")}\" />");

            content = content.Replace(
                "<add key=\"CdfAutoLog.LogFileName\" value=\"C:\\Logs\\CDF\\CdfCapture.etl\" />",
                $"<add key=\"CdfAutoLog.LogFileName\" value=\"{Path.Combine(_logsFolder, "CdfCapture.etl")}\" />");
            content = content.Replace(
                "<add key=\"CdfAutoLog.InMemory.LogFileName\" value=\"C:\\Logs\\CDF\\CdfCapture.InMemory.etl\" />",
                $"<add key=\"CdfAutoLog.InMemory.LogFileName\" value=\"{Path.Combine(_logsFolder, "CdfCapture.InMemory.etl")}\" />");
            File.WriteAllText(appConfigPath, content);
        }

        /// <summary>
        /// Loads the config with XElement, which does not keep the original layout, so saving
        /// rewrites the file's formatting. A missing appSettings element is inserted as the first
        /// child of the root, and a missing add element as the first child of appSettings.
        /// </summary>
        private static void SetAppSettingAndLoseFormat(string appConfigPath, string name, string value)
        {
            var doc = XElement.Load(appConfigPath);
            var xElement = doc.Descendants("appSettings").FirstOrDefault();
            if (xElement == null)
            {
                xElement = new XElement("appSettings");
                doc.AddFirst(xElement);
            }

            var add = xElement.Elements()
                .FirstOrDefault(appNode => appNode.Attribute("key").Value == name);
            if (add == null)
            {
                add = new XElement("add", new XAttribute("key", name));
                xElement.AddFirst(add);
            }

            // An existing value attribute is kept; the value is written only when the add element
            // has none.
            if (add.Attribute("value") == null)
            {
                add.SetAttributeValue("value", value);
            }

            doc.Save(appConfigPath);
        }

        /// <summary>
        /// Returns the value attribute of the first add element whose key equals name, or null if
        /// the element or its value attribute is missing. An appSettings element created here
        /// exists only in memory; the file is never saved.
        /// </summary>
        private static string GetAppSetting(string appConfigPath, string name)
        {
            var doc = XElement.Load(appConfigPath);
            var appSettings = doc.Descendants("appSettings").FirstOrDefault();
            if (appSettings == null)
            {
                appSettings = new XElement("appSettings");
                doc.AddFirst(appSettings);
            }

            var add = appSettings.Elements()
                .FirstOrDefault(appNode => appNode.Attribute("key").Value == name);
            if (add == null)
            {
                return null;
            }

            var attribute = add.Attribute("value");
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// Grants access to the NetworkService SID plus the service's own virtual account. If
        /// translating that account name throws, it is dropped, so the identity array may hold only
        /// the NetworkService SID.
        /// </summary>
        private void TweakAcls()
        {
            var wellKnownSidTypes = new[]
            {
                WellKnownSidType.NetworkServiceSid,
            };
            var accountNames = new[]
            {
                @"NT Service\" + ServiceName
            };
            var identityReferences = wellKnownSidTypes
                .Select(identityReference => new SecurityIdentifier(identityReference, null))
                .Concat(accountNames.Select(accountName =>
                    {
                        try
                        {
                            var account = new NTAccount(accountName);
                            return account.Translate(typeof(SecurityIdentifier));
                        }
                        catch
                        {
                            return null;
                        }
                    })
                    .Where(rule => rule != null))
                .ToArray();

            // The configured logs folder and the Logs folder next to the executable are created if
            // needed and given full control, inherited by their contents.
            CreateFolderAndTwakAcls(_logsFolder, identityReferences);
            CreateFolderAndTwakAcls(
                Path.Combine(
                    Path.GetDirectoryName(typeof(Program).Assembly.Location),
                    "Logs"), identityReferences);

            // Both provider JSON files beside the executable are created empty if missing, then
            // given full control.
            OpenOrCreateFileAndTwakAcls(
                Path.Combine(
                    Path.GetDirectoryName(typeof(Program).Assembly.Location),
                    "TraceProviders.json"), identityReferences);

            OpenOrCreateFileAndTwakAcls(
                Path.Combine(
                    Path.GetDirectoryName(typeof(Program).Assembly.Location),
                    "TraceProviders.new.json"), identityReferences);
            
            // Site matching is case-insensitive, so a site of "ddc" enters this block and also the
            // "DDC" block below. "Connector" enters only this block. These two keys get read
            // access only.
            if ("Connector".Equals(_site, StringComparison.OrdinalIgnoreCase) ||
                "Ddc".Equals(_site, StringComparison.OrdinalIgnoreCase))
            {
                // A failure on each key is logged and does not stop the remaining keys from being
                // processed.
                using (var regKey = Registry.LocalMachine.CreateSubKey(
                    @"SOFTWARE\Obrotro\XaXdCloudProxy",
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                    try
                    {
                        if (regKey == null)
                        {
                            throw new InvalidOperationException(
                                $"Cannot open: \"{@"SOFTWARE\Obrotro\XaXdCloudProxy"}\"");
                        }

                        SetRegistryKeyPermission(regKey, identityReferences);
                    }
                    catch (Exception e)
                    {
                        Log.Default.TraceError($"{e}");
                    }
                
                using (var regKey = Registry.LocalMachine.CreateSubKey(
                    @"SOFTWARE\Obrotro\CloudServices\AgentFoundation",
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                    try
                    {
                        if (regKey == null)
                        {
                            throw new InvalidOperationException(
                                $"Cannot open: \"{@"SOFTWARE\Obrotro\CloudServices\AgentFoundation"}\"");
                        }

                        SetRegistryKeyPermission(regKey, identityReferences);
                    }
                    catch (Exception e)
                    {
                        Log.Default.TraceError($"{e}");
                    }
            }

            // For a Vda site the key gets read and write access, and LoggerServiceToken is reset
            // to an empty string on every install.
            if ("Vda".Equals(_site, StringComparison.OrdinalIgnoreCase))
            using (var regKey = Registry.LocalMachine.CreateSubKey(
                @"SOFTWARE\Obrotro\CdfCaptureService\Vda",
                RegistryKeyPermissionCheck.ReadWriteSubTree))
                try
                {
                    if (regKey == null)
                    {
                        throw new InvalidOperationException(
                            $"Cannot open: \"{@"SOFTWARE\Obrotro\CdfCaptureService\Vda"}\"");
                    }

                    SetRegistryKeyPermission(regKey, identityReferences, false, true);
                    regKey.SetValue("LoggerServiceToken", string.Empty);
                }
                catch (Exception e)
                {
                    Log.Default.TraceError($"{e}");
                }

            // For a DDC site this key also gets read and write access, but no values are written
            // to it.
            if ("DDC".Equals(_site, StringComparison.OrdinalIgnoreCase))
            using (var regKey = Registry.LocalMachine.CreateSubKey(
                @"SOFTWARE\Obrotro\CdfCaptureService\Splunk",
                RegistryKeyPermissionCheck.ReadWriteSubTree))
                try
                {
                    if (regKey == null)
                    {
                        throw new InvalidOperationException(
                            $"Cannot open: \"{@"SOFTWARE\Obrotro\CdfCaptureService\Splunk"}\"");
                    }

                    SetRegistryKeyPermission(regKey, identityReferences, false, true);
                }
                catch (Exception e)
                {
                    Log.Default.TraceError($"{e}");
                }

            // Reconciles the registered tracing modules with TraceProviders.json and records the
            // differences in installStatus. The JSON entries are keyed by Name and compared to
            // subkey names ordinally, so the comparison is case-sensitive.
            var knownProviders = GetTraceProviders();
            var installStatus = new Dictionary<string, string>(StringComparer.Ordinal);
            using (var regKey = Registry.LocalMachine.CreateSubKey(
                @"SYSTEM\CurrentControlSet\Control\Obrotro\Tracing\Modules",
                RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                try
                {
                    if (regKey == null)
                    {
                        throw new InvalidOperationException(
                            $"Cannot open: \"{@"SYSTEM\CurrentControlSet\Control\Obrotro\Tracing\Modules"}\"");
                    }

                    // The Modules key also gets EnumerateSubKeys, so the granted identities can
                    // list the provider subkeys, not only read them.
                    SetRegistryKeyPermission(regKey, identityReferences, true);
                }
                catch (Exception e)
                {
                    Log.Default.TraceError($"{e}");
                }

                // Each subkey gets read access. A subkey whose name matches a JSON provider is
                // removed from knownProviders; one with no match is recorded as "ADD".
                foreach (var providerGuid in regKey.GetSubKeyNames())
                {
                    using (var providerKey = regKey.CreateSubKey(
                        providerGuid,
                        RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        try
                        {
                            if (providerKey == null)
                            {
                                throw new InvalidOperationException(
                                    $"Cannot open: \"{@"SYSTEM\CurrentControlSet\Control\Obrotro\Tracing\Modules"}\\{providerGuid}\"");
                            }

                            SetRegistryKeyPermission(providerKey, identityReferences);
                        }
                        catch (Exception e)
                        {
                            Log.Default.TraceError($"{e}");
                        }

                        if (knownProviders.ContainsKey(providerGuid))
                        {
                            // For a matched provider with Capture set, ReferenceCount is written
                            // as 1 when it is missing or not stored as a DWORD (an int). For
                            // example, a string "1" is replaced, while an existing DWORD 3 is
                            // kept.
                            if (knownProviders[providerGuid].Capture)
                            {
                                var value = providerKey.GetValue("ReferenceCount");
                                if (value == null || !(value is int))
                                {
                                    providerKey.SetValue("ReferenceCount", 1);
                                }
                            }
                            knownProviders.Remove(providerGuid);
                        }
                        else
                        {
                            installStatus.Add(providerGuid, "ADD");
                        }
                    }
                }

                // Providers still left were not found in the registry; they are recorded as
                // "REMOVE" only when Capture is set and their Guid is null or empty, and all
                // others are dropped without a record.
                if (knownProviders.Count > 0)
                {
                    foreach (var newProviderGuids in knownProviders.Keys)
                    {
                        if (knownProviders[newProviderGuids].Capture)
                        {
                            if (string.IsNullOrEmpty(knownProviders[newProviderGuids].Guid))
                            {
                                installStatus.Add(newProviderGuids, "REMOVE");
                            }
                        }
                    }
                    knownProviders.Clear();
                }

                // An empty result is written as {"Difference":"NONE"}, so the diff file always
                // holds at least one entry.
                if (installStatus.Count == 0)
                {
                    installStatus.Add("Difference", "NONE");
                }
                // The simple dictionary format writes a flat JSON object such as
                // {"MyModule":"ADD"} instead of an array of key/value pairs. The file is
                // overwritten on each install.
                var serializer = new DataContractJsonSerializer(
                    typeof(Dictionary<string, string>),
                    new DataContractJsonSerializerSettings
                    {
                        UseSimpleDictionaryFormat = true
                    });
                using (var stream = File.Create(Path.Combine(
                    Path.GetDirectoryName(typeof(Program).Assembly.Location), "TraceProviders.Diff.json")))
                {
                    serializer.WriteObject(stream, installStatus);
                }
            }
        }

        /// <summary>
        /// Returns an empty dictionary if TraceProviders.json is missing. Providers with a null
        /// Name are skipped. Any read or parse error is logged and the entries gathered so far are
        /// returned; a duplicate Name, for example, throws in Add and keeps only the entries before
        /// it.
        /// </summary>
        private Dictionary<string, TraceProviderSetting> GetTraceProviders()
        {
            var providers = new Dictionary<string, TraceProviderSetting>(StringComparer.Ordinal);
            try
            {
                var jsonPath =
                    Path.Combine(
                        Path.GetDirectoryName(typeof(Program).Assembly.Location),
                        "TraceProviders.json");
                if (File.Exists(jsonPath))
                {
                    CdfCaptureConfig config;
                    using (var stream = File.OpenRead(jsonPath))
                    {
                        var serializer = new DataContractJsonSerializer(typeof(CdfCaptureConfig));
                        config = (CdfCaptureConfig) serializer.ReadObject(stream);
                    }

                    if (config.Providers != null)
                    {
                        foreach (var provider in config.Providers)
                        {
                            if (provider.Name != null)
                            {
                                providers.Add(provider.Name, provider);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Default.TraceError($"{e}");
            }

            return providers;
        }

        /// <summary>
        /// Every rule grants ReadKey, adds EnumerateSubKeys and WriteKey when asked, and is
        /// inherited by subkeys and values. Canonicalizing first matters because the managed ACL
        /// API rejects changes to a DACL that is not in canonical order.
        /// </summary>
        private static void SetRegistryKeyPermission(
            RegistryKey registryKey,
            IdentityReference[] identityReferences,
            bool bEnumerateSubKeys = false,
            bool write = false)
        {
            var registrySecurity = registryKey.GetAccessControl();

            CanonicalizeDacl(registrySecurity);
            foreach (var identityReference in identityReferences)
            {
                var registryAccessRule = new RegistryAccessRule(
                    identityReference,
                    RegistryRights.ReadKey | (bEnumerateSubKeys ? RegistryRights.EnumerateSubKeys : 0) |
                    (write ? RegistryRights.WriteKey : 0),
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);
                registrySecurity.AddAccessRule(registryAccessRule);
            }
            // The second pass reorders the DACL once more after the new allow rules were added,
            // before it is written back to the key.
            CanonicalizeDacl(registrySecurity);

            registryKey.SetAccessControl(registrySecurity);
        }

        /// <summary>
        /// FileMode.OpenOrCreate never truncates, so existing provider settings are kept, and a
        /// missing file is created with zero length. If creation fails, the error is ignored here,
        /// but GetAccessControl below then throws to the caller.
        /// </summary>
        private static void OpenOrCreateFileAndTwakAcls(string fileName, IdentityReference[] identityReferences)
        {
            try
            {
                using (var fileStream = new FileStream(fileName,
                    FileMode.OpenOrCreate,
                    FileAccess.Write,
                    FileShare.ReadWrite,
                    1,
                    FileOptions.None))
                {
                    //Ensure the file exists with write permission.
                }
            }
            catch
            {
                // ignored
            }

            var fileSecurity = File.GetAccessControl(fileName);
            CanonicalizeDacl(fileSecurity);

            foreach (var identityReference in identityReferences)
            {
                // File rules use no inheritance flags, since a file has no children; each identity
                // gets full control.
                var fileSystemAccessRule = new FileSystemAccessRule(
                    identityReference,
                    FileSystemRights.FullControl,
                    InheritanceFlags.None,
                    PropagationFlags.None,
                    AccessControlType.Allow);
                fileSecurity.AddAccessRule(fileSystemAccessRule);
            }
            CanonicalizeDacl(fileSecurity);

            File.SetAccessControl(fileName, fileSecurity);
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder exists. If creation fails, GetAccessControl
        /// below surfaces the error. The full-control rules are inherited by subfolders and files.
        /// </summary>
        private static void CreateFolderAndTwakAcls(string serviceLogs, IdentityReference[] identityReferences)
        {
            try
            {
                Directory.CreateDirectory(serviceLogs);
            }
            catch
            {
                // ignored
            }

            var directorySecurity = Directory.GetAccessControl(serviceLogs);
            CanonicalizeDacl(directorySecurity);

            foreach (var identityReference in identityReferences)
            {
                var fileSystemAccessRule = new FileSystemAccessRule(
                    identityReference,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);
                directorySecurity.AddAccessRule(fileSystemAccessRule);
            }
            CanonicalizeDacl(directorySecurity);

            Directory.SetAccessControl(serviceLogs, directorySecurity);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions",
            Justification = "BIS code.")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId = "Microsoft.Security.Bishop.Acls.AcrCustomModule.Acls.CommonUtility.ShowErrorMessageBox(System.String,System.String)",
            Justification = "Used in an intermediate tool, not shipped product.")]
        [SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocalsByRefactoringAndOrUsePropertyBags",
            Justification = "BIS code.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "BIS code.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Handled.")]
        [SuppressMessage("Microsoft.Security", "CA3000:DoNotUseGetAccessControl",
            Justification = "BIS code.")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "BIS code.")]
        [SuppressMessage("Microsoft.Performance", "CA1806", Justification = "Copied code.")]
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification = "Copied code.")]
        [SuppressMessage("Microsoft.Performance", "CA1808:AvoidCallsThatBoxValueTypes", Justification = "Copied code.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Copied code")]
        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "Copied code.")]
        private static void CanonicalizeDacl(NativeObjectSecurity objectSecurity)
        {
            // Returns at once when the DACL is already canonical. Otherwise it rebuilds the DACL
            // from its SDDL text in the order explicit deny, explicit deny-object, explicit allow,
            // explicit allow-object, then inherited. Order within each group is kept.
            if (objectSecurity == null)
            {
                throw new ArgumentNullException(nameof(objectSecurity));
            }
            if (objectSecurity.AreAccessRulesCanonical)
            {
                return; // DACL is already in standard form - return.
            }

            // DACL was not in standard form - canonicalize to standard form.

            var descriptor =
                new RawSecurityDescriptor(objectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access));
            var explicitDenys = new List<GenericAce>();
            var explicitAllows = new List<GenericAce>();
            var inheritedAllows = new List<GenericAce>();
            var explicitDenyObjects = new List<GenericAce>();
            var explicitAllowObjects = new List<GenericAce>();

            // Get all entries
            var enumerator = descriptor.DiscretionaryAcl.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var genericAce = enumerator.Current;
                // Every inherited entry lands in this one list whatever its type, so inherited
                // entries keep their relative order at the end.
                if ((genericAce.AceFlags & AceFlags.Inherited) == AceFlags.Inherited)
                {
                    // Inherited
                    inheritedAllows.Add(genericAce);
                }
                else
                {
                    // Explicit entry
                    switch (genericAce.AceType)
                    {
                        case AceType.AccessAllowed:
                            explicitAllows.Add(genericAce);
                            break;

                        case AceType.AccessDenied:
                            explicitDenys.Add(genericAce);
                            break;

                        case AceType.AccessAllowedObject:
                            explicitAllowObjects.Add(genericAce);
                            break;

                        case AceType.AccessDeniedObject:
                            explicitDenyObjects.Add(genericAce);
                            break;
                    }
                }
            }

            // The new ACL has the same revision and starts with capacity for the same number of
            // entries. aceIndex counts the entries inserted, across the five group lists in the
            // order shown.
            int aceIndex = 0;
            var newDacl = new RawAcl(descriptor.DiscretionaryAcl.Revision, descriptor.DiscretionaryAcl.Count);

            explicitDenys.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            explicitDenyObjects.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            explicitAllows.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            explicitAllowObjects.ForEach(x => newDacl.InsertAce(aceIndex++, x));

            inheritedAllows.ForEach(x => newDacl.InsertAce(aceIndex++, x));

            // Explicit entries of any type outside the four handled cases were not collected, so
            // the count falls short. In that case the DACL is left unchanged rather than written
            // with entries missing.
            if (aceIndex != descriptor.DiscretionaryAcl.Count)
            {
                // This is a safety measure - all entries should be canonical and not undefined.
                // But if they are not canonical, then don't set the new order.
                return;
            }

            // Set new order
            descriptor.DiscretionaryAcl = newDacl;
            // The reordered DACL is written back through SDDL, limited to the access section, so
            // owner, group and audit settings are not touched.
            objectSecurity.SetSecurityDescriptorSddlForm(descriptor.GetSddlForm(AccessControlSections.Access),
                AccessControlSections.Access);
        }

        /// <summary>
        /// Each shortcut runs the service executable with a command switch, /flush or /rotate, and
        /// uses a different icon index from SHELL32.dll.
        /// </summary>
        private void CreateShortcuts()
        {
            CreateShortcut(
                FlushLinkFilename, 
                "/flush",
                "Flushes CDF Capture Service's buffers and writes to disk a snapshot of the current active .csv log file.",
                249);
            CreateShortcut(
                RotateLinkFilename,
                "/rotate",
                "Causes CDF Capture Service to start writing to a new file.",
                238);
        }

        /// <summary>
        /// Creates a shortcut next to the executable and copies it to the parent of the logs folder.
        /// </summary>
        private void CreateShortcut(string linkFilename, string arguments, string description, int iconId)
        {
            // ShellLink is a COM object created through interop; it is set up through IShellLink
            // and then saved through its IPersistFile interface.
            var shellLink = (IShellLink)new ShellLink();

            shellLink.SetDescription(description);
            shellLink.SetPath(typeof(Program).Assembly.Location);
            shellLink.SetWorkingDirectory(Path.GetDirectoryName(typeof(Program).Assembly.Location));
            shellLink.SetArguments(arguments);
            shellLink.SetShowCmd(7);

            shellLink.SetIconLocation(
                @"%SystemRoot%\system32\SHELL32.dll",
                iconId);

            // Save the shortcut as a file (LNK).
            var persistFile = (System.Runtime.InteropServices.ComTypes.IPersistFile)shellLink;
            var shortcutPath = Path.Combine(
                Path.GetDirectoryName(typeof(Program).Assembly.Location),
                linkFilename);
            // The primary shortcut is saved next to the executable, overwriting any earlier one; a
            // failure here propagates and fails the install.
            persistFile.Save(shortcutPath, false);
            
            try
            {
                // The copy goes to the parent of _logsFolder (for C:\Logs\CDF, that is C:\Logs),
                // overwriting any existing file; copy errors are ignored.
                var configLogPath = Path.GetFullPath(Path.Combine(_logsFolder, ".."));
                File.Copy(shortcutPath, Path.Combine(configLogPath, linkFilename), true);
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Registers the Windows service process. Install stops any running instance and deletes an
    /// existing registration with the same name before the base class creates the new one, so
    /// reinstalling over an existing service does not fail on a duplicate name.
    /// </summary>
    class Win32ServiceInstaller : ServiceProcessInstaller
    {

        public string CommandLineArgs { get; set; }

        public override void Install(IDictionary stateSaver)
        {
            EnsureStopped(GetServiceInstaller().ServiceName);

            if (ServiceControlManager.IsServiceInstalled(null, GetServiceInstaller().ServiceName, false))
                ServiceControlManager.DeleteService(null, GetServiceInstaller().ServiceName, false);
            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            EnsureStopped(GetServiceInstaller().ServiceName);
            base.Uninstall(savedState);
        }

        /// <summary>
        /// The service name comes from the first ServiceInstaller child. Setup always adds exactly
        /// one, and without one this throws.
        /// </summary>
        private ServiceInstaller GetServiceInstaller()
        {
            foreach (var installer in Installers)
            {
                if (installer is ServiceInstaller serviceInstaller)
                {
                    return serviceInstaller;
                }
            }

            throw new InvalidOperationException("Cannot find service installer.");
        }

        /// <summary>
        /// Does nothing if the service is not installed or is already stopped. Otherwise it asks
        /// the service to stop, waiting up to 30 seconds; a failure to stop is logged to the
        /// install context and not rethrown, so install or uninstall continues.
        /// </summary>
        private void EnsureStopped(string serviceName)
        {
            // Stop prior Service if any.
            if (!ServiceControlManager.IsServiceInstalled(null, serviceName, true)) return;

            if (!ServiceControlManager.IsServiceStopped(null, serviceName, TimeSpan.Zero, true))
            {
                Context.LogMessage("");
                Context.LogMessage("Stopping service...");
                try
                {
                    ServiceControlManager.StopService(null, serviceName, TimeSpan.FromSeconds(30), false);
                    Context.LogMessage("Service stopped.");
                }
                catch (Exception exception)
                {
                    Context.LogMessage(exception.ToString());
                }
            }
        }
    }
}
