/*
 * Decides whether and where the agent should switch connectors, and then runs an external agent
 * tool to do the switch. ProcessAgentSwitch reads the agent configuration settings and stops
 * unless both the switch setting and the server-assignment setting exist. It then builds a host
 * list, either from the semicolon-separated priority setting or from a registry multi-string
 * value. It checks that at least one host in the list accepts a connection, then launches the tool
 * found next to the executing assembly with arguments built from that list. Initialize must run
 * before Instance is used, and every failure in the process is caught and logged in
 * ProcessAgentSwitch.
 */
namespace Dravenor.Agent.Host.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;

    using Dravenor.Agents.Configuration;
    using Dravenor.Common.Data;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Common.Libraries;

    using Microsoft.Win32;
    using System.IO;
    using System.Reflection;

    public class AgentSwitchHelper
    {
        /// <summary>
        /// Logging mechanism.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// The service settings object.
        /// </summary>
        private IAgentServiceSettings serviceSettings;

        /// <summary>
        /// Agent tool full path, next to the executing assembly.
        /// </summary>
        private readonly string agentToolPath;

        /// <summary>
        /// Instance of the class.
        /// </summary>
        private static volatile AgentSwitchHelper instance = null;

        /// <summary>
        /// Guards the single construction in Initialize.
        /// </summary>
        private static readonly object Padlock = new object();

        private AgentSwitchHelper(ILogger logger, IAgentServiceSettings serviceSettings)
        {
            this.logger = logger;
            this.serviceSettings = serviceSettings;
            var assemblyDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

            // Computed once at construction, so the tool must sit beside the assembly.
            this.agentToolPath = Path.Combine(assemblyDirectory, "VUEMAgentTool.exe");
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static AgentSwitchHelper Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="serviceSettings">The service settings.</param>
        public static void Initialize(ILogger logger, IAgentServiceSettings serviceSettings)
        {
            // Double-checked locking: the first call wins, and later arguments are ignored.
            if (instance == null)
            {
                lock (Padlock)
                {
                    if (instance == null)
                    {
                        instance = new AgentSwitchHelper(logger, serviceSettings);
                    }
                }
            }
        }

        public void ProcessAgentSwitch(IAgentBrokerHostDataProvider dataClient)
        {
            try
            {
                this.logger.AddEvent(MiscUtils.GetCodePath(), "Processing agent switch");

                IList<VUEMAgentConfigurationSetting> agentConfigSettings = dataClient.GetVuemAgentConfigurationSettings();

                // Only the presence of a setting with this name is tested; its value is never
                // read.
                if (!agentConfigSettings.Where(o => o.Name == AgentConfiguration.SwitchOff).Any())
                {
                    if (this.serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        this.logger.AddEvent(MiscUtils.GetCodePath(), "Automatic switch is off");
                    }
                    return;
                }

                // Without this setting, fromServer below could not be parsed, so the method stops
                // here.
                if (!agentConfigSettings.Where(o => o.Name == VuemConstants.PropAgentUseServerAssignedConnectors).Any())
                {
                    if (this.serviceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        this.logger.AddEvent(MiscUtils.GetCodePath(), "No client server assignment enabled");
                    }
                    return;
                }

                // The first matching setting is used if there are duplicates. A non-numeric value
                // makes int.Parse throw, which ends in the catch at the bottom.
                bool fromServer = MiscUtils.IntToBool(int.Parse(agentConfigSettings.Where(o => o.Name == VuemConstants.PropAgentUseServerAssignedConnectors)
                    .First().Value));

                this.logger.AddEvent(
                    MiscUtils.GetCodePath(),
                    $"Use connector assigned by server: {fromServer}");

                List<string> hosts = new List<string>();

                // Manual list: "a;b" gives [a, b]. Split keeps empty entries, so "a;;b" gives [a,
                // "", b]. An empty value leaves the list empty, and the availability check then
                // throws.
                if (!fromServer)
                {
                    IEnumerable<VUEMAgentConfigurationSetting> priorityHosts = agentConfigSettings.Where(o => o.Name == VuemConstants.PropAgentConnectorsPriority);

                    if (!priorityHosts.Any())
                    {
                        // Caught by the outer handler, which logs it as an agent switch error.
                        throw new Exception("No connectors priority list found");
                    }

                    string value = priorityHosts.First().Value;

                    if (!string.IsNullOrEmpty(value))
                    {
                        hosts.AddRange(value.Split(';'));
                    }
                }
                else
                {
                    // An unreadable registry value yields an empty list, which the availability
                    // check below rejects.
                    hosts = this.GetConnectorIpFromRegistry().ToList();
                }

                // One reachable host is enough, but the tool still receives the whole list, not
                // only that host.
                if (!GetFirstAvailableHostFromList(hosts))
                {
                    throw new Exception("Could not find a valid host to host, do you have a valid DNS?");
                }

                int exitCode = this.ExecuteAgentTool(hosts, fromServer);

                // Exit code 0 is treated as success, and any other code is logged as an error.
                if (exitCode == 0)
                {
                    this.logger.AddEvent(MiscUtils.GetCodePath(), "Agent Token successfully encrypted");
                }
                else
                {
                    this.logger.AddException(
                        MiscUtils.GetCodePath(),
                        $"Problem trying to encrypt the Agent Token, code: [{exitCode}]");
                }
            }
            catch (Exception e)
            {
                this.logger.AddException(MiscUtils.GetCodePath(), $"Agent Switch error: {e}");
            }
        }

        /// <summary>
        /// Gets the connector ip from registry.
        /// </summary>
        /// <returns>The connector addresses.</returns>
        private IList<string> GetConnectorIpFromRegistry()
        {
            List<string> result;

            try
            {
                using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(VuemValues.AgentConfigKey))
                {
                    if (rkey == null)
                    {
                        // Thrown only so that control reaches the catch below, which returns an
                        // empty list.
                        throw new ArgumentNullException();
                    }

                    // The cast throws if the value is not a multi-string, and that case also ends
                    // in the empty-list catch.
                    string[] ips = (string[])rkey.GetValue(VuemConstants.AgentConnectorAssgndKeyName);

                    if (ips == null)
                    {
                        throw new ArgumentNullException();
                    }

                    result = ips.Select(i => i.Split('_').First()).Where(i => !string.IsNullOrEmpty(i)).Distinct().ToList();
                }
            }
            catch
            {
                result = new List<string>();
            }

            return result;
        }

        /// <summary>
        /// Gets the first available host from list.
        /// </summary>
        /// <param name="hosts">The hosts.</param>
        /// <returns>Boolean</returns>
        private bool GetFirstAvailableHostFromList(IList<string> hosts)
        {
            // An empty or null list throws, and ProcessAgentSwitch logs this as its error.
            if (hosts == null || hosts.Count == 0)
            {
                throw new ArgumentException("No host to process");
            }

            foreach (string host in hosts)
            {
                this.logger.AddEvent(MiscUtils.GetCodePath(), "Trying to connect to host: " + host);

                try
                {
                    // A host counts as available when constructing the client for it does not
                    // throw. The client is disposed at once.
                    using (new ConnectorAuthClient(host))
                    {
                        this.logger.AddEvent(MiscUtils.GetCodePath(), "Connection opened");
                        return true;
                    }
                }
                catch (ServerTooBusyException stbe)
                {
                    this.logger.AddWarning(MiscUtils.GetCodePath(), stbe.ToString());
                    // A too-busy reply means the host answered, so it is accepted as available.
                    return true;
                }
                catch (Exception e)
                {
                    // Any other failure is logged as a warning, and the next host is tried in list
                    // order.
                    this.logger.AddWarning(MiscUtils.GetCodePath(), e.ToString());
                }
            }

            // Reached only when every host failed.
            return false;
        }

        /// <summary>
        /// Executes the agent tool.
        /// </summary>
        /// <param name="hosts">The host.</param>
        /// <param name="fromServer">if set to <c>true</c> [from server].</param>
        /// <returns>The execution code</returns>
        private int ExecuteAgentTool(IList<string> hosts, bool fromServer)
        {
            var arguments = new List<string>();
            arguments.Add("-" + VuemConstants.AgentToolSwitchToHostArgName);
            arguments.Add("switchtohost");

            if (fromServer)
            {
                arguments.Add("-" + VuemConstants.AgentToolGetAssignedServerArgName);
                arguments.Add("from_server");
            }
            else
            {
                arguments.Add("-" + VuemConstants.AgentToolUserInputArgName);
                // Aggregate puts a separator before every host, so [a, b] becomes ";a;b". Quote
                // characters are then stripped and the result is wrapped in one pair of quotes,
                // giving "\";a;b\"".
                arguments.Add("\"" + hosts.Aggregate(string.Empty, (s, c) => s + ";" + c).Replace("\"", string.Empty) + "\"");
            }

            // Arguments are joined with single spaces into one command line for ProcessStartInfo.
            string agentToolArguments = string.Join(" ", arguments);

            this.logger.AddEvent(MiscUtils.GetCodePath(), "Command: " + agentToolArguments);

            // No shell and no window, and standard output is redirected so the tool's output can
            // be logged.
            Process p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = this.agentToolPath,
                    Arguments = agentToolArguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };

            p.Start();

            // The output is read to the end before WaitForExit, so a full output buffer cannot
            // block the child while this thread waits.
            var output = p.StandardOutput.ReadToEnd();

            p.WaitForExit();

            this.logger.AddEvent(MiscUtils.GetCodePath(), $"Process finished with code [{p.ExitCode}]");
            this.logger.AddEvent(MiscUtils.GetCodePath(), "Output : " + output);

            // Read after WaitForExit, when the exit code is available.
            return p.ExitCode;
        }
    }
}
