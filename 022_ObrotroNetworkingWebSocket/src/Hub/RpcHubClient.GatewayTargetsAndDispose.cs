/*
 * Implements the hub client's gateway-side service targets, its RPC client subclass hooks, and its
 * stop and dispose lifecycle. Incoming hub and gateway calls arrive on per-connection target
 * objects. Each target first captures its owning hub client and hub connection in Connected, then
 * forwards every later call to that owner. InternalRpcClient sends RpcClient lifecycle and
 * conversion hooks back to the hub client in the same way. Stopping runs once through a shared
 * task guarded by ThisLock. Disposal is reference-counted and only tears down the instance when
 * the count reaches zero.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Connections;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Rpc.Rpc;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Hub 
{
    public partial class RpcHubClient : IDisposable,
        IHaveRpcRequestReplyInspectors, IHaveRpcInspectorsCallerSide, IHaveRpcRequestOutInspector, IHaveRpcReplyInInspector,
        IHaveRpcInspectorsDispatchSide, IHaveRpcRequestInInspector, IHaveRpcReplyOutInspector 
    {
        /// <summary>
        /// The hub's own protocol version, built from the assembly's file version attribute;
        /// RpcHubVersionFromString falls back to it and reuses this instance when a parsed version
        /// is equal.
        /// </summary>
        internal static readonly Version m_rpcHubVersion = new Version(typeof(RpcHubClient).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);

        /// <summary>
        /// Fixed-window integer moving average. Until the window is full, m_size grows by one per
        /// record (m_tail starts at -1 and m_size at 1, so the first record leaves m_size at 1).
        /// After that, each record overwrites the oldest slot and subtracts it from the running
        /// total.
        /// </summary>
        private struct MovingAverage 
        {
            /// <summary>
            /// Ring buffer of the recorded values; its length is the window size, and it also
            /// serves as the lock object for reads and writes.
            /// </summary>
            readonly int[] m_data;
            int m_tail;
            int m_size;
            int m_total;

            public MovingAverage(int maxSize)
            {
                m_data = new int[maxSize];
                m_tail = -1;
                // Starting m_size at 1 instead of 0 keeps Average from dividing by zero before any
                // record: with no data it returns 0 / 1 = 0.
                m_size = 1;
                m_total = 0;
            }

            public int Average 
            {
                get 
                {
                    // Integer division truncates. For example, records 5 and 6 give 11 / 2 = 5.
                    lock (m_data)
                        return m_total / m_size;
                }
            }

            public void Record(int value)
            {
                lock (m_data)
                {
                    // age data...

                    if (m_size < m_data.Length)
                    {
                        // The first record only moves m_tail from -1 to 0 and keeps m_size at 1.
                        // Each later record while filling adds one slot, so after records 5 and 7
                        // the values are m_size=2, m_tail=1 and m_total=12.
                        if (m_tail >= 0)
                            m_size++;

                        m_tail++;
                    }
                    else
                    {
                        // The window is full, so the tail wraps and the value about to be
                        // overwritten leaves the total. With a window of 10 and m_tail=9, the next
                        // record lands in slot 0 and first subtracts the old data[0].
                        m_tail = (m_tail + 1) % m_size;

                        m_total -= m_data[m_tail];
                    }

                    // add new value...

                    m_total += value;
                    m_data[m_tail] = value;
                }
            }
        }

        /// <summary>
        /// Handles a gateway's rebalance request. It looks up the suggested host id in the servers
        /// list, stores it as the suggested server, and synchronously disconnects the gateway
        /// connection with the Rebalancing reason. Every failure, including the validation throws
        /// below, ends in the catch and is only logged, and only while the client is not disposed.
        /// </summary>
        private void Rebalance(RpcClient rpcOwner, RpcHubConnection gatewayHubConnection, RpcGatewayClientRebalanceRequest request) 
        {
            try
            {
                if (string.IsNullOrEmpty(request.SuggestedServer))
                {
                    throw new InvalidOperationException("SuggestedServer is null or empty");
                }                

                if (m_serversList == null)
                {
                    throw new InvalidOperationException($"{nameof(m_serversList)} == null");
                }

                // The servers list maps host ids to URIs; an unknown host id is treated as an
                // error instead of being ignored.
                if (m_serversList.TryGetValue(request.SuggestedServer, out System.Uri uri))
                {
                    Log.Hub.TraceVerbose(new TC(m_tcms, 4036, "Rebalance", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs"), 
                        "RpcHubClient.Rebalance - {0} Connection(s): {1} " +
                        "\nConnectionsRevision={2}", 
                        m_connections.Length,
                        m_connections.Length > 0 ? $"\n{{\n  {string.Join(",\n  ", m_connections.Select((c) => $" [{c}]"))}\n}}" : "{ }",
                        m_connectionsRevision
                    );

                    // The suggested server is published atomically, before the disconnect, so that
                    // code reacting to the disconnect can already read the new target.
                    Interlocked.Exchange(ref m_suggestedServer, new RpcHubUriInfo { HostId = request.SuggestedServer, Uri = uri });

                    var tc = new TC(m_tcms, 4047, "Rebalance", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs");
                    tc.Add("*Event");
                    Log.Hub.TraceInformation(tc, 
                        "RpcHubClient.Rebalance - SuggestedServer: [HostId='{0}', Uri={1}] Disconnecting: [{2}]", request.SuggestedServer, uri, gatewayHubConnection);

                    // disconnect gateway client, will dispose real websocket connection and rpc client layered on top
                    var reason = $"Rebalancing from: '{gatewayHubConnection.HostId}' to: '{request.SuggestedServer}'";
                    // Blocks the calling thread until the disconnect finishes or the send timeout
                    // applies; the reason text records both the old and the new host id.
                    gatewayHubConnection.Connection.DisconnectAsync(DisconnectedReason.Rebalancing, m_options.SendTimeout, reason).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                else
                {
                    throw new InvalidOperationException($"SuggestedServer '{request.SuggestedServer}' not found in servers list.");
                }
            }
            catch (Exception e)
            {
                if (!IsDisposed)
                    Log.Hub.TraceError(new TC(m_tcms, 4063, "Rebalance", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs"), "RpcHubClient.Rebalance - From: [{0}]. Error: {1}", gatewayHubConnection, e);
            }
        }

        /// <summary>
        /// Fails every pending call on a virtual connection with an exception built by the caller's
        /// factory. The factory gets the hub connection, or null when the RPC connection has none.
        /// An unknown connection id does nothing at all. When RemoveVirtualConnectionOnFailedCall
        /// is set, the connection is also disconnected on the thread pool with the
        /// VirtualConnectionFaulted reason.
        /// </summary>
        internal void FailVirtualConnection(RpcClient rpcOwner, string connectionId, Func<RpcHubConnection, Exception> exceptionToThrow)
        {
            if (rpcOwner.m_connections.TryGetValue(connectionId, out var rpcConnection))
            {
                var connection = rpcConnection.Tag as RpcHubConnection;
                if (connection != null)
                {
                    var exception = exceptionToThrow(connection);
                    // Pending calls are failed before any removal, so callers see the real cause
                    // and not a later disconnect error.
                    rpcConnection.FailCalls(exception);

                    if (RemoveVirtualConnectionOnFailedCall)
                    {
                        rpcOwner.m_connections.TryRemove(connectionId, out _);
                        // Removal from the host-id map and the rebuild of the m_connections
                        // snapshot array happen under one lock, so readers of m_connections always
                        // get a consistent array that matches the map.
                        lock (m_connectionsByHostId)
                        {                            
                            m_connectionsByHostId.TryRemove(connection.HostId, out _);

                            // The array is replaced as a whole instead of being changed in place,
                            // so code that already holds the old array can keep iterating it
                            // safely.
                            Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(i => i.Value).ToArray());
                        }

                        // NOTE: make sure to dispose out of the lock!
                        Task.Run(() => rpcConnection.InternalDisconnectedAsync(DisconnectedReason.VirtualConnectionFaulted, null, exception));
                    }
                }
                else
                {
                    Log.Hub.TraceWarning(new TC(m_tcms, 4096, "FailVirtualConnection", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs"), 
                        "RpcHubClient.FailVirtualConnection - UNEXPECTED: Rpc connection ConnectionId=\"{0}\" does not have an associated Hub connection", 
                        rpcConnection.ConnectionId);

                    // In this branch the connection is never removed from the owner's or the
                    // host-id maps; it is only failed and, optionally, disconnected.
                    var exception = exceptionToThrow(null);
                    rpcConnection.FailCalls(exception);

                    if (RemoveVirtualConnectionOnFailedCall)
                    {
                        // NOTE: make sure to dispose out of the lock!
                        Task.Run(() => rpcConnection.InternalDisconnectedAsync(DisconnectedReason.VirtualConnectionFaulted, null, exception));
                    }
                }
            }
        }

        /// <summary>
        /// Parses a version string. An equal result is swapped for the shared m_rpcHubVersion
        /// instance. Any parse failure, including null, empty or malformed input such as "abc",
        /// returns the hub's own version instead of throwing.
        /// </summary>
        internal static Version RpcHubVersionFromString(string str)
        {
            Version version;
            try
            {
                version = new Version(str);
                if (version == m_rpcHubVersion)
                    version = m_rpcHubVersion;
            }
            catch
            {
                version = m_rpcHubVersion;
            }

            return version;
        }

        /// <summary>
        /// Runs when a gateway forwards to a destination this client cannot dispatch to. It logs
        /// that gateway support needs StartGatewayClientAsync, then tells the gateway server
        /// through a one-way call that dispatch to that connection id failed. A send error is only
        /// logged, and only while the client is not disposed.
        /// </summary>
        internal void HandleGatewayDestinationNotFound(RpcHubConnection rpcHubConnection, string destinationId)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms, 4134, "HandleGatewayDestinationNotFound", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs"),
                "RpcClient.HandleGatewayDestinationNotFound - From: [{0}], ConnectionId=\"{1}\"", rpcHubConnection, destinationId))
            {
                Log.Hub.TraceError(new TC(m_tcms, 4136, "HandleGatewayDestinationNotFound", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs"),
                    "Client Hub must be started with StartGatewayClientAsync to support gateway functionality.");

                try
                {
                    rpcHubConnection.GetChannel<IRpcGatewayServer>(RpcGatewayServerServiceId).DispatchFailedOneWay(new RpcGatewayDispatchFailedRequest { ConnectionId = destinationId });
                }
                catch (Exception e)
                {
                    if (!IsDisposed)
                        Log.Hub.TraceError(new TC(m_tcms, 4150, "HandleGatewayDestinationNotFound", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs"),
                            "RpcClient.HandleGatewayDestinationNotFound - Error: {0}", e);
                }
            }
        }

        /// <summary>
        /// Per-connection service object for hub and gateway calls. Connected must run before any
        /// other member, because each forwarding method reads m_rpcHubOwner and m_rpcHubConnection.
        /// </summary>
        private sealed class RpcHubClientTarget : IRpcClientService, IRpcHubClient, IRpcHub, IRpcGatewayClient
        {
            private RpcHubClient m_rpcHubOwner;
            private RpcHubConnection m_rpcHubConnection;

            #region IRpcClientService

            void IRpcClientService.Connected(RpcService rpcService, RpcClientConnectedEventArgs eventArgs)
            {
                if (rpcService == null)
                    throw new ArgumentNullException(nameof(rpcService));
                if (eventArgs == null)
                    throw new ArgumentNullException(nameof(eventArgs));

                // The owner comes from the RPC client's Tag and the hub connection from the RPC
                // connection's Tag; both casts throw if those tags hold other types.
                m_rpcHubOwner = (RpcHubClient)eventArgs.Connection.Owner.Tag;

                m_rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
            }

            #endregion

            #region IRpcHubClient

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            Task<RpcHubCheckConnectionReply> IRpcHub.CheckConnectionAsync(RpcHubCheckConnectionRequest request)
            {
                // Answers the liveness probe with Ok straight away without touching the owner, so
                // it only shows that this end can still dispatch calls.
                return Task.FromResult(new RpcHubCheckConnectionReply { Status = RpcHubCheckConnectionStatus.Ok });
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            Task<Properties> IRpcHub.ExchangePropertiesAsync(Properties properties)
            {
                // Wraps the dictionary returned by the owner back into Properties. Because
                // t.Result is read inside the continuation, a faulted handler surfaces as a
                // faulted task carrying an AggregateException.
                return m_rpcHubOwner.OnClientPropertiesReceivedAsync(m_rpcHubConnection, properties.Dictionary, PropertiesReceivedScenario.SingleTarget)
                    .ContinueWith((t) => new Properties { Dictionary = t.Result }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            Task<Properties> IRpcHub.MulticastPropertiesAsync(Properties properties)
            {
                return m_rpcHubOwner.OnClientPropertiesReceivedAsync(m_rpcHubConnection, properties.Dictionary, PropertiesReceivedScenario.Multicast)
                    .ContinueWith((t) => new Properties { Dictionary = t.Result }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcHub.SendPropertiesOneWay(Properties properties)
            {
                // One-way calls return at once and run the owner's handler on the thread pool, so
                // the receive path is not held up. A failure in that handler is never observed
                // here.
                Task.Run(() => m_rpcHubOwner.OnPropertiesReceivedOneWayAsync(m_rpcHubConnection, properties.Dictionary, PropertiesReceivedScenario.SingleTarget));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcHub.MulticastPropertiesOneWay(Properties properties)
            {
                Task.Run(() => m_rpcHubOwner.OnPropertiesReceivedOneWayAsync(m_rpcHubConnection, properties.Dictionary, PropertiesReceivedScenario.Multicast));
            }

            // (IRpcHubClient)
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            Task<RpcHubRefreshServersListReply> IRpcHubClient.RefreshServersListAsync(RpcHubRefreshServersListRequest request)
            {
                // Passes along the requested revision, delay and force flag. The reply carries the
                // revision number the owner reports as current once it has handled the request.
                return m_rpcHubOwner.OnRefreshServersListAsync(m_rpcHubConnection, request.NewRevisionNumber, request.Delay, request.Force)
                    .ContinueWith((t) => new RpcHubRefreshServersListReply { CurrentRevisionNumber = t.Result }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            // (IRpcHubClient)
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            Task IRpcHubClient.PreDisconnectAsync(Properties properties)
            {
                return m_rpcHubOwner.OnClientPreDisconnectAsync(m_rpcHubConnection, properties.Dictionary);
            }
            #endregion

            #region IRpcGatewayClient
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcGatewayClient.UpdateConnectionsOneWay(RpcGatewayClientUpdateConnectionsRequest request)
            {
                // Gateway notifications use the owner's main m_rpcClient, not the RPC client that
                // carried this call. isReload is always true on this path.
                m_rpcHubOwner.UpdateVirtualConnections(m_rpcHubOwner.m_rpcClient, isReload: true, m_rpcHubConnection, request);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcGatewayClient.ForwardFailedOneWay(RpcGatewayForwardFailedRequest request)
            {
                m_rpcHubOwner.GatewayForwardFailed(m_rpcHubOwner.m_rpcClient, m_rpcHubConnection, request);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcGatewayClient.DispatchFailedOneWay(RpcGatewayDispatchFailedRequest request)
            {
                m_rpcHubOwner.GatewayDispatchFailed(m_rpcHubOwner.m_rpcClient, m_rpcHubConnection, request);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcGatewayClient.RebalanceOneWay(RpcGatewayClientRebalanceRequest request)
            {
                // Runs Rebalance synchronously, so this one-way handler blocks until the gateway
                // connection has been disconnected.
                m_rpcHubOwner.Rebalance(m_rpcHubOwner.m_rpcClient, m_rpcHubConnection, request);
            }

            #endregion
        }

        /// <summary>
        /// State carried on an accepted RPC connection through its AcceptTag. InternalRpcClient
        /// sets only the event-args field when it creates the tag; the other fields keep their
        /// default values at that point.
        /// </summary>
        private sealed class RpcHubClientAcceptTag
        {
            public RpcHubClientConnectionAcceptedEventArgs RpcHubClientConnectionAcceptedEventArgs;
            public RpcHubConnection RpcHubConnection;
            public long ConnectionsRevision;
            public string ReplacedConnectionId;
        }

        /// <summary>
        /// Per-connection receiver for raw byte streams. Like RpcHubClientTarget, it needs
        /// Connected to run first to capture its owner and hub connection.
        /// </summary>
        private sealed class RpcHubBytesTarget : IRpcBytesReceiver, IRpcClientBytesService
        {
            private RpcHubClient m_rpcHubOwner;

            private RpcHubConnection m_rpcHubConnection;

            #region IRpcClientBytesService

            void IRpcClientBytesService.Connected(RpcClientConnectedEventArgs eventArgs)
            {
                if (eventArgs == null)
                    throw new ArgumentNullException(nameof(eventArgs));

                m_rpcHubOwner = (RpcHubClient)eventArgs.Connection.Owner.Tag;

                m_rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcBytesReceiver.BytesReceived(RpcConnection rpcConnection, System.IO.Stream stream)
            {
                // Hands the stream to the owner together with the hub connection that received it.
                m_rpcHubOwner.OnBytesReceived(m_rpcHubConnection, stream);
            }

            #endregion
        }

        /// <summary>
        /// RpcClient subclass that sends each connection lifecycle hook and each result/exception
        /// conversion to the owning hub client, so hub-level logic sees hub connection objects
        /// instead of raw RPC connections.
        /// </summary>
        internal class InternalRpcClient : RpcClient
        {
            protected RpcHubClient m_rpcHubClient;

            public InternalRpcClient(RpcHubClient rpcHubClient, RpcOptions rpcOptions) : base(rpcOptions)
            {
                m_rpcHubClient = rpcHubClient;
            }

            protected override Task OnClientConnectionAcceptedAsync(RpcClientConnectionAcceptedEventArgs eventArgs)
            {
                var eventArgsHub = new RpcHubClientConnectionAcceptedEventArgs(eventArgs);
                // The hub event args are stored in a new accept tag before the owner is called, so
                // later stages of the same connection can get them back from AcceptTag.
                eventArgs.AcceptTag = new RpcHubClientAcceptTag { RpcHubClientConnectionAcceptedEventArgs = eventArgsHub };

                return m_rpcHubClient.OnClientConnectionAcceptedAsync(eventArgsHub);
            }

            protected override Task OnClientConnectingAsync(RpcClientConnectedEventArgs eventArgs)
            {
                return m_rpcHubClient.RpcClient_ClientConnectingAsync(eventArgs);
            }

            protected override Task OnClientConnectedAsync(RpcClientConnectedEventArgs eventArgs)
            {
                return m_rpcHubClient.RpcClient_ClientConnectedAsync(eventArgs);
            }

            protected override Task OnClientDisconnectedAsync(RpcClientDisconnectedEventArgs eventArgs)
            {
                return m_rpcHubClient.RpcClient_ClientDisconnectedAsync(eventArgs);
            }

            protected internal override void OnRpcRoundtrip(IRpcRoundtripArgs rpcRoundtripArgs, TimeSpan localElapsed, TimeSpan remoteElapsed, TimeSpan sendLatency, TimeSpan networkLatency, TimeSpan dispatchLatency, TimeSpan totalLatency)
            {
                // The cast requires the roundtrip args to implement IRpcHubRoundtripArgs; any
                // other args type throws InvalidCastException here.
                m_rpcHubClient.OnRpcRoundtrip((IRpcHubRoundtripArgs)rpcRoundtripArgs, localElapsed, remoteElapsed, sendLatency, networkLatency, dispatchLatency, totalLatency);
            }

            protected internal override object ConvertExceptionToResult(RpcConnection rpcConnection, Exception exception)
            {
                // Both conversions expect the RPC connection's Tag to be an RpcHubConnection and
                // pass it to the hub client alongside the value being converted.
                return m_rpcHubClient.ConvertExceptionToResult((RpcHubConnection)rpcConnection.Tag, exception);
            }

            protected internal override Exception ConvertResultToException(RpcConnection rpcConnection, object result)
            {
                return m_rpcHubClient.ConvertResultToException((RpcHubConnection)rpcConnection.Tag, result);
            }
        }

        /// <summary>
        /// Adds no behaviour to InternalRpcClient; it is a distinct type only.
        /// </summary>
        private sealed class GatewayRpcClient : InternalRpcClient
        {
            public GatewayRpcClient(RpcHubClient rpcHubClient, RpcOptions rpcOptions) : base(rpcHubClient, rpcOptions)
            {
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is dispose.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is dispose; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed 
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get 
            {
                // Depends on the reference count and not on m_isDisposed, so it turns true as soon
                // as the last Dispose call decrements the count to zero.
                return m_refCount == 0;
            }
        }

        protected int RefCount 
        {
            get 
            {
                return m_refCount;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Task<bool> StopAsync() 
        {
            return StopAsync(RpcClient.DefaultStopTimeout);
        }

        /// <summary>
        /// Only the first call starts a stop, and its task yields true. Every later call gets a
        /// continuation on that same stop which yields false after it ends. Waiting on the inner
        /// task rethrows a stop failure, so both kinds of returned task fault if the stop faulted.
        /// </summary>
        public Task<bool> StopAsync(TimeSpan timeout) 
        {
            lock (ThisLock) 
            {
                if (m_internalStopAsyncTask == null) 
                {
                    // The task is created cold and started only after m_internalStopAsyncTask is
                    // assigned under the lock. That way a concurrent caller sees the stop as
                    // already running instead of starting a second one.
                    Task<Task> tcs = new Task<Task>(() => InternalStopAsync(timeout));
                    m_internalStopAsyncTask = tcs.Unwrap().ContinueWith<bool>((task2) => 
                        {
                            task2.Wait();
                            return true;
                        }, 
                        TaskScheduler.Default);
                    tcs.Start();

                    return m_internalStopAsyncTask;
                }
                    
                return m_internalStopAsyncTask.ContinueWith<bool>((task) => 
                    {
                        task.Wait();
                        return false;
                    }, 
                    TaskScheduler.Default); 
            }
        }

        protected virtual async Task InternalStopAsync(TimeSpan timeout) 
        {
            RpcHubConnection[] connections;
            lock (ThisLock) 
            {
                // Connections are snapshotted under the lock, then disconnected one at a time
                // outside it, so the disconnect callbacks can take the lock without deadlocking.
                connections = m_connectionsByHostId.Select(i => i.Value).ToArray();
            }

            foreach (var connection in connections)
                await connection.DisconnectAsync().ConfigureAwait(false);

            // The websocket is stopped only after every hub connection has been asked to
            // disconnect, and the timeout applies only to this step.
            if (m_webSocket != null)
                await m_webSocket.StopAsync(timeout).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns connection, server-list, gateway and sequencing state to its starting values and
        /// starts a fresh 10-sample connected-clients average. It also removes from the outbound
        /// and inbound service lists every service whose id starts with "*".
        /// </summary>
        private void ResetNonDisposables()
        {
            m_connectionsByHostId.Clear();
            m_connectionsRevision = 0;
            m_connections = Array.Empty<RpcHubConnection>();
            m_slot = 0;
            m_lastRunHadFailures = false;
            m_serversList = null;
            m_serversListRevisionNumber = 0;
            m_serversListRevisionNumberToFetch = 0;
            m_isGatewayClient = false;
            m_connectSequence = -1;
            m_connectedClients = new MovingAverage(10);

            m_rpcOptions.Outbound = m_rpcOptions.Outbound.Where((s) => !s.ServiceId.StartsWith("*", StringComparison.Ordinal)).EnumerableToVector();
            m_rpcOptions.Inbound = m_rpcOptions.Inbound.Where((s) => !s.ServiceId.StartsWith("*", StringComparison.Ordinal)).EnumerableToVector();
            
            m_options = null;
            m_suggestedServer = null;
        }

        #region IDisposable Support

        /// <summary>
        /// Process-wide registry of live instances, keyed by assembly-qualified type name plus
        /// instance name and compared without regard to case. Dispose removes the entry when the
        /// last reference is released.
        /// </summary>
        private static readonly Dictionary<string, WeakReference> s_instances = new Dictionary<string, WeakReference>(StringComparer.OrdinalIgnoreCase);

        public void Dispose() 
        {
            // Each Dispose releases one reference. Only the call that brings the count to zero
            // unregisters the instance and runs the real disposal; earlier calls return without
            // doing anything.
            if (Interlocked.Decrement(ref m_refCount) == 0)
            {
                try 
                {
                    lock (s_instances)
                    {
                        var instanceKey = GetType().AssemblyQualifiedName + ", InstanceName=" + m_instanceName;
                        s_instances.Remove(instanceKey);
                    }

                    Dispose(true);
                }
                finally 
                {
                    GC.SuppressFinalize(this);
                }            
            }
        }

        /// <summary>
        /// The finalizer passes false, so it only sets the disposed flag and does not stop
        /// connections.
        /// </summary>
        ~RpcHubClient() 
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing) 
        {
            try 
            {
                try 
                {
                    // The flag is checked and set under ThisLock, so only the first Dispose(bool)
                    // call gets past this point.
                    lock (ThisLock) 
                    {
                        if (m_isDisposed)
                            return;
            
                        m_isDisposed = true;              
                    }
                }
                catch (Exception e) 
                {
                    try 
                    { 
                        Log.Rpc.TraceError(new TC(m_tcms, 4429, "Dispose", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs"), "DatagramClient.Dispose - Error: {0}", e);
                    }
                    catch 
                    {
                    }
                }

                if (disposing)
                {
                    try 
                    {
                        Task<bool> stopAsyncTask = null;

                        lock (ThisLock) 
                        {
                            // TaskStatus values from RanToCompletion upward are the finished
                            // states (completed, canceled, faulted). If no stop exists yet, or one
                            // is still running, StopAsync is called: it either starts the stop or
                            // waits for the running one.
                            if (m_internalStopAsyncTask == null || m_internalStopAsyncTask.Status < TaskStatus.RanToCompletion) 
                            {
                                stopAsyncTask = Task.Run(StopAsync);
                            }
                        }

                        if (stopAsyncTask != null) 
                        {
                            // Blocks the disposing thread until the stop, including the websocket
                            // stop, has finished; any error is logged below and does not leave
                            // Dispose.
                            stopAsyncTask.ConfigureAwait(false).GetAwaiter().GetResult();
                        }
                    }
                    catch (Exception e) 
                    {
                        try 
                        { 
                            Log.Rpc.TraceError(new TC(m_tcms, 4450, "Dispose", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs"), "DatagramClient.Dispose - Error: {0}", e);
                        }
                        catch 
                        {
                        }
                    }

                    try 
                    {
                        lock (ThisLock) 
                        {
                            // Storing a completed false task means any later StopAsync call gets a
                            // continuation that finishes at once with false, and no new stop is
                            // started after disposal.
                            m_internalStopAsyncTask = Task.FromResult(false);
                        }

                        return;
                    }
                    catch (Exception e) 
                    {
                        try 
                        { 
                            Log.Rpc.TraceError(new TC(m_tcms, 4464, "Dispose", @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs"), "DatagramClient.Dispose - Error: {0}", e);
                        }
                        catch 
                        {
                        }

                        return;
                    }
                }
            }
            finally 
            {

            }
        }
        #endregion
    }
}
