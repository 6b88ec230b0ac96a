/*
 * Base for client-side RPC contract proxies. Create asks ProxyInvokersCache for a constructor
 * delegate and a dictionary of invokers for the contract. It then instantiates the object, which
 * must derive from this class and implement TContract, and Init binds it to a connection, timeout
 * and service id. Each contract call goes through Invoke. Invoke looks the method key up in the
 * dictionary and hands the connection, current send timeout and argument array to the matching
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security;

namespace Obrotro.Networking.WebSocket.Rpc
{
    [SecurityCritical]
    internal class RpcTransparentProxy : IRpcProxy
    {
        #region fields

        private Type m_contractType;
        private RpcConnection m_connection;
        private string m_serviceId;
        private TimeSpan m_sendTimeout;

        /// <summary>
        /// This initial empty ordinal map is replaced in Init by the dictionary obtained from the
        /// cache.
        /// </summary>
        private Dictionary<string, Func<RpcConnection, TimeSpan, object[], object>> m_invokers =
            new Dictionary<string, Func<RpcConnection, TimeSpan, object[], object>>(StringComparer.Ordinal);

        #endregion

        #region methods

        protected RpcTransparentProxy()
        {
        }

        internal static TContract Create<TContract>(
            RpcConnection connection,
            TimeSpan sendTimeout,
            string serviceId,
            bool fullMethodOverloading)
        {
            Type contractType = typeof(TContract);
            var creator = ProxyInvokersCache.Instance.GetOrCreateProxyInvokers(
                connection.Owner,
                contractType,
                serviceId,
                !fullMethodOverloading,
                out var invokers);
            // If the created object does not derive from RpcTransparentProxy or implement
            // TContract, one of the casts below throws InvalidCastException.
            object inst = creator();
            ((RpcTransparentProxy) inst).Init(contractType, connection, sendTimeout, serviceId, invokers);

            return (TContract) inst;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Init(
            Type contractType,
            RpcConnection sender,
            TimeSpan sendTimeout,
            string serviceId,
            Dictionary<string, Func<RpcConnection, TimeSpan, object[], object>> invokers)
        {
            m_contractType = contractType;
            m_connection = sender;
            m_sendTimeout = sendTimeout;
            // A null serviceId falls back to the contract's short type name, e.g. IRpcStreamer
            // rather than its namespace-qualified name.
            m_serviceId = serviceId ?? m_contractType.Name;
            m_invokers = invokers;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected object Invoke(string methodKey, object[] args)
        {
            // The connection and timeout are read on every call, so a SendTimeout change applies
            // to later calls.
            if (m_invokers.TryGetValue(methodKey, out var invoker))
            {
                return invoker(m_connection, m_sendTimeout, args);
            }

            // An unknown key throws instead of returning null; the ordinal comparer means a key
            // differing only in case is not found.
            throw new RpcOperationIdNotFoundException();
        }

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "RpcTransparentProxy [Contract={0}, ServiceId={1}, SendTimeout={2}, ConnectionId={3}]",
                m_contractType,
                m_serviceId,
                m_sendTimeout,
                m_connection.ConnectionId);
        }

        #endregion methods

        #region properties

        public RpcConnection Connection => m_connection;
        public string ServiceId => m_serviceId;
        public TimeSpan SendTimeout
        {
            get => m_sendTimeout;
            set { m_sendTimeout = value; }
        }

        #endregion properties
    }
}
