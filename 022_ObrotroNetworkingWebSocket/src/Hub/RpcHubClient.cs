/*
 * Manages one client's set of hub connections and hands out RPC proxies, called channels, over
 * them. A caller can pick a channel by host ID through an ordinal-keyed dictionary, or in rotation
 * over the m_connections array using one shared, atomically incremented slot counter. Before
 * starting, callers register services, proxies and known encoder and decoder types into one shared
 * RpcOptions through chainable methods; built-in entries use IDs starting with "*", and
 * ClearServices and ClearProxies keep them. StartGatewayClientAsync forces gateway settings and
 * registers gateway contracts before it calls StartClientAsync, and a second StartClientAsync
 * overload adapts a plain Uri list. ForEachConnectionAsync fans a call out to every connection
 * with bounded parallelism and gathers each result or exception per connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Encoder;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Hub
{
    public partial class RpcHubClient : IDisposable, IHaveRpcRequestReplyInspectors
    {
        #region // Protected constants

        protected const string RpcHubVersionHeaderKey = "X-RpcHub-Version";
        protected const string HostIdHeaderKey = "X-RpcHub-HostId";
        protected const string GatewayClientHeaderKey = "X-RpcHub-GatewayClient";
        protected const string ConnectSequenceHeaderKey = "X-RpcHub-ConnectSequence";
        protected const string ConnectTimeHeaderKey = "X-RpcHub-ConnectTime";

        /// <summary>
        /// Built-in service IDs all start with "*". ClearServices and ClearProxies keep any entry
        /// whose ServiceId has that prefix, so these registrations survive a clear while user IDs
        /// without it are dropped.
        /// </summary>
        internal const string RpcHubClientServiceId = "*IRpcHubClient";
        internal const string RpcHubServerServiceId = "*IRpcHubServer";
        internal const string RpcInterGatewayServiceId = "*IRpcInterGateway";
        internal const string RpcGatewayClientServiceId = "*IRpcGatewayClient";
        internal const string RpcGatewayServerServiceId = "*IRpcGatewayServer";

        internal const string GatewayClientPropertyName = "*GatewayClient";

        #endregion

        /// <summary>
        /// Keyed by host ID with StringComparer.Ordinal, so matches are exact and case-sensitive:
        /// "HostA" and "hosta" are different keys. A null hostId passed to the lookup methods makes
        /// TryGetValue throw ArgumentNullException rather than return false.
        /// </summary>
        internal readonly ConcurrentDictionary<string, RpcHubConnection> m_connectionsByHostId;

        #region // Public properties

        public RpcHubClientOptions Options
        {
            get => m_options;
            protected set => m_options = value;
        }

        #endregion

        #region // Public properties

        public static Version RpcHubVersion => m_rpcHubVersion;

        public string InstanceName => m_instanceName;

        #endregion

        internal long m_connectionsRevision;

        /// <summary>
        /// Shared rotation counter for every round-robin method. Interlocked.Increment gives
        /// concurrent callers distinct values, and past int.MaxValue it wraps into negatives, which
        /// the uint cast in those methods absorbs.
        /// </summary>
        private int m_slot;
        private readonly string m_instanceName;
        /// <summary>
        /// Starts as the shared empty array, so the round-robin and ForEach methods see zero
        /// connections rather than null before any connection exists.
        /// </summary>
        internal RpcHubConnection[] m_connections = Array.Empty<RpcHubConnection>();

        internal string m_hostId;
        /// <summary>
        /// Trace prefix passed to each Log.Hub call in this class; it is empty when the instance
        /// name is empty.
        /// </summary>
        protected string m_tcms;
        private bool m_isDisposed;
        /// <summary>
        /// Starts at 1 and is reported by ToString.
        /// </summary>
        private int m_refCount = 1;

        internal RpcOptions m_rpcOptions;
        internal SequencedTimer m_sequencedTimer;
        internal long m_sequencedTimerRun;
        private bool m_lastRunHadFailures;
        internal RpcClient m_rpcClient;

        internal readonly object ThisLock = new object();

        protected RpcHubGetUrisToConnectTo m_getUrisToConnectToAsync;
        private RpcHubUriInfo m_suggestedServer = null;
        private IReadOnlyDictionary<string, Uri> m_serversList = null;
        private long m_serversListRevisionNumber = 0;
        private long m_serversListRevisionNumberToFetch = 0;
        private bool m_isGatewayClient;

        private IWebProxy m_defaultWebProxy;

        /// <summary>
        /// Starts as an already completed task holding false, so awaiting it before any stop has
        /// begun finishes at once.
        /// </summary>
        Task<bool> m_internalStopAsyncTask = Task.FromResult(false);

        /// <summary>
        /// Keeps the raw name in m_instanceName, but quotes a name containing spaces for the trace
        /// prefix. The prefix uses the runtime type name, so a derived type shows its own name: an
        /// RpcHubClient named my hub gets Tcms RpcHubClient="my hub", while the name A gives
        /// RpcHubClient=A.
        /// </summary>
        protected RpcHubClient(string instanceName)
        {
            m_instanceName = instanceName;
            if (instanceName.Contains(" "))
            {
                instanceName = "\"" + instanceName + "\"";
            }
            m_tcms = string.IsNullOrEmpty(instanceName) ? string.Empty : GetType().Name + "=" + instanceName;

            // Each client gets its own RpcOptions with a bytes service bound to RpcHubBytesTarget.
            // The Add* and Clear* methods below all edit this one object.
            m_rpcOptions = new RpcOptions();
            m_connectionsByHostId = new ConcurrentDictionary<string, RpcHubConnection>(StringComparer.Ordinal);
            // ReadOnlyDictionary wraps the live dictionary rather than copying it, so Connections
            // shows later additions and removals without giving callers write access.
            Connections = new ReadOnlyDictionary<string, RpcHubConnection>(m_connectionsByHostId);
            m_rpcOptions.BytesService = new RpcBytesService<RpcHubBytesTarget>();
        }

        public override string ToString()
        {
            // Produces text such as InstanceName="hub1", RefCount=1, Connections=3. The builder
            // obtained from Acquire is turned into the returned string by ReleaseToString.
            var sb = ThreadStaticStringBuilder.Acquire();
            if (!string.IsNullOrEmpty(m_instanceName))
            {
                sb.Append("InstanceName=\"");
                sb.Append(m_instanceName);
            }
            sb.Append("\", RefCount=").Append(m_refCount.ToString(CultureInfo.InvariantCulture));
            sb.Append(", Connections=").Append(m_connections.Length);

            return ThreadStaticStringBuilder.ReleaseToString(sb);
        }

        public Task StartClientAsync(string hostId, Func<Task<IEnumerable<Uri>>> getUrisToConnectToAsync, RpcHubClientOptions options = null, bool waitForFirstRun = true) // wrapper
        {
            // Adapts a plain Uri list to the RpcHubGetUrisToConnectTo delegate. The delegate's
            // argument is ignored, and each Uri is wrapped in an RpcHubUriInfo with only Uri set.
            // The continuation runs on TaskScheduler.Default; if the caller's task faults or is
            // cancelled, reading t.Result rethrows that failure wrapped in an AggregateException.
            return StartClientAsync(hostId, e => getUrisToConnectToAsync().ContinueWith(t => t.Result.Select(uri => new RpcHubUriInfo { Uri = uri }), TaskScheduler.Default), options, waitForFirstRun);
        }

        /// <summary>
        /// options must not be null, since it is read and written directly; the caller's own
        /// options object is changed, not a copy.
        /// </summary>
        public virtual async Task StartGatewayClientAsync(string hostId, RpcHubGetUrisToConnectTo getUrisToConnectToAsync, RpcHubClientOptions options)
        {
            using (Log.Hub.TraceEntryExit(m_tcms))
            {
                m_isGatewayClient = true;

                // Gateway mode needs byte transfer, so a false BytesEnabled is forced to true with
                // a warning instead of failing.
                if (!options.BytesEnabled)
                {
                    options.BytesEnabled = true;
                    Log.Hub.TraceWarning(m_tcms, "RpcHubClient.StartGatewayClientAsync - Coerced BytesEnabled = True because it's for Gateway client functionality.");
                }

                // Only one base URI is allowed here: any other value, such as 0 or 5, becomes 1
                // and is logged as a warning.
                if (options.MaxBaseUrisToConnectTo != 1)
                {
                    Log.Hub.TraceWarning(m_tcms, "Changing m_options.MaxBaseUrisToConnectTo to 1");
                    options.MaxBaseUrisToConnectTo = 1;
                }

                // The gateway proxy and service are registered under starred IDs before
                // StartClientAsync runs, so they are already in m_rpcOptions when the client
                // starts. The service is constructed with RpcHubClientServiceId, then the object
                // initializer overwrites its m_serviceId with RpcGatewayClientServiceId.
                AddProxies(new RpcProxy<IRpcGatewayServer> { m_serviceId = RpcGatewayServerServiceId });
                AddServices(new RpcService<IRpcGatewayClient>(RpcHubClientServiceId) { m_serviceId = RpcGatewayClientServiceId });
                await StartClientAsync(hostId, getUrisToConnectToAsync, options).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns this so registrations can be chained, for example
        /// client.AddServices(a).AddProxies(b).
        /// </summary>
        public RpcHubClient AddServices(params RpcService[] services)
        {
            m_rpcOptions.AddServices(services);
            return this;
        }

        public RpcHubClient AddProxies(params RpcProxy[] proxies)
        {
            m_rpcOptions.AddProxies(proxies);
            return this;
        }

        public RpcHubClient ClearServices()
        {
            // Keeps only inbound entries whose ServiceId starts with "*": "*IRpcGatewayClient"
            // stays and "Orders" is removed. The ordinal comparison makes the prefix test exact
            // and independent of culture.
            m_rpcOptions.Inbound = m_rpcOptions.Inbound.Where(s => s.ServiceId.StartsWith("*", StringComparison.Ordinal)).EnumerableToVector();
            return this;
        }

        public RpcHubClient ClearProxies()
        {
            // Applies the same starred-prefix rule as ClearServices, here to outbound proxies.
            m_rpcOptions.Outbound = m_rpcOptions.Outbound.Where(s => s.ServiceId.StartsWith("*", StringComparison.Ordinal)).EnumerableToVector();
            return this;
        }

        public RpcHubClient AddEncoderKnownTypes(params Type[] knownTypes)
        {
            // Forwards known types to the shared RpcOptions; encoder and decoder types are
            // registered through separate methods.
            m_rpcOptions.AddEncoderKnownTypes(knownTypes);
            return this;
        }

        public RpcHubClient AddDecoderKnownTypes(params Type[] knownTypes)
        {
            m_rpcOptions.AddDecoderKnownTypes(knownTypes);
            return this;
        }

        // ------------------------------------------------------

        public IEnumerable<TContract> GetAllChannels<TContract>() where TContract : class => m_connections.Select(connection => connection.GetChannel<TContract>());

        /// <summary>
        /// Each of these reads m_connections when called, but GetChannel runs lazily during
        /// enumeration. Enumerating the result twice therefore asks each connection for its channel
        /// twice.
        /// </summary>
        public IEnumerable<TContract> GetAllChannels<TContract>(string serviceId) where TContract : class => m_connections.Select(connection => connection.GetChannel<TContract>(serviceId));

        /// <summary>
        /// Pairs each channel with its connection, so the caller can tell which host a channel
        /// belongs to.
        /// </summary>
        public IEnumerable<Tuple<TContract, RpcHubConnection>> GetAllChannelsEx<TContract>() where TContract : class => m_connections.Select(connection => new Tuple<TContract, RpcHubConnection>(connection.GetChannel<TContract>(), connection));

        public IEnumerable<Tuple<TContract, RpcHubConnection>> GetAllChannelsEx<TContract>(string serviceId) where TContract : class => m_connections.Select(connection => new Tuple<TContract, RpcHubConnection>(connection.GetChannel<TContract>(serviceId), connection));

        /// <summary>
        /// Throws KeyNotFoundException naming the host when no connection has that exact host ID;
        /// TryGetChannelByHostId returns null instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetChannelByHostId<TContract>(string hostId) where TContract : class
        {
            if (m_connectionsByHostId.TryGetValue(hostId, out var rpcHubConnection))
            {
                return rpcHubConnection.Connection.GetProxy<TContract>();
            }
            throw new KeyNotFoundException($"No channel available for HostId: \"{hostId}\".");
        }

        /// <summary>
        /// Same lookup, but asks the connection for the proxy registered under serviceId.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetChannelByHostId<TContract>(string serviceId, string hostId) where TContract : class
        {
            if (m_connectionsByHostId.TryGetValue(hostId, out var rpcHubConnection))
            {
                return rpcHubConnection.Connection.GetProxy<TContract>(serviceId);
            }
            throw new KeyNotFoundException($"No channel available for ServiceId: \"{serviceId}\", HostId: \"{hostId}\".");
        }

        /// <summary>
        /// Also hands back the matched connection through rpcHubConnection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetChannelByHostId<TContract>(string hostId, out RpcHubConnection rpcHubConnection) where TContract : class
        {
            if (m_connectionsByHostId.TryGetValue(hostId, out rpcHubConnection))
            {
                return rpcHubConnection.Connection.GetProxy<TContract>();
            }
            throw new KeyNotFoundException($"No channel available for HostId: \"{hostId}\".");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetChannelByHostId<TContract>(string serviceId, string hostId, out RpcHubConnection rpcHubConnection) where TContract : class
        {
            if (m_connectionsByHostId.TryGetValue(hostId, out rpcHubConnection))
            {
                return rpcHubConnection.Connection.GetProxy<TContract>(serviceId);
            }
            throw new KeyNotFoundException($"No channel available for ServiceId: \"{serviceId}\", HostId: \"{hostId}\".");
        }

        /// <summary>
        /// Reads m_connections once into a local, so the length check and the index use the same
        /// array. The counter is cast to uint before the modulo so a wrapped negative value still
        /// gives an index in range. With 3 connections, the first call turns m_slot 0 into 1 and
        /// picks index 1; after int.MaxValue, the next value -2147483648 becomes 2147483648u, and
        /// 2147483648 % 3 = 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetChannelRoundRobin<TContract>() where TContract : class
        {
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    throw new InvalidOperationException("There are no connections available.");
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            return connections[index].Connection.GetProxy<TContract>();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetChannelRoundRobin<TContract>(string serviceId) where TContract : class
        {
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    throw new InvalidOperationException("There are no connections available.");
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            return connections[index].Connection.GetProxy<TContract>(serviceId);
        }

        /// <summary>
        /// rpcHubConnection is set to null before the throw; on success it is the same connection
        /// whose proxy is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetChannelRoundRobin<TContract>(out RpcHubConnection rpcHubConnection) where TContract : class
        {
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    rpcHubConnection = null;
                    throw new InvalidOperationException("There are no connections available.");
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            rpcHubConnection = connections[index];
            return connections[index].Connection.GetProxy<TContract>();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetChannelRoundRobin<TContract>(string serviceId, out RpcHubConnection rpcHubConnection) where TContract : class
        {
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    rpcHubConnection = null;
                    throw new InvalidOperationException("There are no connections available.");
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            rpcHubConnection = connections[index];
            return connections[index].Connection.GetProxy<TContract>(serviceId);
        }

        /// <summary>
        /// Returns the connection itself rather than a proxy. It shares the m_slot rotation with
        /// the channel methods, so mixed calls advance one common sequence.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RpcHubConnection GetConnectionRoundRobin()
        {
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    throw new InvalidOperationException("There are no connections available.");
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            return connections[index];
        }

        // --------------------------------------------

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelByHostId<TContract>(string hostId) where TContract : class
        {
            // The Try variants do not throw for a missing host. They return null and set any out
            // connection to null, so callers must test the result.
            if (m_connectionsByHostId.TryGetValue(hostId, out var rpcHubConnection))
            {
                return rpcHubConnection.Connection.GetProxy<TContract>();
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelByHostId<TContract>(string serviceId, string hostId) where TContract : class
        {
            if (m_connectionsByHostId.TryGetValue(hostId, out var rpcHubConnection))
            {
                return rpcHubConnection.Connection.GetProxy<TContract>(serviceId);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelByHostId<TContract>(string hostId, out RpcHubConnection rpcHubConnection) where TContract : class
        {
            if (m_connectionsByHostId.TryGetValue(hostId, out rpcHubConnection))
            {
                return rpcHubConnection.Connection.GetProxy<TContract>();
            }
            rpcHubConnection = null;
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelByHostId<TContract>(string serviceId, string hostId, out RpcHubConnection rpcHubConnection) where TContract : class
        {
            if (m_connectionsByHostId.TryGetValue(hostId, out rpcHubConnection))
            {
                return rpcHubConnection.Connection.GetProxy<TContract>(serviceId);
            }
            rpcHubConnection = null;
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelRoundRobin<TContract>() where TContract : class
        {
            // Same rotation as GetChannelRoundRobin, but an empty array returns null. It returns
            // before Interlocked.Increment, so m_slot does not advance.
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    return null;
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            return connections[index].Connection.GetProxy<TContract>();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelRoundRobin<TContract>(string serviceId) where TContract : class
        {
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    return null;
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            return connections[index].Connection.GetProxy<TContract>(serviceId);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelRoundRobin<TContract>(out RpcHubConnection rpcHubConnection) where TContract : class
        {
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    rpcHubConnection = null;
                    return null;
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            rpcHubConnection = connections[index];
            return connections[index].Connection.GetProxy<TContract>();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract TryGetChannelRoundRobin<TContract>(string serviceId, out RpcHubConnection rpcHubConnection) where TContract : class
        {
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    rpcHubConnection = null;
                    return null;
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            rpcHubConnection = connections[index];
            return connections[index].Connection.GetProxy<TContract>(serviceId);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RpcHubConnection TryGetConnectionRoundRobin()
        {
            var connections = (RpcHubConnection[])m_connections;
            switch (connections.Length)
            {
                case 0:
                    return null;
            }
            var index = unchecked((int)((uint)Interlocked.Increment(ref m_slot) % connections.Length));
            return connections[index];
        }

        // --------------------------------------------

        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Checked within")]
        public async Task<IDictionary<RpcHubConnection, object>> ForEachConnectionAsync<TResult>(Func<RpcHubConnection, Task<TResult>> call, int maxDegreeOfParallelism = 0)
        {
            // Runs call once for each connection in the m_connections array read when the Select
            // starts, with at most maxDegreeOfParallelism calls in flight. The returned dictionary
            // maps each connection to its boxed TResult or to the Exception it threw, so callers
            // must check each value's type. A failing call does not fault the returned task.
            using (Log.Hub.TraceEntryExit(m_tcms))
            {
                if (maxDegreeOfParallelism <= 0)
                {
                    // Zero or a negative value falls back to eight per processor: 4 processors
                    // allow 32 concurrent calls.
                    maxDegreeOfParallelism = Environment.ProcessorCount * 8;
                }

                // TryAdd keeps the first value if the same connection object appears twice in the
                // array.
                var results = new ConcurrentDictionary<RpcHubConnection, object>();
                // The semaphore is disposed only after WhenAll has completed, by which point every
                // task has released its slot.
                using (var semaphore = new SemaphoreSlim(maxDegreeOfParallelism))
                {
                    await Task.WhenAll(m_connections.Select(async rpcHubConnection =>
                                                            {
                                                                // WaitAsync sits outside the try, so the Release in
                                                                // finally only runs for a slot that was actually
                                                                // taken.
                                                                await semaphore.WaitAsync().ConfigureAwait(false);
                                                                try
                                                                {
                                                                    Log.Hub.TraceInformation(m_tcms, "RpcHubClient.ForEachConnectionAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Sending...", rpcHubConnection.HostId, rpcHubConnection.ConnectionId);
                                                                    using (Log.Hub.TracePerformance(m_tcms, "RpcHubClient.ForEachConnectionAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Took: {{Elapsed}}", rpcHubConnection.HostId, rpcHubConnection.ConnectionId))
                                                                    {
                                                                        results.TryAdd(rpcHubConnection, await call(rpcHubConnection).ConfigureAwait(false));
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    // A null call throws NullReferenceException at the
                                                                    // call site, and it is recorded per connection like
                                                                    // any other failure. Errors are logged only while
                                                                    // the client is not disposed.
                                                                    results.TryAdd(rpcHubConnection, ex);
                                                                    if (!IsDisposed)
                                                                    {
                                                                        Log.Hub.TraceError(m_tcms, "RpcHubClient.ForEachConnectionAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Error: {2}", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, ex);
                                                                    }
                                                                }
                                                                finally
                                                                {
                                                                    semaphore.Release();
                                                                }
                                                            })).ConfigureAwait(false);
                }
                return results;
            }
        }

        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Checked within")]
        public void ForEachConnectionOneWay(Action<RpcHubConnection> call)
        {
            using (Log.Hub.TraceEntryExit(m_tcms))
            {
                // Calls run one after another on the caller's thread. An exception from call stops
                // the loop and propagates, skipping the remaining connections.
                foreach (var rpcHubConnection in m_connections)
                {
                    call(rpcHubConnection);
                }
            }
        }
        
        #region // Events
        
        /// <summary>
        /// BytesReceived uses a plain synchronous handler, while the connection lifecycle events
        /// below use AsyncEventHandler.
        /// </summary>
        public event EventHandler<RpcHubBytesReceivedEventArgs> BytesReceived;

        public event AsyncEventHandler<RpcHubClientConnectingEventArgs> ClientConnectingAsync;
        public event AsyncEventHandler<RpcHubClientConnectingFailedEventArgs> ClientConnectingFailedAsync;
        public event AsyncEventHandler<RpcHubClientConnectionAcceptedEventArgs> ClientConnectionAcceptedAsync;

        public event AsyncEventHandler<RpcHubClientConnectedEventArgs> ClientConnectedAsync;
        public event AsyncEventHandler<RpcHubClientDisconnectedEventArgs> ClientDisconnectedAsync;

        public event AsyncEventHandler<RpcHubClientPropertiesReceivedEventArgs> ClientPropertiesReceivedAsync;
        public event AsyncEventHandler<RpcHubClientPreDisconnectEventArgs> ClientPreDisconnectAsync;

        public event AsyncEventHandler<RpcHubServersListReceivedEventArgs> ServersListReceivedAsync;
        #endregion

        #region // Public properties
        public string Tcms
        {
            get => m_tcms;
            set
            {
                // Null becomes empty. The value is pushed into an existing RPC client so its
                // traces use the same prefix; before m_rpcClient exists, only the field changes.
                m_tcms = value ?? string.Empty;
                if (m_rpcClient != null)
                {
                    m_rpcClient.Tcms = m_tcms;
                }
            }
        }

        public string HostId => m_hostId;
        public bool IsGatewayClient => m_isGatewayClient;

        public RpcOptions RpcOptions => m_rpcOptions;

        public object Tag { get; set; }

        /// <summary>
        /// Assigned once in the constructor as a read-only view over m_connectionsByHostId.
        /// </summary>
        public IReadOnlyDictionary<string, RpcHubConnection> Connections { get; private set; }
        #endregion

        #region // Virtual Connections events
        public event EventHandler<RpcHubVirtualConnectionsAddedEventArgs> VirtualConnectionsAdded;
        public event EventHandler<RpcHubVirtualConnectionsRemovedEventArgs> VirtualConnectionsRemoved;
        #endregion

        public bool RemoveVirtualConnectionOnFailedCall { get; set; }

        public IWebProxy DefaultWebProxy => m_defaultWebProxy;

        public int AverageConnectedClients => m_connectedClients.Average;

        private RpcHubClientOptions m_options;
        private MovingAverage m_connectedClients;
        private RpcHubConnection m_gatewayConnection;

        public RpcHubConnection GatewayConnection => m_gatewayConnection;

        private int m_connectSequence = -1;

        /// <summary>
        /// Public entry point for base-class instances, since the constructor is protected. It
        /// passes the name to GetInstance along with a factory that builds an RpcHubClient with
        /// that same name; the default name is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RpcHubClient GetClientInstance(string instanceName = "") => GetInstance(instanceName, () => new RpcHubClient(instanceName));
    }
}
