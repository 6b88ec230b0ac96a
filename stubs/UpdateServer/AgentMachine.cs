// Stands in for what the product's installer and broker agent leave on a machine for the update agent:
// the key data file with the controller address (pointed at this stand-in), the machine's host id in
// non-domain-joined mode, and the installed desktop agent's version and product type.
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace UpdateServerStub
{
    public static class AgentMachine
    {
        public const string WebSocketKey = @"SYSTEM\CurrentControlSet\Services\ObrotroBrokerAgent\WebSocket";
        public const string VdaUninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Obrotro Virtual Desktop Agent";
        public const string HdxKey = @"SOFTWARE\Obrotro\Install\HDX";
        public const string AgentStateKey = @"SOFTWARE\Obrotro\UpdateServices\UpdateAgent";

        /// <summary>
        /// Writes keydata.json under the agent's folder (Policy\BrokerAgentInfo, where the agent looks
        /// when there is no machine information service) and the registry values; clears the agent's
        /// stored update state.
        /// </summary>
        public static void Setup(string agentFolder, string siteAddress, string vdaVersion)
        {
            var hostId = Guid.NewGuid().ToString();
            var folder = Path.Combine(agentFolder, "Policy", "BrokerAgentInfo");
            Directory.CreateDirectory(folder);
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                File.WriteAllText(Path.Combine(folder, "keydata.json"), JsonConvert.SerializeObject(new
                {
                    PrivateKey = rsa.ToXmlString(true),
                    VdaInstanceId = hostId,
                    ServiceName = "vdaservice",
                    Timestamp = DateTime.UtcNow,
                    CustomerId = "stand-in-customer",
                    SiteAddress = siteAddress,
                    VirtualSiteId = "stand-in-site"
                }, Formatting.Indented));
            }
            using (var key = Registry.LocalMachine.CreateSubKey(WebSocketKey))
            {
                key.SetValue("NonDomainJoinedMode", 1, RegistryValueKind.DWord);
                key.SetValue("VdaHostId", hostId);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(VdaUninstallKey))
            {
                key.SetValue("DisplayVersion", vdaVersion);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(HdxKey))
            {
                key.SetValue("ProductType", "WS");
            }
            Registry.LocalMachine.DeleteSubKeyTree(AgentStateKey, false);
        }
    }
}
