/*
 * Switches the local agent between on-premises and cloud mode. Settings come either from policy
 * registry values or from the command-line options. Run checks them and the agent version, then
 * rewrites registry settings while the agent services are stopped. It works in fixed phases: an
 * optional policy read with a y/n confirmation, the version check, parameter checks, stopping
 * services, the mode flag and then firewall or connector writes, cache removal, and a service
 * restart. Failures before services stop return -3 or 1 at once, while failures after that only
 * set the result to 1 and the remaining steps still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Obrotro.Wem.AgentUtility.Configuration
{
    /// <summary>
    /// Executor to switch mode.
    /// </summary>
    class SwitchExecutor
    {
        /// <summary>
        /// Minimum agent version allowed to switch, compared by number against the leading digits
        /// of the agent version, so "1912" passes and "1812" and "4.12" fail.
        /// </summary>
        private const string SwitchSupportedVersion = "1909";

        /// <summary>
        /// Run this executor.
        /// </summary>
        /// <param name="options">The switch mode options.</param>
        /// <returns>Zero for success, nonzero otherwise.</returns>
        public static int Run(SwitchOptions options)
        {
            // Stays 0 until services have been stopped and then only moves to 1; the earlier exits
            // return their own codes directly.
            int result = 0;
            string agentVersion = string.Empty;
            object regValue;
            // Filled only in cloud mode: from the policy multi-string when UseGPO is set,
            // otherwise from options.ConnectorList. It is later checked for emptiness and written
            // back to the registry.
            var connectorList = new List<string>();

            // Get required parameters from GPO.
            if (options.UseGPO)
            {
                // With UseGPO, the command-line values on options are overwritten by what is read
                // under the policy key. The later checks therefore test the policy data rather
                // than user input.
                if (options.OnPremises)
                {
                    // The server name is the one mandatory policy value: without it Run returns -3
                    // before anything is changed.
                    if (CommonTasks.GetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "BrokerSvcName", out regValue) != 0)
                    {
                        string msg = "Error: Failed to get broker service name.";
                        Console.WriteLine();
                        Console.WriteLine(msg);
                        return -3;
                    }
                    options.InfrastructureServer = (string)regValue;

                    // Ports are optional: a missing or unconvertible value becomes null. A null
                    // port later skips its registry write and makes the firewall rule fall back to
                    // the default port.
                    if (CommonTasks.GetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "BrokerSvcPort", out regValue) != 0)
                    {
                        string msg = "Warning: Failed to get agent service port.";
                        Console.WriteLine();
                        Console.WriteLine(msg);
                        options.AgentServicePort = null;
                    }
                    else
                    {
                        try
                        {
                            // Convert.ToInt32 accepts a numeric DWORD or a digit string such as
                            // "8080"; text like "abc" throws and lands in the catch below.
                            options.AgentServicePort = Convert.ToInt32(regValue);
                        }
                        catch
                        {
                            // A conversion failure is logged as a warning, while a missing value
                            // is only printed to the console.
                            Logger.LogWarning("Warning: Invalid agent service port.", nameof(Run));
                            string msg = "Warning: Invalid agent service port.";
                            Console.WriteLine();
                            Console.WriteLine(msg);
                            options.AgentServicePort = null;
                        }
                    }

                    // Unlike the other two ports, a missing cache sync port becomes null silently,
                    // with no console warning.
                    if (CommonTasks.GetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "BrokerSvcSyncPort", out regValue) != 0)
                    {
                        options.CacheSyncPort = null;
                    }
                    else
                    {
                        try
                        {
                            options.CacheSyncPort = Convert.ToInt32(regValue);
                        }
                        catch
                        {
                            Logger.LogWarning("Warning: Invalid agent cache sync port.", nameof(Run));
                            string msg = "Warning: Invalid agent cache sync port.";
                            Console.WriteLine();
                            Console.WriteLine(msg);
                            options.CacheSyncPort = null;
                        }
                    }

                    if (CommonTasks.GetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "CachedDataSyncPort", out regValue) != 0)
                    {
                        string msg = "Warning: Failed to get agent cached data sync port.";
                        Console.WriteLine();
                        Console.WriteLine(msg);
                        options.CachedDataSyncPort = null;
                    }
                    else
                    {
                        try
                        {
                            options.CachedDataSyncPort = Convert.ToInt32(regValue);
                        }
                        catch
                        {
                            Logger.LogWarning("Warning: Invalid agent cached data sync port.", nameof(Run));
                            string msg = "Warning: Invalid agent cached data sync port.";
                            Console.WriteLine();
                            Console.WriteLine(msg);
                            options.CachedDataSyncPort = null;
                        }
                    }

                    // A null port prints as "Not Configured".
                    string logMessage = "Infrastructure Server: " + options.InfrastructureServer + ", Agent Service Port: " + (options.AgentServicePort.HasValue ? options.AgentServicePort.ToString() : "Not Configured") + ", Broker Service Cached Data Sync Port: " + (options.CachedDataSyncPort.HasValue ? options.CachedDataSyncPort.ToString() : "Not Configured");
                    Logger.LogInfo(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);
                }
                else if (options.Cloud)
                {
                    // In cloud mode the policy holds a multi-string of connector addresses;
                    // failing to read it returns -3.
                    if (CommonTasks.GetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "CloudConnectorList", out regValue) != 0)
                    {
                        string msg = "Failed to get cloud connectors.";
                        Console.WriteLine();
                        Console.WriteLine(msg);
                        return -3;
                    }

                    // Entries are trimmed, blanks dropped and duplicates removed, so {" a ", "",
                    // "a", "b"} becomes ["a", "b"]. Address validity is checked later. The cast
                    // expects a string array, the shape of a MultiString registry value.
                    connectorList = ((string[])regValue).Select(c => c.Trim()).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
                    string logMessage = ("Cloud connectors: " + string.Join(", ", connectorList));
                    Logger.LogInfo(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);
                }

                // The confirmation is only asked on the policy path, and Force skips it. Keys
                // other than Y or N are ignored and the prompt repeats.
                if (!options.Force)
                {
                    ConsoleKey response;
                    do
                    {
                        Console.WriteLine("Continue? [y/n] ");
                        // ReadKey(false) echoes the pressed key, and the WriteLine after it moves
                        // the next prompt to a fresh line.
                        response = Console.ReadKey(false).Key;
                        Console.WriteLine();
                    } while (response != ConsoleKey.Y && response != ConsoleKey.N);

                    if (response == ConsoleKey.N)
                    {
                        Logger.LogInfo("Stopping.", nameof(Run));
                        string msg = "Stopping.";
                        Console.WriteLine();
                        Console.WriteLine(msg);
                        // Declining returns 0, so a cancel counts as success and nothing has been
                        // changed.
                        return 0;
                    }
                }
            }

            // When neither mode flag is set this still prints on-premises. That case is rejected
            // further down with -3, before services are stopped.
            string command = "Starting WEM agent switch to " + (options.Cloud ? "cloud" : "on-premises") + " mode...";
            Logger.LogInfo(command, nameof(Run));
            Console.WriteLine();
            Console.WriteLine(command);

            Logger.LogInfo("Checking current status...", nameof(Run));
            string checkMessage = "Checking current status...";
            Console.WriteLine();
            Console.WriteLine(checkMessage);
            
            // Get agent version.
            agentVersion = CommonTasks.GetAgentVersion();
            // A null or empty version ends the run with 1 before any change.
            if (string.IsNullOrEmpty(agentVersion))
            {
                Console.WriteLine();
                Console.WriteLine("Failed to get agent version.");
                return 1;
            }

            string versionMessage = "Current WEM agent version is " + agentVersion + ".";
            Logger.LogInfo(versionMessage, nameof(Run));
            Console.WriteLine();
            Console.WriteLine(versionMessage);
            
            // Check version.
            int agentMajor;
            // Only the leading run of digits is compared. "2103.1.0" gives 2103 and passes, and
            // "1812.0" gives 1812 and is rejected. A version starting with a non-digit gives an
            // empty string, which fails TryParse and is rejected.
            string agentLeading = new string(agentVersion.TakeWhile(char.IsDigit).ToArray());
            if (!int.TryParse(agentLeading, out agentMajor) || agentMajor < int.Parse(SwitchSupportedVersion))
            {
                Logger.LogException("Current WEM agent version is not supported to switch.", nameof(Run));
                string msg = "Current WEM agent version is not supported to switch.";
                Console.WriteLine();
                Console.WriteLine(msg);
                return 1;
            }

            // The same checks apply whether the values came from policy or from the command line.
            // A bad server address, or any set port that fails IsValidPort, returns -3; null ports
            // are skipped.
            if (options.OnPremises)
            {
                // Verify required parameters if not using GPO.
                if (!CommonTasks.IsValidAddress(options.InfrastructureServer))
                {
                    string invalidParameter = "Invalid WEM infrastructure server address: " + options.InfrastructureServer;
                    Logger.LogException(invalidParameter, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(invalidParameter);
                    return -3;
                }

                if (options.AgentServicePort != null && !CommonTasks.IsValidPort((int)options.AgentServicePort))
                {
                    string invalidParameter = string.Format("Invalid agent service port: {0}", options.AgentServicePort);
                    Logger.LogException(invalidParameter, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(invalidParameter);
                    return -3;
                }

                if (options.CacheSyncPort != null && !CommonTasks.IsValidPort((int)options.CacheSyncPort))
                {
                    string invalidParameter = string.Format("Invalid agent cache synchronization port: {0}", options.CacheSyncPort);
                    Logger.LogException(invalidParameter, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(invalidParameter);
                    return -3;
                }

                if (options.CachedDataSyncPort != null && !CommonTasks.IsValidPort((int)options.CachedDataSyncPort))
                {
                    string invalidParameter = string.Format("Invalid agent cached data synchronization port: {0}", options.CachedDataSyncPort);
                    Logger.LogException(invalidParameter, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(invalidParameter);
                    return -3;
                }
            }
            else if (options.Cloud)
            {
                // Verify parameter.
                if (options.UseGPO)
                {
                    // Only uses needed connector addresses for cache removal.
                    connectorList.RemoveAll(c => !CommonTasks.IsValidAddress(c));
                }
                else if (options.ConnectorList != null)
                {
                    // Only uses needed connector addresses for cache removal.
                    connectorList.AddRange(options.ConnectorList.Where(s => CommonTasks.IsValidAddress(s)));
                }

                // With UseGPO, invalid addresses are removed from the cleaned policy list.
                // Otherwise only the valid command-line entries are added, without trimming or
                // deduplication. In both cases an empty list returns -3.
                if (!connectorList.Any())
                {
                    Logger.LogException("No valid Obrotro Cloud Connector.", nameof(Run));
                    string msg = "No valid Obrotro Cloud Connector.";
                    Console.WriteLine();
                    Console.WriteLine(msg);
                    return -3;
                }
            }
            else
            {
                // Reached when neither OnPremises nor Cloud is set. Nothing has been changed yet,
                // so the machine is left as it was.
                return -3;
            }

            // Stop services before change configuration.
            Console.WriteLine();
            Console.WriteLine("Stopping WEM agent services...");
            // From here on no step returns early; a failure only sets result to 1, so the restart
            // at the end is still reached.
            CommonTasks.StopServices();

            if (options.OnPremises)
            {
                // Set local agent to on-premises mode.
                Logger.LogInfo("Setting agent to on-premises mode...", nameof(Run));
                string switchMode = "Setting agent to on-premises mode...";
                Console.WriteLine();
                Console.WriteLine(switchMode);
                // The mode flag goes under the control key, not the policy key, as a string value:
                // 0 for on-premises and 1 for cloud.
                if (CommonTasks.SetRegValue(@"SYSTEM\CurrentControlSet\Control\Dravenor\Agent Host", "CloudAgent", 0, RegistryValueKind.String) != 0)
                {
                    Console.WriteLine("ERROR: Failed to set on-premises mode.");
                    result = 1;
                }

                // Configure local firewall.
                Logger.LogInfo("Adding outbound firewall rule...", nameof(Run));
                string configFirewall = "Adding outbound firewall rule...";
                Console.WriteLine();
                Console.WriteLine(configFirewall);
                // Null ports fall back to the CommonTasks defaults, so the outbound rule is added
                // even when no port was configured.
                int firewallResult = CommonTasks.AddOutboundFirewallRule(options.AgentServicePort ?? CommonTasks.DefaultAgentServicePort, options.CachedDataSyncPort ?? CommonTasks.DefaultCachedDataSyncPort);
                string firewallMsg = string.Format("Finished adding outbound firewall rule. Result: {0}", firewallResult);
                Logger.LogInfo(firewallMsg, nameof(Run));
                Console.WriteLine(firewallMsg);

                if (firewallResult != 0) result = 1;
            }
            else if (options.Cloud)
            {
                // Set local agent to cloud mode.
                Logger.LogInfo("Setting agent to cloud mode...", nameof(Run));
                string switchMode = "Setting agent to cloud mode...";
                Console.WriteLine();
                Console.WriteLine(switchMode);
                if (CommonTasks.SetRegValue(@"SYSTEM\CurrentControlSet\Control\Dravenor\Agent Host", "CloudAgent", 1, RegistryValueKind.String) != 0)
                {
                    Console.WriteLine("ERROR: Failed to set cloud mode.");
                    result = 1;
                }
            }

            // With UseGPO the settings were only read from the policy key, which already holds
            // them. They are written there only when they came from the command line.
            if (!options.UseGPO)
            {
                if (options.OnPremises)
                {
                    // Set on-premises related settings.
                    string setBroker = "Setting infrastructure server: " + options.InfrastructureServer;
                    Logger.LogInfo(setBroker, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(setBroker);
                    if (CommonTasks.SetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "BrokerSvcName", options.InfrastructureServer, RegistryValueKind.String) != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set infrastructure server.");
                        result = 1;
                    }

                    // Ports are stored as strings. A null port skips the write, so any value
                    // already in the registry is left as it is.
                    if (options.AgentServicePort != null)
                    {
                        string setBrokerPort = string.Format("Setting agent service port: {0}", options.AgentServicePort);
                        Logger.LogInfo(setBrokerPort, nameof(Run));
                        Console.WriteLine(setBrokerPort);
                        if (CommonTasks.SetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "BrokerSvcPort", options.AgentServicePort.ToString(), RegistryValueKind.String) != 0)
                        {
                            Console.WriteLine("ERROR: Failed to set agent service port.");
                            result = 1;
                        }
                    }

                    if (options.CacheSyncPort != null)
                    {
                        string syncPort = string.Format("Setting agent cache synchronization port: {0}", options.CacheSyncPort);
                        Logger.LogInfo(syncPort, nameof(Run));
                        Console.WriteLine(syncPort);
                        if (CommonTasks.SetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "BrokerSvcSyncPort", options.CacheSyncPort.ToString(), RegistryValueKind.String) != 0)
                        {
                            Console.WriteLine("ERROR: Failed to set agent synchronization port.");
                            result = 1;
                        }
                    }

                    if (options.CachedDataSyncPort != null)
                    {
                        string nonAdmPort = string.Format("Setting agent cached data synchronization port: {0}", options.CachedDataSyncPort);
                        Logger.LogInfo(nonAdmPort, nameof(Run));
                        Console.WriteLine(nonAdmPort);
                        if (CommonTasks.SetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "CachedDataSyncPort", options.CachedDataSyncPort.ToString(), RegistryValueKind.String) != 0)
                        {
                            Console.WriteLine("ERROR: Failed to set agent cached data synchronization port.");
                            result = 1;
                        }
                    }
                }
                else if (options.Cloud)
                {
                    // Set cloud connector list.
                    string setConnector = string.Format("Setting cloud connectors: {0}", string.Join(",", connectorList));
                    Logger.LogInfo(setConnector, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(setConnector);
                    // The connector list is stored as a multi-string, the same shape the policy
                    // path reads with its string-array cast.
                    if (CommonTasks.SetRegValue(@"SOFTWARE\Policies\Dravenor\Agent Host", "CloudConnectorList", connectorList.ToArray(), RegistryValueKind.MultiString) != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set cloud connectors.");
                        result = 1;
                    }
                }
            }

            // Clear local cache file.
            Logger.LogInfo("Removing agent local cache...", nameof(Run));
            string removeCache = "Removing agent local cache...";
            Console.WriteLine();
            Console.WriteLine(removeCache);
            // Cache removal runs in both modes, after the registry writes. A failure sets result
            // to 1, but the services are still started.
            if (CommonTasks.RemoveAgentLocalCache() != 0)
            {
                Console.WriteLine();
                Console.WriteLine("Failed to remove agent local cache.");
                result = 1;
            }

            // Restart related services to make sure new configurations take effect.
            Console.WriteLine();
            Console.WriteLine("Starting WEM agent services...");
            // Netlogon is started along with the agent services. Their return values are not used,
            // so result reflects only the registry, firewall and cache steps.
            CommonTasks.StartServices();
            CommonTasks.StartNetlogonService();

            // 0 only if each attempted registry write, the firewall rule and the cache removal
            // succeeded; otherwise 1.
            return result;
        }
    }
}
