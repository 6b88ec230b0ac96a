/*
 * Process-wide static settings for one sync run, plus two validators used while parsing them. The
 * values come from key/value pairs in InputOptions after they are read from standard input.
 * ReadHostOptionNames copies host-style option names onto the names the parser reads, so it must
 * run before those values are looked up. Until they are overwritten, the defaults select
 * on-premises mode, connector auth and a timeout of 300, with verbose output and lock skipping
 * off.
 */
namespace Obrotro.Wem.DBSync.Client.Agent
{
    using System;
    using System.Collections.Generic;
    using Dravenor.Common.Data;

    internal static class Options
    {
        public static bool Cloud { get; set; } = false;

        public static ServiceKeyAuthMode ServiceKeyAuth { get; set; } = ServiceKeyAuthMode.ConnectorSTSAuth;

        public static bool Verbose { get; set; } = false;

        public static bool NoGlobalLock { get; set; } = false;

        /// <summary>
        /// Overwritten only when the input holds a positive integer SyncTimeout.
        /// </summary>
        public static int SyncTimeout { get; set; } = 300;

        /// <summary>
        /// Set only in cloud mode with connector auth, from the comma-separated Connectors value
        /// filtered through IsValidAddress.
        /// </summary>
        public static string[] AvailableConnectors { get; set; }

        public static string ProxyAddress { get; set; }

        public static string Server { get; set; }

        public static int SyncPort { get; set; }

        public static string CachePath { get; set; }

        public static string CacheKey { get; set; }

        public static string AgentHardwareId { get; set; }

        /// <summary>
        /// Decoded input options keyed by name; a later line with the same key replaces the earlier
        /// value.
        /// </summary>
        public static Dictionary<string, string> InputOptions = new Dictionary<string, string>();

        /// <summary>
        /// The agent host (015 SyncClientHelper, with the options 076 AgentSqliteHelper builds) sends
        /// its options as --mode (onprem/cloud), --connector (the server, or the connectors in cloud
        /// mode), --port, --proxy, --dbPath, --tableName (the cache key) and --hardwareId; they are
        /// taken under the names read here, unless those were sent too.
        /// </summary>
        public static void ReadHostOptionNames()
        {
            // An explicit Cloud entry takes priority over --mode. Only cloud, in any letter case,
            // maps to 1 and any other mode maps to 0.
            if (InputOptions.TryGetValue("--mode", out string mode) && !InputOptions.ContainsKey("Cloud"))
            {
                InputOptions["Cloud"] = string.Equals(mode, "cloud", StringComparison.OrdinalIgnoreCase) ? "1" : "0";
            }

            // The target name for --connector depends on the Cloud value resolved just above, so
            // this table must be built after that step; any Cloud value other than 0 counts as
            // cloud.
            var names = new Dictionary<string, string>
            {
                { "--connector", InputOptions.TryGetValue("Cloud", out string cloud) && cloud != "0" ? "Connectors" : "Server" },
                { "--port", "SyncPort" },
                { "--proxy", "ProxyAddress" },
                { "--dbPath", "CachePath" },
                { "--tableName", "CacheKey" },
                { "--hardwareId", "AgentHardwareId" }
            };

            foreach (var name in names)
            {
                // Existing target keys are never overwritten, so a name sent directly takes
                // priority over its host alias.
                if (InputOptions.TryGetValue(name.Key, out string value) && !InputOptions.ContainsKey(name.Value))
                {
                    InputOptions[name.Value] = value;
                }
            }
        }

        /// <summary>
        /// True only for a non-blank string that Uri.CheckHostName classifies as a DNS name or an
        /// IPv4 or IPv6 address; all other host types, and any exception, give false.
        /// </summary>
        public static bool IsValidAddress(string address)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(address))
                {
                    return false;
                }

                var hostType = UriHostNameType.Unknown;

                hostType = Uri.CheckHostName(address);

                if (hostType == UriHostNameType.Dns || hostType == UriHostNameType.IPv4 || hostType == UriHostNameType.IPv6)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Null, non-numeric or overflowing text falls into the catch, and so do values of 0 or
        /// less and above 65535; parsed is then -1. For example, 443 returns true with 443, and
        /// 70000 returns false with -1.
        /// </summary>
        public static bool IsValidPort(string port, out int parsed)
        {
            try
            {
                parsed = Int32.Parse(port);

                if (parsed > 0 && parsed <= 65535)
                {
                    return true;
                }                
            }
            catch
            {
            }

            parsed = -1;

            return false;
        }
    }
}
