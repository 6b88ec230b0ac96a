namespace Obrotro.Networking.WebSocket.Hub
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Core;
    using Diagnostics.Tracing;
    using Hub;
    using Rpc;
    using Tracing;

    /// <summary>
    /// A <see cref="RpcHubServer"/> instance is a twoway Rpc channel (with support for Call, Send, and Notify operation modes).<para/>
    /// The <see cref="RpcHubClient"/>s connecting to this server can optionally register services.<para/>
    /// This class can also act as an <see cref="RpcHubClient"/> in order to connect to another <see cref="RpcHubServer"/> or HubGateway server.
    /// </summary>
    public class RpcHubServer : RpcHubClient
    {
        /// <summary>
        /// The underlying <see cref="RpcServer"/> used by this <see cref="RpcHubServer"/>.
        /// </summary>
        internal RpcServer m_rpcServer;

        /// <summary>
        /// Gets the <see cref="RpcHubServer"/> instance corresponding to the <see cref="RpcHubServer"/> <see cref="RpcService"/> and proxies
        /// with a custom <see cref="RpcHubServer"/> name.
        /// </summary>
        /// <param name="instanceName">
        /// This specifies an instance name for multiplexing purposes; if <see langword="null"/> the instance name will be the instance type's full name.
        /// </param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RpcHubServer GetServerInstance(string instanceName = "")
        {
            return GetInstance<RpcHubServer>(
                instanceName,
                () => new RpcHubServer(instanceName)
            );
        }

        /// <summary>
        /// Protected constructor to enforce <see cref="GetServerInstance"/>
        /// </summary>
        protected RpcHubServer(string instanceName) : base(instanceName)
        {
            // Add client proxies
            AddProxies(
                new RpcProxy<IRpcHubClient> { m_serviceId = RpcHubClientServiceId }
            );

            // Add server services
            AddServices(
                new RpcService<IRpcHubServer, RpcHubServerTarget> { m_serviceId = RpcHubServerServiceId }
            );

            // Add Bytes service
            m_rpcOptions.BytesService = new RpcBytesService<RpcHubBytesTarget>();
        }

        /// <summary>
        /// Adds <see cref="RpcService"/>s not defined by the <see cref="RpcHubServer"/> to this client.
        /// </summary>
        /// <param name="services"><see cref="RpcService"/>s to add to this client.</param>
        /// <returns>This <see cref="RpcHubServer"/> instance for fluent syntax.</returns>
        public RpcHubServer AddServices(params RpcService[] services)
        {
            // Add the <see cref="RpcService"/>
            m_rpcOptions.AddServices(services);

            // Return this for fluent syntax
            return this;
        }

        /// <summary>
        /// Adds <see cref="RpcProxy"/>s to this client.
        /// </summary>
        /// <param name="proxies"><see cref="RpcProxy"/>s to add to this client.</param>
        /// <returns>This <see cref="RpcHubClient"/> instance for fluent syntax.</returns>
        public RpcHubServer AddProxies(params RpcProxy[] proxies)
        {
            // Add proxies
            m_rpcOptions.AddProxies(proxies);

            // Return this for fluent syntax
            return this;
        }

        /// <summary>
        /// Clears all <see cref="RpcService"/>s not defined by this class.
        /// </summary>
        /// <returns>This <see cref="RpcHubServer"/> instance for fluent syntax.</returns>
        public RpcHubServer ClearServices()
        {
            // Only built-in services, whose ids start with "*", survive a clear.
            m_rpcOptions.Inbound = m_rpcOptions.Inbound.Where(s => s.ServiceId.StartsWith("*", StringComparison.Ordinal)).EnumerableToVector();
            return this;
        }

        /// <summary>
        /// Clears all <see cref="RpcProxy"/>s not defined by this class.
        /// </summary>
        /// <returns>This <see cref="RpcHubClient"/> instance for fluent syntax.</returns>
        public RpcHubServer ClearProxies()
        {
            m_rpcOptions.Outbound = m_rpcOptions.Outbound.Where(s => s.ServiceId.StartsWith("*", StringComparison.Ordinal)).EnumerableToVector();
            return this;
        }

        /// <summary>
        /// Add known types for encoding (i.e. serializing) user data; this may not be necessary for data already handled 
        /// by the underlying .NET serializer, providing implementation details change in the future.
        /// </summary>
        /// <param name="knownTypes">
        /// The known types to be added for encoding.
        /// </param>
        /// <returns>
        /// This <see cref="RpcHubServer"/> instance for fluent syntax.
        /// </returns>
        public RpcHubServer AddEncoderKnownTypes(params Type[] knownTypes)
        {
            // Add encoder known types
            m_rpcOptions.AddEncoderKnownTypes(knownTypes);

            // Return this for fluent calling syntax
            return this;
        }

        /// <summary>
        /// Add known types for decoding (i.e. deserializing) user data; this not be necessary for data already handled 
        /// by the underlying .NET serializer, providing implementation details change in the future.
        /// </summary>
        /// <param name="knownTypes">
        /// The known types to be added for decoding.
        /// </param>
        /// <returns>
        /// This <see cref="RpcHubServer"/> instance for fluent syntax.
        /// </returns>
        public RpcHubServer AddDecoderKnownTypes(params Type[] knownTypes)
        {
            // Add decoder known types
            m_rpcOptions.AddDecoderKnownTypes(knownTypes);

            // Return this for fluent calling syntax
            return this;
        }

        /// <summary>
        /// The <see cref="RpcHubServerOptions"/> this <see cref="RpcHubServer"/> was configured with.
        /// </summary>
        public RpcHubServerOptions Options
        {
            get { return m_options; }
            protected set { base.Options = m_options = value; }
        }

        /// <summary>
        /// Gets or sets a string id used for diagnostics purposes and included in trace messages.
        /// Use this field to differentiate or correlate diagnostics messages from the same component.
        /// </summary>
        public string Tcms
        {
            get { return m_tcms; }
            set
            {
                m_tcms = value ?? string.Empty;
                if (m_rpcServer != null)
                    m_rpcServer.Tcms = m_tcms;
                if (m_rpcClient != null)
                    m_rpcClient.Tcms = m_tcms;
            }
        }

        private RpcHubServerOptions m_options;

        /// <summary>
        /// Occurs when a connection is being accepted.
        /// </summary>
        /// <remarks>Must be subscribed before the <see cref="StartServerAsync"/> event is signalled.</remarks>
        public event AsyncEventHandler<RpcHubServerAcceptConnectionEventArgs> ServerAcceptConnectionAsync;

        /// <summary>
        /// Occurs when a connection is being initialized.
        /// </summary>
        /// <remarks>
        /// Must be subscribed before the <see cref="StartServerAsync"/> event is signalled.<para/>
        /// Unlike <see cref="ServerConnectedAsync"/> this event will always be signalled in-line and is always signalled before <see cref="ServerConnectedAsync"/>.
        /// </remarks>
        public event AsyncEventHandler<RpcHubServerConnectedEventArgs> ServerConnectingAsync;

        /// <summary>
        /// Occurs when a connection has become active.
        /// </summary>
        /// <remarks>
        /// Must be subscribed before the <see cref="StartServerAsync"/> event is signalled.<para/>
        /// Unlike <see cref="ServerConnectingAsync"/> this event may be signalled on a <see cref="Task"/> thread and is sometimes signalled after <see cref="ServerDisconnectedAsync"/>.</remarks>
        public event AsyncEventHandler<RpcHubServerConnectedEventArgs> ServerConnectedAsync;

        /// <summary>
        /// Occurs when a connection has dropped.
        /// </summary>
        /// <remarks>
        /// Must be subscribed before the <see cref="StartServerAsync"/> event is signalled.<para/>
        /// This event may be signalled on a <see cref="Task"/> thread and is sometimes signalled before <see cref="ServerConnectedAsync"/>.
        /// </remarks>
        public event AsyncEventHandler<RpcHubServerDisconnectedEventArgs> ServerDisconnectedAsync;

        /// <summary>
        /// Occurs when properties arrive with a proposition, must return response properties, <c>null</c> if no properties are being sent back.
        /// The action performed should be idempotent, to allow for potential possition retries.
        /// </summary>
        public event AsyncEventHandler<RpcHubServerPropertiesReceivedEventArgs> ServerPropertiesReceivedAsync;

        /// <summary>
        /// Raised when the hub requests a list of servers for the Client to use.
        /// </summary>
        public event AsyncEventHandler<RpcHubQueryServersListEventArgs> QueryServersListAsync;

        /// <summary>
        /// True if true Gateway Server
        /// </summary>
        public bool IsGatewayServer { get { return m_interGateway != null; } }

        /// <summary>
        /// If Inter-Gateway mode enabled, return an object representing the InterGateway; otherwise <c>null</c>.
        /// </summary>
        public RpcHubInterGateway InterGateway { get { return m_interGateway; } }
        internal RpcHubInterGateway m_interGateway;

        /// <summary>
        /// Start the <see cref="RpcHubServer"/>.
        /// </summary>
        /// <param name="hostId">Identifies the host.</param>
        /// <param name="options">Server configuration options.</param>
        public Task StartServerAsync(string hostId, RpcHubServerOptions options)
        {
            return StartServerAsync(hostId, options, null, null, null);
        }

        /// <summary>
        /// Start the <see cref="RpcHubServer"/>.
        /// </summary>
        /// <param name="hostId">Identifies the host.</param>
        /// <param name="options">Server configuration options.</param>
        /// <param name="interGateway">Optional; for use on a HubGateway.</param>
        /// <param name="getInterGatewayUris">Optional callback returning the Uris of the peer gateways to connect to.</param>
        /// <param name="interGatewayOptions">Optional InterGateway configuration options.</param>
        /// <returns>Task representing the completion of the <see cref="RpcHubServer"/>'s startup.</returns>
        public virtual async Task StartServerAsync(string hostId, RpcHubServerOptions options, RpcHubInterGateway interGateway, RpcHubGetUrisToConnectTo getInterGatewayUris, RpcHubInterGatewayOptions interGatewayOptions)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.StartServerAsync"))
            {
                if (hostId == null)
                    throw new ArgumentNullException("hostId");

                if (options == null)
                    throw new ArgumentNullException("options");

                lock (ThisLock)
                {
                    // A second start may repeat the same host id and options but never change
                    // them.
                    if (m_hostId != null && m_hostId != hostId)
                        throw new InvalidOperationException("Already started.");
                    m_hostId = hostId;

                    if(Options != null && Options != options)
                        throw new InvalidOperationException("Already started.");
                        Options = options;

                    if (interGateway != null)
                    {
                        AddServices(
                            new RpcService<IRpcGatewayServer> (RpcHubServerServiceId) { m_serviceId = RpcGatewayServerServiceId }    // Internal gateway server
                        );

                        // Add client proxies
                        AddProxies(
                            new RpcProxy<IRpcGatewayClient> { m_serviceId = RpcGatewayClientServiceId }
                        );


                        m_interGateway = interGateway;
                    }
                }

                // Inherit MaxMessageSize
                m_rpcOptions.MaxMessageSize = options.MaxMessageSize;

                // Inherit whether the server assigns exceptions unique ids (so it can preserve its type info and callstack from the server side)
                m_rpcOptions.PassThroughKnownExceptions = options.PassThroughKnownExceptions;

                // Create internal RpcServer
                m_rpcServer = CreateInternalRpcServer();
                // Inherit SendTimeout
                m_rpcServer.SendTimeout = m_options.SendTimeout;

                // Inherit Tag
                m_rpcServer.Tag = this;

                // Inherit TCMS
                m_rpcServer.Tcms = m_tcms;

                // Inherit inspectors
                m_rpcOptions.RequestOutInspector = options.ServerRequestOutInspector;
                m_rpcOptions.RequestInInspector = options.ServerRequestInInspector;
                m_rpcOptions.ReplyOutInspector = options.ServerReplyOutInspector;
                m_rpcOptions.ReplyInInspector = options.ServerReplyInInspector;

                // Start server
                var urls = m_options.Urls;
                // Trailing slashes are added in place, so the caller's Urls array is changed too.
                for (var i = urls.Length - 1; i >= 0; --i)
                {
                    // Ensure URL has a trailing slash. HttpListener won't let us add a prefix without one.
                    if (!urls[i].EndsWith("/", StringComparison.Ordinal))
                    {
                        urls[i] += '/';
                    }
                    Log.Hub.TraceInformation(new TC(m_tcms), "RpcHubServer.StartServerAsync - Url[{0}]=\"{1}\"", i, urls[i]);
                }

                // Only a non-gateway server clears its connections on restart.
                if (!IsGatewayServer)
                {
                    m_rpcServer.RestartedAsync += RpcServer_RestartedAsync;
                }

                await EnsureStartedAsync().ConfigureAwait(false);
                await m_rpcServer.StartServerAsync(options.ListenerThreads, urls).ConfigureAwait(false);


                // If Gateway, create interGateway
                if (m_interGateway != null)
                {
                    // RpcHubServer must have enabled BytesEnabled (for Gateway client functionality)
                    if (!options.BytesEnabled)
                    {
                        // The option is forced on after the listener has already started.
                        options.BytesEnabled = true;
                        Log.Hub.TraceWarning(new TC(m_tcms), "RpcHubServer.StartServerAsync - Coerced BytesEnabled = True because it's for Gateway client functionality.");
                    }

                    await m_interGateway.StartInterGatewayAsync(this, hostId, getInterGatewayUris, interGatewayOptions).ConfigureAwait(false);
                    ((GatewayRpcServer)m_rpcServer).Init();
                }
            }
        }

        /// <summary>
        /// Instructs connections to retrieve a new servers-list from their Hub.
        /// </summary>
        /// <param name="newRevisionNumber">New revision number (for clients to compare against), should be monotonically increasing.</param>
        /// <param name="force">If <c>true</c>, the client instruct its HUB to refresh its internal (notionally cached) List-of-Servers corresponding to said endpoints.</param>
        /// <returns>A <see cref="Task"/> that returns a collection of results indexed by the <see cref="RpcHubConnection"/> state that is returned upon completion of the protocol.</returns>
        public Task<IDictionary<RpcHubConnection, object>> RefreshServersListAsync(long newRevisionNumber, bool force = false)
        {
            return RefreshServersListAsync(newRevisionNumber, m_options.SequentialDisconnectInterval, force);
        }

        /// <summary>
        /// Instructs connections to retrieve a new servers-list from their Hub.
        /// </summary>
        /// <param name="newRevisionNumber">New revision number (for clients to compare against), should be monotonically increasing.</param>
        /// <param name="staggerInterval">Interval before cycling to the next connection.</param>
        /// <param name="force">If <c>true</c>, the client instruct its HUB to refresh its internal (notionally cached) List-of-Servers corresponding to said endpoints.</param>
        /// <returns>A <see cref="Task"/> that returns a collection of results indexed by the <see cref="RpcHubConnection"/> state that is returned upon completion of the protocol.</returns>
        public async Task<IDictionary<RpcHubConnection, object>> RefreshServersListAsync(long newRevisionNumber, TimeSpan staggerInterval, bool force = false)
        {
            // A negative interval is clamped to zero, which sends every request with no added
            // delay.
            if (staggerInterval <= TimeSpan.Zero)
                staggerInterval = TimeSpan.Zero;

            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RefreshServersListAsync - Force={0}", force))
            {
                var request = new RpcHubRefreshServersListRequest
                                {
                                    NewRevisionNumber = newRevisionNumber,
                                    Force = force
                                };
                var results = new ConcurrentDictionary<RpcHubConnection, object>();
                var delay = 0;
                var interval = (int) staggerInterval.TotalMilliseconds;
                // At most eight requests per processor are in flight at once.
                using (var semaphore = new SemaphoreSlim(Environment.ProcessorCount * 8))
                    await Task.WhenAll(m_connections
                                        .Where(item => !item.IsVirtual)
                                        .Select(async item =>
                                            {
                                                await semaphore.WaitAsync().ConfigureAwait(false);
                                                try
                                                {
                                                    // Each connection gets a delay one interval larger
                                                    // than the last, so clients refresh in a staggered
                                                    // order. For example, with 500 ms the delays are
                                                    // 500, 1000, 1500 ms. Each connection is sent its own
                                                    // request object carrying its own delay.
                                                    var itemRequest = new RpcHubRefreshServersListRequest
                                                    {
                                                        NewRevisionNumber = newRevisionNumber,
                                                        Force = force,
                                                        Delay = TimeSpan.FromMilliseconds(Interlocked.Add(ref delay, interval))
                                                    };
                                                    var currentRevisionNumber = 0L;
                                                    Log.Hub.TraceInformation(new TC(m_tcms),
                                                        "RpcHubServer.RefreshServersListAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Sending...",
                                                        item.HostId, item.ConnectionId);
                                                    using (
                                                        Log.Hub.TracePerformance(new TC(m_tcms),
                                                            sw =>
                                                                string.Format(CultureInfo.InvariantCulture,
                                                                    "RpcHubServer.RefreshServersListAsync - [HostId=\"{0}\", ConnectionId=\"{1}\", CurrentRevisionNumber={2}] Took: {3}",
                                                                    item.HostId, item.ConnectionId, currentRevisionNumber, sw.Elapsed)))
                                                    {
                                                        var reply =
                                                            await
                                                                item.Connection.GetProxy<IRpcHubClient>(RpcHubClientServiceId)
                                                                    .RefreshServersListAsync(itemRequest).ConfigureAwait(false);
                                                        currentRevisionNumber = reply.CurrentRevisionNumber;
                                                        results.TryAdd(item, currentRevisionNumber);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failed connection is recorded with its exception
                                                    // instead of its revision, so the result holds one
                                                    // entry per non-virtual connection.
                                                    results.TryAdd(item, ex);
                                                    if (!IsDisposed)
                                                    {
                                                        Log.Hub.TraceError(new TC(m_tcms),
                                                            "RpcHubServer.RefreshServersListAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Error: {2}",
                                                            item.HostId, item.ConnectionId, ex);
                                                    }
                                                }
                                                finally
                                                {
                                                    semaphore.Release();
                                                }
                                            })).ConfigureAwait(false);
                return results;
            }
        }

        /// <summary>
        /// Gradually disconnects <see cref="RpcHubConnection"/>s known to this <see cref="RpcHubServer"/> that are not the designated Inter-Gateway reduce change bursts.
        /// </summary>
        /// <param name="properties">Properties associated with the disconnection (e.g: DisconnectionReason).</param>
        /// <param name="closeStatusDescription">The websocket connection close status description.</param>
        /// <returns>A <see cref="Task"/> that returns a collection of results indexed by the <see cref="RpcHubConnection"/> state that is returned upon completion of the protocol.</returns>
        public Task<IDictionary<RpcHubConnection, Exception>> DisconnectNonGatewayClientsAsync(DynamicProperties properties = null, string closeStatusDescription = null)
        {
            return DisconnectSequentiallyAsync(item => !item.IsGatewayClient && !item.IsVirtual,
                m_options.SequentialDisconnectInterval, properties, closeStatusDescription);
        }

        /// <summary>
        /// Gradually disconnects <see cref="RpcHubConnection"/>s known to this <see cref="RpcHubServer"/> that are not the designated Inter-Gateway reduce change bursts.
        /// </summary>
        /// <param name="staggerInterval">The timespan between disconnect attempts.</param>
        /// <param name="properties">Properties associated with the disconnection (e.g: DisconnectionReason).</param>
        /// <param name="closeStatusDescription">The websocket connection close status description.</param>
        /// <returns>A <see cref="Task"/> that returns a collection of results indexed by the <see cref="RpcHubConnection"/> state that is returned upon completion of the protocol.</returns>
        public Task<IDictionary<RpcHubConnection, Exception>> DisconnectNonGatewayClientsAsync(TimeSpan staggerInterval, DynamicProperties properties = null, string closeStatusDescription = null)
        {
            return DisconnectSequentiallyAsync(item => !item.IsGatewayClient && !item.IsVirtual,
                staggerInterval, properties, closeStatusDescription);
        }

        /// <summary>
        /// Gradually disconnects <see cref="RpcHubConnection"/>s known to this <see cref="RpcHubServer"/> that are the designated Inter-Gateway.
        /// </summary>
        /// <param name="properties">Properties associated with the disconnection (e.g: DisconnectionReason).</param>
        /// <param name="closeStatusDescription">The websocket connection close status description.</param>
        /// <returns>A <see cref="Task"/> that returns a collection of results indexed by the <see cref="RpcHubConnection"/> state that is returned upon completion of the protocol.</returns>
        public Task<IDictionary<RpcHubConnection, Exception>> DisconnectGatewayClientsAsync(DynamicProperties properties = null, string closeStatusDescription = null)
        {
            return DisconnectSequentiallyAsync(item => item.IsGatewayClient,
                m_options.SequentialDisconnectInterval, properties, closeStatusDescription);
        }

        /// <summary>
        /// Gradually disconnects <see cref="RpcHubConnection"/>s known to this <see cref="RpcHubServer"/> that are the designated Inter-Gateway.
        /// </summary>
        /// <param name="staggerInterval">The timespan between disconnect attempts.</param>
        /// <param name="properties">Properties associated with the disconnection (e.g: DisconnectionReason).</param>
        /// <param name="closeStatusDescription">The websocket connection close status description.</param>
        /// <returns>A <see cref="Task"/> that returns a collection of results indexed by the <see cref="RpcHubConnection"/> state that is returned upon completion of the protocol.</returns>
        public Task<IDictionary<RpcHubConnection, Exception>> DisconnectGatewayClientsAsync(TimeSpan staggerInterval, DynamicProperties properties = null, string closeStatusDescription = null)
        {
            return DisconnectSequentiallyAsync(item => item.IsGatewayClient,
                staggerInterval, properties, closeStatusDescription);
        }

        /// <summary>
        /// Gradually disconnects <see cref="RpcHubConnection"/>s known to this <see cref="RpcHubServer"/> that satisfy predicate <paramref name="predicate"/>.
        /// </summary>
        /// <param name="predicate">Predicate to filter connections to disconnect.</param>
        /// <param name="staggerInterval">The timespan between disconnect attempts.</param>
        /// <param name="properties">Properties associated with the disconnection (e.g: DisconnectionReason).</param>
        /// <param name="closeStatusDescription">The websocket connection close status description.</param>
        /// <returns>A <see cref="Task"/> that returns a collection of results indexed by the <see cref="RpcHubConnection"/> state that is returned upon completion of the protocol.</returns>
        public async Task<IDictionary<RpcHubConnection, Exception>> DisconnectSequentiallyAsync(Func<RpcHubConnection, bool> predicate, TimeSpan staggerInterval, DynamicProperties properties = null, string closeStatusDescription = null)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.DisconnectSequentiallyAsync"))
            {
                var results = new ConcurrentDictionary<RpcHubConnection, Exception>();

                if (staggerInterval <= TimeSpan.Zero)
                    staggerInterval = TimeSpan.Zero;

                // Convert properties
                var props = new Properties { Dictionary = properties };

                // Each disconnect runs in the background while this loop only waits the stagger
                // interval, so results mark a disconnect that was started, not one that finished.
                foreach (var conn in m_connections.Where(predicate))
                    try
                    {
                        _ = Task.Run(async () =>
                            {
                                try
                                {
                                    try
                                    {
                                        // Perform operations on the client
                                        var client = conn.GetChannel<IRpcHubClient>(RpcHubClientServiceId);
                                        // PreDisconnectAsync gets ten seconds; whether it succeeds
                                        // or fails, the socket is still closed in the finally
                                        // block.
                                        RpcContext.CallerSide.SendTimeout = Constants.TimeSpanTenSeconds;
                                            await client.PreDisconnectAsync(props).ConfigureAwait(false);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (!IsDisposed)
                                        {
                                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.DisconnectSequentiallyAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Error: {2}", conn.HostId, conn.ConnectionId, ex);
                                        }
                                    }
                                }
                                finally
                                {
                                    Log.Hub.TraceInformation(new TC(m_tcms), "RpcHubServer.DisconnectSequentiallyAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Disconnecting...", conn.HostId, conn.ConnectionId);
                                    await conn.Connection.DisconnectAsync(closeStatusDescription).ConfigureAwait(false);
                                }
                            });

                        // Wait between connections
                        await Task.Delay(staggerInterval).ConfigureAwait(false);
                        results.TryAdd(conn, null);
                    }
                    catch (Exception ex)
                    {
                        results.TryAdd(conn, ex);
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.DisconnectSequentiallyAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Error: {2}", conn.HostId, conn.ConnectionId, ex);
                        }
                    }

                return results;
            }
        }

        /// <summary>
        /// The <see cref="IRpcRequestOutInspector"/> by which outbound requests on <em>Server-side</em> connections from <em>Clients</em> are inspected.
        /// </summary>
        /// <remarks>This will normally be set by <see cref="RpcHubServer"/> when there is an <see cref="IRpcHubInspector"/> (with <see cref="IRpcHubInspector.ServerRoles"/> set to <see cref="InspectorRole"/>.Client).</remarks>
        public IRpcRequestOutInspector ServerRequestOutInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_rpcServer.RequestOutInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_rpcServer.RequestOutInspector = value; }
        }

        /// <summary>
        /// The <see cref="IRpcRequestInInspector"/> by which inbound requests on <em>Server-side</em> connections from <em>Clients</em> are inspected.
        /// </summary>
        /// <remarks>This will normally be set by <see cref="RpcHubServer"/> when there is an <see cref="IRpcHubInspector"/> (with <see cref="IRpcHubInspector.ServerRoles"/> set to <see cref="InspectorRole"/>.Client).</remarks>
        public IRpcRequestInInspector ServerRequestInInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_rpcServer.RequestInInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_rpcServer.RequestInInspector = value; }
        }

        /// <summary>
        /// The <see cref="IRpcReplyOutInspector"/> by which outbound replies on <em>Server-side</em> connections from <em>Clients</em> are inspected.
        /// </summary>
        /// <remarks>This will normally be set by <see cref="RpcHubServer"/> when there is an <see cref="IRpcHubInspector"/> (with <see cref="IRpcHubInspector.ServerRoles"/> set to <see cref="InspectorRole"/>.Client).</remarks>
        public IRpcReplyOutInspector ServerReplyOutInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_rpcServer.ReplyOutInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_rpcServer.ReplyOutInspector = value; }
        }

        /// <summary>
        /// The <see cref="IRpcReplyInInspector"/> by which inbound replies on <em>Server-side</em> connections from <em>Clients</em> are inspected.
        /// </summary>
        /// <remarks>This will normally be set by <see cref="RpcHubServer"/> when there is an <see cref="IRpcHubInspector"/> (with <see cref="IRpcHubInspector.ServerRoles"/> set to <see cref="InspectorRole"/>.Client).</remarks>
        public IRpcReplyInInspector ServerReplyInInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_rpcServer.ReplyInInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_rpcServer.ReplyInInspector = value; }
        }

        /// <summary>
        /// The <see cref="IRpcRequestOutInspector"/> by which outbound requests on <em>Client-side</em> connections to <em>Hub</em> are inspected.
        /// </summary>
        /// <remarks>This will normally be set by <see cref="RpcHubClient"/> when there is an <see cref="IRpcHubInspector"/> (with <see cref="IRpcHubInspector.ClientRoles"/> set to <see cref="InspectorRole"/>.Hub).</remarks>
        public override IRpcRequestOutInspector RequestOutInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ServerRequestOutInspector != ClientRequestOutInspector ? null : ServerRequestOutInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { ServerRequestOutInspector = ClientRequestOutInspector = value; }
        }

        /// <summary>
        /// The <see cref="IRpcRequestInInspector"/> by which inbound requests on <em>Client-side</em> connections from <em>Hub</em> are inspected.
        /// </summary>
        /// <remarks>This will normally be set by <see cref="RpcHubClient"/> when there is an <see cref="IRpcHubInspector"/> (with <see cref="IRpcHubInspector.ClientRoles"/> set to <see cref="InspectorRole"/>.Hub).</remarks>
        public override IRpcRequestInInspector RequestInInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ServerRequestInInspector != ClientRequestInInspector ? null : ServerRequestInInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { ServerRequestInInspector = ClientRequestInInspector = value; }
        }

        /// <summary>
        /// The <see cref="IRpcReplyOutInspector"/> by which outbound replies on <em>Client-side</em> connections to <em>Hub</em> are inspected.
        /// </summary>
        /// <remarks>This will normally be set by <see cref="RpcHubClient"/> when there is an <see cref="IRpcHubInspector"/> (with <see cref="IRpcHubInspector.ClientRoles"/> set to <see cref="InspectorRole"/>.Hub).</remarks>
        public override IRpcReplyOutInspector ReplyOutInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ServerReplyOutInspector != ClientReplyOutInspector ? null : ServerReplyOutInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { ServerReplyOutInspector = ClientReplyOutInspector = value; }
        }

        /// <summary>
        /// The <see cref="IRpcReplyInInspector"/> by which inbound replies on <em>Client-side</em> connections from <em>Hub</em> are inspected.
        /// </summary>
        /// <remarks>This will normally be set by <see cref="RpcHubClient"/> when there is an <see cref="IRpcHubInspector"/> (with <see cref="IRpcHubInspector.ServerRoles"/> set to <see cref="InspectorRole"/>.Client).</remarks>
        public override IRpcReplyInInspector ReplyInInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return ServerReplyInInspector != ClientReplyInInspector ? null : ServerReplyInInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { ServerReplyInInspector = ClientReplyInInspector = value; }
        }

        /// <summary>
        /// Fires the <see cref="ServerAcceptConnectionAsync"/> event.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        protected virtual async Task OnServerAcceptConnectionAsync(RpcHubServerAcceptConnectionEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.OnServerAcceptConnectionAsync"))
            {
                // Then fire the public event
                var h = ServerAcceptConnectionAsync;
                if (h != null)
                {
                    try
                    {
                        await h.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.OnServerAcceptConnectionAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires the <see cref="ServerConnectingAsync"/> event.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        protected virtual async Task OnServerConnectingAsync(RpcHubServerConnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.OnServerConnectingAsync"))
            {
                // Then fire the public event
                var h = ServerConnectingAsync;
                if (h != null)
                {
                    try
                    {
                        await h.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.OnServerConnectingAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires the <see cref="ServerConnectedAsync"/> event.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        protected virtual async Task OnServerConnectedAsync(RpcHubServerConnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.OnServerConnectedAsync"))
            {
                if (m_connections.Length > 100)
                {
                    Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubServer.OnServerConnectedAsync - {0} Connection(s): \n{{\n  *[{1}]\n   . . .\n}} ConnectionsRevision={2}",
                        m_connections.Length, eventArgs.Connection, eventArgs.ConnectionsRevision);
                }
                else
                {
                    Log.Hub.TraceVerbose(new TC(m_tcms),
                        "RpcHubServer.OnServerConnectedAsync - {0} Connection(s): {1} \nConnectionsRevision={2}",
                        m_connections.Length,
                        m_connections.Length > 0
                            ? "\n{\n  " + String.Join(",\n  ", (from c in m_connections select (ReferenceEquals(eventArgs.Connection, c) ? "*[" : " [") + c + "]").ToArray()) + "\n}"
                            : "{ }",
                        eventArgs.ConnectionsRevision);
                }

                // Then fire the public event
                var h = ServerConnectedAsync;
                if (h != null)
                {
                    try
                    {
                        await h.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.OnServerConnectedAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires the <see cref="ServerDisconnectedAsync"/> event.
        /// </summary>
        /// <param name="eventArgs">The event arguments</param>
        protected virtual async Task OnServerDisconnectedAsync(RpcHubServerDisconnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms),
                "RpcHubServer.OnServerDisconnectedAsync - [{0}]", eventArgs.Connection))
            {
                if (Connections.Count > 100)
                {
                    Log.Hub.TraceVerbose(new TC(m_tcms),
                        "RpcHubServer.OnServerDisconnectedAsync - {0} Connection(s): {{ . . . }}",
                        Connections.Count);
                }
                else
                {
                    Log.Hub.TraceVerbose(new TC(m_tcms),
                        "RpcHubServer.OnServerDisconnectedAsync - {0} Connection(s): {1}",
                        Connections.Count,
                        Connections.Count > 0
                            ? "\n{\n   " + String.Join(",\n   ", (from c in Connections select "[" + c.Value + "]").ToArray()) + "\n}"
                            : "{ }");
                }

                // Then fire the public event
                var h = ServerDisconnectedAsync;
                if (h != null)
                {
                    try
                    {
                        await h.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.OnServerDisconnectedAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires the <see cref="ServerPropertiesReceivedAsync"/> event (<see cref="PropagationMode.Call"/>).
        /// </summary>
        protected virtual async Task<DynamicProperties> OnServerPropertiesReceivedAsync(RpcHubConnection from, DynamicProperties properties, PropertiesReceivedScenario scenario)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.OnServerPropertiesReceivedAsync"))
            {
                // Then fire the public event
                var handler = ServerPropertiesReceivedAsync;
                if (handler != null)
                {
                    var eventArgs = new RpcHubServerPropertiesReceivedEventArgs(from, properties, scenario, false);
                    // Unlike the other events, exceptions from this handler reach the remote
                    // caller.
                    await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
                    return eventArgs.Response;
                }

                return null;
            }
        }

        /// <summary>
        /// Fires the <see cref="ServerPropertiesReceivedAsync"/> event (<see cref="PropagationMode.Send"/> or <see cref="PropagationMode.Notify"/>).
        /// </summary>
        protected virtual void OnPropertiesReceivedOneWay(RpcHubConnection from, DynamicProperties properties, PropertiesReceivedScenario scenario)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.OnPropertiesReceivedOneWay"))
            {
                // Then fire the public event
                var serverPropertiesReceivedAsync = ServerPropertiesReceivedAsync;
                if (serverPropertiesReceivedAsync != null)
                {
                    var eventArgs = new RpcHubServerPropertiesReceivedEventArgs(from, properties, scenario, false);
                    // One-way properties are dispatched on the pool without waiting, so handler
                    // exceptions are not logged here.
                    Task.Run(() => serverPropertiesReceivedAsync.InvokeAsync(eventArgs));
                }
            }
        }

        /// <summary>
        /// Fires the <see cref="QueryServersListAsync"/> event.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        protected virtual async Task OnQueryServersListAsync(RpcHubQueryServersListEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.OnQueryServersListAsync"))
            {
                try
                {
                    var h = QueryServersListAsync;
                    if (h != null)
                    {
                        await h.InvokeAsync(eventArgs).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.OnQueryServersListAsync - Error: {0}", ex);
                    }
                }
            }
        }

        protected override RpcClient Owner
        {
            get { return m_rpcServer; }
        }

        protected internal override void OnRpcRoundtrip(IRpcHubRoundtripArgs rpcHubRoundtripArgs, TimeSpan localElapsed, TimeSpan remoteElapsed, TimeSpan sendLatency, TimeSpan networkLatency, TimeSpan dispatchLatency, TimeSpan totalLatency)
        {
            Log.Rpc.TraceInformation(new TC(m_tcms) { { "ConnectionId", rpcHubRoundtripArgs.Connection.ConnectionId } }, "RpcHubServer.OnRpcRoundtrip - [MessageId=\"{0}\", ServiceId=\"{1}\", OperationId=\"{2}\", Local={3:0.00}, Remote={4:0.00}, SL={5:0.00}, NL={6:0.00}, DL={7:0.00}, TL={8:0.00}, HostId=\"{9}\"]",
                rpcHubRoundtripArgs.RequestInfo.MessageId,
                rpcHubRoundtripArgs.RequestInfo.ServiceId,
                rpcHubRoundtripArgs.RequestInfo.OperationId,
                localElapsed.TotalMilliseconds,
                remoteElapsed.TotalMilliseconds,
                sendLatency.TotalMilliseconds,
                networkLatency.TotalMilliseconds,
                dispatchLatency.TotalMilliseconds,
                totalLatency.TotalMilliseconds,
                rpcHubRoundtripArgs.Connection.HostId);
        }

        protected virtual RpcServer CreateInternalRpcServer()
        {
            // Create the server
            if (m_interGateway != null)
            {
                return new GatewayRpcServer(this, m_rpcOptions);
            }
            return new InternalRpcServer(this, m_rpcOptions);
        }

        /// <summary>
        /// Converts an exception thrown by an procedure tht was dispatched to a client.
        /// </summary>
        /// <param name="rpcHubConnection">The client connection.</param>
        /// <param name="exception">The exception to convert.</param>
        protected override object ConvertExceptionToResult(RpcHubConnection rpcHubConnection, Exception exception)
        {
            return m_rpcServer.InternalConvertExceptionToResult(rpcHubConnection.Connection, exception);
        }

        /// <summary>
        /// Converts a result that is not of type <see cref="Exception"/> to an <see cref="Exception"/> on the client.
        /// This conversion supports services that return results by conveying them as de-serialized objects instead of as
        /// exceptions.
        /// </summary>
        /// <param name="rpcHubConnection">The client connection.</param>
        /// <param name="result">The result that is not of type <see cref="Exception"/>.</param>
        protected override Exception ConvertResultToException(RpcHubConnection rpcHubConnection, object result)
        {
            return m_rpcServer.InternalConvertResultToException(rpcHubConnection.Connection, result);
        }

        private async Task RpcServer_ServerAcceptConnectionAsync(RpcServerAcceptConnectionEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RpcServer_ServerAcceptConnectionAsync"))
            {
                // Read the HostId from the request's http headers
                var requestHeaders = eventArgs.Context.Request.Headers;
                var hostId = requestHeaders[HostIdHeaderKey];
                if (hostId == null)
                {
                    eventArgs.Reject(417, "Missing required http header: \"" + HostIdHeaderKey + "\".");
                    return;
                }

                RpcHubConnection sameHostIdConnection;
                // Reject if this HostId is already connected
                if (m_connectionsByHostId.TryGetValue(hostId, out sameHostIdConnection) && sameHostIdConnection.TryGetReplacedAt(out var replacedAt) && (DateTime.UtcNow - replacedAt) < m_options.MinConnectionReplacedInterval)
                {
                    // The optional delay slows the rejected client's retry loop; with a zero or
                    // negative setting the rejection is immediate.
                    if (m_options.ConnectionReplaceRejectDelay > TimeSpan.Zero)
                    {
                        // Delay the rejection to avoid denial-of-service attacks and connection retry storms
                        await Task.Delay(m_options.ConnectionReplaceRejectDelay).ConfigureAwait(false);
                    }
                    eventArgs.Reject(417, "Connection with " + HostIdHeaderKey + ": \"" + hostId + "\" was already replaced les than " + m_options.MinConnectionReplacedInterval + " ago.");
                    return;
                }

                // Check if connection is from a GatewayClient
                var isGatewayClient = m_interGateway != null && 
                    requestHeaders[GatewayClientHeaderKey] is string v && v.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);

                // Check connection sequence information
                int.TryParse(requestHeaders[ConnectSequenceHeaderKey], out var connectSequence);
                var connectTime = DateTimeOffset.TryParseExact(requestHeaders[ConnectTimeHeaderKey], "R", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var cTime)
                    ? cTime.UtcDateTime
                    : DateTime.UtcNow;

                // Fire event
                var rpcHubAcceptConnectionEventArgs = new RpcHubServerAcceptConnectionEventArgs(
                    eventArgs, 
                    RpcHubVersionFromString(requestHeaders[RpcHubVersionHeaderKey] ?? "1.0"),
                    hostId, 
                    eventArgs.Context.Request.Url,
                    isGatewayClient, 
                    connectSequence,
                    connectTime);

                await OnServerAcceptConnectionAsync(rpcHubAcceptConnectionEventArgs).ConfigureAwait(false);

                if (rpcHubAcceptConnectionEventArgs.IsAccepted)
                {
                    var acceptData = new RpcHubAcceptData
                        {
                            RpcHubVersion = RpcHubClient.RpcHubVersion.ToString(),
                            HostId = m_hostId,
                            ConnectionProperties = rpcHubAcceptConnectionEventArgs.ClientConnectionProperties,
                            Properties = rpcHubAcceptConnectionEventArgs.AcceptProperties,
                            AppData = rpcHubAcceptConnectionEventArgs.AcceptData
                        };
                    eventArgs.Accept(acceptData);
                }

                // AcceptTag is set even when the connection was not accepted, so the connecting
                // step can always cast it back to RpcHubServerAcceptConnectionEventArgs.
                eventArgs.AcceptTag = rpcHubAcceptConnectionEventArgs;
            }
        }

        private async Task RpcServer_ServerConnectingAsync(RpcServerConnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RpcServer_ServerConnectingAsync"))
            {
                try
                {
                    var eventArgs2 = (RpcHubServerAcceptConnectionEventArgs) eventArgs.AcceptTag;

                    // Create an instance of RpcHubServer's RpcHubConnection object
                    var rpcHubConnection = new RpcHubConnection(
                        eventArgs2.RpcHubVersion,
                        this,
                        eventArgs.Connection,
                        eventArgs2.HostId,
                        eventArgs2.RequestUri,
                        eventArgs2.ServerConnectionProperties,
                        eventArgs2.ConnectSequence,
                        eventArgs2.ConnectTime
                    );
                    rpcHubConnection.RemoteEndPointAddress = eventArgs2.Context.Request.RemoteEndPoint.Address.ToString();

                    Log.Hub.TraceInformation(new TC(m_tcms), "RpcHubServer.RpcServer_ServerConnectingAsync - [{0}]", rpcHubConnection);

                    // Add client to list of connections, removed if a client with the same HostId is already there
                    long connectionsRevision;

                    string replacedId = null;
                    // All changes to m_connectionsByHostId, the m_connections snapshot and
                    // m_connectionsRevision happen under this lock, so each revision number
                    // matches exactly one snapshot.
                    lock (m_connectionsByHostId)
                    {
                        RpcHubConnection existingRpcHubConnection;
                        // The check is made inside the lock so that a connection that closed while
                        // the accept handlers ran is never added to the map; throwing here fails
                        // the connecting step.
                        if (eventArgs.Connection.IsClosedOrClosing)
                        {
                            throw new InvalidOperationException("The incoming connection has already closed. HostId=" + rpcHubConnection.HostId + ", ConnectionId=" + rpcHubConnection.ConnectionId);
                        }
                        // The Tag is set before the connection becomes visible in the map, because
                        // the disconnect handler and the service targets read it back from the
                        // RpcConnection.
                        eventArgs.Connection.Tag = rpcHubConnection;

                        var incomingConnectionIsNewerOrFirst = true;
                        var hasRpcConnectionWithSameHostId = m_connectionsByHostId.TryGetValue(rpcHubConnection.HostId, out existingRpcHubConnection);
                        // Only gateway clients compare connect sequence and time; for any other
                        // client the newest arrival always wins.
                        if (hasRpcConnectionWithSameHostId && rpcHubConnection.IsGatewayClient)
                        {
                            incomingConnectionIsNewerOrFirst = IncomingConnectionIsNewer(
                                rpcHubConnection.HostId,
                                existingRpcHubConnection.ConnectSequence,
                                existingRpcHubConnection.ConnectTime,
                                rpcHubConnection.ConnectSequence,
                                rpcHubConnection.ConnectTime);
                        }

                        if (hasRpcConnectionWithSameHostId)
                        {
                            if (!incomingConnectionIsNewerOrFirst)
                            {
                                // Don't replace existing connection with the same host.
                                throw new InvalidOperationException(
                                    "The incoming connection is not the latest connection. HostId=" +
                                    rpcHubConnection.HostId + ", ConnectionId=" + rpcHubConnection.ConnectionId);
                            }

                            // The old entry is removed and the snapshot republished before the new
                            // one is added, so the revision goes up twice on a replace. For
                            // example, revision 7 becomes 8 at the removal and 9 at the addition.
                            m_connectionsByHostId.TryRemove(rpcHubConnection.HostId, out _);
                            Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(i => i.Value).ToArray());
                            connectionsRevision = ++m_connectionsRevision;

                            // Marking the old connection as replaced lets its later disconnect
                            // event see that it is no longer current, so it does not remove the
                            // new entry under the same HostId.
                            existingRpcHubConnection.MarkAsReplaced(rpcHubConnection.ConnectionId, connectionsRevision);
                            replacedId = existingRpcHubConnection.ConnectionId;
                            Log.Hub.TraceWarning(new TC(m_tcms),
                                        "RpcHubServer.RpcServer_ServerConnectingAsync - Existing connection found for HostId \"{0}\": [ConnectionId=\"{1}\"] being replaced by: [ConnectionId=\"{2}\"]",
                                        rpcHubConnection.HostId, replacedId, rpcHubConnection.ConnectionId);

                            // Disconnect existing connection with same host id
                            _ = Task.Run(() =>
                                    existingRpcHubConnection.Connection.DisconnectAsync(DisconnectedReason.LocalClose, m_options.SendTimeout)
                                        .ContinueWith(task =>
                                        {
                                            try
                                            {
                                                task.Wait(); /* propagate exception */
                                            }
                                            catch (Exception ex)
                                            {
                                                if (!IsDisposed)
                                                {
                                                    Log.Hub.TraceError(new TC(m_tcms),
                                                        "RpcHubServer.RpcServer_ServerConnectingAsync - Error attempting to disconnect [{0}]:" + Environment.NewLine + "{1}",
                                                        existingRpcHubConnection, ex);
                                                }
                                            }
                                        }, TaskScheduler.Default));
                        }

                        // Add new connection
                        m_connectionsByHostId.TryAdd(rpcHubConnection.HostId, rpcHubConnection);
                        // m_connections is a copy-on-write array that readers take without the
                        // lock; it is rebuilt in full on every change.
                        Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(i => i.Value).ToArray());
                        connectionsRevision = ++m_connectionsRevision;
                    }

                    // Fire event
                    var eventArgs3 = new RpcHubServerConnectedEventArgs(rpcHubConnection, eventArgs2, connectionsRevision, replacedId);
                    // AcceptTag now carries the connected-event args, which
                    // RpcServer_ServerConnectedAsync casts back.
                    eventArgs.AcceptTag = eventArgs3;

                    await OnServerConnectingAsync(eventArgs3).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.RpcServer_ServerConnectingAsync - Error: {0}", ex);
                    }

                    // The exception is rethrown so the underlying server fails this connection
                    // instead of going on with a half-registered one.
                    throw;
                }
            }
        }

        private async Task RpcServer_ServerConnectedAsync(RpcServerConnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RpcServer_ServerConnectedAsync"))
            {
                try
                {
                    var rpcHubServerConnectedEventArgs = (RpcHubServerConnectedEventArgs)eventArgs.AcceptTag;
                    await OnServerConnectedAsync(rpcHubServerConnectedEventArgs).ConfigureAwait(false);

                    if (m_interGateway != null && rpcHubServerConnectedEventArgs.Connection.IsGatewayClient)
                    {
                        m_interGateway.SendUpdatesForNewGatewayClient(rpcHubServerConnectedEventArgs.Connection, rpcHubServerConnectedEventArgs.ConnectionsRevision);

                        if (m_options.RebalanceGroups != null)
                        {
                            foreach (var group in m_options.RebalanceGroups)
                            {
                                Log.Hub.TraceVerbose(new TC(m_tcms), 
                                    "RpcHubServer.RpcServer_ServerConnectedAsync - Connector Version = {0}", RpcHubConnection.FromRpc(eventArgs.Connection).RpcHubVersion);
                                // A client is counted in the first matching rebalance group only;
                                // the same first-match rule is used on disconnect so the counts
                                // stay in step.
                                if (group.Value(rpcHubServerConnectedEventArgs.Connection))
                                {
                                    m_interGateway.m_connectedClientsByGroup.AddOrUpdate(group.Key, 1, (key, count) => count + 1);
                                    Log.Hub.TraceWarning(new TC(m_tcms),
                                                "RpcHubServer.RpcServer_ServerConnectedAsync - m_interGateway.m_connectedClientsByGroup[group.Key] = {0}",
                                                m_interGateway.m_connectedClientsByGroup[group.Key]);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.RpcServer_ServerConnectedAsync - Error: {0}", ex);
                    }

                    throw;
                }
            }
        }

        private async Task RpcServer_ServerDisconnectedAsync(RpcServerDisconnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RpcServer_ServerDisconnectedAsync"))
            {
                try
                {
                    // Remove the connection from the m_connectionsById directory
                    var rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;


                        long connectionsRevision;
                        lock (m_connectionsByHostId)
                        {
                            // A null Tag means the connection failed before
                            // RpcServer_ServerConnectingAsync registered it; there is no entry to
                            // remove and no event is raised.
                            if (rpcHubConnection == null)
                                return;

                            // A replaced connection must not touch the map, because the entry
                            // under its HostId now belongs to its successor.
                            if (rpcHubConnection.GetReplacedBy() == null)
                            {
                                // This is the current connection, otherwise connection was already replaced
                                if (m_connectionsByHostId.TryGetValue(rpcHubConnection.HostId, out var c2))
                                {
                                    // The reference check guards against removing a different
                                    // connection that holds the same HostId.
                                    if (ReferenceEquals(rpcHubConnection, c2))
                                    {
                                        m_connectionsByHostId.TryRemove(rpcHubConnection.HostId, out c2);
                                        Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(i => i.Value).ToArray());
                                        connectionsRevision = ++m_connectionsRevision;
                                    }
                                    else
                                    {
                                        // When nothing is removed, the revision stored on the
                                        // connection is reported instead of raising a new one.
                                        connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                                        Log.Hub.TraceWarning(new TC(m_tcms) { "*Event", { "Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A" } },
                                            "RpcHubClient.RpcServer_ServerDisconnectedAsync - UNEXPECTED: disconnected connection: [{0}]\nis not the same as existing connection: [{1}]",
                                            rpcHubConnection, c2);
                                    }
                                }
                                else
                                {
                                    // This is fatal, the rpcHubConnection should have already been there
                                    connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                                    Log.Hub.TraceWarning(new TC(m_tcms) { "*Event", { "Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A" } },
                                        "RpcHubClient.RpcServer_ServerDisconnectedAsync - UNEXPECTED: Failed to lookup disconnected connection: [{0}]",
                                        rpcHubConnection);
                                }
                            }
                            else
                            {
                                // The connection for this disconnect was already replaced
                                connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                            }
                        }

                        Log.Hub.TraceInformation(new TC(m_tcms),
                            "RpcHubServer.RpcServer_ServerDisconnectedAsync - [{0}] ConnectionsRevision={1}{2}",
                            rpcHubConnection, connectionsRevision,
                            eventArgs.ExceptionCaught != null ? " caused by: " + Environment.NewLine + eventArgs.ExceptionCaught.GetBaseException().Message : String.Empty);

                        // Fire event
                        var eventArgs2 = new RpcHubServerDisconnectedEventArgs(rpcHubConnection, connectionsRevision, eventArgs.ExceptionCaught);
                        await OnServerDisconnectedAsync(eventArgs2).ConfigureAwait(false);

                    // In gateway mode the loss of a gateway client is pushed to every peer
                    // gateway, and its group count is lowered to match the increment made on
                    // connect.
                    if (m_interGateway != null)
                    {
                        if (rpcHubConnection.IsGatewayClient)
                        {
                            // Send updates to peers
                            var request = new RpcInterGatewayUpdateConnectionsRequest
                            {
                                Revision = connectionsRevision,
                                Removed = new[]
                                {
                                    new RpcInterGatewayVirtualConnectionInfo(
                                        rpcHubConnection.HostId,
                                        eventArgs.Connection.ConnectionId,
                                        rpcHubConnection.RpcHubVersion.ToString(),
                                        rpcHubConnection.ConnectSequence,
                                        rpcHubConnection.ConnectTime)
                                }
                            };

                            m_interGateway.ForEachConnectionOneWay(peerConnection =>
                            {
                                Log.Hub.TraceVerbose(new TC(m_tcms),
                                    "RpcHubServer.RpcServer_ServerDisconnectedAsync - Updating peer: [{0}] with Removed: [{1}], ConnectionsRevision={2}",
                                    peerConnection, rpcHubConnection, connectionsRevision);

                                // Perform operations on the client
                                var client = peerConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId);
                                client.UpdateConnectionsOneWay(request);

                            });

                            if (m_options.RebalanceGroups != null)
                            {
                                foreach (var group in m_options.RebalanceGroups)
                                {
                                    Log.Hub.TraceVerbose(new TC(m_tcms), 
                                        "RpcHubServer.RpcServer_ServerDisconnectedAsync - Connector Version = {0}", RpcHubConnection.FromRpc(eventArgs.Connection).RpcHubVersion);
                                    if (group.Value(rpcHubConnection))
                                    {
                                        // If the group has no entry yet, it is created at 0 rather
                                        // than going negative.
                                        m_interGateway.m_connectedClientsByGroup.AddOrUpdate(group.Key, 0, (key, count) => count - 1);
                                        Log.Hub.TraceWarning(new TC(m_tcms),
                                                    "RpcHubServer.RpcServer_ServerDisconnectedAsync - m_interGateway.m_connectedClientsByGroup[group.Key] = {0}",
                                                    m_interGateway.m_connectedClientsByGroup[group.Key]);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.RpcServer_ServerDisconnectedAsync - Error: {0}", ex);
                    }
                }
            }
        }

        private Task RpcServer_RestartedAsync(EventArgs e)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RpcServer_RestartedAsync"))
            {
                // If restarted, remove all connections
                if (!IsGatewayServer)
                {
                    // Under a plain hub a restart of the internal server drops every connection,
                    // so the map and snapshot are cleared. Gateway servers never subscribe to this
                    // event.
                    lock (m_connectionsByHostId)
                    {
                        m_connectionsByHostId.Clear();
                        Interlocked.Exchange(ref m_connections, Array.Empty<RpcHubConnection>());
                    }
                }

                return Task.CompletedTask;
            }
        }

        // This class that gets added for each service on this server (i.e. RpcHubServer's built-in service which supports IRpcHubServer, as well as custom services the application may add)
        private sealed class RpcHubServerTarget : IRpcServerService, IRpcHubServer, IRpcGatewayServer, IDisposable
        {
            #region Fields

            private RpcHubServer m_rpcHubOwner;
            private RpcHubConnection m_rpcHubConnection;
            private IDeferredSchedulerWorkItem m_workItem;

            #endregion

            #region IRpcServerService Implementation

            void IRpcServerService.Connected(RpcService rpcService, RpcServerConnectedEventArgs eventArgs)
            {
                if (rpcService == null)
                {
                    throw new ArgumentNullException("rpcService");
                }

                if (eventArgs == null)
                {
                    throw new ArgumentNullException("eventArgs");
                }

                m_rpcHubOwner = (RpcHubServer)eventArgs.Connection.Owner.Tag;
                m_rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
            }

            #endregion

            #region IRpcHub Implementation

            async Task<RpcHubCheckConnectionReply> IRpcHub.CheckConnectionAsync(RpcHubCheckConnectionRequest request)
            {
                try
                {
                    // Each check call cancels the pending timeout disconnect and schedules a new
                    // one below, so the work item acts as a watchdog renewed by every call.
                    StaticThreadPoolDeferredScheduler.Instance.TryCancel(m_workItem);

                    var reply = new RpcHubCheckConnectionReply();

                    // QueryServers
                    if (request != null)
                    {
                        var serversListArgs = new RpcHubQueryServersListEventArgs(m_rpcHubConnection, request.ServersListRevisionNumber);

                        await m_rpcHubOwner.OnQueryServersListAsync(serversListArgs).ConfigureAwait(false);

                        if (serversListArgs.ServersList != null)
                        {
                            // A servers list is sent only when the handler offers a strictly newer
                            // revision; otherwise the client keeps its current list.
                            if (serversListArgs.NewRevisionNumber <= serversListArgs.CurrentRevisionNumber)
                            {
                                Log.Hub.TraceWarning(new TC(m_rpcHubOwner.m_tcms),
                                    "RpcHubServerTarget.CheckConnectionAsync - Unexpected: NewRevisionNumber={0} CurrentRevisionNumber={1}. Servers list will not be sent to the client.",
                                    serversListArgs.NewRevisionNumber, serversListArgs.CurrentRevisionNumber);
                            }
                            else
                            {
                                reply.ServersListRevisionNumber = serversListArgs.NewRevisionNumber;
                                reply.ServersList = serversListArgs.ServersList.ToDictionary(item => item.Key, item => item.Value, StringComparer.Ordinal);
                            }
                        }
                    }

                    TimeSpan wait;
                    String message = "";
                    // Check connection
                    if (!m_rpcHubOwner.m_connectionsByHostId.ContainsKey(m_rpcHubConnection.HostId))
                    {
                        wait = Constants.TimeSpanOneSecond;
                        Log.Hub.TraceWarning(new TC(m_rpcHubOwner.m_tcms),
                            "RpcHubServerTarget.CheckConnectionAsync - [{0}] is invalid. Disconnect the connection in {1}",
                            m_rpcHubConnection, wait);
                    }
                    else if (request == null || request.NextCallIn <= TimeSpan.Zero)
                    {
                        var timeout = IntervalSequencer.DefaultMaxInterval;
                        // The client is allowed 120 seconds of grace beyond its promised interval.
                        // For example, NextCallIn of 30 seconds arms a 150 second disconnect
                        // timer.
                        wait = timeout + TimeSpan.FromSeconds(120);
                        message = "Timeout: " + timeout + " ";
                        Log.Hub.TraceInformation(new TC(m_rpcHubOwner.m_tcms),
                            "RpcHubServerTarget.CheckConnectionAsync - [{0}] is OK. Next call expected within {1} (default)",
                            m_rpcHubConnection, timeout);
                        m_rpcHubOwner.HandleCheckConnection(m_rpcHubConnection, request, reply);
                    }
                    else
                    {
                        var timeout = request.NextCallIn;
                        wait = timeout + TimeSpan.FromSeconds(120);
                        message = "Timeout: " + timeout + " ";
                        Log.Hub.TraceInformation(new TC(m_rpcHubOwner.m_tcms),
                            "RpcHubServerTarget.CheckConnectionAsync - [{0}] is OK. Next call expected within {1}",
                            m_rpcHubConnection, timeout);
                        reply.ConnectedClients = m_rpcHubOwner.m_connections.Length;
                        m_rpcHubOwner.HandleCheckConnection(m_rpcHubConnection, request, reply);
                    }

                    m_workItem = StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(
                        wait,
                        (state) =>
                        {
                            Log.Hub.TraceWarning(new TC(m_rpcHubOwner.m_tcms),
                                "RpcHubServerTarget.CheckConnectionAsync - {0}Disconnecting [{1}]",
                                message, m_rpcHubConnection);

                            _ = Task.Run(() => m_rpcHubConnection.Connection.DisconnectAsync(
                                DisconnectedReason.Timeout,
                                RpcConnection.DefaultDisconnectTimeout)
                                        .ContinueWith(task =>
                                {
                                    try
                                    {
                                        task.Wait(); /* propagate exception */
                                    }
                                    catch (Exception ex)
                                    {
                                        if (!m_rpcHubOwner.IsDisposed)
                                        {
                                            Log.Hub.TraceError(new TC(m_rpcHubOwner.m_tcms),
                                                "RpcHubServerTarget.CheckConnectionAsync - Error attempting to disconnect [{0}]:" + Environment.NewLine + "{1}",
                                                m_rpcHubConnection, ex);
                                        }
                                    }
                                }, TaskScheduler.Default));
                        },
                        m_rpcHubConnection);
                    return reply;
                }
                catch (Exception ex)
                {
                    if (!m_rpcHubOwner.IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_rpcHubOwner.m_tcms), "RpcHubServerTarget.CheckConnectionAsync - Error: {0}", ex);
                    }

                    throw;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            Task<Properties> IRpcHub.ExchangePropertiesAsync(Properties properties)
            {
                return m_rpcHubOwner.OnServerPropertiesReceivedAsync(m_rpcHubConnection, properties.Dictionary, PropertiesReceivedScenario.SingleTarget)
                    .ContinueWith(t => new Properties { Dictionary = t.Result },
                        CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            Task<Properties> IRpcHub.MulticastPropertiesAsync(Properties properties)
            {
                return m_rpcHubOwner.OnServerPropertiesReceivedAsync(m_rpcHubConnection, properties.Dictionary, PropertiesReceivedScenario.Multicast)
                    .ContinueWith(t => new Properties { Dictionary = t.Result },
                        CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default);
            }

            /// <summary>
            /// Sends properties to the hub from a client.
            /// </summary>
            /// <param name="properties">The properties sent to the receiver.</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcHub.SendPropertiesOneWay(Properties properties)
            {
                m_rpcHubOwner.OnPropertiesReceivedOneWay(m_rpcHubConnection, properties.Dictionary, PropertiesReceivedScenario.SingleTarget);
            }

            /// <summary>
            /// Sends properties to the hub from a client.
            /// </summary>
            /// <param name="properties">The properties sent to the receiver.</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcHub.MulticastPropertiesOneWay(Properties properties)
            {
                m_rpcHubOwner.OnPropertiesReceivedOneWay(m_rpcHubConnection, properties.Dictionary, PropertiesReceivedScenario.Multicast);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcGatewayServer.DispatchFailedOneWay(RpcGatewayDispatchFailedRequest request)
            {
                m_rpcHubOwner.ClientDispatchFailed(m_rpcHubConnection, request);
            }

            #endregion

            #region IDisposable Implementation

            public void Dispose()
            {
                try
                {
                    // Dispose cancels the watchdog so a disposed target does not disconnect its
                    // connection later; errors are ignored.
                    StaticThreadPoolDeferredScheduler.Instance.TryCancel(m_workItem);
                }
                catch
                {
                }
            }

            #endregion
        }

        private sealed class RpcHubBytesTarget : IRpcBytesReceiver, IRpcServerBytesService
        {
            private RpcHubServer m_rpcHubOwner;
            private RpcHubConnection m_rpcHubConnection;

            void IRpcServerBytesService.Connected(RpcServerConnectedEventArgs eventArgs)
            {
                if (eventArgs == null)
                {
                    throw new ArgumentNullException("eventArgs");
                }

                m_rpcHubOwner = (RpcHubServer)eventArgs.Connection.Owner.Tag;
                m_rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IRpcBytesReceiver.BytesReceived(RpcConnection rpcConnection, Stream stream)
            {
                m_rpcHubOwner.OnBytesReceived(m_rpcHubConnection, stream);
            }
        }

        internal virtual void HandleCheckConnection(RpcHubConnection rpcHubConnection, RpcHubCheckConnectionRequest request, RpcHubCheckConnectionReply reply) { }

        /// <summary>
        /// Stops the internal server and the inter-gateway, then the base client; errors are collected and rethrown at the end.
        /// </summary>
        /// <param name="timeout">Time allowed for stopping.</param>
        protected override async Task InternalStopAsync(TimeSpan timeout)
        {
            using (Log.RpcDebug.TraceEntryExit(new TC(m_tcms), "RpcHubServer.InternalStopAsync"))
            {
                // The base stop receives the time that is left, with at least one second.
                var timeoutTracker = new TimeoutTracker(timeout) { MinTimeLeft = Constants.TimeSpanOneSecond };
                List<Exception> exceptions = null;

                if (m_rpcServer != null)
                {
                    // The exchange makes sure only one caller stops and disposes the internal
                    // server.
                    var rpcServer = Interlocked.Exchange(ref m_rpcServer, null);
                    if (rpcServer != null)
                    {
                        try
                        {
                            await rpcServer.StopAsync().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            if (exceptions == null)
                                exceptions = new List<Exception>();
                            exceptions.Add(ex);
                        }

                        try
                        {
                            rpcServer.Dispose();
                        }
                        catch (Exception ex)
                        {
                            if (exceptions == null)
                                exceptions = new List<Exception>();
                            exceptions.Add(ex);
                        }
                    }
                }

                if (m_interGateway != null)
                {
                    try
                    {
                        await m_interGateway.StopAsync().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (exceptions == null)
                            exceptions = new List<Exception>();
                        exceptions.Add(ex);
                    }

                    try
                    {
                        m_interGateway.Dispose();
                    }
                    catch (Exception ex)
                    {
                        if (exceptions == null)
                            exceptions = new List<Exception>();
                        exceptions.Add(ex);
                    }

                    m_interGateway = null;
                }

                try
                {
                    await base.InternalStopAsync(timeoutTracker.TimeLeft).ConfigureAwait(false);
                }
                catch (AggregateException ex)
                {
                    // If the base stop fails alone, its AggregateException is rethrown unchanged;
                    // otherwise its inner errors join the list.
                    if (exceptions == null)
                        throw;
                    exceptions.AddRange(ex.InnerExceptions);
                }
                catch (Exception ex)
                {
                    if (exceptions == null)
                        exceptions = new List<Exception>();
                    exceptions.Add(ex);
                }

                if (exceptions != null)
                    throw exceptions.Count == 1 ? exceptions[0] : new AggregateException(exceptions);
            }
        }

        internal class InternalRpcServer : RpcServer
        {
            /// <summary>
            /// Parent of this object
            /// </summary>
            protected RpcHubServer m_rpcHubServer;

            /// <summary>
            /// Constructor.
            /// </summary>
            public InternalRpcServer(RpcHubServer rpcHubServer, RpcOptions rpcOptions)
                : base(rpcOptions)
            {
                // Save our RpcHub back-pointer.
                m_rpcHubServer = rpcHubServer;
            }

            /// <summary>
            /// Gets invoked when the server accepts a connection.
            /// </summary>
            /// <param name="eventArgs">Accepted connection event arguments.</param>
            protected override async Task OnServerAcceptConnectionAsync(RpcServerAcceptConnectionEventArgs eventArgs)
            {
                // First fire our own event
                await m_rpcHubServer.RpcServer_ServerAcceptConnectionAsync(eventArgs).ConfigureAwait(false);

                // Then fire the public event
                if (eventArgs.IsAccepted)
                {
                    await base.OnServerAcceptConnectionAsync(eventArgs).ConfigureAwait(false);
                }
            }

            /// <summary>
            /// The server has finished disconnecting from the client.
            /// </summary>
            /// <param name="eventArgs">The event arguments for the <see cref="RpcClient.DisconnectedAsync"/> event.</param>
            protected override async Task OnServerDisconnectedAsync(RpcServerDisconnectedEventArgs eventArgs)
            {
                // First fire our own event
                await m_rpcHubServer.RpcServer_ServerDisconnectedAsync(eventArgs).ConfigureAwait(false);

                // Then fire the public event
                await base.OnServerDisconnectedAsync(eventArgs).ConfigureAwait(false);
            }

            /// <summary>
            /// A server connection is being established.
            /// </summary>
            /// <param name="eventArgs">Event arguments.</param>
            protected override async Task OnServerConnectingAsync(RpcServerConnectedEventArgs eventArgs)
            {
                // First fire our own event
                await m_rpcHubServer.RpcServer_ServerConnectingAsync(eventArgs).ConfigureAwait(false);

                // Then fire the public event
                await base.OnServerConnectingAsync(eventArgs).ConfigureAwait(false);
            }

            /// <summary>
            /// The server has finished connecting to the client.
            /// </summary>
            /// <param name="eventArgs">Event arguments for the event.</param>
            protected override async Task OnServerConnectedAsync(RpcServerConnectedEventArgs eventArgs)
            {
                // First fire the public event
                await base.OnServerConnectedAsync(eventArgs).ConfigureAwait(false);

                // Then fire our event
                await m_rpcHubServer.RpcServer_ServerConnectedAsync(eventArgs).ConfigureAwait(false);
            }

            /// <summary>
            /// Responder has recorded a roundtrip
            /// </summary>
            protected internal override void OnRpcRoundtrip(IRpcRoundtripArgs rpcRoundtripArgs, TimeSpan localElapsed, TimeSpan remoteElapsed, TimeSpan sendLatency, TimeSpan networkLatency, TimeSpan dispatchLatency, TimeSpan totalLatency)
            {
                m_rpcHubServer.OnRpcRoundtrip((IRpcHubRoundtripArgs)rpcRoundtripArgs, localElapsed, remoteElapsed, sendLatency, networkLatency, dispatchLatency, totalLatency);
            }

            /// <summary>
            /// Asks the <see cref="RpcClient"/> to convert the specified <see cref="Exception"/> to a result that is not of type <see cref="Exception"/>.
            /// This conversion supports services that return results by conveying them as serialized objects instead of as
            /// exceptions.
            /// </summary>
            /// <param name="rpcConnection">The client connection.</param>
            /// <param name="exception">The exception to convert.</param>
            protected internal override object ConvertExceptionToResult(RpcConnection rpcConnection, Exception exception)
            {
                return m_rpcHubServer.ConvertExceptionToResult((RpcHubConnection)rpcConnection.Tag, exception);
            }

            /// <summary>
            /// Converts a result that is not of type <see cref="Exception"/> to an <see cref="Exception"/> on the client.
            /// This conversion supports services that return results by conveying them as de-serialized objects instead of as
            /// exceptions.
            /// </summary>
            /// <param name="rpcConnection">The client connection.</param>
            /// <param name="result">The result that is not of type <see cref="Exception"/>.</param>
            protected internal override Exception ConvertResultToException(RpcConnection rpcConnection, object result)
            {
                return m_rpcHubServer.ConvertResultToException((RpcHubConnection)rpcConnection.Tag, result);
            }

            internal override void HandleInterGatewayNotFound(RpcConnection rpcConnection, string interGatewayId)
            {
                m_rpcHubServer.HandleInterGatewayNotFound((RpcHubConnection)rpcConnection.Tag, interGatewayId);
            }
        }

        private sealed class GatewayRpcServer : InternalRpcServer
        {
            private ConcurrentDictionary<string, RpcConnection> m_interGatewayClientConnections;
            private ConcurrentDictionary<string, RpcConnection> m_interGatewayServerConnections;

            /// <summary>
            /// Initializes a new instance of the <see cref="GatewayRpcServer"/> class.
            /// </summary>
            public GatewayRpcServer(RpcHubServer rpcHubServer, RpcOptions rpcOptions) : base(rpcHubServer, rpcOptions)
            {
            }

            internal void Init()
            {
                // This is so that we can read the inner gateway client's connections and forward updates to the peer
                m_rpcHubServer.m_interGateway.m_rpcClient.StoppedAsync += (e) =>
                    {
                        if(m_rpcHubServer.m_interGateway.m_rpcClient != null)
                            Interlocked.Exchange(ref m_interGatewayClientConnections, m_rpcHubServer.m_interGateway.m_rpcClient.m_connections);
                        return Task.CompletedTask;
                    };
                // CompareExchange with null sets the dictionaries only if the StoppedAsync
                // handlers have not set them already; those handlers republish them when the inner
                // client or server is stopped.
                Interlocked.CompareExchange(ref m_interGatewayClientConnections, m_rpcHubServer.m_interGateway.m_rpcClient.m_connections, null);

                // This is so that we can read the inner gateway server' connections and forward updates to the peer
                m_rpcHubServer.m_interGateway.m_rpcServer.StoppedAsync += (e) =>
                    {
                        if(m_rpcHubServer.m_interGateway.m_rpcServer != null)
                            Interlocked.Exchange(ref m_interGatewayServerConnections, m_rpcHubServer.m_interGateway.m_rpcServer.m_connections);
                        return Task.CompletedTask;
                    };
                Interlocked.CompareExchange(ref m_interGatewayServerConnections, m_rpcHubServer.m_interGateway.m_rpcServer.m_connections, null);
            }

            internal override RpcWebSocketTransport CreateTransport(System.Net.WebSockets.WebSocket webSocket)
            {
                return new RpcGatewayTransport(webSocket, m_options.m_sendMultipleAcks, m_sendQueueThreadPool);
            }
            internal override RpcConnection LookupConnectionForForwarding(Guid connectionId)
            {
                // We need to search two aggregate dictionaries (in the order listed) because:
                // * Connections made from Client to HUB are contained in m_rpcHubServer.m_interGateway.GatewayClient.m_connections
                // * Connections made from HUB to Client are contained in m_rpcHubServer.m_interGateway.GatewayServer.m_connections

                if (!m_interGatewayClientConnections.TryGetValue(connectionId.ToString(), out var rpcConnection))
                {
                    m_interGatewayServerConnections.TryGetValue(connectionId.ToString(), out rpcConnection);
                }

                return rpcConnection;
            }

            internal override void HandleGatewayDestinationNotFound(RpcConnection rpcConnection, string destinationId)
            {
                m_rpcHubServer.HandleInterGatewayNotFound((RpcHubConnection)rpcConnection.Tag, destinationId);
            }
        }

        internal void HandleInterGatewayNotFound(RpcHubConnection rpcHubConnection, string destinationId)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.HandleInterGatewayNotFound - For: [{0}]", rpcHubConnection))
            {
                try
                {
                    if (rpcHubConnection.IsGatewayClient)
                    {
                        rpcHubConnection.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId).ForwardFailedOneWay(new RpcGatewayForwardFailedRequest { ConnectionId = destinationId });
                    }
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.HandleInterGatewayNotFound - Error: {0}", ex);
                    }
                }
            }
        }

        internal void MulticastAddedVirtualServerToAllGatewayClients(RpcHubConnection newInterGatewayConnection)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Added: [{0}]", newInterGatewayConnection))
            {
                var connections = m_connections;

                long connectionsRevision;
                // The revision is read under ThisLock so the snapshot and revision sent to clients
                // correspond to the same state.
                lock (ThisLock)
                {
                    if (connections.Length == 0)
                        return;
                    connectionsRevision = m_connectionsRevision;
                }

                var request = new RpcGatewayClientUpdateConnectionsRequest
                {
                    Revision = connectionsRevision,
                    Added = new[]
                    {
                        new RpcInterGatewayVirtualConnectionInfo(
                            newInterGatewayConnection.HostId,
                            newInterGatewayConnection.ConnectionId,
                            newInterGatewayConnection.RpcHubVersion.ToString(),
                            newInterGatewayConnection.ConnectSequence,
                            newInterGatewayConnection.ConnectTime)
                    }
                };

                foreach (var connection in connections)
                    if (connection.IsGatewayClient)
                    {
                        Log.Hub.TraceVerbose(new TC(m_tcms),
                            "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Updating gateway client: [{0}] with Added: [{1}], ConnectionsRevision={2}",
                            connection, newInterGatewayConnection, connectionsRevision);

                        try
                        {
                            // Perform operations on the client
                            var client = connection.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId);
                            client.UpdateConnectionsOneWay(request);
                        }
                        catch (Exception ex)
                        {
                            if (!IsDisposed)
                            {
                                Log.Hub.TraceError(new TC(m_tcms),
                                    "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Error: {0}", ex);
                            }
                        }
                    }

                // The new peer is sent every local gateway client as a virtual connection, all in
                // one message.
                var connectionsCopy = connections.Where(c => c.IsGatewayClient).EnumerableToVector();

                if (connectionsCopy.Length > 0)
                {
                    var request2 = new RpcInterGatewayUpdateConnectionsRequest
                    {
                        Revision = connectionsRevision,
                        Added = connectionsCopy.Select(c => new RpcInterGatewayVirtualConnectionInfo(c.HostId, c.ConnectionId, c.RpcHubVersion.ToString(), c.ConnectSequence, c.ConnectTime))
                    };

                    if (connectionsCopy.Length <= 100)
                    {
                        Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Updating peer: [{0}] with Added: {1} Connection(s): {2},\nConnectionsRevision={3}",
                            newInterGatewayConnection, connectionsCopy.Length,
                                "\n{\n   " + string.Join(",\n   ", from c in connectionsCopy select "[" + c + "]") + "\n}",
                                connectionsRevision);
                    }
                    else
                    {
                        Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubServer.MulticastAddedVirtualServerToAllGatewayClients - Updating peer: [{0}] with Added: {1} Connection(s), ConnectionsRevision={2}",
                            newInterGatewayConnection, connectionsCopy.Length, connectionsRevision);
                    }

		            // Perform operations on the client
		            var proxy = newInterGatewayConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId);
		            proxy.UpdateConnectionsOneWay(request2);
                }
            }
        }

        internal void MulticastRemovedVirtualServerToAllGatewayClients(RpcHubConnection removedInterGatewayConnection)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Removed: [{0}]", removedInterGatewayConnection))
            {
                var connections = m_connections;

                long connectionsRevision;

                lock (ThisLock)
                {
                    if (connections.Length == 0) return;

                    connectionsRevision = m_connectionsRevision;

                    // Local entries whose Gateway is the removed peer's connection are the virtual
                    // connections it had provided; they are dropped from this server before
                    // clients are told about the removal.
                    var removeConnections = connections.Where(c => c.Connection.Gateway == removedInterGatewayConnection.Connection).EnumerableToVector();

                    if(removeConnections.Length > 0)
                    {
                        // The request that we're going to send to this
                        var request2 = new RpcGatewayClientUpdateConnectionsRequest
                        {
                            Revision = connectionsRevision,
                            Removed = removeConnections.Select(c => new RpcInterGatewayVirtualConnectionInfo(c.HostId, c.ConnectionId, c.RpcHubVersion.ToString(), c.ConnectSequence, c.ConnectTime))
                        };

                        if (removeConnections.Length <= 100)
                        {
                            Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Updating self: [{0}] with Removed: {1} Connection(s): {2},\nConnectionsRevision={3}",
                                this, removeConnections.Length,
                                "\n{\n   " + string.Join(",\n   ", from c in removeConnections select "[" + c + "]") + "\n}",
                                connectionsRevision);
                        }
                        else
                        {
                            Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Updating self: [{0}] with Removed: {1} Connection(s), ConnectionsRevision={2}",
                                this, removeConnections.Length, connectionsRevision);
                        }

                        UpdateVirtualConnections(m_rpcServer, false, removedInterGatewayConnection, request2);
                    }
                }

                var request = new RpcGatewayClientUpdateConnectionsRequest
                {
                    Revision = connectionsRevision,
                    Removed = new[]
                    {
                        new RpcInterGatewayVirtualConnectionInfo(
                            removedInterGatewayConnection.HostId,
                            removedInterGatewayConnection.ConnectionId,
                            removedInterGatewayConnection.RpcHubVersion.ToString(),
                            removedInterGatewayConnection.ConnectSequence,
                            removedInterGatewayConnection.ConnectTime)
                    }
                };

                foreach (var connection in connections)
                    if (connection.IsGatewayClient)
                    {
                        Log.Hub.TraceVerbose(new TC(m_tcms),
                            "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Updating gateway client: [{0}] with Removed: [{1}], ConnectionsRevision={2}",
                            connection, removedInterGatewayConnection, connectionsRevision);

                        try
                        {
                            // Perform operations on the client
                            var client = connection.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId);
                            client.UpdateConnectionsOneWay(request);
                        }
                        catch (Exception ex)
                        {
                            if (!IsDisposed)
                            {
                                Log.Hub.TraceError(new TC(m_tcms),
                                    "RpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients - Error: {0}", ex);
                            }
                        }
                    }
            }
        }

        internal void OnServerDispatchFailed(RpcHubConnection interGatewayConnection, string connectionId)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.PropagateGatewayDispatchFailed - From: [{0}]", interGatewayConnection))
            {
                try
                {
                    // Get rpc connection using the destination values in the RPC frame.
                    if (m_rpcServer.m_connections.TryGetValue(connectionId, out var rpcConnection))
                    {
                        var rpcHubConnection = (RpcHubConnection)rpcConnection.Tag;

                        Log.Hub.TraceWarning(new TC(m_tcms),
                            "RpcHubServer.PropagateGatewayDispatchFailed - To: [{0}]",
                            rpcHubConnection);

                        rpcConnection.GetProxy<IRpcGatewayClient>(RpcGatewayClientServiceId)
                            .DispatchFailedOneWay(new RpcGatewayDispatchFailedRequest { ConnectionId = interGatewayConnection.ConnectionId });
                    }
                    else
                    {
                        Log.Hub.TraceWarning(new TC(m_tcms),
                            "RpcHubServer.PropagateGatewayDispatchFailed - DestinationId \"{0}\" not found.",
                            connectionId);
                    }
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.PropagateGatewayDispatchFailed - Error: {0}", ex);
                    }
                }
            }
        }

        private void ClientDispatchFailed(RpcHubConnection gatewayHubConnection, RpcGatewayDispatchFailedRequest request)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.ClientDispatchFailed - From: [{0}] ", gatewayHubConnection))
            {
                try
                {
                    m_interGateway.PropagateClientDispatchFailed(gatewayHubConnection, request.ConnectionId);
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.ClientDispatchFailed - From: [{0}]. Error: {1}", gatewayHubConnection, ex);
                    }
                }
            }
        }

        internal void HandleClientDispatchFailed(RpcHubConnection interGatewayConnection, string connectionId)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.PropagateGatewayDispatchFailed - From: [{0}]", interGatewayConnection))
            {
                try
                {
                    FailVirtualConnection(m_rpcServer, connectionId, (rpcHubConnection) => new RpcGatewayDestinationNotFoundException(string.Format(CultureInfo.CurrentCulture, "Remote virtual connection for: [{0}] does not exist on the Client", rpcHubConnection?.ToString() ?? "ConnectionId=\"" + connectionId + "\"")));
                }
                catch (Exception ex)
                {
                    if (!IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.PropagateGatewayDispatchFailed - Error: {0}", ex);
                    }
                }
            }
        }

        internal void RebalanceGatewayClients()
        {
            // Rebalancing is skipped when any HostId contains a colon, either a peer's or this
            // host's own.
            if (m_interGateway.m_connections.Any(c => c.HostId.Contains(":")) || m_hostId.Contains(":"))
            {
                Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RebalanceGatewayClients - Skipping rebalance logic - Container not supported");
                return;
            }

            var timeElapsedSinceLastRebalance = m_interGateway.TimeElapsedSinceLastRebalance();

            // Rebalancing runs at most once per RebalanceInterval.
            if (timeElapsedSinceLastRebalance < m_options.RebalanceInterval)
            {
                Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RebalanceGatewayClients - Too early to rebalance [TimeElapsedSinceLastRebalance={0}, RebalanceInterval={1}]", timeElapsedSinceLastRebalance, m_options.RebalanceInterval);
                return;
            }
            var groups = new Dictionary<string, IEnumerable<RpcHubConnection>>();

            // for this connection's host, collect all the filtered Gateway clients
            foreach (var group in m_options.RebalanceGroups)
            {
                var groupFilteredClients = m_connections.Where(group.Value);
                var groupFilteredGatewayClients = groupFilteredClients.Count(c => c.IsGatewayClient);

                // only rebalance if there are at least 2 Gateway clients, so that at least 1 client remains on this host
                if (groupFilteredGatewayClients >= 2)
                {
                    var totalGroupClients = m_interGateway.GetTotalGatewayClients(group.Key);

                    var totalGroupServers = m_interGateway.m_connections.Length;
                    if (totalGroupServers == 0)
                    {
                        Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] No peers to rebalance to",
                            group.Key);
                        continue;
                    }

                    // Add one for self
                    totalGroupServers++;

                    // based on number of peers + 1 (for self), calculate for this host, how many clients should stay and how many should be moved (i.e., rebalanced) to another host
                    // round up when the clients do not divide evenly among the servers
                    int perAvailableServerLoad, remainder;
                    // The per-server share is rounded up. For example, 10 clients on 3 servers
                    // gives 3 remainder 1, so the target is 4; a host with 5 clients sheds load,
                    // one with 4 does not.
                    perAvailableServerLoad = Math.DivRem(totalGroupClients, totalGroupServers, out remainder);
                    if(remainder > 0)
                    {
                        perAvailableServerLoad++;
                    }


                    // if this host should rebalance its clients, collect group's clients+properties for later use
                    if (groupFilteredGatewayClients > perAvailableServerLoad)
                    {
                        // Intent is advertised once, at the first group that needs work; if a peer
                        // objects this host yields and nothing is moved.
                        if (groups.Count == 0)
                        {
                            // This is the first group that needs rebalancing, so we declare our intent to rebalance to peers
                            var dissenter = m_interGateway.AdvertiseRebalanceIntent();
                            if (dissenter != null)
                            {
                                Log.Hub.TraceEntryExit(new TC(m_tcms),
                                    "RpcHubServer.RebalanceGatewayClients - Yield to peer '{0}'", dissenter);
                                return;
                            }

                            Log.Hub.TraceInformation(new TC(m_tcms),
                                "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] Advertised rebalance intent. [MeshClients={1}, MeshServers={2}, MyGatewayClients={3}] need REBALANCE.",
                                group.Key, totalGroupClients, totalGroupServers, groupFilteredGatewayClients);
                        }
                        else
                        {
                            Log.Hub.TraceInformation(new TC(m_tcms),
                                "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] [MeshClients={1}, MeshServers={2}, MyGatewayClients={3}] need REBALANCE.",
                                group.Key, totalGroupClients, totalGroupServers, groupFilteredGatewayClients);
                        }

                        groups.Add(group.Key, groupFilteredClients);
                    }
                    else
                    {
                        Log.Hub.TraceVerbose(new TC(m_tcms),
                            "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] [MeshClients={1}, MeshServers={2}, MyGatewayClients={3}] rebalance not needed.",
                            group.Key, totalGroupClients, totalGroupServers, groupFilteredGatewayClients);
                    }
                }
            }

            if (groups.Count == 0)
            {
                Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubServer.RebalanceGatewayClients - Nothing to rebalance");
                return;
            }

            // Declared intent/consensus to rebalance from this host; now wait a bit to allow pending RebalanceOneWay requests to rebalance to this host
            StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(
                        Constants.TimeSpanTenSeconds,
                        (_) =>
                        {
                            try
                            {
                                var dissenter = m_interGateway.CanRebalance();
                                if (dissenter != null)
                                {
                                    Log.Hub.TraceEntryExit(new TC(m_tcms),
                                        "RpcHubServer.RebalanceGatewayClients - Yield to peer '{0}'", dissenter);
                                    return;
                                }

                                var sb = ThreadStaticStringBuilder.Acquire()
                                    .AppendLine("RpcHubServer.RebalanceGatewayClients - Load summary: ");
                                foreach (var load in m_interGateway.GetLoadSummary())
                                {
                                    sb.Append("   Server: '").Append(load.Key).AppendLine("' ");
                                    foreach(var lb in load.Value)
                                    {
                                        sb.Append("      Group: '").Append(lb.Key).Append("' , Load: ").AppendLine(lb.Value.ToString(CultureInfo.InvariantCulture));
                                    }
                                }
                                Log.Hub.TraceVerbose(new TC(m_tcms) { "*Event", { "EventName", "LoadSummary" } },
                                    ThreadStaticStringBuilder.ReleaseToString(sb));

                                // get the least loaded server on the overall servers mesh
                                foreach (var group in groups)
                                    try
                                    {
                                        // Only one gateway client per group is asked to move on
                                        // each pass, which limits churn; the group had at least
                                        // two, so First cannot fail.
                                        var connection = group.Value.First(c => c.IsGatewayClient);

                                        var leastLoadedServer = m_interGateway.GetLeastLoadedServer(group.Key);
                                        Log.Hub.TraceVerbose(new TC(m_tcms),
                                            "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] LeastLoadedServer: [HostId='{1}', Load={2}]",
                                            group.Key, leastLoadedServer.Key, leastLoadedServer.Value);

                                        // send suggestion to rebalance to the least loaded server
                                        var request = new RpcGatewayClientRebalanceRequest { SuggestedServer = leastLoadedServer.Key };
                                        Log.Hub.TraceInformation(new TC(m_tcms) { "*Event", { "EventName", "Rebalance" } },
                                            "RpcHubServer.RebalanceGatewayClients - [Group='{0}'] SuggestedServer='{1}', Calling RebalanceOneWay on [{2}]",
                                            group.Key, request.SuggestedServer, connection);
                                        connection.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId).RebalanceOneWay(request);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (!IsDisposed)
                                        {
                                            Log.Hub.TraceError(new TC(m_tcms),
                                                "RpcHubServer.RebalanceGatewayClients - Error processing group '{0}': {1}", group.Key, ex);
                                        }
                                    }
                            }
                            catch (Exception ex)
                            {
                                if (!IsDisposed)
                                {
                                    Log.Hub.TraceError(new TC(m_tcms), "RpcHubServer.RebalanceGatewayClients - Error: {0}", ex);
                                }
                            }
                        });
        }
    }
}
