/*
 * Installs ClientMessageInspector on every client runtime of the endpoint it is attached to. The
 * other three hooks do nothing.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Dravenor.Common.Data
{
	public class ClientEndpointBehavior : IEndpointBehavior
	{
		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{ }

		/// <summary>
		/// Runs when the client opens, so the endpoint must have this behavior added before Open.
		/// </summary>
		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			clientRuntime.MessageInspectors.Add(new ClientMessageInspector());
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{ }

		public void Validate(ServiceEndpoint endpoint)
		{ }
	}
}
