/*
 * Wraps a WCF ServiceHost: add service and metadata endpoints, open it, then dispose.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Dravenor.Common.Data
{
	public interface IServiceHostWrapper : IDisposable
	{
		void AddServiceEndpoint(ServiceEndpoint endpoint);

		void Open();

		void AddMetadataEndpoint(EndpointAddress address);

		ServiceHost Host { get;  }
	}
}
