/*
 * Builds the fixed SPN endpoint identity used for broker endpoints.
 */
using System.ServiceModel;

namespace Dravenor.Common.Data
{
	public static class BrokerEndpointIdentity
	{
		public static EndpointIdentity Create()
		{
			var identity = EndpointIdentity.CreateSpnIdentity("host/BROKER");
			return identity;
		}
	}
}
