/*
 * Declares the verbs and options of the agent configuration tool for the CommandLine parser.
 * Program.Main fills one object of the matching class from the arguments and hands it to
 * Executor.Run. Switch options are false when absent and int? options stay null, so a default
 * named in help text applies only where an executor supplies it.
 */
using CommandLine;
using System.Collections.Generic;

namespace Obrotro.Wem.AgentUtility.Configuration
{
    /// <summary>
    /// Invoked as "install --ngen --genkeypair", where each switch turns on one step and is false
    /// when omitted.
    /// </summary>
    [Verb("install", HelpText = "Configure WEM agent for installation.")]
    class InstallOptions
    {
        [Option("ngen", HelpText = "Generate native images for agent assembly files.")]
        public bool NgenInstall { get; set; }

        [Option("genkeypair", HelpText = "Generate agent local key pair (LocalSystem only).")]
        public bool GenerateKeyPair { get; set; }
    }

    [Verb("uninstall", HelpText = "Configure WEM agent for uninstallation.")]
    class UninstallOptions
    {
        [Option("rmlogoffcheck", HelpText = "Remove WEM user session agent from LogoffCheckSysModules.")]
        public bool RemoveLogoffCheck { get; set; }

        [Option("ngen", HelpText = "Delete native images of agent assembly files.")]
        public bool NgenUninstall { get; set; }

        [Option("rmfirewall", HelpText = "Remove agent firewall rules.")]
        public bool RemoveFirewallRules { get; set; }

        [Option("rmkeypair", HelpText = "Remove agent local key pair (LocalSystem only).")]
        public bool RemoveKeyPair { get; set; }
    }

    /// <summary>
    /// Deployment mode and connection settings shared by setup and switch. Both modes may be given;
    /// the executors then take on-premises.
    /// </summary>
    class AgentModeOptions
    {
        /// <summary>
        /// On the command line these are "--onprem" and "--cloud", and nothing in the attributes
        /// stops both being set at once.
        /// </summary>
        [Option("onprem", HelpText = "On-premises deployment.")]
        public bool OnPremises { get; set; }

        [Option("cloud", HelpText = "Cloud service deployment.")]
        public bool Cloud { get; set; }

        [Option("infraserver", HelpText = "WEM infrastructure server address.")]
        public string InfrastructureServer { get; set; }

        /// <summary>
        /// No Default is set on the attribute, so 8286 appears only in the help text and the
        /// property is null when the option is omitted. The same holds for the two sync ports
        /// below.
        /// </summary>
        [Option("agentport", HelpText = "Agent service port (default 8286).")]
        public int? AgentServicePort { get; set; }

        [Option("syncport", HelpText = "Agent cache synchronization port (default 8285).")]
        public int? CacheSyncPort { get; set; }

        [Option("cachedatasyncport", HelpText = "Cached data synchronization port (default 8288).")]
        public int? CachedDataSyncPort { get; set; }

        /// <summary>
        /// The value is split at commas, so "--connectors a,b" yields the two entries "a" and "b".
        /// </summary>
        [Option("connectors", Separator = ',', HelpText = "Comma-separated cloud connector addresses.")]
        public IEnumerable<string> ConnectorList { get; set; }
    }

    /// <summary>
    /// Inherits every AgentModeOptions option, so "setup --cloud --connectors a,b --firewall" is
    /// one valid command.
    /// </summary>
    [Verb("setup", HelpText = "Set up WEM agent for on-premises or cloud deployment.")]
    class SetupOptions : AgentModeOptions
    {
        [Option("skip", HelpText = "Skip agent configuration; group policies configure the agent.")]
        public bool Skip { get; set; }

        [Option("firewall", HelpText = "Add agent firewall rules.")]
        public bool AddFirewallRules { get; set; }

        [Option("vuemappcmddelay", HelpText = "VUEMAppCmd extra sync delay.")]
        public int? VUEMAppCmdDelay { get; set; }

        [Option("cachelocation", HelpText = "Alternative agent cache location.")]
        public string AgentCacheLocation { get; set; }
    }

    [Verb("systemconfig", HelpText = "Configure Windows system settings.")]
    class SystemConfigOptions
    {
        /// <summary>
        /// Each value in this class is null when omitted, which keeps an unset option apart from an
        /// explicit 0.
        /// </summary>
        [Option("waitfornetwork", HelpText = "WaitForNetwork value.")]
        public int? WaitForNetwork { get; set; }

        [Option("syncforegroundpolicy", HelpText = "SyncForegroundPolicy value (0 or 1).")]
        public int? SyncForegroundPolicy { get; set; }

        [Option("gpnetworkstarttimeoutpolicyvalue", HelpText = "GpNetworkStartTimeoutPolicyValue value.")]
        public int? GpNetworkStartTimeoutPolicyValue { get; set; }

        [Option("servicespipetimeout", HelpText = "ServicesPipeTimeout value.")]
        public int? ServicesPipeTimeout { get; set; }
    }

    [Verb("switch", HelpText = "Switch WEM agent between on-premises and cloud mode.")]
    class SwitchOptions : AgentModeOptions
    {
        [Option("gpo", HelpText = "Use the settings configured by group policy.")]
        public bool UseGPO { get; set; }

        [Option("force", HelpText = "Do not ask for confirmation.")]
        public bool Force { get; set; }
    }

    /// <summary>
    /// Declares no options, so "mfap" takes only the verb; its executor runs no task and returns
    /// Errors.NO_EXECUTOR.
    /// </summary>
    [Verb("mfap", HelpText = "mfap task.")]
    class MfapOptions
    {
    }
}
