/*
 * A generic wrapper over RpcService that takes the contract and implementation types from its type
 * arguments, with a constraint that requires TService to implement TContract. Each constructor
 * passes its instance factory, if any, on to the base.
 */
using System;

namespace Obrotro.Networking.WebSocket.Rpc
{
	public sealed class RpcService<TContract, TService> : RpcService where TContract : class where TService : class, TContract
	{
		public RpcService()
			: base(typeof(TContract), typeof(TService))
		{
		}

		public RpcService(Func<Object> serviceInstanceFactory)
			: base(typeof(TContract), typeof(TService), serviceInstanceFactory)
		{
		}

		public RpcService(Func<RpcConnection, Object> serviceInstanceFactory)
			: base(typeof(TContract), typeof(TService), serviceInstanceFactory)
		{
		}

		public RpcService(Func<RpcConnection, Object, Object, Object> serviceInstanceFactory)
			: base(typeof(TContract), typeof(TService), serviceInstanceFactory)
		{
		}
	}
}
