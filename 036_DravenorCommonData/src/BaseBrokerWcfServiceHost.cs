/*
 * Rewrites the first endpoint of the wrapped service host so its address carries the broker
 * endpoint identity, then records that address's port.
 */
namespace Dravenor.Common.Data
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Dravenor.Utilities.Common;

    public abstract class BaseBrokerWcfServiceHost : WcfServiceHost
    {
        protected BaseBrokerWcfServiceHost(ILogger logger, IServiceHostWrapper serviceHost, PortChecker portChecker) : base(logger, serviceHost, portChecker)
        {
        }

        protected override void SetServiceHostProperties()
        {
            EndpointAddress address = base.ServiceHost.Host.Description.Endpoints[0].Address;
            base.ServiceHost.Host.Description.Endpoints[0].Address = new EndpointAddress(address.Uri, BrokerEndpointIdentity.Create(), new AddressHeader[0]);
            base.CurrentPort = address.Uri.Port;
        }
    }
}
