/*
 * Service host for the agent WCF service on a chosen port; its override adds the agent endpoint
 * built for CurrentPort and a metadata endpoint at that same address.
 */
using System.ServiceModel.Description;
using Dravenor.Utilities.Common;

namespace Dravenor.Common.Data.Agent
{
    public class AgentWcfServiceHost : WcfServiceHost, IAgentWcfServiceHost
    {
        public AgentWcfServiceHost(ILogger logger, IServiceHostWrapper serviceHost, PortChecker portChecker,
            int port) : base(logger, serviceHost, portChecker, port)
        {
        }
        protected override void SetServiceHostProperties()
        {
            var endpoint = AgentHostServiceEndpoint.Create(CurrentPort);
            ServiceHost.AddServiceEndpoint(endpoint);
            ServiceHost.AddMetadataEndpoint(endpoint.Address);
        }
    }
}
