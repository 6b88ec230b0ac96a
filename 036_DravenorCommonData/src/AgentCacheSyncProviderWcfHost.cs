/*
 * Hosts the cache sync provider like the other broker hosts, but overrides how host properties are
 * set. On a cloud broker it records no port. Otherwise it moves the first endpoint onto the port
 * string given at construction.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Common.Data
{
    public class AgentCacheSyncProviderWcfHost : BaseBrokerWcfServiceHost, IAgentCacheSyncProviderHost, IWcfServiceHost
    {
        public AgentCacheSyncProviderWcfHost(ILogger logger, IServiceHostWrapper serviceHost, PortChecker portChecker, string servicePort)
            : base(logger, serviceHost, portChecker)
        {
            this.servicePort = servicePort;
        }

        protected override void SetServiceHostProperties()
        {
            // A cloud broker leaves the endpoint untouched and records -1 as the port.
            if (VuemValues.IsCloudBroker)
            {
                CurrentPort = -1;
                return;
            }
            // Convert.ToInt32 throws FormatException for non-numeric text and returns 0 for null.
            int port = Convert.ToInt32(this.servicePort);
            UriBuilder uriBuilder = new UriBuilder(ServiceHost.Host.Description.Endpoints[0].Address.Uri);
            uriBuilder.Port = port;
            ServiceHost.Host.Description.Endpoints[0].Address = new EndpointAddress(uriBuilder.Uri, BrokerEndpointIdentity.Create(), Array.Empty<AddressHeader>());
            CurrentPort = port;
        }

        private readonly string servicePort;
    }
}
