/*
 * Holds the fixed strings the update agent uses: its service name, description and display name,
 * full registry key paths with the value names beside them, and the short codes that tell a server
 * VDA from a workstation VDA.
 */
namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// This class stores all constant strings for VdaUpgradeAgent service
    /// </summary>
    internal static class ConstantStrings
    {
        public const string UpdateAgentServiceName = "ObrotroUpgradeAgent";
        public const string UpdateAgentServiceDesc = "Obrotro Update Services Update Agent";
        public const string UpdateAgentServiceDisplayName = "Obrotro VDA Upgrade Agent Service";

        /// <summary>
        /// Each key path here starts with the full hive name rather than being relative to an
        /// opened hive key.
        /// </summary>
        public const string HklmHdxInstallRegistryRoot = @"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Install\HDX";
        public const string ProductType = "ProductType";

        public const string HklmVdaRegistryRoot = @"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Obrotro Virtual Desktop Agent";
        public const string ServerVDI = "ServerVDI";
        public const string VDAServerSetup = "VDAServerSetup";
        public const string VDAWorkstationSetup = "VDAWorkstationSetup";

        /// <summary>
        /// Short codes for the two VDA product types, server and workstation.
        /// </summary>
        internal static class VDAProductType
        {
            public const string Server = "TS";
            public const string Workstation = "WS";
        }
        /// <summary>
        /// Another full-hive path, under the broker agent's service key.
        /// </summary>
        public const string WebSocketBaseKeyName = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\ObrotroBrokerAgent\WebSocket";

        // Non-domain joined mode
        public const string NonDomainJoinedKeyName = "NonDomainJoinedMode";
        public const string VdaHostIdKeyName = "VdaHostId";
    }
}
