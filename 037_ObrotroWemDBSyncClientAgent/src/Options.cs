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

        public static int SyncTimeout { get; set; } = 300;

        public static string[] AvailableConnectors { get; set; }

        public static string ProxyAddress { get; set; }

        public static string Server { get; set; }

        public static int SyncPort { get; set; }

        public static string CachePath { get; set; }

        public static string CacheKey { get; set; }

        public static string AgentHardwareId { get; set; }

        public static Dictionary<string, string> InputOptions = new Dictionary<string, string>();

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
