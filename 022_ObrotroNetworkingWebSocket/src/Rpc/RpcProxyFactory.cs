/*
 * Builds and caches the per-connection proxies for one service contract. The constructor settles
 * the service id, overloading flag and send timeout, falling back to the contract type's name and
 * the owner's timeout. GetProxy fills the connection's m_proxies slot at m_serviceIndex on first
 * use, with double-checked locking on the connection. GetDynamicProxy does the same in a second
 * slot placed after all typed slots, and grows the array when that slot lies past its end. Dynamic
 * proxies reach the typed proxy back through GetConvertProxy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Obrotro.Networking.WebSocket.Rpc
{
	internal class RpcProxyFactory<TContract> : IRpcProxyFactory<TContract> where TContract : class
	{
		private readonly RpcClient m_owner;
		internal String m_serviceId;
		private readonly Int32 m_serviceIndex;
		private readonly TimeSpan m_sendTimeout;
		private readonly Boolean m_fullMethodOverloading = true;

		public RpcProxyFactory(RpcClient owner, Int32 serviceIndex, RpcProxy rpcProxy)
		{
			m_owner = owner;
			m_serviceIndex = serviceIndex;
			// With no configured id, the contract's simple type name is used, so two contracts
			// with the same name in different namespaces get the same id.
			m_serviceId = rpcProxy.ServiceId ?? typeof(TContract).Name;

			if (rpcProxy.FullMethodOverloading != null)
				m_fullMethodOverloading = rpcProxy.FullMethodOverloading.Value;

			// The owner's timeout is read once here, so later changes to the owner's SendTimeout
			// do not reach this factory.
			if (rpcProxy.SendTimeout != null)
				m_sendTimeout = rpcProxy.SendTimeout.Value;
			else
				m_sendTimeout = m_owner.SendTimeout;
		}

		public RpcClient Owner
		{ [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return m_owner; } }

		public Type ContractType
		{ [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return typeof(TContract); } }

		public String ServiceId
		{ [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return m_serviceId; } }

		public TimeSpan SendTimeout
		{ [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return m_sendTimeout; } }

		public Boolean FullMethodOverloading
		{ [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return m_fullMethodOverloading; } }

		public virtual TContract GetProxy(RpcConnection rpcConnection)
		{
			// The first read takes no lock, so the common cached case is cheap. After a miss the
			// slot is read again inside the lock, because another thread may have stored a proxy
			// meanwhile.
			TContract contractProxy = (TContract)rpcConnection.m_proxies[m_serviceIndex];
			if (contractProxy == null)
			{
				lock (rpcConnection)
				{
					contractProxy = (TContract)rpcConnection.m_proxies[m_serviceIndex];
					if (contractProxy == null)
					{
						contractProxy = CreateProxy(rpcConnection, m_sendTimeout);
						// The barrier keeps the proxy's construction from being reordered after
						// its publication, so an unlocked reader never sees a half-built proxy.
						Thread.MemoryBarrier();
						rpcConnection.m_proxies[m_serviceIndex] = contractProxy;
					}
				}
			}
			return contractProxy;
		}

		public virtual Object GetDynamicProxy(RpcConnection rpcConnection)
		{
			// Dynamic slots follow the typed ones; for example, with 3 factories, service index 1
			// uses slot 4.
			Int32 proxyIndex = m_serviceIndex + m_owner.m_proxyFactories.Count;

			Object dynamicProxy;
			try
			{
				dynamicProxy = rpcConnection.m_proxies[proxyIndex];
				if (dynamicProxy == null)
				{
					lock (rpcConnection)
					{
						dynamicProxy = rpcConnection.m_proxies[proxyIndex];
						if (dynamicProxy == null)
						{
							dynamicProxy = CreateDynamicProxy(rpcConnection, m_sendTimeout);
							Thread.MemoryBarrier();
							rpcConnection.m_proxies[proxyIndex] = dynamicProxy;
						}
					}
				}
			}
			catch (IndexOutOfRangeException)
			{
				// The array is shorter than the slot index, so it is grown under the connection
				// lock.
				lock (rpcConnection)
				{
					Int32 count = rpcConnection.m_proxies.Length;
					// Another thread may have grown the array already, so the length is checked
					// again and the existing slot is reused if it fits.
					if (count <= proxyIndex)
					{
						// The length is doubled once; for example, length 3 becomes 6, which
						// covers slot 4.
						Array.Resize(ref rpcConnection.m_proxies, count * 2);
						rpcConnection.m_proxies[proxyIndex] = dynamicProxy = CreateDynamicProxy(rpcConnection, m_sendTimeout);
					}
					else
					{
						dynamicProxy = rpcConnection.m_proxies[proxyIndex];
						if (dynamicProxy == null)
						{
							dynamicProxy = CreateDynamicProxy(rpcConnection, m_sendTimeout);
							Thread.MemoryBarrier();
							rpcConnection.m_proxies[proxyIndex] = dynamicProxy;
						}
					}
				}
			}

			return dynamicProxy;
		}

		public virtual TContract CreateProxy(RpcConnection rpcConnection, TimeSpan sendTimeout)
		{
			return RpcTransparentProxy.Create<TContract>(rpcConnection, sendTimeout, m_serviceId, m_fullMethodOverloading);
		}

		public virtual TContract CreateProxy(RpcConnection rpcConnection, TimeSpan sendTimeout, Boolean fullMethodOverloading)
		{
			return RpcTransparentProxy.Create<TContract>(rpcConnection, sendTimeout, m_serviceId, fullMethodOverloading);
		}

		public virtual Object CreateDynamicProxy(RpcConnection rpcConnection, TimeSpan sendTimeout)
		{
			return new RpcDynamicProxy(typeof(TContract), rpcConnection, sendTimeout, m_serviceId, GetConvertProxy);
		}

		/// <summary>
		/// The dynamic proxy calls this to get the typed proxy. Because that proxy is the cached
		/// shared instance, setting its SendTimeout changes it for every caller of GetProxy on this
		/// connection.
		/// </summary>
		private Object GetConvertProxy(RpcConnection rpcConnection, TimeSpan sendTimeout)
		{
			Object ret = GetProxy(rpcConnection);
			((IRpcProxy)ret).SendTimeout = sendTimeout;
			return ret;
		}
	}
}
