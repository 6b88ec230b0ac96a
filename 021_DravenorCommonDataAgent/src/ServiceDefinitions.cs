using Obrotro.Wem.Common.Data;
using Obrotro.Wem.JsonUtilities;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// The proxy pipe the session agent connects to is the one AgentHostProxyEndpoint listens on.
    /// </summary>
    public static class ServiceDefinitions
    {
        public static string AgentProxyServicePipeURI => StringObfuscator.Decrypt(AgentServicesSetupInfo.PipeName4AgentProxy);
    }
}
