/*
 * Manages the lifetime of hub clients and the virtual connections that gateways report to them.
 * Named instances are kept in a static registry of weak references, keyed by exact type and name,
 * and callers share an instance through a reference count. Connections live in
 * m_connectionsByHostId, keyed by host id, and are also published as an array snapshot in
 * m_connections that is swapped atomically. Both are changed only under the lock on
 * m_connectionsByHostId. A restart clears them and starts a new sequenced timer; a network address
 * change only asks the existing timer for an immediate run. Gateway updates apply removals first,
 * then additions, then publish the snapshot and raise events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Hub
{
    /// <summary>
    /// This class is not meant for public consumption!
    /// </summary>
    public partial class RpcHubClient : IDisposable, IHaveRpcRequestReplyInspectors
    {
        /// <summary>
        /// Handles a restart of the underlying Rpc client by resetting the cached servers list and
        /// all known connections, then building a fresh sequenced timer and asking it to run at
        /// once. All the work happens synchronously under ThisLock, so the returned task is already
        /// complete; only the timer run itself is queued.
        /// </summary>
        private Task RpcClient_RestartedAsync(EventArgs e)
        {
            using (Log.Hub.TraceEntryExit(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(RpcClient_RestartedAsync)}"))
            {
                lock (this.ThisLock)
                {
                    // The servers list and both revision counters are reset together so that a
                    // null list is never paired with a stale non-zero revision.
                    this.m_serversListRevisionNumber = this.m_serversListRevisionNumberToFetch = 0;
                    this.m_serversList = null;
                    // Lock order here is ThisLock first, then m_connectionsByHostId.
                    // UpdateVirtualConnections takes only the inner lock, so keeping this order
                    // avoids a deadlock between the two.
                    lock (this.m_connectionsByHostId)
                    {
                        this.m_connectionsByHostId.Clear();
                        // Readers of m_connections that take no lock see an empty array rather
                        // than null or a half-cleared list.
                        Interlocked.Exchange(ref this.m_connections, Array.Empty<RpcHubConnection>());
                    }
                    // A new timer is built on each restart. FibonacciIntervalSequencer is used
                    // when no interval sequencer is configured in the options.
                    this.m_sequencedTimer = new SequencedTimer(this.m_options.CheckConnectionsIntervalSequencer ?? new FibonacciIntervalSequencer(), this.m_tcms);
                    // The handler is attached before the run is scheduled, so the first dispatch
                    // already reaches OnSequencedTimerAsync.
                    this.m_sequencedTimer.DispatchAsync += this.OnSequencedTimerAsync;
                    Log.Hub.TraceInformation(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(RpcClient_RestartedAsync)} - Scheduling timer run...");
                    // Queued on the thread pool so the call does not run while ThisLock is held.
                    // The task is not awaited, so any failure of the scheduling call is not seen
                    // here.
                    Task.Run(() => this.m_sequencedTimer.ScheduleInAsync(TimeSpan.Zero, true, true));
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks for an immediate timer run when the machine's addresses change, but only once a
        /// restart has created a timer. Before that, the event is ignored.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(NetworkChange_NetworkAddressChanged)}"))
            {
                lock (this.ThisLock)
                {
                    if (this.m_sequencedTimer != null)
                    {
                        Log.Hub.TraceInformation(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(NetworkChange_NetworkAddressChanged)} - Scheduling timer run...");
                        // The lambda reads m_sequencedTimer through this when it runs, not when it
                        // is queued. If a restart swaps the timer in between, the new timer is the
                        // one scheduled.
                        Task.Run(() => this.m_sequencedTimer.ScheduleInAsync(TimeSpan.Zero, true, true));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shared instance for a type and name, creating it through newInstance only
        /// when no live one is registered. An existing instance gets AddRef before it is returned;
        /// a newly created one is registered without a call to AddRef here.
        /// </summary>
        protected static T GetInstance<T>(string instanceName, Func<T> newInstance) where T : RpcHubClient
        {
            if (instanceName == null) throw new ArgumentNullException(nameof(instanceName));
            if (newInstance == null) throw new ArgumentNullException(nameof(newInstance));

            // The key combines the exact type with the name, so the same name under two types
            // gives two instances. For example, T = Foo and name "a" gives "<assembly-qualified
            // name of Foo>, InstanceName=a".
            string instanceNameKey = $"{typeof(T).AssemblyQualifiedName}, InstanceName={instanceName}";
            lock (s_instances)
            {
                T retvalue;
                if (s_instances.TryGetValue(instanceNameKey, out WeakReference wr) && wr.IsAlive)
                {
                    retvalue = (T)wr.Target;
                    retvalue.AddRef();
                    return retvalue;
                }

                retvalue = newInstance();

                // The key was built from typeof(T), and GetInstances<T> matches exact types, so a
                // subclass from the factory is rejected. Such an instance is thrown away
                // unregistered.
                if (retvalue.GetType() != typeof(T)) throw new InvalidOperationException("Plymorphism not allowed. Instance must be of exactly the same type as typeof(T).");

                // The registry holds only a weak reference, so it does not keep an instance alive.
                // trackResurrection keeps the entry tracked through finalization.
                s_instances.Add(instanceNameKey, new WeakReference(retvalue, trackResurrection: true));
                return retvalue;
            }
        }

        // The caller calls this if he wants to (must) add a reference to an instance
        public void AddRef()
        {
            // Atomic, so concurrent callers cannot lose a count. Other methods treat a count of
            // zero as a signal to stop work.
            Interlocked.Increment(ref m_refCount);
        }

        /// <summary>
        /// Matches on the name alone, across every registered type, and returns the first live
        /// instance found, or null. If several types share the name, which one comes back depends
        /// on the dictionary's enumeration order.
        /// </summary>
        public static RpcHubClient LookupInstance(string instanceName)
        {
            string instanceNameKeySuffix = $", InstanceName={instanceName}";
            lock (s_instances)
            {
                return (from item in s_instances where item.Key.EndsWith(instanceNameKeySuffix, StringComparison.Ordinal) && item.Value.IsAlive select (RpcHubClient)item.Value.Target).FirstOrDefault();
            }
        }

        /// <summary>
        /// Exact-key lookup. It returns null when the entry is missing or its target has been
        /// collected, and it never creates or adds a reference.
        /// </summary>
        public static T LookupInstance<T>(string instanceName) where T : RpcHubClient
        {
            string instanceNameKey = $"{typeof(T).AssemblyQualifiedName}, InstanceName={instanceName}";
            lock (s_instances)
            {
                return s_instances.TryGetValue(instanceNameKey, out WeakReference wr) && wr.IsAlive ? (T)wr.Target : (T)null;
            }
        }

        /// <summary>
        /// Builds a snapshot of all live instances under the registry lock. Entries whose targets
        /// were collected are skipped.
        /// </summary>
        public static RpcHubClient[] GetInstances()
        {
            lock (s_instances)
            {
                return (from item in s_instances where item.Value.IsAlive select (RpcHubClient)item.Value.Target).EnumerableToVector();
            }
        }

        /// <summary>
        /// Only instances whose runtime type is exactly T are returned; subclasses are excluded,
        /// the same rule GetInstance enforces.
        /// </summary>
        public static T[] GetInstances<T>() where T : RpcHubClient
        {
            lock (s_instances)
            {
                return (from item in s_instances where item.Value.IsAlive && item.Value.Target.GetType() == typeof(T) select (T)item.Value.Target).EnumerableToVector();
            }
        }

        /// <summary>
        /// Restarts the owning client synchronously, blocking on RestartAsync. The object parameter
        /// fits a timer or thread-pool callback. It does nothing once the reference count is zero,
        /// and errors are logged, not rethrown.
        /// </summary>
        protected void RestartOwner(object state)
        {
            using (Log.Hub.TraceEntryExit(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.ReStartOwner"))
            {
                try
                {
                    if (this.m_refCount == 0) return;
                    Owner?.RestartAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    Log.Hub.TraceError(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.ReStartOwner - Error: {{0}}", e);
                }
            }
        }

        // Rules:
        // - Double/Retry add before remove from collection + implicit timer
        // - Never destroy connections before remove from collection
        // - Support Replaced state
        internal void UpdateVirtualConnections(RpcClient rpcOwner, bool isClient, RpcHubConnection gatewayHubConnection, RpcHubGatewayUpdateConnectionsRequest request)
        {
            // Applies one update from a gateway: it removes the virtual connections the gateway
            // dropped, adds or replaces the ones it announced, republishes the snapshot and raises
            // events.
            using (Log.Hub.TraceEntryExit(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - From: [{{0}}]", gatewayHubConnection))
            {
                try
                {
                    RpcConnection gatewayRpcConnection = gatewayHubConnection.Connection;
                    // The gateway connection id, as a relative Uri, identifies which gateway
                    // registered each virtual connection. Removals and replacements are compared
                    // against it so one gateway cannot remove another gateway's connections.
                    Uri gatewayRequestUri = new Uri(gatewayRpcConnection.ConnectionId, UriKind.Relative);
                    // The whole update, including raising the events, runs under this lock.
                    // Handlers therefore run while it is held, and a restart cannot clear the
                    // dictionary halfway through.
                    lock (m_connectionsByHostId)
                    {
                        List<RpcHubConnection> removed = null;
                        if (request.Removed != null)
                        {
                            removed = new List<RpcHubConnection>();
                            foreach (RpcInterGatewayVirtualConnectionInfo rci in request.Removed)
                            {
                                // Returning here leaves the method without rebuilding
                                // m_connections or raising events, even though earlier entries may
                                // already have left the dictionary.
                                if (this.m_refCount == 0) return;

                                // All three must match: the host is known, its current connection
                                // id equals the removed one, and it came through this gateway. A
                                // late removal for a connection that was already replaced
                                // therefore leaves the newer connection alone.
                                if (m_connectionsByHostId.TryGetValue(rci.HostId, out RpcHubConnection connection) && connection.ConnectionId == rci.ConnectionId && gatewayRequestUri == connection.RequestUri)
                                {
                                    m_connectionsByHostId.TryRemove(rci.HostId, out RpcHubConnection removedConnection);
                                    removed.Add(removedConnection);

                                    Log.Hub.TraceInformation(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - Remove [{{0}}]", removedConnection);

                                    // Check reconnect operation
                                    if (rpcOwner?.m_connections.TryRemove(rci.ConnectionId, out RpcConnection rpcConnection) == false)
                                    {
                                        if (this.m_refCount == 0) return;
                                        Log.Hub.TraceWarning(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - Remove [HostId \"{{0}}\", GatewayId=\"{{1}}\", ConnectSequence={{2}}, ConnectTime={{3}}] successfully removed from Hub collection but it doesn't exist in Rpc collection", rci.HostId, rci.ConnectionId, rci.ConnectSequence.ToString(CultureInfo.InvariantCulture), rci.ConnectTime.ToString(CultureInfo.InvariantCulture));
                                    }
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                                    // The disconnect runs on the thread pool, outside the lock,
                                    // and is not awaited. By then the connection is already gone
                                    // from the hub collection.
                                    Task.Run(() => connection.Connection.InternalDisconnectedAsync(DisconnectedReason.VirtualConnectionRemoved, null, null));
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                                }
                                else if (rpcOwner?.m_connections.TryRemove(rci.ConnectionId, out RpcConnection notFoundRpcConnection) == true)
                                {
                                    if (this.m_refCount == 0) return;
                                    Log.Hub.TraceWarning(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - Remove [HostId \"{{0}}\", GatewayId=\"{{1}}\", ConnectSequence={{2}}, ConnectTime={{3}}] was not found in Hub collection but was successfully removed from Rpc collection", rci.HostId, rci.ConnectionId, rci.ConnectSequence.ToString(CultureInfo.InvariantCulture), rci.ConnectTime.ToString(CultureInfo.InvariantCulture));
                                }
                            }
                        }

                        List<RpcHubConnection> added = null;
                        // Additions need rpcOwner because each new RpcConnection is created for it
                        // and registered in its collection.
                        if (rpcOwner != null && request.Added != null)
                        {
                            // A closed or closing gateway cannot carry traffic, so the whole Added
                            // list is dropped and logged.
                            if (gatewayHubConnection.IsClosedOrClosing)
                            {
                                Log.Hub.TraceWarning(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - Not adding any virtual connections because calling Gateway connection: [{{0}}] is closed or closing. \nNot added: {{{{\n   {{1}}\n}}}}", gatewayHubConnection, string.Join(",\n   ", from c in request.Added select $"[{c}]"));
                            }
                            else
                            {
                                bool connectionIsOK;
                                // In gateway-client mode, the calling connection must be the very
                                // object registered under its host id. Any other connection to
                                // that host, even an equal-looking one, adds nothing.
                                if (this.m_isGatewayClient)
                                {
                                    if (!m_connectionsByHostId.TryGetValue(gatewayHubConnection.HostId, out RpcHubConnection originalGatewayConnection))
                                    {
                                        TC tc = new TC(this.m_tcms);
                                        tc.Add("*Event");
                                        tc.Add("Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A");
                                        Log.Hub.TraceWarning(tc, $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - UNEXPECTED: Not adding any virtual connections because GatewayClient connection: [{{0}}] cannot be looked up by HostId. \nNot added: {{{{\n   {{1}}\n}}}}", gatewayHubConnection, string.Join(",\n   ", from c in request.Added select $"[{c}]"));
                                        connectionIsOK = false;
                                    }
                                    // Giving: RpcHubClient(A) - Connect --> RpcHubClient(B) - Connect --> GW(F) - Connect Gateway --> GW(T)
                                    // Verify that we are closing the only connection to GW(T)
                                    else if (!object.ReferenceEquals(gatewayHubConnection, originalGatewayConnection))
                                    {
                                        Log.Hub.TraceWarning(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - Not adding any virtual connections because the current GatewayClient connection: [{{0}}] (with Hashcode={{1}}) \nis is not the same as the caller: [{{2}}] (with Hashcode={{3}}). \nNot added: {{{{\n   {{4}}\n}}}}", originalGatewayConnection, originalGatewayConnection.GetHashCode(), gatewayHubConnection, gatewayHubConnection.GetHashCode(), string.Join(",\n   ", from c in request.Added select $"[{c}]"));
                                        connectionIsOK = false;
                                    }
                                    else
                                    {
                                        connectionIsOK = true;
                                    }
                                }
                                else
                                {
                                    connectionIsOK = true;
                                }
                                if (connectionIsOK)
                                {
                                    added = new List<RpcHubConnection>();
                                    foreach (RpcInterGatewayVirtualConnectionInfo rci in request.Added)
                                    {
                                        if (this.m_refCount == 0) return;
                                        // An existing entry from the same gateway is kept unless
                                        // IncomingConnectionIsNewer returns true. When the
                                        // existing entry came from a different gateway, the Uri
                                        // test fails and the incoming connection replaces it
                                        // whatever its sequence. For example, existing via gateway
                                        // A with sequence 9 is replaced by incoming via B with
                                        // sequence 1.
                                        if (m_connectionsByHostId.TryGetValue(rci.HostId, out RpcHubConnection existingConnection) && gatewayRequestUri == existingConnection.RequestUri && !IncomingConnectionIsNewer(rci.HostId, existingConnection.ConnectSequence, existingConnection.ConnectTime, rci.ConnectSequence, rci.ConnectTime))
                                        {
                                            Log.Hub.TraceWarning(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - Not adding [HostId \"{{0}}\", GatewayId=\"{{1}}\", ConnectSequence={{2}}, ConnectTime={{3}}] because existing connection [{{4}}] is newer", rci.HostId, rci.ConnectionId, rci.ConnectSequence.ToString(CultureInfo.InvariantCulture), rci.ConnectTime.ToString(CultureInfo.InvariantCulture), existingConnection);
                                        }
                                        else
                                        {
                                            // Each virtual connection sends through the gateway's
                                            // own Rpc connection; the header carries the virtual
                                            // connection id.
                                            RpcVirtualTransport transport = new RpcVirtualTransport(gatewayRpcConnection);
                                            transport.InitHeader(rci.ConnectionId);
                                            RpcConnection connection = new RpcConnection(rpcOwner, isClient, rci.ConnectionId, transport);
                                            // A missing RpcHubVersion is treated as 1.0. The Tag
                                            // set next links the RpcConnection back to its hub
                                            // connection.
                                            RpcHubConnection flowConnection = new RpcHubConnection(new Version(rci.RpcHubVersion ?? "1.0"), this, connection, rci.HostId, gatewayRequestUri, null, rci.ConnectSequence, rci.ConnectTime);
                                            connection.Tag = flowConnection;

                                            Log.Hub.TraceInformation(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - Add [{{0}}]", flowConnection);
                                            if (existingConnection != null)
                                            {
                                                if (this.m_refCount == 0) return;
                                                // The old connection is marked with the new id and
                                                // the revision as it stands before this addition is
                                                // counted.
                                                existingConnection.MarkAsReplaced(flowConnection.ConnectionId, m_connectionsRevision);
                                                Log.Hub.TraceWarning(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - Add [HostId \"{{0}}\", GatewayId=\"{{1}}\", ConnectSequence={{2}}, ConnectTime={{3}}] replacing existing connection: [{{4}}]", rci.HostId, rci.ConnectionId, rci.ConnectSequence.ToString(CultureInfo.InvariantCulture), rci.ConnectTime.ToString(CultureInfo.InvariantCulture), existingConnection);
                                                // Reconnect operation:
                                                // Danger: Transport of the other side connection(s) may be still alive.
                                                if (rpcOwner.m_connections.TryRemove(existingConnection.ConnectionId, out RpcConnection removedConnection) == false)
                                                {
                                                    if (this.m_refCount == 0) return;
                                                    Log.Hub.TraceWarning(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - Add: UNEXPECTED [HostId \"{{0}}\", GatewayId=\"{{1}}\", ConnectSequence={{2}}, ConnectTime={{3}}] was not found in Rpc collection", rci.HostId, rci.ConnectionId, rci.ConnectSequence.ToString(CultureInfo.InvariantCulture), rci.ConnectTime.ToString(CultureInfo.InvariantCulture));
                                                }
                                                // The indexer overwrites the old entry in place;
                                                // TryAdd below is used only when the host had no
                                                // entry.
                                                m_connectionsByHostId[rci.HostId] = flowConnection;   // Refresh
                                            }
                                            else
                                            {
                                                m_connectionsByHostId.TryAdd(rci.HostId, flowConnection);
                                            }
                                            // Incremented once per added connection. Starting at 7
                                            // with two replacements, the first old connection is
                                            // marked with 7, the second with 8, and the revision
                                            // ends at 9.
                                            m_connectionsRevision++;
                                            // Danger: Could be called on current thread
                                            if (isClient)
                                            {
                                                RpcClientConnectedEventArgs    eventArgs = new RpcClientConnectedEventArgs(connection);
                                                rpcOwner.m_connections.TryAdd(connection.ConnectionId, connection);
                                                connection.OnConnected(eventArgs);
                                            }
                                            else
                                            {
                                                RpcServerConnectedEventArgs    eventArgs = new RpcServerConnectedEventArgs(connection);
                                                connection.OnConnected(eventArgs);
                                                rpcOwner.m_connections.TryAdd(connection.ConnectionId, connection);
                                            }

                                            added.Add(flowConnection);
                                        }
                                    }
                                }
                            }
                        }

                        // Rebuilt from the dictionary after every change, so readers without the
                        // lock see either the whole old set or the whole new set.
                        Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(i => i.Value).ToArray());
                        // Events fire only for non-empty lists, removed before added, and both
                        // carry the gateway's request revision.
                        if ((removed?.Count ?? 0) > 0) OnVirtualConnectionsRemoved(new RpcHubVirtualConnectionsRemovedEventArgs(removed, request.Revision));
                        if ((added?.Count ?? 0) > 0) OnVirtualConnectionsAdded(new RpcHubVirtualConnectionsAddedEventArgs(added, request.Revision));
                    }
                }
                catch (Exception e)
                {
                    // Failures are swallowed; they are logged only while the client is not
                    // disposed.
                    if (!this.IsDisposed) Log.Hub.TraceError(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(UpdateVirtualConnections)} - From: [{{0}}]. Error: {{1}}", gatewayHubConnection, e);
                }
            }
        }

        /// <summary>
        /// Fails one virtual connection because its gateway could no longer reach the InterGateway.
        /// FailVirtualConnection receives a factory that builds the exception from the matching hub
        /// connection, or from the raw connection id when that is null.
        /// </summary>
        private void GatewayForwardFailed(RpcClient rpcOwner, RpcHubConnection gatewayHubConnection, RpcGatewayForwardFailedRequest request)
        {
            using (Log.Hub.TraceEntryExit(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(GatewayForwardFailed)} - From: [{{0}}]", gatewayHubConnection))
            {
                try
                {
                    FailVirtualConnection(rpcOwner, request.ConnectionId, (rpcHubConnection) => new RpcInterGatewayNotFoundException(string.Format(CultureInfo.CurrentCulture, "Gateway for: [{0}] is no longer connected to the requested InterGateway for: [{1}]", gatewayHubConnection, rpcHubConnection?.ToString() ?? $"ConnectionId=\"{request.ConnectionId}\"")));
                }
                catch (Exception e)
                {
                    if (!this.IsDisposed) Log.Hub.TraceError(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(GatewayForwardFailed)} - From: [{{0}}]. Error: {{1}}", gatewayHubConnection, e);
                }
            }
        }

        /// <summary>
        /// Like GatewayForwardFailed, but for the case where the InterGateway was reached yet had
        /// no matching remote virtual connection, so a destination-not-found exception is built
        /// instead.
        /// </summary>
        private void GatewayDispatchFailed(RpcClient rpcOwner, RpcHubConnection gatewayHubConnection, RpcGatewayDispatchFailedRequest request)
        {
            using (Log.Hub.TraceEntryExit(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(GatewayDispatchFailed)} - From: [{{0}}]", gatewayHubConnection))
            {
                try
                {
                    FailVirtualConnection(rpcOwner, request.ConnectionId, (rpcHubConnection) => new RpcGatewayDestinationNotFoundException(string.Format(CultureInfo.CurrentCulture, "Gateway for: [{0}] successfully contacted the requested InterGateway, but there's no corresponding remote virtual connection for: [{1}]", gatewayHubConnection, rpcHubConnection?.ToString() ?? $"ConnectionId=\"{request.ConnectionId}\"")));
                }
                catch (Exception e)
                {
                    if (!this.IsDisposed) Log.Hub.TraceError(new TC(this.m_tcms), $"{nameof(RpcHubClient)}.{nameof(GatewayDispatchFailed)} - From: [{{0}}]. Error: {{1}}", gatewayHubConnection, e);
                }
            }
        }
    }
}
