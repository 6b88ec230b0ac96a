/*
 * Reconfigures a locally installed agent for either an on-premises infrastructure server or a
 * cloud connector list, driven by a parsed SetupOptions object. Run first settles the deployment
 * type, taking it from the CloudAgent registry value when neither mode is given, and validates the
 * mode's options; a validation failure returns before any service or registry change is made. It
 * then stops the agent services, prepares the SENS service and native images, and writes the mode
 * flag and policy values through CommonTasks helpers. Firewall rules, the logoff module entry, the
 * launch delay and the cache location follow before the services are restarted. Failures after
 * validation do not stop the run; they only turn the final exit code into ERROR_ERROR.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;


namespace Obrotro.Wem.AgentUtility.Configuration {
    /// <summary>
    /// Stateless holder for the single entry point; all shared state lives in the options object
    /// and the registry.
    /// </summary>
    class SetupExecutor {
        /// <summary>
        /// Returns 0 when every checked step succeeds, ERROR_INVALID_PARAMETER when the mode or its
        /// options fail validation, and ERROR_ERROR when any later registry, firewall or logoff
        /// step reports a nonzero result. It also writes detected or registry-read values back into
        /// options, so callers see the mode and ports that were actually used.
        /// </summary>
        public static int Run(SetupOptions options) {
            // Scratch result reused for each CommonTasks call; only some of its values are copied
            // into retVal.
            int rv;

            // Final exit code; starts at success and is only ever overwritten with ERROR_ERROR
            // after validation, so one failure is enough to mark the whole run.
            int retVal = 0;
            // Filled only in cloud mode without Skip; the cloud branch that later writes it is
            // reached only in that same case.
            List<String> hosts = new List<string>();


            // With neither flag given, the earlier install's CloudAgent value decides the mode.
            // Any failure here, whether a missing key, a missing value or a value that does not
            // parse as an integer, ends the run with ERROR_INVALID_PARAMETER.
            if (!options.OnPremises && !options.Cloud)
            {
                // WEM agent deployment type not specified. Try to determine
                // deployment type from the CloudAgent registry value.
                //
                Logger.LogInfo("WEM agent deployment type not specified. Try to determine deployment type from registry...", "Run");
                try
                {
                    // Opened read-only because this step only detects the mode; the value is
                    // written later, after services are stopped.
                    using (var regKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Dravenor\\Agent Host", false))
                    {
                        if (regKey == null)
                        {
                            throw new ArgumentException("Cannot open registry key.");
                        }
                        var val = regKey.GetValue("CloudAgent");
                        if (val == null)
                        {
                            throw new ArgumentException("Registry value not found.");
                        }
                        // The value is turned into text and parsed, so a DWORD 0 or the string "0"
                        // picks on-premises, and any other number, for example 1 or 2, picks
                        // cloud.
                        if (Convert.ToInt32(val.ToString()) == 0)
                        {
                            options.OnPremises = true;
                        } else
                        {
                            options.Cloud = true;
                        }
                        var msg = string.Format("Detected previous agent installation. Using WEM cloud service: {0}", options.Cloud);
                        Logger.LogInfo(msg, "Run");
                        Console.WriteLine();
                        Console.WriteLine(msg);
                    }
                } catch (Exception e)
                {
                    // Every exception from the lookup is treated the same way and reported as no
                    // previous installation, whatever its cause.
                    Logger.LogException("Cannot determine WEM agent deployment type from registry. Error: " + e.Message, "Run");
                    Logger.LogException("No previous WEM agent installation found. Must specify WEM agent deployment type.", "Run");

                    Console.WriteLine();
                    Console.WriteLine("No previous WEM agent installation found. Must specify WEM agent deployment type.");
                    rv = (int)ExitCodes.ERROR_INVALID_PARAMETER;
                    return rv;
                }
            }

            // On-premises is tested first, so if both flags are set the cloud options are ignored
            // and the cloud branches below are never taken.
            if (options.OnPremises)
            {
                Logger.LogInfo("Setting up WEM agent for on-premises deployment...", "Run");
                string msg = "Setting up WEM agent for on-premises deployment...";
                Console.WriteLine();
                Console.WriteLine(msg);
                // Skip turns off only option validation and, later, the policy value writes;
                // services, SENS, the mode flag and the remaining steps still run.
                if (!options.Skip)
                {  // validate configuration options
                    if (!CommonTasks.IsValidAddress(options.InfrastructureServer))
                    {
                        var errMsg = "Invalid WEM infrastructure server address: " + options.InfrastructureServer;
                        Logger.LogException(errMsg, "Run");
                        Console.WriteLine();
                        Console.WriteLine(errMsg);
                        return (int)ExitCodes.ERROR_INVALID_PARAMETER;
                    }
                    // Each port is optional; only a value that is given is checked, and a missing
                    // port leaves any existing registry setting untouched later on.
                    if (options.AgentServicePort.HasValue && !CommonTasks.IsValidPort(options.AgentServicePort.Value))
                    {
                        var errMsg = string.Format("Invalid agent service port: {0}", options.AgentServicePort);
                        Logger.LogException(errMsg, "Run");
                        Console.WriteLine();
                        Console.WriteLine(errMsg);
                        return (int)ExitCodes.ERROR_INVALID_PARAMETER;
                    }
                    if (options.CacheSyncPort.HasValue && !CommonTasks.IsValidPort(options.CacheSyncPort.Value))
                    {
                        var errMsg = string.Format("Invalid agent synchronization port: {0}", options.CacheSyncPort);
                        Logger.LogException(errMsg, "Run");
                        Console.WriteLine();
                        Console.WriteLine(errMsg);
                        return (int)ExitCodes.ERROR_INVALID_PARAMETER;
                    }
                    if (options.CachedDataSyncPort.HasValue && !CommonTasks.IsValidPort(options.CachedDataSyncPort.Value))
                    {
                        var errMsg = string.Format("Invalid agent cached data synchronization port: {0}", options.CachedDataSyncPort);
                        Logger.LogException(errMsg, "Run");
                        Console.WriteLine();
                        Console.WriteLine(errMsg);
                        return (int)ExitCodes.ERROR_INVALID_PARAMETER;
                    }
                }

            } else if (options.Cloud) {
                Logger.LogInfo("Setting up WEM agent for cloud service...", "Run");
                string msg = "Setting up WEM agent for cloud service...";
                Console.WriteLine();
                Console.WriteLine(msg);
                if (!options.Skip)
                {  // validate configuration options

                    // exclude invalid addresses
                    //
                    if (options.ConnectorList != null)
                    {
                        // Addresses that fail IsValidAddress are dropped without a message, and
                        // duplicates are kept. For example, if one of three connectors fails the
                        // check, the other two are written.
                        hosts.AddRange(options.ConnectorList.Where(s => { return CommonTasks.IsValidAddress(s); }));
                    }
                    // Fails when no connector list was given or when every entry was rejected.
                    if (!hosts.Any())
                    {
                        Logger.LogException("No valid Obrotro Cloud Connector.", "Run");
                        string errMsg = "No valid Obrotro Cloud Connector.";

                        Console.WriteLine();
                        Console.WriteLine(errMsg);
                        return (int)ExitCodes.ERROR_INVALID_PARAMETER;
                    }
                }
            } else
            {
                return (int)ExitCodes.ERROR_INVALID_PARAMETER;
            }


            // Services are stopped before any configuration change, and they are restarted at the
            // end whatever retVal holds. The results of the stop and start calls are not checked.
            Console.WriteLine();
            Console.WriteLine("Stopping WEM agent services...");
            CommonTasks.StopServices();


            Logger.LogInfo("Configuring SENS service...", "Run");
            {
                string msg = "Configuring SENS service...";
                Console.WriteLine();
                Console.WriteLine(msg);
            }
            CommonTasks.ConfigSENSService();

            Logger.LogInfo("Starting SENS service if not started...", "Run");
            {
                string msg = "Starting SENS service if not started...";
                Console.WriteLine();
                Console.WriteLine(msg);
            }
            CommonTasks.StartSENSService();

            Logger.LogInfo("Generate native images for agent assemblies...", "Run");
            {
                string msg = "Generate native images for agent assemblies...";
                Console.WriteLine();
                Console.WriteLine(msg);
            }
            // The native-image result is logged and printed only; it does not change retVal.
            rv = CommonTasks.NgenInstall();
            {
                string msg = string.Format("Finished generating native images. Result: {0}", rv);
                Logger.LogInfo(msg, "Run");
                Console.WriteLine(msg);
            }

            // The mode flag is written even when Skip is set, so a later run with no mode given
            // detects this choice (0 on-premises, 1 cloud).
            if (options.OnPremises)
            {
                Console.WriteLine();
                Console.WriteLine("Agent will connect to infrastructure server.");
                if (CommonTasks.SetRegValue("SYSTEM\\CurrentControlSet\\Control\\Dravenor\\Agent Host", "CloudAgent", 0u, RegistryValueKind.DWord) != 0)
                {
                    Console.WriteLine("ERROR: Failed to set agent to connect to infrastructure server.");
                    retVal = (int)ExitCodes.ERROR_ERROR;
                }
            } else if (options.Cloud)
            {
                Console.WriteLine();
                Console.WriteLine("Agent will connect to cloud service.");
                if (CommonTasks.SetRegValue("SYSTEM\\CurrentControlSet\\Control\\Dravenor\\Agent Host", "CloudAgent", 1u, RegistryValueKind.DWord) != 0)
                {
                    Console.WriteLine("ERROR: Failed to set Agent to connect to cloud service.");
                    retVal = (int)ExitCodes.ERROR_ERROR;
                }
            }


            // Checked before the mode, so with Skip no server, port or connector value is written
            // and any group-policy values stay in place.
            if (options.Skip)
            {
                Logger.LogInfo("Skip configuring WEM agent. Assuming group policies are used for agent configuration.", "Run");
                string msg = "Skip configuring WEM agent. Assuming group policies are used for agent configuration.";
                Console.WriteLine();
                Console.WriteLine(msg);
            } else if (options.OnPremises)
            {
                string msg = "Setting infrastructure server: " + options.InfrastructureServer;
                Logger.LogInfo(msg, "Run");
                Console.WriteLine();
                Console.WriteLine(msg);
                if (CommonTasks.SetRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "BrokerSvcName", options.InfrastructureServer, RegistryValueKind.String) != 0)
                {
                    Console.WriteLine("ERROR: Failed to set infrastructure server.");
                    retVal = (int)ExitCodes.ERROR_ERROR;
                }
                // A port equal to its CommonTasks default is not stored. The value is deleted
                // instead, so an explicit default removes any earlier override. For example, with
                // a default of D, passing D deletes BrokerSvcPort, while any other valid port is
                // written as a string.
                if (options.AgentServicePort != null)
                {
                    msg = string.Format("Setting agent service port: {0}", options.AgentServicePort);
                    Logger.LogInfo(msg, "Run");
                    Console.WriteLine(msg);
                    rv = options.AgentServicePort != CommonTasks.DefaultAgentServicePort ? CommonTasks.SetRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "BrokerSvcPort", options.AgentServicePort.ToString(), RegistryValueKind.String) : CommonTasks.DeleteRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "BrokerSvcPort");
                    if (rv != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set agent service port.");
                        retVal = (int)ExitCodes.ERROR_ERROR;
                    }
                }
                // Same rule as the service port: the default deletes BrokerSvcSyncPort, and any
                // other value is stored as text.
                if (options.CacheSyncPort != null)
                {
                    msg = string.Format("Setting agent synchronization port: {0}", options.CacheSyncPort);
                    Logger.LogInfo(msg, "Run");
                    Console.WriteLine(msg);
                    rv = options.CacheSyncPort != CommonTasks.DefaultAgentCacheSyncPort ? CommonTasks.SetRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "BrokerSvcSyncPort", options.CacheSyncPort.ToString(), RegistryValueKind.String) : CommonTasks.DeleteRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "BrokerSvcSyncPort");
                    if (rv != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set agent synchronization port.");
                        retVal = (int)ExitCodes.ERROR_ERROR;
                    }
                }
                // Same rule again for CachedDataSyncPort, compared against its own default
                // constant.
                if (options.CachedDataSyncPort != null)
                {
                    msg = string.Format("Setting agent cached data synchronization port: {0}", options.CachedDataSyncPort);
                    Logger.LogInfo(msg, "Run");
                    Console.WriteLine(msg);
                    rv = options.CachedDataSyncPort != CommonTasks.DefaultCachedDataSyncPort ? CommonTasks.SetRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "CachedDataSyncPort", options.CachedDataSyncPort.ToString(), RegistryValueKind.String) : CommonTasks.DeleteRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "CachedDataSyncPort");
                    if (rv != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set agent cached data synchronization port.");
                        retVal = (int)ExitCodes.ERROR_ERROR;
                    }
                }
            } else if (options.Cloud)
            {
                // Holds only the connectors that passed validation, written as a multi-string
                // value, one entry per connector.
                string msg = string.Format("Setting cloud connectors: {0}", string.Join(",", hosts));
                Logger.LogInfo(msg, "Run");

                Console.WriteLine();
                Console.WriteLine(msg);
                if (CommonTasks.SetRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "CloudConnectorList", hosts.ToArray(), RegistryValueKind.MultiString) != 0)
                {
                    Console.WriteLine("ERROR: Failed to set cloud connectors.");
                    retVal = (int)ExitCodes.ERROR_ERROR;
                }
            }

            // The outbound rule needs the server ports and is only added on-premises. The inbound
            // rule further down is added in both modes.
            if (options.AddFirewallRules)
            {
                if (options.OnPremises)
                {
                    {
                        Logger.LogInfo("Adding outbound firewall rule...", "Run");
                        string msg = "Adding outbound firewall rule...";
                        Console.WriteLine();
                        Console.WriteLine(msg);
                    }
                    // When no port was given, the value already in the policy key is used. With
                    // Skip this may come from group policy; otherwise it is whatever an earlier
                    // run left there.
                    if (options.AgentServicePort == null)
                    {
                        Logger.LogInfo("Agent service port not specified. Try to determine agent service port from registry...", "Run");
                        try
                        {
                            using (var regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Policies\\Dravenor\\Agent Host", false))
                            {
                                if (regKey == null)
                                {
                                    throw new ArgumentException("Cannot open registry key.");
                                }
                                var val = regKey.GetValue("BrokerSvcPort");
                                if (val == null)
                                {
                                    throw new ArgumentException("Registry value not found.");
                                }
                                // A non-numeric value throws here and is handled like a missing
                                // value, falling back to the default.
                                var port = Convert.ToInt32(val.ToString());
                                if (!CommonTasks.IsValidPort(port))
                                {
                                    throw new ArgumentException("Invalid port number.");
                                }
                                options.AgentServicePort = port;
                                Logger.LogInfo(string.Format("Using configured agent service port {0} for firewall rule.", port), "Run");
                            }
                        } catch (Exception)
                        {
                            // options.AgentServicePort stays null on this path; the
                            // null-coalescing in the rule call supplies the default.
                            Logger.LogInfo(string.Format("Using default agent service port {0} for firewall rule.", CommonTasks.DefaultAgentServicePort), "Run");
                        }
                    }
                    // Same lookup for the cached data sync port, with the same fallback when the
                    // key, the value or a valid number is missing.
                    if (options.CachedDataSyncPort == null)
                    {
                        Logger.LogInfo("Cached data sync port not specified. Try to determine cached data sync port from registry...", "Run");
                        try
                        {
                            using (var regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Policies\\Dravenor\\Agent Host", false))
                            {
                                if (regKey == null)
                                {
                                    throw new ArgumentException("Cannot open registry key.");
                                }
                                var val = regKey.GetValue("CachedDataSyncPort");
                                if (val == null)
                                {
                                    throw new ArgumentException("Registry value not found.");
                                }
                                var port = Convert.ToInt32(val.ToString());
                                if (!CommonTasks.IsValidPort(port))
                                {
                                    throw new ArgumentException("Invalid port number.");
                                }
                                options.CachedDataSyncPort = port;
                                Logger.LogInfo(string.Format("Using configured cached data sync port {0} for firewall rule.", port), "Run");
                            }
                        } catch (Exception)
                        {
                            Logger.LogInfo(string.Format("Using default cached data sync port {0} for firewall rule.", CommonTasks.DefaultCachedDataSyncPort), "Run");
                        }
                    }
                    // Each port falls back to its default only if it was neither given nor read
                    // from the registry.
                    rv = CommonTasks.AddOutboundFirewallRule(options.AgentServicePort ?? CommonTasks.DefaultAgentServicePort, options.CachedDataSyncPort ?? CommonTasks.DefaultCachedDataSyncPort);
                    {
                        string msg = string.Format("Finished adding outbound firewall rule. Result: {0}", rv);
                        Logger.LogInfo(msg, "Run");
                        Console.WriteLine(msg);
                    }
                    if (rv != 0)
                    {
                        retVal = (int)ExitCodes.ERROR_ERROR;
                    }
                }
                {
                    // This block is outside the on-premises check, so the inbound rule is added in
                    // cloud mode too whenever AddFirewallRules is set.
                    Logger.LogInfo("Adding inbound firewall rule...", "Run");
                    string msg = "Adding inbound firewall rule...";
                    Console.WriteLine();
                    Console.WriteLine(msg);
                }
                rv = CommonTasks.AddInboundFirewallRule();
                {
                    string msg = string.Format("Finished adding inbound firewall rule. Result: {0}", rv);
                    Logger.LogInfo(msg, "Run");
                    Console.WriteLine(msg);
                }
                if (rv != 0)
                {
                    retVal = (int)ExitCodes.ERROR_ERROR;
                }
            }



            Logger.LogInfo("Adding WEM user session agent to LogoffCheckSysModules...", "Run");
            {
                string msg = "Adding WEM user session agent to LogoffCheckSysModules...";
                Console.WriteLine();
                Console.WriteLine(msg);
            }
            // Runs in every mode and even with Skip; a nonzero result marks the run as failed but
            // later steps still run.
            rv = CommonTasks.AddLogoffCheckSysModules();
            {
                string msg = string.Format("Finished adding WEM user session agent to LogoffCheckSysModules. Result: {0}", rv);
                Logger.LogInfo(msg, "Run");
                Console.WriteLine(msg);
            }
            if (rv != 0)
            {
                retVal = (int)ExitCodes.ERROR_ERROR;
            }

            // A negative delay is only logged as a warning. It is not printed to the console and
            // does not change the exit code.
            if (options.VUEMAppCmdDelay != null)
            {
                if (options.VUEMAppCmdDelay < 0)
                {
                    Logger.LogWarning(string.Format("Invalid VUEMAppCmdDelay: {0}", options.VUEMAppCmdDelay), "Run");
                } else
                {
                    string msg = string.Format("Setting VUEMAppCmd extra sync delay: {0}", options.VUEMAppCmdDelay);
                    Logger.LogInfo(msg, "Run");
                    Console.WriteLine();
                    Console.WriteLine(msg);
                    // A delay of 0 deletes the value instead of storing "0"; any positive delay is
                    // stored as its decimal text.
                    rv = options.VUEMAppCmdDelay != 0 ? CommonTasks.SetRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "VUEMAppCmdExtraLaunchDelay", options.VUEMAppCmdDelay.ToString(), RegistryValueKind.String) : CommonTasks.DeleteRegValue("SOFTWARE\\Policies\\Dravenor\\Agent Host", "VUEMAppCmdExtraLaunchDelay");
                    if (rv != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set VUEMAppCmd extra sync delay.");
                        retVal = (int)ExitCodes.ERROR_ERROR;
                    }
                }
            }

            if (options.AgentCacheLocation != null)
            {
                // Trimmed before writing; a whitespace-only input becomes an empty string and is
                // still written under the control key, not the policy key.
                var location = options.AgentCacheLocation.Trim();
                var msg = "Setting alternative agent cache location: " + location;
                Logger.LogInfo(msg, "Run");
                Console.WriteLine();
                Console.WriteLine(msg);
                if (CommonTasks.SetRegValue("SYSTEM\\CurrentControlSet\\Control\\Dravenor\\Agent Host", "AgentCacheAlternateLocation", location, RegistryValueKind.String) != 0)
                {
                    Console.WriteLine("ERROR: Failed to set alternative agent cache location.");
                    retVal = (int)ExitCodes.ERROR_ERROR;
                }
            }

            // Netlogon is started after the agent services, in the same order on every run,
            // including runs where earlier steps failed.
            Console.WriteLine();
            Console.WriteLine("Starting WEM agent services...");
            CommonTasks.StartServices();
            CommonTasks.StartNetlogonService();

            // Either 0, or ERROR_ERROR if any checked step after validation failed.
            return retVal;
        }
    }
}
