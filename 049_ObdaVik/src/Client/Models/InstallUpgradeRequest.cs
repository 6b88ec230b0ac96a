using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ShareFile.Client.Windows.Models.Types.ServiceCommands
{
    /// <summary>
    /// Asks the service to install the newest version up to the given canary version.
    /// </summary>
    public class InstallUpgradeRequest : CommandRequest
    {
        [JsonConverter(typeof(VersionConverter))]
        public Version CanaryVersion { get; set; }

        public InstallUpgradeRequest() : base(CommandType.InstallUpgrade)
        {
        }

        public InstallUpgradeRequest(Version canaryVersion) : this()
        {
            CanaryVersion = canaryVersion;
        }
    }
}
