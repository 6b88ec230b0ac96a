/*
 * Wraps WCF's ClientBase so callers can reach its channel through the IWcfProxy surface. Reads of
 * the cached Channel and creation of extra channels are serialized on one private lock.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Dravenor.Common.Data
{
	public class BaseWcfProxy<T> : ClientBase<T>, IWcfProxy where T : class
	{
		private readonly object _channelLock = new object();

		public BaseWcfProxy(string endpointConfigurationName) : base(endpointConfigurationName) { }

		public BaseWcfProxy(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress) { }

		public BaseWcfProxy(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress) { }

		public BaseWcfProxy(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public BaseWcfProxy(InstanceContext context, Binding binding, EndpointAddress remoteAddress) : base(context, binding, remoteAddress) { }

		public T GetChannel()
		{
			lock (_channelLock)
			{
				// Returns the proxy's own cached channel, so repeated calls share it.
				return Channel;
			}
		}

        public T GetNewChannel()
		{
			lock (_channelLock)
			{
				// Creates an additional channel from the proxy's channel factory; it is separate
				// from the one GetChannel returns.
				return CreateChannel();
			}
		}
	}
}
