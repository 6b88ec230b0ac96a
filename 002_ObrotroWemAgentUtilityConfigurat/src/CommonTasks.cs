/*
 * Static helpers for agent configuration steps: they persist or delete an RSA key pair, edit a
 * registry list of session modules, generate or remove native images for a fixed set of agent
 * executables, add and delete named firewall rules, start and stop Windows services, and read or
 * write values under HKEY_LOCAL_MACHINE. External programs (sc, netsh, ngen) all go through
 * InvokeCommand, which blocks until the child exits. The install directory and local cache
 * directory are resolved from the registry on each access, with a fallback when the registry holds
 * nothing. Most public methods catch their own exceptions, log them through Logger and return 0
 * for success and 1 for failure, with Errors.INVALID_OPTIONS for rejected arguments; some of them
 * report only launch failures and not the child's exit code. The only shared state is constants,
 * so the methods can be called in any order.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Obrotro.Wem.AgentUtility.Configuration
{
    class CommonTasks
    {
        /// <summary>
        /// Subkey paths relative to HKEY_LOCAL_MACHINE, the root every registry helper here opens
        /// under. Within this class only AgentControlKey is read, by AgentInstallDir and
        /// AgentLocalCacheDir.
        /// </summary>
        public const string AgentConfigKey = @"SOFTWARE\Policies\Dravenor\Agent Host";
        public const string AgentControlKey = @"SYSTEM\CurrentControlSet\Control\Dravenor\Agent Host";

        /// <summary>
        /// Registry value names. None of them is read by the methods of this class itself.
        /// </summary>
        public const string InfrastructureServer = @"BrokerSvcName";
        public const string AgentServicePort = @"BrokerSvcPort";
        public const string CachedDataSyncPort = @"CachedDataSyncPort";
        public const string ObrotroCloudConnectors = @"CloudConnectorList";
        public const string VUEMAppCmdExtraSyncDelay = @"VUEMAppCmdExtraLaunchDelay";

        public const string AgentCacheSyncPort = @"BrokerSvcSyncPort";

        public const int DefaultAgentServicePort = 8286;
        public const int DefaultCachedDataSyncPort = 8288;
        public const int DefaultVUEMAppCmdDelay = 0;

        public const int DefaultAgentCacheSyncPort = 8285;

        public const string CloudAgent = "CloudAgent";

        /// <summary>
        /// A value under AgentControlKey. When it is non-empty, it replaces the default local cache
        /// folder in AgentLocalCacheDir.
        /// </summary>
        public const string AgentCacheAlternateLocation = "AgentCacheAlternateLocation";

        /// <summary>
        /// The key edited by the LogoffCheckSysModules helpers. LogoffCheckName is the value inside
        /// it, and UIAgentFileName is the entry those helpers add or remove.
        /// </summary>
        const string ObrotroTwiKey = @"SYSTEM\CurrentControlSet\Control\Obrotro\wfshell\TWI";
        const string LogoffCheckName = "LogoffCheckSysModules";
        const string UIAgentFileName = @"VUEMUIAgent.exe";

        /// <summary>
        /// This is in seconds and is turned into a TimeSpan for each service wait. A hung service
        /// therefore holds a caller for at most this long per wait.
        /// </summary>
        const int ServiceWaitTimeout = 30;
        const string AgentHostSvcName = @"WemAgentSvc";
        const string WemLogonSvcName = @"WemLogonSvc";

        const string AgentSvcFileName = @"Obrotro.Wem.Agent.Service";

        /// <summary>
        /// CreateAgentRSAKey and RemoveAgentRSAKey share this container name, so removal finds the
        /// key that creation persisted. AgentKeySize is in bits.
        /// </summary>
        const string AgentKeyContainerName = @"2F4F1111-AF1A-4002-9B94-ABE1A6D16323";
        const int AgentKeySize = 4096;

        /// <summary>
        /// Creates or opens the named CSP container and marks its key persistent, so the 4096-bit
        /// pair outlives the provider object. If a container with this name already exists, the
        /// provider loads that key instead of generating a new one; InstallExecutor calls
        /// RemoveAgentRSAKey first for this reason. Returns 0 on success, or 1 after logging any
        /// exception.
        /// </summary>
        public static int CreateAgentRSAKey()
        {
            try
            {
                var cspParams = new CspParameters();
                cspParams.KeyContainerName = AgentKeyContainerName;
                // NoPrompt keeps the provider from showing UI. No machine-store flag is set, so
                // the container lives in the key store of the account running the process.
                cspParams.Flags = CspProviderFlags.NoPrompt;
                using (var cspRSA = new RSACryptoServiceProvider(AgentKeySize, cspParams))
                {
                    cspRSA.PersistKeyInCsp = true;
                }
                return 0;
            }
            catch(Exception e)
            {
                Logger.LogException(
                    string.Format("Failed to create agent local key pair. Exception: {0}", e),
                    MethodBase.GetCurrentMethod().Name);
            }
            return 1;
        }
        /// <summary>
        /// UseExistingKey makes the constructor throw when no container exists, rather than
        /// creating one. Setting PersistKeyInCsp to false and then calling Clear removes the key
        /// from the container. Every path returns 0, including a missing container or any other
        /// exception, so callers cannot tell a removal from a case with nothing to remove.
        /// </summary>
        public static int RemoveAgentRSAKey()
        {
            try
            {
                var cspParams = new CspParameters();
                cspParams.KeyContainerName = AgentKeyContainerName;
                cspParams.Flags = CspProviderFlags.UseExistingKey | CspProviderFlags.NoPrompt;
                using (var cspRSA = new RSACryptoServiceProvider(cspParams))
                {
                    cspRSA.PersistKeyInCsp = false;
                    cspRSA.Clear();
                }
                return 0;
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Sets the service to start automatically through sc; sc only parses "start= auto" with
        /// the space after the equals sign. The sc exit code is not checked, so only a failure to
        /// launch sc is logged.
        /// </summary>
        public static void ConfigSENSService()
        {
            try
            {
                InvokeCommand("sc", "config SENS start= auto");
            }
            catch (Exception ex)
            {
                Logger.LogException(
                    string.Format("Failed to configure SENS service. Exception: {0}", ex),
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Starts the service only when it reports Stopped; any other state, including pending or
        /// paused, is left alone. A wait that exceeds ServiceWaitTimeout throws, and that exception
        /// is logged and swallowed, as is the one for a missing service.
        /// </summary>
        public static void StartSENSService()
        {
            try
            {
                using (var svc = new ServiceController("SENS"))
                {
                    if(svc.Status == ServiceControllerStatus.Stopped)
                    {
                        svc.Start();
                        svc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(ServiceWaitTimeout));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(
                    string.Format("Failed to start SENS service. Exception: {0}", ex),
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Unlike StartSENSService, this issues Start without waiting, so the service may still be
        /// starting when the method returns.
        /// </summary>
        public static void StartNetlogonService()
        {
            const string NetlogonSvcName = "Netlogon";

            try
            {
                using (var svc = new ServiceController(NetlogonSvcName))
                {
                    if (svc.Status == ServiceControllerStatus.Stopped)
                    {
                        Logger.LogInfo("Netlogon service stopped. Starting Netlogon service...", MethodBase.GetCurrentMethod().Name);
                        svc.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(
                    string.Format("Cannot start Netlogon service. Error: {0}", ex),
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Adds UIAgentFileName to the module list under the key. The check is case-insensitive, so
        /// an existing "vuemuiagent.exe" counts as present and nothing is written. Returns 0 on
        /// success, when the key is absent, or when the entry is already there; it returns 1 only
        /// after an exception.
        /// </summary>
        public static int AddLogoffCheckSysModules()
        {
            var ret = 0;
            try
            {
                // The key is opened writable because SetLogoffCheckSysModules writes back through
                // this same handle. A missing key yields null rather than an exception.
                using (var twiKey = Registry.LocalMachine.OpenSubKey(ObrotroTwiKey, true))
                {
                    if (twiKey == null)
                    {
                        Logger.LogInfo("Registry key not found. Skip.", MethodBase.GetCurrentMethod().Name);
                        return ret;
                    }

                    var modList = GetLogoffCheckSysModules(twiKey);
                    // Matching ignores case but nothing else. Entries are not trimmed, so an entry
                    // stored with a leading space is not seen as a match.
                    if (!modList.Any(s => string.Equals(s, UIAgentFileName, StringComparison.OrdinalIgnoreCase)))
                    {
                        modList.Add(UIAgentFileName);
                        SetLogoffCheckSysModules(twiKey, modList);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(
                    string.Format("Failed to add user session agent to LogoffCheckSysModules. Exception: {0}", ex),
                    MethodBase.GetCurrentMethod().Name);
                ret = 1;
            }
            return ret;
        }

        /// <summary>
        /// Removes every case-insensitive occurrence and rewrites the value only if at least one
        /// was found. Removing the last entry writes an empty array or empty string rather than
        /// deleting the value. The return codes are the same as in AddLogoffCheckSysModules.
        /// </summary>
        public static int RemoveLogoffCheckSysModules()
        {
            var ret = 0;
            try
            {
                using (var twiKey = Registry.LocalMachine.OpenSubKey(ObrotroTwiKey, true))
                {
                    if (twiKey == null)
                    {
                        Logger.LogInfo("Registry key not found. Skip.", MethodBase.GetCurrentMethod().Name);
                        return ret;
                    }

                    var modList = GetLogoffCheckSysModules(twiKey);
                    if (modList.Any(s => string.Equals(s, UIAgentFileName, StringComparison.OrdinalIgnoreCase)))
                    {
                        modList.RemoveAll(s => string.Equals(s, UIAgentFileName, StringComparison.OrdinalIgnoreCase));
                        SetLogoffCheckSysModules(twiKey, modList);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(
                    string.Format("Failed to remove user session agent from LogoffCheckSysModules. Exception: {0}", ex),
                    MethodBase.GetCurrentMethod().Name);
                ret = 1;
            }
            return ret;
        }

        /// <summary>
        /// The registry type depends on GetXAVer. Only the exact result "6.0.0" writes
        /// REG_MULTI_SZ. Every other result writes a comma-joined REG_SZ, including an empty string
        /// from a missing or unreadable version; for example, ["a.exe", "VUEMUIAgent.exe"] becomes
        /// "a.exe,VUEMUIAgent.exe".
        /// </summary>
        static void SetLogoffCheckSysModules(RegistryKey regKey, List<string> modList)
        {
            Logger.LogInfo(
                string.Format("Setting new LogoffCheckSysModules: {0}", string.Join(",", modList)),
                MethodBase.GetCurrentMethod().Name);

            var ver = GetXAVer();
            if(string.Equals(ver, "6.0.0", StringComparison.OrdinalIgnoreCase))
            {
                Logger.LogInfo("Setting LogoffCheckSysModules as multi-string.", MethodBase.GetCurrentMethod().Name);
                regKey.SetValue(LogoffCheckName, modList.ToArray(), RegistryValueKind.MultiString);
            }
            else
            {
                Logger.LogInfo("Setting LogoffCheckSysModules as string.", MethodBase.GetCurrentMethod().Name);
                regKey.SetValue(LogoffCheckName, string.Join(",", modList));
            }
        }

        /// <summary>
        /// Reads the current list in either format. REG_MULTI_SZ is copied entry by entry; any
        /// other kind is converted with ToString and split on commas. A missing value, an empty
        /// string or an empty array gives an empty list, and each call returns a new list that the
        /// caller may modify.
        /// </summary>
        static List<string> GetLogoffCheckSysModules(RegistryKey regKey)
        {
            var modList = new List<string>();
            var val = regKey.GetValue(LogoffCheckName);
            if (val != null)
            {
                var kind = regKey.GetValueKind(LogoffCheckName);
                Logger.LogInfo(
                    string.Format("Current LogoffCheckSysModules value type: {0}", kind),
                    MethodBase.GetCurrentMethod().Name);
                if (kind == RegistryValueKind.MultiString)
                {
                    var arr = val as string[];
                    if(arr != null)
                    {
                        modList.AddRange(arr);
                    }
                }
                else
                {
                    var str = val.ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        var arr = str.Split(',');
                        modList.AddRange(arr);
                    }
                }
            }
            Logger.LogInfo(
                string.Format("Current LogoffCheckSysModules: {0}", string.Join(",", modList)),
                MethodBase.GetCurrentMethod().Name);
            return modList;
        }

        /// <summary>
        /// Reads NewProductVersion and maps two values: "4.6" becomes "4.5" and "5.1" becomes
        /// "5.0.0", while all others pass through unchanged. A missing key or value yields an empty
        /// string, and so does any exception, such as a non-string value failing the cast.
        /// </summary>
        static string GetXAVer()
        {
            try
            {
                var ver = string.Empty;
                using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Obrotro", false))
                {
                    if(key != null)
                    {
                        var pdv = (string)key.GetValue("NewProductVersion");
                        if(!string.IsNullOrEmpty(pdv))
                        {
                            ver = pdv;
                        }
                    }
                }
                // The switch compares whole strings, so "5.1.0" does not match "5.1" and is
                // returned as read.
                switch(ver)
                {
                    case "4.6":
                        ver = "4.5"; break;
                    case "5.1":
                        ver = "5.0.0"; break;
                }
                Logger.LogInfo(
                    "Detected XenApp version: " + ver, 
                    MethodBase.GetCurrentMethod().Name);
                return ver;
            }
            catch (Exception ex)
            {
                Logger.LogException(
                    string.Format("Failed to detect XenApp version. Exception: {0}", ex),
                    MethodBase.GetCurrentMethod().Name);
                return string.Empty;
            }
        }

        /// <summary>
        /// File names relative to AgentInstallDir that both Ngen methods loop over. A name that is
        /// missing on disk is skipped by NgenInstall but still passed to ngen by NgenUninstall.
        /// </summary>
        static readonly string[] AgentAssemblies = new string[]
        {
           @"Agent Log Parser.exe",
           @"AgentCacheUtility.exe",
           @"AgentGroupPolicyUtility.exe",
           @"ExecutableTaskUtility.exe",
           @"AppsMgmtUtil.exe",
           @"Obrotro.Wem.Agent.LogonService.exe",
           @"Obrotro.Wem.Agent.Service.exe",
           @"Obrotro.Wem.DBSync.Client.Agent.exe",
           @"PrnsMgmtUtil.exe",
           @"VUEMAppCmd.exe",
           @"VUEMAppCmdDbg.exe",
           @"VUEMAppHide.exe",
           @"VUEMCmdAgent.exe",
           @"VUEMMaintMsg.exe",
           @"VUEMRSAV.exe",
           @"VUEMUIAgent.exe"
        };

        /// <summary>
        /// Runs the ngen.exe of the current runtime once per assembly and keeps going after any
        /// failure. The result becomes 1 only when building a path or launching ngen throws; a
        /// nonzero ngen exit code is logged by InvokeCommand but does not change the result.
        /// </summary>
        public static int NgenInstall()
        {
            var ret = 0;
            var nativeCompiler = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), @"ngen.exe");
            foreach (var assembly in AgentAssemblies)
            {
                try
                {
                    var assemblyFilePath = Path.Combine(AgentInstallDir, assembly);
                    if (!File.Exists(assemblyFilePath))
                    {
                        Logger.LogWarning(
                            @"Assembly file """ + assemblyFilePath + @""" not found.",
                            MethodBase.GetCurrentMethod().Name);
                        continue;
                    }
                    // The path is quoted because install folders and names such as "Agent Log
                    // Parser.exe" can contain spaces.
                    var arguments = @"install """ + assemblyFilePath + @""" /queue:1";
                    InvokeCommand(nativeCompiler, arguments);
                }
                catch (Exception e)
                {
                    Logger.LogException(
                        string.Format("Failed to call ngen to generate native images. Exception: {0}", e),
                        MethodBase.GetCurrentMethod().Name);
                    ret = 1;
                }
            }
            return ret;
        }

        /// <summary>
        /// Asks ngen to remove each image without checking that the file exists. As in NgenInstall,
        /// only exceptions set the result to 1.
        /// </summary>
        public static int NgenUninstall()
        {
            var ret = 0;
            var nativeCompiler = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), @"ngen.exe");
            foreach (var assembly in AgentAssemblies)
            {
                try
                {
                    var assemblyFilePath = Path.Combine(AgentInstallDir, assembly);
                    var arguments = @"uninstall """ + assemblyFilePath + @"""";
                    InvokeCommand(nativeCompiler, arguments);
                }
                catch (Exception e)
                {
                    Logger.LogException(
                        string.Format("Failed to call ngen to delete native images. Exception: {0}", e),
                        MethodBase.GetCurrentMethod().Name);
                    ret = 1;
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses a non-empty AgentLocation value under AgentControlKey if there is one; otherwise it
        /// uses the folder of the executing assembly. CodeBase is a URI string, so it is converted
        /// with Uri.LocalPath, which also decodes escapes such as %20, before the directory is
        /// taken. The registry is read again on every access.
        /// </summary>
        public static string AgentInstallDir
        {
            get
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(AgentControlKey, false))
                {
                    if (regKey != null)
                    {
                        var data = (string)regKey.GetValue("AgentLocation");
                        if (!string.IsNullOrEmpty(data))
                        {
                            return data;
                        }
                    }
                }
                return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            }
        }

        /// <summary>
        /// Starts the program directly, without the shell or a window, then blocks until it exits
        /// and returns its exit code. If the program cannot be found or started, Start throws and
        /// the exception reaches the caller's catch. There is no timeout, so a child that never
        /// exits blocks the caller.
        /// </summary>
        static int InvokeCommand(string process, string options)
        {
            var cmd = new System.Diagnostics.Process()
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = process,
                    Arguments = options,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            Logger.LogInfo(
                @"Calling command: " + Path.GetFileNameWithoutExtension(process) + @" " + options,
                MethodBase.GetCurrentMethod().Name);
            cmd.Start();
            cmd.WaitForExit();
            Logger.LogInfo(string.Format("Command exit code: {0}", cmd.ExitCode), MethodBase.GetCurrentMethod().Name);
            return cmd.ExitCode;
        }

        /// <summary>
        /// netsh deletes every rule with this name. Its exit code is ignored, so a missing rule
        /// still returns 0, and only an exception when launching returns 1.
        /// </summary>
        public static int RemoveInboundFirewallRule()
        {
            var ret = 0;
            try
            {
                var options = @"advfirewall firewall delete rule name=""Dravenor Agent In""";
                InvokeCommand(@"netsh", options);
            }
            catch(Exception e)
            {
                Logger.LogException(
                    string.Format("Failed to remove inbound firewall rule. Exception: {0}", e),
                    MethodBase.GetCurrentMethod().Name);
                ret = 1;
            }
            return ret;
        }

        /// <summary>
        /// Deletes any earlier rule with the same name first, because netsh accepts several rules
        /// under one name and running this again would otherwise stack duplicates. The result of
        /// the removal is ignored. The add counts as failed (1) on a nonzero netsh exit code or an
        /// exception.
        /// </summary>
        public static int AddInboundFirewallRule()
        {
            var ret = 0;

            Logger.LogInfo("Removing previous inbound firewall rule...", MethodBase.GetCurrentMethod().Name);
            RemoveInboundFirewallRule();

            try
            {
                var options = @"advfirewall firewall add rule name=""Dravenor Agent In"" protocol=TCP dir=in localport=49752 action=allow";
                if(InvokeCommand(@"netsh", options) != 0)
                {
                    ret = 1;
                }
            }
            catch(Exception e)
            {
                Logger.LogException(
                    string.Format("Failed to add inbound firewall rule. Exception: {0}", e),
                    MethodBase.GetCurrentMethod().Name);
                ret = 1;
            }
            return ret;
        }

        public static int RemoveOutboundFirewallRule()
        {
            var ret = 0;
            try
            {
                var options = @"advfirewall firewall delete rule name=""Dravenor Agent Out""";
                InvokeCommand(@"netsh", options);
            }
            catch(Exception e)
            {
                Logger.LogException(
                    string.Format("Failed to remove outbound firewall rule. Exception: {0}", e),
                    MethodBase.GetCurrentMethod().Name);
                ret = 1;
            }
            return ret;
        }

        public static bool IsValidAddress(string addr)
        {
            if (string.IsNullOrWhiteSpace(addr))
            {
                return false;
            }

            var hostType = Uri.CheckHostName(addr);
            if (hostType == UriHostNameType.Dns ||
                hostType == UriHostNameType.IPv4 ||
                hostType == UriHostNameType.IPv6)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The range is 1 to 65535 inclusive, so 0, negative numbers and 65536 all fail.
        /// </summary>
        public static bool IsValidPort(int port)
        {
            return port > 0 && port <= 65535;
        }

        /// <summary>
        /// Checks both ports before touching the firewall and returns Errors.INVALID_OPTIONS (-3)
        /// if either is out of range, leaving any existing rule in place. Otherwise it replaces the
        /// named outbound rule with one that allows TCP to both remote ports; agentPort 8286 with
        /// syncPort 8285 gives "remoteport=8285,8286". Returns 1 on a nonzero netsh exit code or an
        /// exception.
        /// </summary>
        public static int AddOutboundFirewallRule(int agentPort, int syncPort)
        {
            var ret = 0;

            if (!IsValidPort(agentPort) || !IsValidPort(syncPort))
            {
                return Errors.INVALID_OPTIONS;
            }

            Logger.LogInfo("Removing previous outbound firewall rules...", MethodBase.GetCurrentMethod().Name);
            RemoveOutboundFirewallRule();

            try
            {
                var options = string.Format(@"advfirewall firewall add rule name=""Dravenor Agent Out"" protocol=TCP dir=out remoteport={0},{1} action=allow", syncPort, agentPort);
                if (InvokeCommand(@"netsh", options) != 0)
                {
                    ret = 1;
                }
            }
            catch(Exception e)
            {
                Logger.LogException(
                    string.Format("Failed to add outbound firewall rule. Exception: {0}", e),
                    MethodBase.GetCurrentMethod().Name);
                ret = 1;
            }
            return ret;
        }

        /// <summary>
        /// Stops both services at once. Parallel.ForEach returns only after both StopService calls
        /// finish, so this can block for about one ServiceWaitTimeout. The individual results are
        /// discarded and appear only in the log.
        /// </summary>
        public static void StopServices()
        {
            var svcs = new string[] { AgentHostSvcName, WemLogonSvcName };
            Parallel.ForEach(svcs, svc => StopService(svc));
        }

        /// <summary>
        /// Reading DisplayName is the existence check. It throws InvalidOperationException for an
        /// unknown service, which counts as success (0) because there is nothing to stop. Errors
        /// from Stop or from the wait, such as a service that is already stopped or a timeout, are
        /// swallowed, and the final Status alone decides between 0 and 1.
        /// </summary>
        static int StopService(string svcName)
        {
            var ret = 1;
            try
            {
                using (var svc = new ServiceController { ServiceName = svcName })
                {
                    try
                    {
                        Logger.LogInfo("Stopping WEM agent service: " + svc.DisplayName + "...",
                            MethodBase.GetCurrentMethod().Name);
                    }
                    catch (InvalidOperationException)
                    {
                        return 0;
                    }

                    try
                    {
                        svc.Stop();
                        svc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(ServiceWaitTimeout));
                    }
                    catch
                    {
                    }

                    if (svc.Status == ServiceControllerStatus.Stopped)
                    {
                        Logger.LogInfo("Stopped WEM agent service: " + svcName,
                            MethodBase.GetCurrentMethod().Name);
                        ret = 0;
                    }
                    else
                    {
                        Logger.LogWarning(
                            string.Format("Cannot stop WEM agent service: {0}. Service status: {1}", svcName, svc.Status),
                            MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(
                    string.Format("Failed to stop WEM agent service: {0}. Exception: {1}", svcName, ex),
                    MethodBase.GetCurrentMethod().Name);
            }
            return ret;
        }

        /// <summary>
        /// Starts both services at once, with the same blocking and the same discarded results as
        /// StopServices.
        /// </summary>
        public static void StartServices()
        {
            var svcs = new string[] { AgentHostSvcName, WemLogonSvcName };
            Parallel.ForEach(svcs, svc => StartService(svc));
        }

        /// <summary>
        /// Unlike StopService, a missing service is a failure here. The DisplayName probe rethrows
        /// with the service name, the outer catch logs it, and the result stays 1. Otherwise,
        /// errors from Start and from the wait are ignored, and only a final Running status returns
        /// 0.
        /// </summary>
        static int StartService(string svcName)
        {
            var ret = 1;
            try
            {
                using (var svc = new ServiceController { ServiceName = svcName })
                {
                    try
                    {
                        Logger.LogInfo("Starting WEM agent service: " + svc.DisplayName + "...",
                            MethodBase.GetCurrentMethod().Name);
                    }
                    catch(InvalidOperationException)
                    {
                        throw new InvalidOperationException(@"Service """ + svcName + @""" not found.");
                    }

                    try
                    {
                        svc.Start();
                        svc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(ServiceWaitTimeout));
                    }
                    catch
                    {
                    }

                    if (svc.Status == ServiceControllerStatus.Running)
                    {
                        Logger.LogInfo("Started WEM agent service: " + svcName,
                            MethodBase.GetCurrentMethod().Name);
                        ret = 0;
                    }
                    else
                    {
                        Logger.LogWarning(
                            string.Format("Cannot start WEM agent service: {0}. Service status: {1}", svcName, svc.Status),
                            MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(
                    string.Format("Failed to start WEM agent service: {0}. Exception: {1}", svcName, ex),
                    MethodBase.GetCurrentMethod().Name);
            }
            return ret;
        }

        /// <summary>
        /// Creates the subkey under HKEY_LOCAL_MACHINE, along with any missing parent keys, or
        /// simply opens it if it already exists. Every error is ignored.
        /// </summary>
        public static void CreateRegKey(string key)
        {
            try
            {
                Registry.LocalMachine.CreateSubKey(key);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a value under HKEY_LOCAL_MACHINE, creating the key first so that the writable
        /// open below succeeds on a machine where the key is new. A null or empty key returns
        /// Errors.INVALID_OPTIONS. Because CreateRegKey swallows errors, a failed creation shows up
        /// here as the open returning null, which is logged and returns 1, like a failed write.
        /// </summary>
        public static int SetRegValue(string key, string name, object data, RegistryValueKind kind)
        {
            if (string.IsNullOrEmpty(key))
            {
                return Errors.INVALID_OPTIONS;
            }

            CreateRegKey(key);

            try
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(key, true))
                {
                    if (regKey == null)
                    {
                        throw new InvalidOperationException("Cannot open registry key: " + key);
                    }
                    regKey.SetValue(name, data, kind);
                }
                return 0;
            }
            catch (Exception e)
            {
                Logger.LogException(
                    string.Format("Failed to set registry value: {0}. Key: {1}. Exception: {2}", name, key, e),
                    MethodBase.GetCurrentMethod().Name);
                return 1;
            }
        }

        /// <summary>
        /// A missing key and a missing value both count as already deleted and return 0; with false
        /// as its second argument, DeleteValue does not throw for an absent value. A null or empty
        /// key returns Errors.INVALID_OPTIONS, and any other failure is logged and returns 1.
        /// </summary>
        public static int DeleteRegValue(string key, string name)
        {
            if (string.IsNullOrEmpty(key))
            {
                return Errors.INVALID_OPTIONS;
            }

            try
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(key, true))
                {
                    if (regKey == null)
                    {
                        return 0; // already deleted
                    }
                    regKey.DeleteValue(name, false);
                }
                return 0;
            }
            catch (Exception e)
            {
                Logger.LogException(
                    string.Format("Failed to remove registry value: {0}. Key: {1}. Exception: {2}", name, key, e),
                    MethodBase.GetCurrentMethod().Name);
            }
            return 1;
        }

        /// <summary>
        /// Opens the key read-only. On a return of 0, data holds the stored object, whose type
        /// follows the registry kind (string, int, string[] and so on). A missing key and a missing
        /// value are both turned into exceptions, so they take the single failure path: logged,
        /// data set to null, return 1. A null or empty key returns Errors.INVALID_OPTIONS with data
        /// null.
        /// </summary>
        public static int GetRegValue(string key, string name, out object data)
        {
            if(string.IsNullOrEmpty(key))
            {
                data = null;
                return Errors.INVALID_OPTIONS;
            }

            try
            {
                using(var regKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    if(regKey == null)
                    {
                        throw new InvalidOperationException("Cannot open registry key: " + key);
                    }
                    data = regKey.GetValue(name);
                    if(data == null)
                    {
                        throw new ArgumentNullException();
                    }
                }
                return 0;
            }
            catch(Exception e)
            {
                Logger.LogException(
                    string.Format("Failed to get registry value: {0}. Key: {1}. Exception: {2}", name, key, e),
                    MethodBase.GetCurrentMethod().Name);
                data = null;
                return 1;
            }
        }

        /// <summary>
        /// Returns the file version string of the service executable in AgentInstallDir. If the
        /// file is absent or reading it throws, it returns an empty string, and both cases are
        /// logged at Exception level.
        /// </summary>
        public static string GetAgentVersion()
        {
            try
            {
                var fp = Path.Combine(AgentInstallDir, @"Obrotro.Wem.Agent.Service.exe");
                if (File.Exists(fp))
                {
                    return System.Diagnostics.FileVersionInfo.GetVersionInfo(fp).FileVersion.ToString();
                }
                Logger.LogException(
                    @"File Obrotro.Wem.Agent.Service.exe is not exsited.",
                    MethodBase.GetCurrentMethod().Name);
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.LogException(
                    string.Format("Failed to get agent version. Exception: {0}", ex),
                    MethodBase.GetCurrentMethod().Name);
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses AgentCacheAlternateLocation when it is set; otherwise "Local Databases" under
        /// AgentInstallDir. A bare drive such as "D:" gets a trailing backslash because
        /// Path.Combine("D:", "LocalAgentCache.sdf") would give the drive-relative
        /// "D:LocalAgentCache.sdf"; with "D:\" it gives "D:\LocalAgentCache.sdf". Other values are
        /// returned as stored.
        /// </summary>
        public static string AgentLocalCacheDir
        {
            get
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(AgentControlKey, false))
                {
                    if (regKey != null)
                    {
                        var val = (string)regKey.GetValue(AgentCacheAlternateLocation);
                        if(!string.IsNullOrEmpty(val))
                        {
                            return val.EndsWith(":", StringComparison.OrdinalIgnoreCase) ? val + "\\" : val;
                        }
                    }
                }
                return Path.Combine(AgentInstallDir, "Local Databases");
            }
        }

        /// <summary>
        /// Deletes only LocalAgentCache.sdf in AgentLocalCacheDir and leaves the folder and any
        /// other files. An absent file returns 0. A failed delete, for example while the file is in
        /// use, is logged and returns 1.
        /// </summary>
        public static int RemoveAgentLocalCache()
        {
            try
            {
                var cache = Path.Combine(AgentLocalCacheDir, @"LocalAgentCache.sdf");
                Logger.LogInfo("Agent local cache path: " + cache, MethodBase.GetCurrentMethod().Name);
                if (File.Exists(cache))
                {
                    File.Delete(cache);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Logger.LogException(
                    string.Format("Failed to remove agent local cache. Exception: {0}", ex),
                    MethodBase.GetCurrentMethod().Name);
                return 1;
            }
        }
    }
}
