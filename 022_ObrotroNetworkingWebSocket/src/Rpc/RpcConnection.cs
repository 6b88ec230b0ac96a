/*
 * Carries request/reply RPC traffic, and optionally raw byte blobs and streams, over one WebSocket
 * transport in both directions. Outgoing calls, replies and blobs become work items on a
 * concurrent send queue. A send worker on the owner's send thread pool batches them, encodes them
 * into a SendStream and hands it to the transport; m_queueCount counts queued items so producers
 * schedule a worker only when the count leaves zero. Incoming datagrams enter through
 * IDatagramHandler.DatagramReceived, which handles acks and gateway headers, then DispatchDatagram
 * decodes packets, routes requests to service invokers on dispatch pools and completes pending
 * calls by message id in the owner's shared result-handler table. An ack limit caps unacknowledged
 * sends by pushing the queue count far negative until acks reopen the flow, and disconnection
 * nulls m_sendQueue and the transport, which many methods test to tell teardown from a real error.
 */
namespace Obrotro.Networking.WebSocket.Rpc
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Obrotro.Diagnostics.Tracing;
    using Obrotro.Networking.WebSocket.Core;
    using Obrotro.Networking.WebSocket.Hub;
    using Obrotro.Networking.WebSocket.Tracing;

    /// <summary>
    /// Implements IDatagramHandler so the transport can deliver received datagrams, disconnection
    /// and byte counts to it. Work reaches an instance from caller threads (the Send methods and
    /// stream management), from the send thread pool (send workers and reply continuations) and
    /// from the dispatch pools, so many shared fields are read once into locals or changed with
    /// Interlocked.
    /// </summary>
    public sealed unsafe class RpcConnection : IDatagramHandler, IHaveRpcRequestReplyInspectors
    {
        /// <summary>
        /// Offset applied to m_queueCount by flow control. Adding -TwoB when a send overflows the
        /// ack limit drives the count to about -2,000,000,000, still inside int range, so no
        /// EnqueueWorkItem increment can reach 1 and schedule a worker. The plain path later adds
        /// the offset back in two OneB steps, one from the worker and one from RpcOpenFlowControl;
        /// the bytes path adds TwoB back in one step when acks arrive.
        /// </summary>
        const int OneB = 1000000000;
        const int TwoB = 2 * OneB;

        /// <summary>
        /// Owning client; it supplies options, encoder and decoder, thread pools, the message id
        /// counter and the result-handler table shared by all of its connections.
        /// </summary>
        internal readonly RpcClient m_owner;
        readonly bool m_isClient;
        /// <summary>
        /// Also used as the lock object for adding, removing and reading source streams, and
        /// exposed as SyncRoot.
        /// </summary>
        readonly string m_connectionId;
        /// <summary>
        /// Set to null by InternalDisconnectedAsync for non-virtual transports; many methods read
        /// it once into a local or test it for null to detect a torn-down connection.
        /// </summary>
        IRpcWebSocketTransport m_webSocketTransport;
        /// <summary>
        /// Per-connection proxy cache indexed by the factory's ServiceIndex; sized to the owner's
        /// proxy factory count when factories exist, otherwise left null.
        /// </summary>
        internal object[] m_proxies;
        /// <summary>
        /// Map from ServiceId to invoker, built in SetupTargets and set to null after the targets
        /// are disposed on disconnect.
        /// </summary>
        Dictionary<string, ServiceInvoker> m_serviceInvokers;
        /// <summary>
        /// Outgoing work items. InternalDisconnectedAsync replaces it with null, which serves as
        /// the disconnected marker and makes later Enqueue calls throw NullReferenceException. It
        /// is also the lock object for m_targetStreams.
        /// </summary>
        ConcurrentQueue<RpcWorkItem> m_sendQueue = new ConcurrentQueue<RpcWorkItem>();
        /// <summary>
        /// Either RpcSendTarget or RpcPlusBytesSendTarget, chosen once in the constructor by
        /// whether byte transfer is enabled; this object is what gets queued on the send thread
        /// pool.
        /// </summary>
        readonly IDispatchThreadPoolTarget m_sendWorkItem;
        /// <summary>
        /// Number of work items enqueued but not yet consumed by a send worker. The producer that
        /// moves it from 0 to 1 schedules the worker, and workers subtract what they consumed,
        /// rescheduling themselves if the result is still positive. Flow control shifts it by OneB
        /// or TwoB while the ack limit is exceeded.
        /// </summary>
        int m_queueCount;

        /// <summary>
        /// Receiver for datagrams whose second short is 0xFFFE; BytesWorkItem calls it on the bytes
        /// dispatch pool.
        /// </summary>
        IRpcBytesReceiver m_bytesReceiver;
        /// <summary>
        /// Non-null exactly when byte transfer is enabled, and every bytes API tests it to reject
        /// use otherwise. In that mode it is also the lock guarding m_pendingAcks updates, and it
        /// holds blob chains whose AckedTcs completion waits for flow control to reopen.
        /// </summary>
        readonly ConcurrentQueue<SegmentedStream> m_notifyAckedQueue;
        /// <summary>
        /// Round-robin counter for GetNextSourceStream; incremented on every pick, whether or not
        /// the chunk has data.
        /// </summary>
        int m_sourceStreamSlot;
        /// <summary>
        /// Copy-on-write array of registered source streams, null when none. Writers build a new
        /// array under the m_connectionId lock and publish it with Interlocked.Exchange, so
        /// GetNextSourceStream reads it without a lock.
        /// </summary>
        RpcBytesSourceStream[] m_sourceStreams;
        /// <summary>
        /// Target streams indexed by stream id, which is the slot index. Slots freed by
        /// TryRemoveTargetStream become null and are reused by AddTargetStream; trailing nulls are
        /// trimmed and an empty set is stored as null.
        /// </summary>
        RpcBytesTargetStream[] m_targetStreams;
        /// <summary>
        /// Packets sent but not yet acknowledged, or segments in bytes mode. Send workers raise it
        /// and ack datagrams in DatagramReceived lower it.
        /// </summary>
        int m_pendingAcks;
        /// <summary>
        /// Ack limit from the owner's options, or -1 for a virtual transport. With -1 the send
        /// workers use pendingAcks = -1, and -1 &gt; -1 is false, so flow control never closes;
        /// DatagramReceived also skips all ack handling.
        /// </summary>
        readonly short m_maxPendingAcks;

        /// <summary>
        /// The four inspectors start as the owner's and can be replaced per connection through the
        /// public properties.
        /// </summary>
        internal IRpcRequestOutInspector m_requestOutInspector;
        internal IRpcRequestInInspector m_requestInInspector;
        internal IRpcReplyOutInspector m_replyOutInspector;
        internal IRpcReplyInInspector m_replyInInspector;

        object m_tag;

        /// <summary>
        /// The transport must be non-null here because its IsVirtual is read to choose the ack
        /// limit.
        /// </summary>
        internal RpcConnection(
            RpcClient rpcClient,
            bool isClient,
            string connectionId,
            IRpcWebSocketTransport webSocketTransport
            )
        {
            m_owner = rpcClient;
            m_isClient = isClient;
            m_connectionId = connectionId;
            m_webSocketTransport = webSocketTransport;

            m_maxPendingAcks = webSocketTransport.IsVirtual ? (short)-1 : rpcClient.m_options.m_maxPendingAcks;

            // Byte transfer mode is fixed at construction: it decides both the send worker type
            // and whether m_notifyAckedQueue exists.
            if (rpcClient.m_bytesEnabled)
            {
                m_notifyAckedQueue = new ConcurrentQueue<SegmentedStream>();
                m_sendWorkItem = new RpcPlusBytesSendTarget(this);
            }
            else
            {
                m_sendWorkItem = new RpcSendTarget(this);
            }

            if (rpcClient.m_proxyFactories != null)
            {
                m_proxies = new object[rpcClient.m_proxyFactories.Count];
            }

            m_requestOutInspector = rpcClient.m_requestOutInspector;
            m_requestInInspector = rpcClient.m_requestInInspector;
            m_replyOutInspector = rpcClient.m_replyOutInspector;
            m_replyInInspector = rpcClient.m_replyInInspector;
        }

        /// <summary>
        /// Creates the per-connection service targets and the bytes receiver, both given the same
        /// accept data and tag. OnConnected calls it before notifying any service, and
        /// DispatchDatagram looks requests up in m_serviceInvokers without a null check.
        /// </summary>
        internal void SetupTargets(object acceptDataThatWillBeSentToClient, object acceptTag)
        {
            if (m_owner.m_rpcServices != null)
            {
                m_serviceInvokers = CreateServiceInvokers(m_owner.m_rpcServices, acceptDataThatWillBeSentToClient, acceptTag);
            }

            m_bytesReceiver = m_owner.m_bytesService.GetTarget(this, acceptDataThatWillBeSentToClient, acceptTag);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Task<bool> DisconnectAsync(string statusDescription = null)
        {
            return DisconnectAsync(DisconnectedReason.LocalClose, DefaultDisconnectTimeout, statusDescription);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Task<bool> DisconnectAsync(TimeSpan timeout, string statusDescription = null)
        {
            return DisconnectAsync(DisconnectedReason.LocalClose, timeout, statusDescription);
        }

        /// <summary>
        /// Returns false when there is no transport or a non-virtual transport already reports
        /// closed or closing; otherwise awaits CloseAsync and returns true. Virtual transports are
        /// closed without the closed-or-closing check.
        /// </summary>
        internal async Task<bool> DisconnectAsync(DisconnectedReason reason, TimeSpan timeout, string statusDescription = null)
        {
            IRpcWebSocketTransport transport = m_webSocketTransport;
            if (transport == null)
            {
                return false;
            }
            if (!transport.IsVirtual)
            {
                transport = Interlocked.Exchange(ref transport, null);
                if (transport == null || transport.IsClosedOrClosing)
                {
                    return false;
                }
            }

            // CloseAsync throws if the transport has already been closed or is in the process of closing.
            await transport.CloseAsync(reason, timeout, statusDescription).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Default timeout for DisconnectAsync calls.
        /// </summary>
        public static TimeSpan DefaultDisconnectTimeout => Constants.TimeSpanTenSeconds;

        /// <summary>Gets the associated RpcClient.</summary>
        /// <value>The associated RpcClient.</value>
        public RpcClient Owner
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_owner; }
        }

        /// <summary>Get whether this is the client peer where the outbound requests come from</summary>
        /// <value>Whether this is the client peer where the outbound requests come from.</value>
        public bool IsClient
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_isClient; }
        }

        /// <summary>Gets an identifier that is unique per process (not global) for this RpcConnection.</summary>
        /// <value>The unique id for this RpcConnection.</value>
        /// <remarks>If the RpcClient was initalized with enableFastConnectionIds then this is a 15-digit string representation of a Decimal value.
        /// Otherwise this is a 32-digit hexadecimal string via Guid.ToString("N", CultureInfo.InvariantCulture).</remarks>
        public string ConnectionId
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_connectionId; }
        }

        /// <summary>
        /// Gets whether the connection is closed or in the process of closing.
        /// </summary>
        /// <value>Whether the connection is closed or in the process of closing.</value>
        public bool IsClosedOrClosing
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // Read once into a local so the answer rests on one snapshot; a null queue means
                // InternalDisconnectedAsync has already run.
                ConcurrentQueue<RpcWorkItem> sendQueue = m_sendQueue;
                if (sendQueue == null)
                {
                    return true;
                }

                IRpcWebSocketTransport webSocketTransport = m_webSocketTransport;
                if (webSocketTransport == null || webSocketTransport.IsClosedOrClosing)
                {
                    return true;
                }

                // A live transport still counts as closing when the owner client is not started.
                return !m_owner.IsStarted;
            }
        }

        /// <summary>
        /// Gets or Sets user defined specific data.
        /// </summary>
        /// <value>User defined specific data.</value>
        /// <remarks>
        /// This property must be set before calling ConnectAsync or before it is exposed to the callbacks (OnConnected).
        /// </remarks>
        public object Tag
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_tag; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_tag = value; }
        }

        /// <summary>
        /// Plain read of the current unacknowledged count, a snapshot only.
        /// </summary>
        public int PendingAcks
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_pendingAcks; }
        }

        /// <summary>
        /// Reads the transport field once; false when no transport is set.
        /// </summary>
        public bool IsVirtual
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { IRpcWebSocketTransport t = m_webSocketTransport; return t != null && t.IsVirtual; }
        }

        internal RpcConnection Gateway
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_webSocketTransport?.Gateway; }
        }

        /// <summary>
        /// Gets the active proxies instantiated on this connection.
        /// </summary>
        /// <value>The active proxies instantiated on this connection.  As new proxies are instantiated, this set is updated.</value>
        public IReadOnlyList<object> Proxies
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_proxies; }
        }

        /// <summary>
        /// Gets the active services on this connection.
        /// </summary>
        /// <value>The active services on this connection.</value>
        public IEnumerable<object> Services
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_serviceInvokers.Select(i => i.Value.Target); }
        }

        /// <summary>
        /// Gets the proxy instance for a particular <paramref name="serviceId"/> on this connection.
        /// </summary>
        /// <param name="serviceId">The serviceId.</param>
        /// <typeparam name="TContract">The service contract.</typeparam>
        /// <returns>The proxy.</returns>
        /// <remarks>
        /// This is the most efficient way to get a proxy.  It is faster than <see cref="GetDynamicProxy{TContract}(string)"/>
        /// because it uses an index into an array rather than a hash table.  This is complicated however because for proxies
        /// the lifetime is on a per connection basis so <see cref="ProxyFactory{TContract}.GetOneWayServiceIndex()"/>
        /// or <see cref="ProxyFactory{TContract}.GetTwoWayServiceIndex()"/> cannot be used because they are
        /// applicable only to the server side proxies used in a broadcast scenario.  To find the index for a particular
        /// client proxy <see cref="ProxyFactory{TContract}.GetServiceIndex(object)"/> must be called.  This means that the
        /// index can be reused per type and per connection (since the result is cached per connection).
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetProxy<TContract>(string serviceId)
        {
            // Fast path: when a factory is registered for serviceId and this connection already
            // holds a proxy in that factory's slot, the cached object is cast and returned.
            // Otherwise the owner's factory for serviceId produces the proxy.
            ProxyFactoryAndServiceIndex pfasi;

            if (m_owner.m_proxyFactories.TryGetValue(serviceId, out pfasi))
            {
                object proxy = m_proxies[pfasi.ServiceIndex];
                if (proxy != null)
                {
                    return (TContract)proxy;
                }
            }

            return m_owner.GetProxyFactory<TContract>(serviceId).GetProxy(this);
        }

        /// <summary>
        /// Gets the proxy instance for a <paramref name="TContract"/> on this connection.
        /// </summary>
        /// <typeparam name="TContract">The service contract.</typeparam>
        /// <returns>The proxy.</returns>
        /// <remarks>
        /// This is the most efficient way to get a proxy.  It is faster than <see cref="GetDynamicProxy{TContract}()"/>
        /// because it uses an index into an array rather than a hash table.  This is complicated however because for proxies
        /// the lifetime is on a per connection basis so <see cref="ProxyFactory{TContract}.GetOneWayServiceIndex()"/>
        /// or <see cref="ProxyFactory{TContract}.GetTwoWayServiceIndex()"/> cannot be used because they are
        /// applicable only to the server side proxies used in a broadcast scenario.  To find the index for a particular
        /// client proxy <see cref="ProxyFactory{TContract}.GetServiceIndex(object)"/> must be called.  This means that the
        /// index can be reused per type and per connection (since the result is cached per connection).
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TContract GetProxy<TContract>()
        {
            ProxyFactoryAndServiceIndex pfasi;
            // The service id defaults to the contract type's simple Name, so a contract type named
            // IChat looks up "IChat".
            String serviceId = typeof(TContract).Name;

            if (m_owner.m_proxyFactories.TryGetValue(serviceId, out pfasi))
            {
                object proxy = m_proxies[pfasi.ServiceIndex];
                if (proxy != null)
                {
                    return (TContract)proxy;
                }
            }

            return m_owner.GetProxyFactory<TContract>().GetProxy(this);
        }

        /// <summary>
        /// Gets the dynamic proxy instance for a particular <paramref name="serviceId"/> on this client.
        /// </summary>
        /// <param name="serviceId">The serviceId.</param>
        /// <typeparam name="TContract">The service contract.</typeparam>
        /// <returns>The proxy.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object GetDynamicProxy<TContract>(string serviceId)
        {
            return m_owner.GetProxyFactory<TContract>(serviceId).GetDynamicProxy(this);
        }

        /// <summary>
        /// Gets the dynamic proxy instance for a <paramref name="TContract"/> on this client.
        /// </summary>
        /// <typeparam name="TContract">The service contract.</typeparam>
        /// <returns>The proxy.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object GetDynamicProxy<TContract>()
        {
            return m_owner.GetProxyFactory<TContract>().GetDynamicProxy(this);
        }

        /// <summary>
        /// Gets or sets the request out inspector.
        /// </summary>
        /// <value>The request out inspector.</value>
        public IRpcRequestOutInspector RequestOutInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_requestOutInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_requestOutInspector = value; }
        }

        /// <summary>
        /// Gets or sets the request in inspector.
        /// </summary>
        /// <value>The request in inspector.</value>
        public IRpcRequestInInspector RequestInInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_requestInInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_requestInInspector = value; }
        }

        /// <summary>
        /// Gets or sets the reply out inspector.
        /// </summary>
        /// <value>The reply out inspector.</value>
        public IRpcReplyOutInspector ReplyOutInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_replyOutInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_replyOutInspector = value; }
        }

        /// <summary>
        /// Gets or sets the reply in inspector.
        /// </summary>
        /// <value>The reply in inspector.</value>
        public IRpcReplyInInspector ReplyInInspector
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_replyInInspector; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { m_replyInInspector = value; }
        }

        /// <summary>
        /// Enumerates the current outstanding outbound calls which have not completed.
        /// </summary>
        /// <returns>The enumeration of outbound calls.</returns>
        public IEnumerable<IRpcCall> EnumerateCalls()
        {
            // The result-handler table is shared by all connections of the owner, so calls are
            // filtered by reference to this connection. The returned sequence is lazy and reflects
            // the table at the time it is enumerated.
            ConcurrentDictionary<string, ResultHandlerBase> resultHandlers = m_owner.m_resultHandlers;
            if (resultHandlers == null)
            {
                return Enumerable.Empty<IRpcCall>();
            }

            return resultHandlers.Where(pair => object.ReferenceEquals(pair.Value.Connection, this)).Select(pair => pair.Value);
        }

        /// <summary>
        /// Cancels all of the current outstanding outbound calls which have not completed.
        /// </summary>
        /// <returns>The number of their which were successfully canceled.</returns>
        /// <remarks>Calls which are about to complete cannot be canceled so the result
        /// indicates how many were actually canceled.</remarks>
        /// <seealso cref="EnumerateCalls"/>
        public int CancelCalls()
        {
            // Counts only handlers for which TrySetCanceled succeeded. Handlers are not removed
            // from the owner's table here.
            ConcurrentDictionary<string, ResultHandlerBase> resultHandlers = m_owner.m_resultHandlers;
            if (resultHandlers == null)
            {
                return 0;
            }

            int cancelled = 0;
            foreach (KeyValuePair<string, ResultHandlerBase> pair in resultHandlers)
            {
                if (object.ReferenceEquals(pair.Value.Connection, this) && pair.Value.TrySetCanceled())
                {
                    ++cancelled;
                }
            }

            return cancelled;
        }

        /// <summary>
        /// Faults all of the current outstanding outbound calls which have not completed.
        /// </summary>
        /// <param name="exceptionToThrow">The exception to throw.</param>
        /// <returns>The number of their which were successfully faulted.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <remarks>Calls which are about to complete cannot fail.</remarks>
        /// <seealso cref="EnumerateCalls"/>
        public int FailCalls(Exception exceptionToThrow)
        {
            // Each matching handler is given the exception with a null reply item; only successful
            // TrySetException calls are counted, and handlers stay in the table.
            ConcurrentDictionary<string, ResultHandlerBase> resultHandlers = m_owner.m_resultHandlers;
            if (resultHandlers == null)
            {
                return 0;
            }

            int failed = 0;
            foreach (KeyValuePair<string, ResultHandlerBase> pair in resultHandlers)
            {
                if (object.ReferenceEquals(pair.Value.Connection, this) && pair.Value.TrySetException(null, exceptionToThrow))
                {
                    ++failed;
                }
            }

            return failed;
        }

        /// <summary>
        /// Called by proxies to send arbitrary bytes as a one way method.
        /// </summary>
        /// <param name="fillInData">Delegate to fill in the envelope bytes.</param>
        public void SendBytesOneWay(Action<Stream> fillInData)
        {
            // Requires byte transfer mode; otherwise throws before allocating anything.
            if (m_notifyAckedQueue == null)
            {
                throw new InvalidOperationException("RpcPlusBytes sub-protocol was not configured or negotiated.");
            }

            SendStream bytesStream = null;
            try
            {
                bytesStream = new SendStream();
                ArraySegment<byte>[] segments = bytesStream.GetSegments();
                // The first segment is pinned so the transport can write its blob header directly
                // into it; the value InitForBlob returns becomes the position where fillInData
                // starts writing.
                fixed (byte* fixedBuffer = &segments[0].Array[segments[0].Offset])
                {
                    bytesStream.SetStartingPosition(m_webSocketTransport.InitForBlob(fixedBuffer));
                }

                fillInData(bytesStream);

                // Seal finishes the stream before it is queued; RpcPlusBytesSendWorker later links
                // such blobs behind the RPC packet.
                bytesStream.Seal();

                // A work item carrying only BytesStream is what RpcPlusBytesSendWorker treats as a
                // blob.
                EnqueueWorkItem(new RpcWorkItem { BytesStream = bytesStream });
            }
            catch (Exception exception)
            {
                // On any failure, including one thrown by fillInData, the pooled segments are
                // released; during teardown the error becomes ObjectDisposedException, otherwise
                // the original exception is rethrown.
                if (bytesStream != null)
                {
                    bytesStream.Cleanup();
                }

                ThrowObjectDisposedExceptionIApplicable(exception);
                throw;
            }
        }

        /// <summary>
        /// Called by proxies to send arbitrary bytes, in an async two way call.
        /// </summary>
        /// <param name="fillInData">Delegate to fill in the envelope bytes.</param>
        public Task SendBytesAsync(Action<Stream> fillInData)
        {
            if (m_notifyAckedQueue == null)
            {
                throw new InvalidOperationException("RpcPlusBytes sub-protocol was not configured or negotiated.");
            }

            SendStream bytesStream = null;
            try
            {
                bytesStream = new SendStream();
                ArraySegment<byte>[] segments = bytesStream.GetSegments();
                fixed (byte* fixedBuffer = &segments[0].Array[segments[0].Offset])
                {
                    bytesStream.SetStartingPosition(m_webSocketTransport.InitForBlob(fixedBuffer));
                }

                // The returned task completes when the send worker hands the blob to the transport
                // with flow control open or, if that send exceeded the ack limit, when
                // RpcPlusBytesFlowControlOpened drains m_notifyAckedQueue after acks arrive.
                bytesStream.AckedTcs = new TaskCompletionSource<object>();

                fillInData(bytesStream);

                bytesStream.Seal();

                EnqueueWorkItem(new RpcWorkItem { BytesStream = bytesStream });

                return bytesStream.AckedTcs.Task;
            }
            catch (Exception exception)
            {
                if (bytesStream != null)
                {
                    bytesStream.Cleanup();
                }

                ThrowObjectDisposedExceptionIApplicable(exception);
                throw;
            }
        }

        /// <summary>
        /// The lock only orders this read against the writers. Because writers replace the array
        /// rather than modify it, the wrapper stays a stable snapshot. It wraps an empty array when
        /// no stream has been added.
        /// </summary>
        public IReadOnlyList<IRpcBytesSourceStream> GetSourceStreams()
        {
            // lock and return a copy of the array so that subsquent adds or removes do not change what we returned
            lock (m_connectionId)
            {
                // m_sourceStreams is copy-on write
                return Array.AsReadOnly(m_sourceStreams ?? new RpcBytesSourceStream[0]);
            }
        }

        /// <summary>
        /// Registers a source whose bytes the bytes send worker pulls in round-robin chunks. The id
        /// is cast to a byte and must differ from every registered id, else ArgumentException. init
        /// runs on the new stream before the array containing it is published, so
        /// GetNextSourceStream cannot pick it up earlier.
        /// </summary>
        public IRpcBytesSourceStream AddSourceStream(int id, Stream sourceStream, Action<IRpcBytesSourceStream> init = null)
        {
            if (m_notifyAckedQueue == null)
            {
                throw new InvalidOperationException("RpcPlusBytes sub-protocol was not configured or negotiated.");
            }

            lock (m_connectionId)
            {
                RpcBytesSourceStream newStream;
                if (m_sourceStreams == null)
                {
                    newStream = new RpcBytesSourceStream(this, (byte)id, sourceStream);
                    if (init != null)
                    {
                        init(newStream);
                    }
                    // edge case, ensure that we are properly ordered against a currently running streaming thread.
                    Interlocked.Exchange(ref m_sourceStreams, new RpcBytesSourceStream[] { newStream });
                }
                else
                {
                    int indexOf = Array.FindLastIndex(m_sourceStreams, item => item.m_id == id);
                    if (indexOf != -1)
                    {
                        throw new ArgumentException("id is currently in use", nameof(id));
                    }

                    newStream = new RpcBytesSourceStream(this, (byte)id, sourceStream);
                    if (init != null)
                    {
                        init(newStream);
                    }

                    // Copy-on-write append: with two existing streams the new array has length 3
                    // and the new stream at index 2, while readers holding the old array keep a
                    // consistent view.
                    indexOf = m_sourceStreams.Length;
                    RpcBytesSourceStream[] newArray = new RpcBytesSourceStream[indexOf + 1];
                    Array.Copy(m_sourceStreams, newArray, indexOf);
                    newArray[indexOf] = newStream;
                    // edge case, ensure that we are properly ordered against a currently running streaming thread.
                    // streaming threads can use this element since m_sourceStreams is copy-on write.
                    Interlocked.Exchange(ref m_sourceStreams, newArray);
                }

                // RpcPlusBytesSendWorker dispatches RpcPlusBytesStreamingTarget and it eventually dispatches RpcPlusBytesSendWorker.
                // RpcPlusBytesSendWorker pulls the the bytes and when it encounters a null stream calls
                // RpcPlusBytesStreamingTarget which pulls from any available source streams.
                // note: data dependencies require reading m_sourceStreams once in RpcPlusBytesSendWorker.
                // note: data dependencies require if RpcPlusBytesStreamingTarget is running it doesn't get
                // called again, the assumption is that it will handle this stream as well.
                EnqueueWorkItem(new RpcWorkItem());
                return newStream;
            }
        }

        /// <summary>
        /// Removes the source with the given id and returns it, or returns null when nothing is
        /// registered or no id matches. The removed stream is not closed or completed here.
        /// </summary>
        public IRpcBytesSourceStream TryRemoveSourceStream(int id)
        {
            if (m_notifyAckedQueue == null)
            {
                throw new InvalidOperationException("RpcPlusBytes sub-protocol was not configured or negotiated.");
            }

            lock (m_connectionId)
            {
                if (m_sourceStreams == null)
                {
                    return null;
                }

                int indexOf = Array.FindIndex(m_sourceStreams, item => item.m_id == id);
                if (indexOf == -1)
                {
                    return null;
                }

                RpcBytesSourceStream removed = m_sourceStreams[indexOf];

                // Removing the last source stores null, which GetNextSourceStream and
                // RpcPlusBytesFlowControlOpened treat as nothing to stream.
                if (m_sourceStreams.Length == 1)
                {
                    // edge case, ensure that we are properly ordered against a currently running streaming thread.
                    Interlocked.Exchange(ref m_sourceStreams, null);
                }
                else
                {
                    // Copies around the removed index, reusing indexOf as the write cursor: for
                    // [s0, s1, s2] with indexOf 1, s0 goes to slot 0, i skips 1, and s2 lands in
                    // slot 1.
                    RpcBytesSourceStream[] newArray = new RpcBytesSourceStream[m_sourceStreams.Length - 1];
                    int i = 0;
                    while (i < indexOf)
                    {
                        newArray[i] = m_sourceStreams[i];
                        i++;
                    }

                    i++;
                    while (i < m_sourceStreams.Length)
                    {
                        newArray[indexOf++] = m_sourceStreams[i];
                        i++;
                    }

                    // edge case, ensure that we are properly ordered against a currently running streaming thread.
                    // streaming threads can use the removed element since m_sourceStreams is copy-on write.
                    Interlocked.Exchange(ref m_sourceStreams, newArray);
                }

                return removed;
            }
        }

        /// <summary>
        /// This and the other target-stream methods lock m_sendQueue. After disconnect that field
        /// is null, lock throws ArgumentNullException, and ThrowObjectDisposedExceptionIApplicable
        /// turns it into ObjectDisposedException.
        /// </summary>
        public IReadOnlyList<IRpcBytesTargetStream> GetTargetStreams()
        {
            try
            {
                // because m_targetStreams in copy-on-write, in this scenario there are no concerns about returning the same instance
                lock (m_sendQueue)
                {
                    return Array.AsReadOnly(m_targetStreams ?? new RpcBytesTargetStream[0]);
                }
            }
            catch (Exception exception)
            {
                ThrowObjectDisposedExceptionIApplicable(exception);
                throw;
            }
        }

        /// <summary>
        /// The new stream's id is its slot: the first null slot if any, otherwise a new slot at the
        /// end. Example: [A, null, C] gives id 1, and [A, B] grows to length 3 and gives id 2.
        /// DispatchDatagram routes data by using the second short directly as this index.
        /// </summary>
        public IRpcBytesTargetStream AddTargetStream(Stream targetStream)
        {
            if (m_notifyAckedQueue == null)
            {
                throw new InvalidOperationException("RpcPlusBytes sub-protocol was not configured or negotiated.");
            }

            try
            {
                lock (m_sendQueue)
                {
                    if (m_targetStreams == null)
                    {
                        RpcBytesTargetStream newStream = new RpcBytesTargetStream(this, 0, targetStream);
                        Interlocked.Exchange(ref m_targetStreams, new[] { newStream });
                        return newStream;
                    }
                    else
                    {
                        int nextFreeSlot = Array.FindIndex(m_targetStreams, t => t == null);
                        if (-1 == nextFreeSlot)
                        {
                            nextFreeSlot = m_targetStreams.Length;
                            RpcBytesTargetStream newStream = new RpcBytesTargetStream(this, (byte)nextFreeSlot, targetStream);
                            RpcBytesTargetStream[] newArray = new RpcBytesTargetStream[nextFreeSlot + 1];
                            Array.Copy(m_targetStreams, newArray, nextFreeSlot);
                            newArray[nextFreeSlot] = newStream;
                            Interlocked.Exchange(ref m_targetStreams, newArray);
                            return newStream;
                        }
                        else
                        {
                            RpcBytesTargetStream newStream = new RpcBytesTargetStream(this, (byte)nextFreeSlot, targetStream);
                            // Filling a hole replaces the slot in the current array rather than
                            // building a new one.
                            Interlocked.Exchange(ref m_targetStreams[nextFreeSlot], newStream);
                            return newStream;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ThrowObjectDisposedExceptionIApplicable(exception);
                throw;
            }
        }

        /// <summary>
        /// Nulls the slot for id and returns what it held, which may be null. An id beyond the
        /// array or an empty set returns null.
        /// </summary>
        public IRpcBytesTargetStream TryRemoveTargetStream(int id)
        {
            if (m_notifyAckedQueue == null)
            {
                throw new InvalidOperationException("RpcPlusBytes sub-protocol was not configured or negotiated.");
            }

            try
            {
                lock (m_sendQueue)
                {
                    if (m_targetStreams == null)
                    {
                        return null;
                    }

                    if (id >= m_targetStreams.Length)
                    {
                        return null;
                    }

                    RpcBytesTargetStream removed = Interlocked.Exchange(ref m_targetStreams[id], null);
                    // Trailing nulls are trimmed. Example: removing 2 from [A, B, C] leaves [A, B,
                    // null], copied to [A, B]; removing 0 from [A, B] leaves [null, B] at full
                    // length so slot 0 can be reused; when every slot is null the field becomes
                    // null.
                    int trueLength = Array.FindLastIndex(m_targetStreams, t => t != null) + 1;
                    if (trueLength < m_targetStreams.Length)
                    {
                        if (trueLength == 0)
                        {
                            Interlocked.Exchange(ref m_targetStreams, null);
                        }
                        else
                        {
                            RpcBytesTargetStream[] newArray = new RpcBytesTargetStream[trueLength];
                            Array.Copy(m_targetStreams, newArray, trueLength);
                            Interlocked.Exchange(ref m_targetStreams, newArray);
                        }
                    }

                    return removed;
                }
            }
            catch (Exception exception)
            {
                ThrowObjectDisposedExceptionIApplicable(exception);
                throw;
            }
        }

        /// <summary>
        /// Turns a NullReferenceException or ArgumentNullException raised while the send queue or
        /// transport is already null into ObjectDisposedException. In every other case it returns
        /// normally, so each caller follows it with throw; to rethrow the original exception.
        /// </summary>
        void ThrowObjectDisposedExceptionIApplicable(Exception exception)
        {
            // common case is that the connection in the middle of exited and will throw a NullReferenceException. if it hasn't yet
            // been set to null, catch this and throw a more appropriate ObjectDisposedException.
            if ((exception is NullReferenceException || exception is ArgumentNullException))
            {
                if (m_sendQueue == null || m_webSocketTransport == null)
                {
                    throw new ObjectDisposedException(ToString(), "Disconnected");
                }
            }
        }

        /// <summary>
        /// Builds a one-way request with a fresh message id and enqueues it. No result handler is
        /// registered in the owner's table, so nothing waits for a reply.
        /// </summary>
        internal void SendOneWay(string serviceId, string operationId, object[] args)
        {
            try
            {
                // Message ids come from one counter on the owner, shared by all its connections,
                // so replies can be matched in the shared result-handler table by id alone.
                string messageId = Interlocked.Increment(ref m_owner.m_messageId).ToString(CultureInfo.InvariantCulture);
                RpcItem rpcRequestItem = new RpcItem { ServiceId = serviceId, MessageId = messageId, OperationId = operationId, Args = args };
                ResultHandlerBase handler = new ResultHandlerBase(rpcRequestItem, this);

                // The per-call context from RpcContext supplies outbound headers to the handler.
                // Unless it is sticky, its headers, reply inspector and timeout are cleared so
                // they affect only this call.
                RpcWorkItem headers = RpcContext._current.Value;
                if (headers != null)
                {
                    handler.m_outboundRequestHeaders = headers.m_outboundRequestHeaders;
                    // one-way calls do not have a reply context
                    if (!headers.m_sticky)
                    {
                        headers.m_outboundRequestHeaders = null;
                        headers.m_replyInInspector = null;
                        headers.m_sendTimeout = null;
                    }
                }

                if (m_requestOutInspector != null)
                {
                    try
                    {
                        // An inspector failure is logged and the call still goes out.
                        m_requestOutInspector.OnRequestOut(handler);
                    }
                    catch (Exception exception)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms)
                            {
                                { "ConnectionId", ConnectionId },
                                { "MessageId", messageId },
                                { "ServiceId", serviceId },
                                { "OperationId", operationId }
                            },
                            "RpcConnection.SendOneWay - Connection's OnRequestOut failed. Error: {0}",
                            exception
                            );
                    }
                }

                // Headers are read from the handler after the inspector ran, so OnRequestOut can
                // replace them.
                rpcRequestItem.Headers = handler.m_outboundRequestHeaders;
                EnqueueWorkItem(handler);
            }
            catch (Exception exception)
            {
                ThrowObjectDisposedExceptionIApplicable(exception);
                throw;
            }
        }

        /// <summary>
        /// Synchronous call: registers the handler, enqueues it and blocks the caller until the
        /// handler is signalled or sendTimeout passes. It returns Result cast to TResult, throws
        /// the handler's exception, or throws TimeoutException; on timeout or exception it removes
        /// the handler from the owner's table.
        /// </summary>
        internal TResult Send<TResult>(TimeSpan sendTimeout, string serviceId, string operationId, object[] args)
        {
            string messageId;
            {
                int id = Interlocked.Increment(ref m_owner.m_messageId);
                messageId = id.ToString(CultureInfo.InvariantCulture);
            }
            try
            {
                RpcItem rpcRequestItem = new RpcItem { ServiceId = serviceId, MessageId = messageId, OperationId = operationId, Args = args };
                ResultHandler handler = new ResultHandler(rpcRequestItem, this);

                RpcWorkItem headers = RpcContext._current.Value;
                if (headers != null)
                {
                    handler.m_outboundRequestHeaders = headers.m_outboundRequestHeaders;
                    handler.m_replyInInspector = headers.m_replyInInspector;
                    // A timeout set in the call context overrides the sendTimeout argument.
                    if (headers.m_sendTimeout.HasValue)
                    {
                        sendTimeout = headers.m_sendTimeout.Value;
                    }
                    if (!headers.m_sticky)
                    {
                        headers.m_outboundRequestHeaders = null;
                        headers.m_replyInInspector = null;
                        headers.m_sendTimeout = null;
                    }
                }

                if (m_requestOutInspector != null)
                {
                    try
                    {
                        m_requestOutInspector.OnRequestOut(handler);
                    }
                    catch (Exception exception)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms)
                            {
                                { "ConnectionId", ConnectionId },
                                { "MessageId", messageId },
                                { "ServiceId", serviceId },
                                { "OperationId", operationId }
                            },
                            "RpcConnection.Send - Connection's OnRequestOut failed. Error: {0}",
                            exception
                            );
                    }
                }

                rpcRequestItem.Headers = handler.m_outboundRequestHeaders;

                ResultHandlerBase dummy;

                // The handler's lock is taken before it is registered and queued. Monitor.Pulse
                // requires holding that lock, so a reply cannot signal the handler until
                // Monitor.Wait has released it, and a very fast reply is not missed.
                lock (handler)
                {
                    m_owner.m_resultHandlers.TryAdd(messageId, handler);

                    // dispatch the message
                    this.EnqueueWorkItem(handler);

                    try
                    {
                        // Wait returns true only if pulsed within sendTimeout; false falls through
                        // to the removal and TimeoutException after the lock.
                        if (Monitor.Wait(handler, sendTimeout))
                        {
                            if (handler.m_exception == null)
                            {
                                return (TResult)handler.Result;
                            }

                            throw handler.m_exception;
                        }
                    }
                    catch
                    {
                        // Covers the rethrown handler exception as well as a failing wait, so the
                        // entry does not linger in the shared table.
                        m_owner.m_resultHandlers.TryRemove(messageId, out dummy);
                        throw;
                    }
                }

                m_owner.m_resultHandlers.TryRemove(messageId, out dummy);
            }
            catch (Exception exception)
            {
                ThrowObjectDisposedExceptionIApplicable(exception);
                throw;
            }

            throw new TimeoutException(string.Format(CultureInfo.InvariantCulture, "RpcConnection.Send - [MessageId={0}, ServiceId=\"{1}\", OperationId=\"{2}\"] Timed out!", messageId, serviceId, operationId));
        }

        /// <summary>
        /// Async call: registers the handler, enqueues it, schedules TimeoutAsyncCall after
        /// sendTimeout on the deferred scheduler and returns the handler's task. The reply path and
        /// the timeout both complete the handler through its Try methods.
        /// </summary>
        internal Task<TResult> SendAsync<TResult>(TimeSpan sendTimeout, string serviceId, string operationId, object[] args)
        {
            try
            {
                string messageId = Interlocked.Increment(ref m_owner.m_messageId).ToString(CultureInfo.InvariantCulture);
                RpcItem rpcRequestItem = new RpcItem { ServiceId = serviceId, MessageId = messageId, OperationId = operationId, Args = args };
                AsyncResultHandler<TResult> handler = new AsyncResultHandler<TResult>(rpcRequestItem, this);

                RpcWorkItem headers = RpcContext._current.Value;
                if (headers != null)
                {
                    handler.m_outboundRequestHeaders = headers.m_outboundRequestHeaders;
                    handler.m_replyInInspector = headers.m_replyInInspector;
                    if (headers.m_sendTimeout.HasValue)
                    {
                        sendTimeout = headers.m_sendTimeout.Value;
                    }
                    if (!headers.m_sticky)
                    {
                        headers.m_outboundRequestHeaders = null;
                        headers.m_replyInInspector = null;
                        headers.m_sendTimeout = null;
                    }
                }

                if (m_requestOutInspector != null)
                {
                    try
                    {
                        m_requestOutInspector.OnRequestOut(handler);
                    }
                    catch (Exception exception)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms)
                            {
                                { "ConnectionId", ConnectionId },
                                { "MessageId", messageId },
                                { "ServiceId", serviceId },
                                { "OperationId", operationId }
                            },
                            "RpcConnection.SendAsync - Connection's OnRequestOut failed. Error: {0}",
                            exception
                            );
                    }
                }

                rpcRequestItem.Headers = handler.m_outboundRequestHeaders;

                // Registered before the item is queued so that a reply arriving at once finds its
                // handler instead of being logged as unmatched.
                m_owner.m_resultHandlers.TryAdd(messageId, handler);

                // dispatch the message
                this.EnqueueWorkItem(handler);

                handler.WorkItem = StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(sendTimeout, TimeoutAsyncCall, handler);

                return handler.Tcs.Task;
            }
            catch (Exception exception)
            {
                ThrowObjectDisposedExceptionIApplicable(exception);
                throw;
            }
        }

        /// <summary>
        /// APM form: the proxy passes callback and state as the last two arguments. Example: args
        /// [x, y, cb, st] yield state st, callback cb and request arguments [x, y]. A null callback
        /// uses a plain AsyncResultHandler holding the state, otherwise an ApmResultHandler; the
        /// handler's task is returned as the IAsyncResult.
        /// </summary>
        internal IAsyncResult BeginSend<TResult>(TimeSpan sendTimeout, string serviceId, string operationId, object[] args)
        {
            try
            {
                int argsLength = args.Length;
                object state = args[--argsLength];
                AsyncCallback callback = (AsyncCallback)args[--argsLength];
                object[] argsRemainder = new object[argsLength];
                // Copies the remaining arguments from the last down to index 0.
                while (--argsLength >= 0)
                {
                    argsRemainder[argsLength] = args[argsLength];
                }
                string messageId = Interlocked.Increment(ref m_owner.m_messageId).ToString(CultureInfo.InvariantCulture);
                RpcItem rpcRequestItem = new RpcItem { ServiceId = serviceId, MessageId = messageId, OperationId = operationId, Args = argsRemainder };
                AsyncResultHandler<TResult> handler = callback == null ? new AsyncResultHandler<TResult>(rpcRequestItem, this, state) : new ApmResultHandler<TResult>(rpcRequestItem, this, callback, state);

                RpcWorkItem headers = RpcContext._current.Value;
                if (headers != null)
                {
                    handler.m_outboundRequestHeaders = headers.m_outboundRequestHeaders;
                    handler.m_replyInInspector = headers.m_replyInInspector;
                    if (headers.m_sendTimeout.HasValue)
                    {
                        sendTimeout = headers.m_sendTimeout.Value;
                    }
                    if (!headers.m_sticky)
                    {
                        headers.m_outboundRequestHeaders = null;
                        headers.m_replyInInspector = null;
                        headers.m_sendTimeout = null;
                    }
                }

                if (m_requestOutInspector != null)
                {
                    try
                    {
                        m_requestOutInspector.OnRequestOut(handler);
                    }
                    catch (Exception exception)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms)
                            {
                                { "ConnectionId", ConnectionId },
                                { "MessageId", messageId },
                                { "ServiceId", serviceId },
                                { "OperationId", operationId }
                            },
                            "RpcConnection.BeginSend - Connection's OnRequestOut failed. Error: {0}",
                            exception
                            );
                    }
                }

                rpcRequestItem.Headers = handler.m_outboundRequestHeaders;

                m_owner.m_resultHandlers.TryAdd(messageId, handler);

                // dispatch the message
                this.EnqueueWorkItem(handler);

                handler.WorkItem = StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(sendTimeout, TimeoutAsyncCall, handler);

                return handler.Tcs.Task;
            }
            catch (Exception exception)
            {
                ThrowObjectDisposedExceptionIApplicable(exception);
                throw;
            }
        }

        /// <summary>
        /// Runs on the deferred scheduler once sendTimeout elapses. It removes the message id from
        /// the owner's table, tolerating a null table, and faults the handler with a
        /// TimeoutException naming the message, service and operation ids. Errors are logged
        /// because no caller awaits this callback.
        /// </summary>
        void TimeoutAsyncCall(object state)
        {
            ResultHandlerBase handler = (ResultHandlerBase)state;
            try
            {
                string message = string.Format(CultureInfo.InvariantCulture, "RpcConnection.TimeoutAsyncCall - [MessageId={0}, ServiceId=\"{1}\", OperationId=\"{2}\"] Timed out!", handler.Request.MessageId, handler.Request.ServiceId, handler.Request.OperationId);
                ResultHandlerBase dummy;
                m_owner.m_resultHandlers?.TryRemove(handler.Request.MessageId, out dummy);
                handler.TrySetException(null, new TimeoutException(message));
            }
            catch (Exception exception)
            {
                Log.Rpc.TraceError(
                    new TC(m_owner.m_tcms)
                    {
                        { "ConnectionId", ConnectionId },
                        { "MessageId", handler.Request.MessageId },
                        { "ServiceId", handler.Request.ServiceId },
                        { "OperationId", handler.Request.OperationId }
                    },
                    "RpcConnection.TimeoutAsyncCall - Error: {0}",
                    exception
                    );
            }
        }

        /// <summary>
        /// The single entry point for outgoing work. The item is added before the count is
        /// incremented, and only the producer that raises m_queueCount from 0 to 1 schedules
        /// m_sendWorkItem; later producers rely on the running worker to find their items. While
        /// flow control holds the count far negative, the increment cannot reach 1 and nothing is
        /// scheduled.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void EnqueueWorkItem(RpcWorkItem rpcWorkItem)
        {
            try
            {
                m_sendQueue.Enqueue(rpcWorkItem);
                if (Interlocked.Increment(ref m_queueCount) == 1)
                {
                    m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                }
            }
            catch (Exception exception)
            {
                // After disconnect m_sendQueue is null and Enqueue throws NullReferenceException;
                // that case drops the item silently, and any other error is logged.
                if (!(exception is NullReferenceException) || m_sendQueue != null)
                {
                    Log.Rpc.TraceError(
                        new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                        "RpcConnection.EnqueueWorkItem - Error: {0}",
                        exception
                        );
                }
            }
        }

        /// <summary>
        /// Send worker for plain RPC mode. It dequeues up to maxBatchSize items into one RpcPacket,
        /// encodes it, applies the ack limit, hands the stream to the transport and subtracts the
        /// consumed items from m_queueCount, rescheduling itself if more remain.
        /// </summary>
        void RpcSendWorker()
        {
            List<RpcItem> rpcItems = null;
            SendStream sendStream = null;
            try
            {
                int requestCount = 0;
                int replyCount = 0;
                RpcWorkItem item;
                int maxBatchSize = m_owner.m_options.m_maxBatchSize;

                if (m_sendQueue.TryDequeue(out item))
                {
                    // The current queue length is only a capacity hint for the batch list.
                    rpcItems = new List<RpcItem>(m_sendQueue.Count);
                    do
                    {
                        // Reply is checked before Request because reply work items also carry the
                        // original Request. The stopwatch readings stamp DispatchTime on replies
                        // and SendTime on requests at the moment they are batched.
                        if (item.Reply != null)
                        {
                            ++replyCount;
                            rpcItems.Add(item.Reply);
                            item.Reply.DispatchTime = item.ReplyStopwatch.Elapsed;
                        }
                        else if (item.Request != null)
                        {
                            ++requestCount;
                            rpcItems.Add(item.Request);
                            item.SendTime = item.SendStopwatch.Elapsed;
                        }
                        // Example: with maxBatchSize 50 and 120 queued items, this run takes 50,
                        // subtracts 50 from m_queueCount and, seeing 70 left, schedules another
                        // run.
                        if (rpcItems.Count >= maxBatchSize)
                        {
                            break;
                        }
                    } while (m_sendQueue.TryDequeue(out item));
                }
                else
                {
                    // Nothing was dequeued although the worker was scheduled: rather than
                    // decrementing m_queueCount it keeps its activation and reschedules itself
                    // after a short pause, as long as a transport exists.
                    if (m_webSocketTransport != null)
                    {
                        // The producer has incremented _queueCount but hasn’t completed the TryDequeue. Setting the thread to ‘sleep’ for 1 ms is the pragmatic approach and yields the best performance for sad path, rare usage.
                        Thread.Sleep(1);
                        if (m_webSocketTransport != null)
                        {
                            m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                        }
                    }
                    return;
                }

                int itemCount = rpcItems.Count;

                sendStream = new SendStream();
                RpcPacket rpcPacket = new RpcPacket { Items = rpcItems };
                try
                {
                    m_owner.m_encoder.Encode(sendStream, rpcPacket);
                }
                catch (Exception exception)
                {
                    // On an encode failure the partly written stream is discarded and
                    // HandleEncodeException re-encodes the items one at a time into a fresh
                    // stream, leaving out those that still fail.
                    sendStream.Cleanup();
                    sendStream = new SendStream();
                    HandleEncodeException(sendStream, rpcPacket, exception);
                    // if all failed to encode, then no reason to try to send a bogus packet
                    if (rpcPacket.Items == null)
                    {
                        sendStream.Cleanup();
                        // When nothing could be encoded the consumed items are still subtracted so
                        // the count stays accurate, and the worker reschedules itself if more are
                        // queued.
                        if (Interlocked.Add(ref m_queueCount, -itemCount) > 0)
                        {
                            m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                        }
                        return;
                    }
                }

                sendStream.Seal();

                if (m_owner.m_options.m_dumpSerialization)
                {
                    string dump = m_owner.m_encoder.ToText(rpcPacket);
                    Log.Rpc.TraceVerbose(
                        new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                        "RpcConnection.RpcSendWorker - Sending:\n{0}",
                        dump
                        );
                }

                // Each packet counts as one pending ack. Example: with a limit of 4 and 4 packets
                // unacknowledged, this packet makes 5 > 4, so flow control closes after it is
                // sent.
                int pendingAcks = m_maxPendingAcks >= 0 ? Interlocked.Increment(ref m_pendingAcks) : -1;
                if (pendingAcks > m_maxPendingAcks)
                {
                    // Subtracting TwoB before the stream is handed over covers both ack timings:
                    // if the ack arrives first, RpcOpenFlowControl's OneB leaves the count still
                    // about -OneB and schedules nothing, and the OneB - itemCount added below
                    // brings it back to the real remainder, rescheduling if positive; if not, the
                    // count stays near -OneB until that ack.
                    Interlocked.Add(ref m_queueCount, -TwoB);

                    // refresh send handle may or may not complete synchronously.
                    m_webSocketTransport.EnqueueStream(sendStream);

                    StringBuilder sb = ThreadStaticStringBuilder.Acquire("RpcConnection.RpcSendWorker - Out: ");

                    PrettyPrintRequestsAndReplies(sb, requestCount, replyCount, sendStream.Length, pendingAcks);

                    // Recovers the real queued count for the log whatever the ack timing. Example
                    // with 7 queued before this batch took 3: without an ack yet, 7 - TwoB + OneB
                    // - 3 is negative and adding OneB gives 4; if the ack already added OneB, 7 -
                    // TwoB + OneB + OneB - 3 is 4 directly.
                    int true_queueCount = m_queueCount + OneB - itemCount;
                    if (true_queueCount < 0)
                    {
                        true_queueCount += OneB;
                    }
                    sb.Append("  Close (with ").Append(true_queueCount.ToString(CultureInfo.InvariantCulture)).Append(')');

                    // The Add that follows finishes the two-step reopen and is positive only when
                    // flow is open again and items remain.
                    Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms), ThreadStaticStringBuilder.ReleaseToString(sb));
                    // after the above enqueue, any ThreadPool.Complete could see pending items and enqueue a new work item.
                    if (Interlocked.Add(ref m_queueCount, OneB - itemCount) > 0)
                    {
                        // paso doble
                        m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                    }
                }
                else
                {
                    // refresh send handle may or may not complete synchronously.
                    m_webSocketTransport.EnqueueStream(sendStream);

                    StringBuilder sb = ThreadStaticStringBuilder.Acquire("RpcConnection.RpcSendWorker - Out: ");

                    PrettyPrintRequestsAndReplies(sb, requestCount, replyCount, sendStream.Length, pendingAcks);

                    Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms), ThreadStaticStringBuilder.ReleaseToString(sb));
                    // after the above enqueue, any ThreadPool.Complete could see pending items and enqueue a new work item.
                    if (Interlocked.Add(ref m_queueCount, -itemCount) > 0)
                    {
                        // paso doble
                        m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure after dequeuing: the stream is released, the error becomes a
                // CommunicationException if the connection is already torn down, and each request
                // of the batch still in the owner's table is removed and faulted with it. Replies
                // in the batch are not sent again.
                try
                {
                    try
                    {
                        if (sendStream != null)
                        {
                            sendStream.Cleanup();
                        }

                        if (m_sendQueue == null || m_webSocketTransport == null)
                        {
                            exception = new CommunicationException("The remote endpoint has closed the connection.");
                        }
                        else
                        {
                            try
                            {
                                Log.Rpc.TraceError(
                                    new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                    "RpcConnection.RpcSendWorker - Error: {0}",
                                    exception
                                    );
                            }
                            catch
                            {
                            }
                        }

                        ConcurrentDictionary<string, ResultHandlerBase> resultHandlers = m_owner.m_resultHandlers;
                        if (resultHandlers != null)
                        {
                            // A bare reply item is handed to the faulted handlers along with the
                            // exception.
                            RpcItem abortingReplyItem = new RpcItem { ItemType = RpcItemType.Reply };
                            // fail any outstanding calls
                            if (rpcItems != null)
                            {
                                foreach (RpcItem rpcItem in rpcItems)
                                {
                                    ResultHandlerBase resultHandler;
                                    if (rpcItem.ItemType == RpcItemType.Request && resultHandlers.TryRemove(rpcItem.MessageId, out resultHandler))
                                    {
                                        resultHandler.TrySetException(abortingReplyItem, exception);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exception2)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                            "RpcConnection.RpcSendWorker - Error: {0}",
                            exception2
                            );
                    }
                }
                finally
                {
                    // If the connection still looks alive, the owner restart runs on a separate
                    // thread-pool thread, outside this worker.
                    if (m_sendQueue != null && m_webSocketTransport != null)
                    {
                        try
                        {
                            Log.Rpc.TraceWarning(
                                new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                "RpcConnection.RpcSendWorker - Restarting owner to recover from a fatal condition..."
                                );
                        }
                        catch
                        {
                        }
                        // I'm sure there's a better way to do this, but I don't want failures in the above logging code/etc to run this dead connection again.
                        ThreadPool.UnsafeQueueUserWorkItem(RestartOwner, null);
                    }
                }
            }
        }

        /// <summary>
        /// Send worker for bytes mode, also used for streaming. With state null it drains the queue
        /// into an RPC packet followed by a chain of blobs; with state set it sends one source
        /// chunk already read. Empty work items, with no request, reply or blob, are counted in
        /// lostCount and act as wake-ups that pull one chunk from the source streams. Every segment
        /// counts toward m_pendingAcks, and a successful run keeps one unit of m_queueCount while
        /// it continues streaming.
        /// </summary>
        void RpcPlusBytesSendWorker(SegmentedStream state)
        {
            int itemCount;
            List<RpcItem> rpcItems = null;
            SegmentedStream segmentedStream = null;
            try
            {
                int requestCount = 0;
                int replyCount = 0;
                RpcWorkItem item;
                int maxBatchSize = m_owner.m_options.m_maxBatchSize;
                int segmentCount;
                SegmentedStream bytesStream = null;

                if (state == null)
                {
                    rpcItems = new List<RpcItem>(m_sendQueue.Count);
                    SegmentedStream newestBlobStream = null;
                    int blobCount = 0;
                    int lostCount = 0;
                    // The loop stops at maxBatchSize RPC items or at maxBatchSize blobs, whichever
                    // comes first; empty items have no limit.
                    while (m_sendQueue.TryDequeue(out item))
                    {
                        if (item.Reply != null)
                        {
                            ++replyCount;
                            rpcItems.Add(item.Reply);
                            item.Reply.DispatchTime = item.ReplyStopwatch.Elapsed;
                            if (rpcItems.Count == maxBatchSize) break;
                        }
                        else if (item.Request != null)
                        {
                            ++requestCount;
                            rpcItems.Add(item.Request);
                            item.SendTime = item.SendStopwatch.Elapsed;
                            if (rpcItems.Count == maxBatchSize) break;
                        }
                        else if (item.BytesStream != null)
                        {
                            // Blobs are linked through Next into one chain headed by bytesStream,
                            // with newestBlobStream tracking its tail.
                            if (bytesStream == null)
                            {
                                newestBlobStream = bytesStream = item.BytesStream;
                            }
                            else
                            {
                                newestBlobStream.Next = item.BytesStream;
                                newestBlobStream = newestBlobStream.Next;
                            }
                            ++blobCount;
                            if (blobCount == maxBatchSize) break;
                        }
                        else
                        {
                            ++lostCount;
                        }
                    }

                    // localize
                    itemCount = rpcItems.Count;

                    // Case of RPC items present: the packet goes first, and the blobs and any
                    // pulled source chunk are chained after it.
                    if (itemCount > 0)
                    {
                        RpcPacket rpcPacket = new RpcPacket { Items = rpcItems };

                        if (lostCount > 0)
                        {
                            // note this may cause a suprious wakeup of the streaming worker (in the worst case the must be a
                            // source bytes bytes stream which was added but hasn't been picked up the streaming worker yet).
                            SendStream nextBytesStream = GetNextSourceStream();
                            // A pulled chunk goes on the tail. itemCount grows by lostCount - 1
                            // here because blobCount, which now includes the chunk, is added
                            // below; either way the total equals the number of items dequeued.
                            // Example: 2 requests and 1 empty item give 2 + 0 + 1 = 3.
                            if (nextBytesStream != null)
                            {
                                if (bytesStream == null)
                                {
                                    bytesStream = newestBlobStream = nextBytesStream;
                                }
                                else
                                {
                                    newestBlobStream.Next = nextBytesStream;
                                }
                                ++blobCount;
                                itemCount += (lostCount - 1);
                            }
                            else
                            {
                                itemCount += lostCount;
                            }
                        }

                        SendStream sendStream = new SendStream();
                        // segmentedStream tracks the head of what is being sent, so the catch
                        // block can release the whole chain built so far.
                        segmentedStream = sendStream;

                        ArraySegment<byte>[] segments = sendStream.GetSegments();
                        // The transport writes its RPC packet header into the pinned first
                        // segment, and encoding starts after it.
                        fixed (byte* fixedBuffer = &segments[0].Array[segments[0].Offset])
                        {
                            sendStream.SetStartingPosition(m_webSocketTransport.InitForRpcPacket(fixedBuffer));
                        }

                        if (bytesStream != null)
                        {
                            // not item count, include the count for the bytes streams
                            itemCount += blobCount;
                            sendStream.Next = bytesStream;
                        }

                        // include one for the header.
                        segmentCount = blobCount + 1;

                        try
                        {
                            m_owner.m_encoder.Encode(sendStream, rpcPacket);
                        }
                        catch (Exception exception)
                        {
                            // Encode failure: a fresh packet stream is prepared exactly as above,
                            // the blobs are re-attached, and the items are encoded one by one.
                            sendStream.Cleanup();
                            sendStream = new SendStream();
                            segmentedStream = sendStream;
                            segments = sendStream.GetSegments();
                            fixed (byte* fixedBuffer = &segments[0].Array[segments[0].Offset])
                            {
                                sendStream.SetStartingPosition(m_webSocketTransport.InitForRpcPacket(fixedBuffer));
                            }

                            if (bytesStream != null)
                            {
                                sendStream.Next = bytesStream;
                            }

                            HandleEncodeException(sendStream, rpcPacket, exception);
                            // if all failed to encode, then no reason to try to send a bogus packet
                            if (rpcPacket.Items == null)
                            {
                                // With no RPC item left and no blobs there is nothing to send, so
                                // the consumed items are released. With blobs, the packet stream,
                                // now holding only the transport header, still heads the chain,
                                // but it no longer counts as a segment.
                                if (bytesStream == null)
                                {
                                    sendStream.Cleanup();
                                    if (Interlocked.Add(ref m_queueCount, -itemCount) > 0)
                                    {
                                        m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                                    }
                                    return;
                                }

                                --segmentCount;
                            }
                        }

                        sendStream.Seal();

                        if (m_owner.m_options.m_dumpSerialization)
                        {
                            string dump = m_owner.m_encoder.ToText(rpcPacket);
                            Log.Rpc.TraceVerbose(
                                new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                "RpcConnection.RpcPlusBytesSendWorker - Sending:\n{0}",
                                dump
                                );
                        }
                    }
                    else if (bytesStream != null)
                    {
                        // Case of blobs only, plus possible wake-ups: the blob chain itself is
                        // sent, one segment per blob, with a pulled chunk on its tail if one was
                        // read. Example: 2 blobs and 1 empty item give itemCount 3 and, with a
                        // chunk, segmentCount 3.
                        itemCount = blobCount;
                        if (lostCount > 0)
                        {
                            SendStream nextBytesStream = GetNextSourceStream();
                            if (nextBytesStream != null)
                            {
                                newestBlobStream.Next = nextBytesStream;
                                ++blobCount;
                            }
                            itemCount += lostCount;
                        }

                        segmentedStream = bytesStream;
                        segmentCount = blobCount;
                    }
                    else if (lostCount > 0)
                    {
                        // Case of wake-ups only: one source chunk is sent. When there is no source
                        // or the read fails, the wake-ups are released and the worker reschedules
                        // only if new items arrived.
                        segmentedStream = GetNextSourceStream();
                        if (segmentedStream == null)
                        {
                            if (Interlocked.Add(ref m_queueCount, -lostCount) > 0)
                            {
                                m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                            }
                            return;
                        }

                        itemCount = lostCount;
                        segmentCount = 1;
                    }
                    else
                    {
                        // Case of nothing dequeued: as in RpcSendWorker, the worker keeps its
                        // activation and reschedules itself.
                        if (m_webSocketTransport != null)
                        {
                            // The producer has incremented m_queueCount but hasnt't completed the TryDequeue. Setting the thread to ‘sleep’ for 1 ms is the pragmatic approach and yields the best performance for sad path, rare usage.
                            Thread.Sleep(1);
                            if (m_webSocketTransport != null)
                            {
                                m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                            }
                        }
                        return;
                    }
                }
                else
                {
                    // Streaming continuation: the chunk counts as one item and one segment,
                    // matching the unit of m_queueCount the previous run kept for it.
                    itemCount = 1;
                    segmentedStream = state;
                    segmentCount = 1;
                }

                bool lockTaken = false;
                int pendingAcks;
                try
                {
                    // The lock on m_notifyAckedQueue makes the pending-ack update and the
                    // queue-count offset one step with respect to DatagramReceived, which takes
                    // the same lock when acks arrive. Example: limit 4 and 3 pending, a packet
                    // with 2 blobs has segmentCount 3 and makes 6 > 4, closing flow.
                    Monitor.Enter(m_notifyAckedQueue, ref lockTaken);

                    pendingAcks = m_maxPendingAcks >= 0 ? (m_pendingAcks += segmentCount) : -1;
                    if (pendingAcks > m_maxPendingAcks)
                    {
                        // Blob tasks are not completed on this path; their chain waits in
                        // m_notifyAckedQueue until acks reopen the flow.
                        if (bytesStream != null)
                        {
                            // this is an edge case, rather than taking a lock every time in RpcPlusBytesSendWorker (where as here we packet a packet with our blob).
                            m_notifyAckedQueue.Enqueue(bytesStream);
                        }

                        // Subtracting TwoB plus the consumed items, including the unit a streaming
                        // run holds, leaves the count far negative; DatagramReceived adds TwoB
                        // back under the same lock when pending acks fall to the limit, restoring
                        // the real remainder. The stream itself is still sent, after the lock is
                        // released.
                        Interlocked.Add(ref m_queueCount, -(TwoB + itemCount));
                        Monitor.Exit(m_notifyAckedQueue);
                        lockTaken = false;
                        m_webSocketTransport.EnqueueStream(segmentedStream);
                        return;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(m_notifyAckedQueue);
                    }
                }

                // refresh send handle may or may not complete synchronously.
                m_webSocketTransport.EnqueueStream(segmentedStream);

                // Flow stayed open, so each blob's task completes as soon as the chain has been
                // handed to the transport.
                if (bytesStream != null)
                {
                    do
                    {
                        if (bytesStream.AckedTcs != null)
                        {
                            bytesStream.AckedTcs.SetResult(null);
                        }
                        SegmentedStream next = bytesStream.Next;
                        bytesStream = next;
                    } while (bytesStream != null);
                }

                // after the above enqueue, any ThreadPool.Complete could see pending items and enqueue a new work item.
                if (Interlocked.Add(ref m_queueCount, 1 - itemCount) > 1)
                {
                    // we exchanged for 1, optimizing the common case of m_queueCount == 0 before being tweaked.
                    Interlocked.Decrement(ref m_queueCount);
                    // paso doble
                    m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                }
                else
                {
                    // Reaching this branch means the Add left exactly 1, the unit this worker
                    // kept; for example 3 consumed from a count of 3 gives 3 + 1 - 3 = 1. If the
                    // count had been higher, the unit was dropped and the send worker rescheduled
                    // so queued items go before the next chunk. Here one more source chunk is
                    // tried: if read, the unit stays and a streaming target sends it on the
                    // streaming pool; otherwise the unit is released and the worker reschedules
                    // only if items arrived meanwhile.
                    segmentedStream = GetNextSourceStream();
                    if (segmentedStream != null)
                    {
                        m_owner.m_streamingQueueThreadPool.Enqueue(new RpcPlusBytesStreamingTarget(this, segmentedStream));
                    }
                    else
                    {
                        if (Interlocked.Decrement(ref m_queueCount) > 0)
                        {
                            m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failure: every stream in the chain headed by segmentedStream is released,
                // requests of the batch are faulted as in RpcSendWorker, and the owner is
                // restarted if the connection still looks alive. A transport that is already
                // closing also turns the error into CommunicationException here.
                try
                {
                    try
                    {
                        for (; segmentedStream != null; segmentedStream = segmentedStream.Next)
                        {
                            segmentedStream.Cleanup();
                        }

                        if (m_sendQueue == null || m_webSocketTransport == null || m_webSocketTransport.IsClosedOrClosing)
                        {
                            exception = new CommunicationException("The remote endpoint has closed the connection.");
                        }
                        else
                        {
                            try
                            {
                                Log.Rpc.TraceError(
                                    new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                    "RpcConnection.RpcPlusBytesSendWorker - Error: {0}",
                                    exception
                                    );
                            }
                            catch
                            {
                            }
                        }

                        ConcurrentDictionary<string, ResultHandlerBase> resultHandlers = m_owner.m_resultHandlers;
                        if (resultHandlers != null)
                        {
                            RpcItem abortingReplyItem = new RpcItem { ItemType = RpcItemType.Reply };
                            // fail any outstanding calls
                            if (rpcItems != null)
                            {
                                foreach (RpcItem rpcItem in rpcItems)
                                {
                                    ResultHandlerBase resultHandler;
                                    if (rpcItem.ItemType == RpcItemType.Request && resultHandlers.TryRemove(rpcItem.MessageId, out resultHandler))
                                    {
                                        resultHandler.TrySetException(abortingReplyItem, exception);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exception2)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                            "RpcConnection.RpcPlusBytesSendWorker - Error: {0}",
                            exception2
                            );
                    }
                }
                finally
                {
                    if (m_sendQueue != null && m_webSocketTransport != null && !m_webSocketTransport.IsClosedOrClosing)
                    {
                        try
                        {
                            Log.Rpc.TraceWarning(
                                new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                "RpcConnection.RpcPlusBytesSendWorker - Restarting owner to recover from a fatal condition..."
                                );
                        }
                        catch
                        {
                        }
                        // I'm sure there's a better way to do this, but I don't want failures in the above logging code/etc to run this dead connection again.
                        ThreadPool.UnsafeQueueUserWorkItem(RestartOwner, null);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the next source in round-robin order and reads one segment's worth from it into a
        /// new SendStream behind the transport's streaming header. Example: with 3 sources and
        /// m_sourceStreamSlot at 4, source index 1 is used and the slot becomes 5. Returns null
        /// when no source is registered or the read fails, which is logged.
        /// </summary>
        SendStream GetNextSourceStream()
        {
            RpcBytesSourceStream[] streams = m_sourceStreams;
            if (streams == null)
            {
                return null;
            }

            // we always increment to ensure fairness in round robin selection
            RpcBytesSourceStream stream = streams[m_sourceStreamSlot++ % streams.Length];
            SendStream bytesStream = new SendStream();
            try
            {
                ArraySegment<byte>[] segments = bytesStream.GetSegments();
                byte[] segment = segments[0].Array;
                int offset = segments[0].Offset;
                int size;
                fixed (byte* fixedBuffer = &segment[offset])
                {
                    size = m_webSocketTransport.InitForStreaming(fixedBuffer, stream.m_id);
                }

                // Reads at most what fits in one pooled segment after the header; Seal records
                // header size plus bytes read.
                int read = stream.m_stream.Read(segment, offset + size, (ArraySegmentPool.SegmentByteSize - size));
                bytesStream.Seal(size + read);

                // A read of 0 sets the source's result, and the header-only chunk is still
                // returned and sent.
                if (read == 0)
                {
                    stream.TrySetResult(null);
                }

                // we know m_queueCount is non zero (i.e. rpcBytesStreamSource is non null) so this thread owns activation
                return bytesStream;
            }
            catch (Exception exception)
            {
                bytesStream.Cleanup();
                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                    "RpcConnection.GetNextSourceStream - Error: {0}", exception);
            }
            return null;
        }

        /// <summary>
        /// Queued by the send workers after a fatal error. It skips the restart when the connection
        /// is already torn down or closing; otherwise it waits for the owner's RestartAsync on this
        /// thread-pool thread and logs any failure.
        /// </summary>
        void RestartOwner(object state)
        {
            using (Log.Rpc.TraceEntryExit(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } }, "RpcConnection.ReStartOwner"))
            {
                if (m_sendQueue == null || m_webSocketTransport == null || m_webSocketTransport.IsClosedOrClosing)
                {
                    Log.Rpc.TraceWarning(
                        new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                        "RpcConnection.ReStartOwner - Connection disposed. ReStartOwner cancelled."
                        );
                    return;
                }
                try
                {
                    // Since the user logic hung this off the WorkerThreadPool, I'm just doing this synchronously to avoid starvation issues.
                    m_owner.RestartAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch (Exception exception)
                {
                    Log.Rpc.TraceError(
                        new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                        "RpcConnection.ReStartOwner - Error: {0}",
                        exception
                        );
                }
            }
        }

        int IDatagramHandler.MaxMessageSize => m_owner.Options.MaxMessageSize;

        // calls made with sendQueue thread.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void RpcOpenFlowControl(int pendingAcks)
        {
            // Plain-mode reopen, called from DatagramReceived when pending acks fall to the limit.
            // It adds OneB back and schedules the worker only when the result is between 0 and
            // OneB. If the sending worker has not yet added its own OneB - itemCount, the result
            // is still about -OneB and nothing is scheduled here; the worker's later add
            // reschedules instead.
            int queueCount = Interlocked.Add(ref m_queueCount, OneB);
            if (queueCount > 0 && queueCount < OneB)
            {
                m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
            }
        }

        /// <summary>
        /// Bytes-mode reopen, called after DatagramReceived added TwoB under the lock. It schedules
        /// the worker if items are queued; if none are but source streams exist, an empty work item
        /// restarts streaming, its increment from 0 to 1 scheduling the worker. It then completes
        /// the AckedTcs of every blob chain held back while flow was closed.
        /// </summary>
        void RpcPlusBytesFlowControlOpened(int pendingAcks, int queueCount)
        {
            if (queueCount > 0)
            {
                m_owner.m_sendQueueThreadPool.Enqueue(m_sendWorkItem);
            }
            else if (m_sourceStreams != null)
            {
                // only kick off another round of bytes transmission if we know the round robin source 
                // connections could use this AND we aren't currently flowing an existing batch.
                EnqueueWorkItem(new RpcWorkItem());
            }

            if (m_notifyAckedQueue != null)
            {
                SegmentedStream bytesStream;
                while (m_notifyAckedQueue.TryDequeue(out bytesStream))
                {
                    do
                    {
                        if (bytesStream.AckedTcs != null)
                        {
                            bytesStream.AckedTcs.SetResult(null);
                        }
                        SegmentedStream next = bytesStream.Next;
                        bytesStream = next;
                    } while (bytesStream != null);
                }
            }
        }

        /// <summary>
        /// Entry point for every received datagram. With flow control active, a 0-byte datagram is
        /// one ack, a 1-byte datagram carries an ack count in its byte, and any other datagram is
        /// acknowledged with SendAck before routing. In bytes mode a leading short of 0 is followed
        /// by a second short that selects the handler, and a non-zero leading short introduces a
        /// GatewayHeader that sends the datagram to another connection. Without bytes mode the
        /// second short is taken as 0xFFFF, an RPC packet.
        /// </summary>
        void IDatagramHandler.DatagramReceived(ReceiveStream receiveStream)
        {
            try
            {
                long bytes = receiveStream.GetLength();
                int secondShort;
                if (m_maxPendingAcks >= 0)
                {
                    if (bytes == 0)
                    {
                        if (m_notifyAckedQueue != null)
                        {
                            bool lockTaken = false;
                            try
                            {
                                Monitor.Enter(m_notifyAckedQueue, ref lockTaken);

                                int pendingAcks;
                                int queueCount;
                                // Reopens only on the exact step from limit + 1 to limit, so one
                                // ack reopens once. Example: limit 4 and pending 5 going to 4 adds
                                // TwoB and calls RpcPlusBytesFlowControlOpened after releasing the
                                // lock.
                                if ((pendingAcks = --m_pendingAcks) == m_maxPendingAcks)
                                {
                                    queueCount = Interlocked.Add(ref m_queueCount, TwoB);
                                    Monitor.Exit(m_notifyAckedQueue);
                                    lockTaken = false;
                                    RpcPlusBytesFlowControlOpened(pendingAcks, queueCount);
                                }
                            }
                            finally
                            {
                                if (lockTaken)
                                {
                                    Monitor.Exit(m_notifyAckedQueue);
                                }
                            }
                        }
                        else
                        {
                            // Plain mode needs no lock: the interlocked decrement alone decides
                            // the crossing.
                            int pendingAcks = Interlocked.Decrement(ref m_pendingAcks);
                            if (pendingAcks == m_maxPendingAcks)
                            {
                                RpcOpenFlowControl(pendingAcks);
                            }
                        }

                        return;
                    }

                    if (bytes == 1)
                    {
                        // The single byte is a number of acks returned at once. Example: limit 4,
                        // pending 7 and byte 3 give pending 4, which is at the limit while 7 was
                        // above it, so flow reopens; with pending 4 and byte 2 flow was already
                        // open and nothing else happens.
                        int popped = receiveStream.PeekFirstByte();

                        if (m_notifyAckedQueue != null)
                        {
                            bool lockTaken = false;
                            try
                            {
                                Monitor.Enter(m_notifyAckedQueue, ref lockTaken);

                                int oldPending = m_pendingAcks;
                                m_pendingAcks -= popped;
                                int pendingAcks;
                                int queueCount;
                                if ((pendingAcks = m_pendingAcks) <= m_maxPendingAcks && oldPending > m_maxPendingAcks)
                                {
                                    queueCount = Interlocked.Add(ref m_queueCount, TwoB);
                                    Monitor.Exit(m_notifyAckedQueue);
                                    lockTaken = false;
                                    RpcPlusBytesFlowControlOpened(pendingAcks, queueCount);
                                }
                            }
                            finally
                            {
                                if (lockTaken)
                                {
                                    Monitor.Exit(m_notifyAckedQueue);
                                }
                            }
                        }
                        else
                        {
                            int pendingAcks = Interlocked.Add(ref m_pendingAcks, -popped);
                            int oldPending = pendingAcks + popped;
                            if (pendingAcks <= m_maxPendingAcks && oldPending > m_maxPendingAcks)
                            {
                                RpcOpenFlowControl(pendingAcks);
                            }
                        }

                        // The ack byte counts as received transport bytes; 0-byte acks add
                        // nothing.
                        Interlocked.Add(ref m_owner.m_transportBytesReceived, 1);
                        return;
                    }

                    try
                    {
                        // Data datagrams are acknowledged before they are dispatched. A
                        // NullReferenceException with the transport already null means teardown,
                        // and the datagram is dropped.
                        m_webSocketTransport.SendAck();
                    }
#pragma warning disable CA1031 // Do not catch general exception types
                    catch (NullReferenceException)
                    {
                        if (m_webSocketTransport != null)
                        {
                            throw;
                        }

                        return;
                    }
#pragma warning restore CA1031 // Do not catch general exception types
                }

                Interlocked.Add(ref m_owner.m_transportBytesReceived, bytes);

                if (m_notifyAckedQueue == null)
                {
                    secondShort = 0xFFFF;
                }
                else
                {
                    // Fast path when the first segment holds both shorts and a whole
                    // GatewayHeader: headers are read straight from the array. Otherwise bytes are
                    // read one at a time from the stream below.
                    ArraySegment<byte>[] segments = receiveStream.GetSegments();
                    // not short(s), gateway header
                    if (segments[0].Count >= 2 + sizeof(GatewayHeader) + 2)
                    {
                        byte[] array = segments[0].Array;
                        int e0 = segments[0].Offset;
                        // A leading short of 0, high byte first, means no gateway header: the
                        // second short follows, and the stream is positioned after both.
                        if (((array[e0] & 0xFF) << 8 | (array[e0 + 1] & 0xFF)) == 0)
                        {
                            secondShort = (array[e0 + 2] & 0xFF) << 8 | (array[e0 + 3] & 0xFF);
                            receiveStream.PositionAfterTwoShorts();
                        }
                        else
                        {
                            // A non-zero leading short means a GatewayHeader follows at offset 2;
                            // it is read in place through a pinned pointer.
                            fixed (byte* fixedBuffer = &array[e0 + 2])
                            {
                                GatewayHeader* gh = (GatewayHeader*)fixedBuffer;
                                // ForwardedRequest: the datagram goes on to the connection named
                                // by Subject. This connection's transport rewrites the header, and
                                // the receive buffers are reused as an outgoing blob on the target
                                // connection's send queue.
                                if (gh->Flags == GatewayHeaderFlags.ForwardedRequest)
                                {
                                    RpcConnection rpcConnection = m_owner.LookupConnectionForForwarding(gh->Subject);
                                    if (rpcConnection == null)
                                    {
                                        RpcHubConnection hubConnection = Tag as RpcHubConnection;
                                        if (hubConnection != null)
                                        {
                                            Log.Rpc.TraceError(
                                                new TC(m_owner.m_tcms) { { "*Event" }, { "EventName", "InterGatewayNotFound" } },
                                                "RpcConnection.DatagramReceived - Connection: [{0}] unable to forward payload to: [{1}]",
                                                hubConnection.ToShortString(),
                                                gh->Subject);
                                        }
                                        else
                                        {
                                            Log.Rpc.TraceError(
                                                new TC(m_owner.m_tcms) { { "*Event" }, { "EventName", "InterGatewayNotFound" } },
                                                "RpcConnection.DatagramReceived - Connection: [{0}] unable to forward payload to: [{1}]",
                                                m_connectionId,
                                                gh->Subject);
                                        }
                                        // When no connection matches Subject the owner's handler
                                        // is told; the log names this connection by the hub
                                        // connection's short form when Tag is an RpcHubConnection.
                                        m_owner.HandleInterGatewayNotFound(this, gh->Subject.ToString());
                                    }
                                    else
                                    {
                                        RpcHubConnection hubConnection = Tag as RpcHubConnection;
                                        if (hubConnection != null)
                                        {
                                            Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms), "RpcConnection.DatagramReceived - Connection: [{0}] forwarding payload to: [{1}]", hubConnection.ToShortString(), RpcHubConnection.FromRpc(rpcConnection).ToShortString());
                                        }
                                        else
                                        {
                                            Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms), "RpcConnection.DatagramReceived - Connection: [{0}] forwarding payload to: [{1}]", m_connectionId, gh->Subject);
                                        }
                                        m_webSocketTransport.OverwriteHeader(gh);
                                        // reuse to preserve all receive buffers after forwarding
                                        receiveStream.ReuseForSend();
                                        rpcConnection.EnqueueWorkItem(new RpcWorkItem { BytesStream = receiveStream });
                                    }
                                }
                                else
                                {
                                    // Any other flag: the payload is dispatched as if received by
                                    // the connection named by Subject, using the short after the
                                    // header as its second short.
                                    RpcConnection rpcConnection = m_owner.LookupConnectionForForwarding(gh->Subject);
                                    if (rpcConnection == null)
                                    {
                                        RpcHubConnection hubConnection = Tag as RpcHubConnection;
                                        if (hubConnection != null)
                                        {
                                            Log.Rpc.TraceError(
                                                new TC(m_owner.m_tcms) { { "*Event" }, { "EventName", "GatewayDestinationNotFound" } },
                                                "RpcConnection.DatagramReceived - Connection: [{0}] unable to dispatch forwarded payload to: [{1}]",
                                                hubConnection.ToShortString(),
                                                gh->Subject);
                                        }
                                        else
                                        {
                                            Log.Rpc.TraceError(
                                                new TC(m_owner.m_tcms) { { "*Event" }, { "EventName", "GatewayDestinationNotFound" } },
                                                "RpcConnection.DatagramReceived - Connection: [{0}] unable to dispatch forwarded payload to: [{1}]",
                                                m_connectionId,
                                                gh->Subject);
                                        }
                                        m_owner.HandleGatewayDestinationNotFound(this, gh->Subject.ToString());
                                    }
                                    else
                                    {
                                        RpcHubConnection hubConnection = Tag as RpcHubConnection;
                                        if (hubConnection != null)
                                        {
                                            Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms), "RpcConnection.DatagramReceived - Connection: [{0}] dispatching forwarded payload to: [{1}]", hubConnection.ToShortString(), RpcHubConnection.FromRpc(rpcConnection).ToShortString());
                                        }
                                        else
                                        {
                                            Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms), "RpcConnection.DatagramReceived - Connection: [{0}] dispatching forwarded payload to: [{1}]", m_connectionId, gh->Subject);
                                        }
                                        secondShort = (fixedBuffer[sizeof(GatewayHeader)] & 0xFF) << 8 | (fixedBuffer[sizeof(GatewayHeader) + 1] & 0xFF);
                                        receiveStream.PositionAfterGatewayHeader();

                                        rpcConnection.DispatchDatagram(secondShort, receiveStream);
                                    }
                                }
                            }
                            // Gateway datagrams are fully handled above and never reach
                            // DispatchDatagram for this connection.
                            return;
                        }
                    }
                    // if two shorts
                    else if (((receiveStream.ReadByte() & 0xFF) << 8 | (receiveStream.ReadByte() & 0xFF)) == 0)
                    {
                        // Slow path: the second short is read byte by byte, high byte first.
                        secondShort = (receiveStream.ReadByte() & 0xFF) << 8 | (receiveStream.ReadByte() & 0xFF);
                    }
                    else
                    {
                        // Slow path for a gateway header: it is copied out of the stream and
                        // handled as in the fast path; when forwarding, the copied header is
                        // written back in front of the reused buffers.
                        byte[] rg = receiveStream.ReadGatewayHeader();
                        fixed (byte* fixedBuffer = rg)
                        {
                            GatewayHeader* gh = (GatewayHeader*)fixedBuffer;
                            if (gh->Flags == GatewayHeaderFlags.ForwardedRequest)
                            {
                                RpcConnection rpcConnection = m_owner.LookupConnectionForForwarding(gh->Subject);
                                if (rpcConnection == null)
                                {
                                    RpcHubConnection hubConnection = Tag as RpcHubConnection;
                                    if (hubConnection != null)
                                    {
                                        Log.Rpc.TraceError(new TC(m_owner.m_tcms),
                                        "RpcConnection.DatagramReceived - Connection: [{0}] unable to forward payload to: [{1}]", hubConnection.ToShortString(), gh->Subject);
                                    }
                                    else
                                    {
                                        Log.Rpc.TraceError(new TC(m_owner.m_tcms),
                                        "RpcConnection.DatagramReceived - Connection: [{0}] unable to forward payload to: [{1}]", m_connectionId, gh->Subject);
                                    }
                                    m_owner.HandleInterGatewayNotFound(this, gh->Subject.ToString());
                                }
                                else
                                {
                                    RpcHubConnection hubConnection = Tag as RpcHubConnection;
                                    if (hubConnection != null)
                                    {
                                        Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms),
                                            "RpcConnection.DatagramReceived - Connection: [{0}] forwarding payload to: [{1}]",
                                            hubConnection.ToShortString(), RpcHubConnection.FromRpc(rpcConnection).ToShortString());
                                    }
                                    else
                                    {
                                        Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms),
                                            "RpcConnection.DatagramReceived - Connection: [{0}] forwarding payload to: [{1}]",
                                            m_connectionId, gh->Subject);
                                    }
                                    m_webSocketTransport.OverwriteHeader(gh);
                                    receiveStream.WriteGatewayHeaderAndReuseForSend(rg);
                                    rpcConnection.EnqueueWorkItem(new RpcWorkItem { BytesStream = receiveStream });
                                }
                            }
                            else
                            {
                                RpcConnection rpcConnection = m_owner.LookupConnectionForForwarding(gh->Subject);
                                if (rpcConnection == null)
                                {
                                    RpcHubConnection hubConnection = Tag as RpcHubConnection;
                                    if (hubConnection != null)
                                    {
                                        Log.Rpc.TraceError(new TC(m_owner.m_tcms),
                                            "RpcConnection.DatagramReceived - Connection: [{0}] unable to dispatch forwarded payload to: [{1}]", hubConnection.ToShortString(), gh->Subject);
                                    }
                                    else
                                    {
                                        Log.Rpc.TraceError(new TC(m_owner.m_tcms),
                                            "RpcConnection.DatagramReceived - Connection: [{0}] unable to dispatch forwarded payload to: [{1}]", m_connectionId, gh->Subject);
                                    }
                                    m_owner.HandleGatewayDestinationNotFound(this, gh->Subject.ToString());
                                }
                                else
                                {
                                    RpcHubConnection hubConnection = Tag as RpcHubConnection;
                                    if (hubConnection != null)
                                    {
                                        Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms),
                                            "RpcConnection.DatagramReceived - Connection: [{0}] dispatching forwarded payload to: [{1}]",
                                            hubConnection.ToShortString(), RpcHubConnection.FromRpc(rpcConnection).ToShortString());
                                    }
                                    else
                                    {
                                        Log.Rpc.TraceVerbose(new TC(m_owner.m_tcms),
                                            "RpcConnection.DatagramReceived - Connection: [{0}] dispatching forwarded payload to: [{1}]",
                                            m_connectionId, gh->Subject);
                                    }
                                    secondShort = (receiveStream.ReadByte() & 0xFF) << 8 | (receiveStream.ReadByte() & 0xFF);
                                    rpcConnection.DispatchDatagram(secondShort, receiveStream);
                                }
                            }
                        }
                        return;
                    }
                }

                DispatchDatagram(secondShort, receiveStream);
            }
            catch (Exception exception)
            {
                // A NullReferenceException during teardown, when the send queue or service
                // invokers are already null, is dropped silently; other errors are logged while a
                // transport remains.
                if (!(exception is NullReferenceException) || (m_sendQueue != null && m_serviceInvokers != null))
                {
                    if (m_webSocketTransport != null)
                    {
                        Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                            "RpcConnection.DatagramReceived - Error: {0}", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Routes a datagram by its second short: 0xFFFF decodes an RpcPacket and handles its
        /// requests and replies, 0xFFFE hands the raw bytes to the bytes receiver on the bytes
        /// dispatch pool, and any other value indexes m_targetStreams.
        /// </summary>
        void DispatchDatagram(int secondShort, ReceiveStream receiveStream)
        {
            if (secondShort == 0xFFFF)
            {
                // The start position is kept so both the debug dump and decode recovery can reread
                // from it.
                long initialPosition = receiveStream.GetPosition();
                if (m_owner.m_options.m_dumpSerialization)
                {
                    string dump = m_owner.m_decoder.ToText<RpcPacket>(receiveStream);
                    receiveStream.Position = initialPosition;
                    Log.Rpc.TraceVerbose(
                        new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                        "RpcConnection.DispatchDatagram - Received:\n{0}",
                        dump
                        );
                }

                RpcPacket rpcPacket;
                try
                {
                    rpcPacket = m_owner.m_decoder.Decode<RpcPacket>(receiveStream);
                }
                catch (Exception exception)
                {
                    // Decode failure: the stream is rewound and HandleDecodeException answers what
                    // it can recover; it returns null, so nothing in this packet is dispatched.
                    receiveStream.Position = initialPosition;
                    rpcPacket = HandleDecodeException(receiveStream, exception);
                    // if all failed to decode, then no reason to dispatch anything
                    if (rpcPacket == null)
                    {
                        return;
                    }
                }

                // One stopwatch, started at the first request of the packet, is shared by all its
                // requests and later yields each reply's MethodTime and DispatchTime.
                Stopwatch stopwatch = null;
                int requestCount = 0;
                int answerCount = 0;
                foreach (RpcItem rpcItem in rpcPacket.Items)
                {
                    if (rpcItem.ItemType == RpcItemType.Request)
                    {
                        ++requestCount;
                        if (stopwatch == null)
                        {
                            stopwatch = Stopwatch.StartNew();
                        }
                        ServiceInvoker serviceInvoker;
                        // Unknown service or operation ids get a fault reply queued directly
                        // without running anything.
                        if (!m_serviceInvokers.TryGetValue(rpcItem.ServiceId, out serviceInvoker))
                        {
                            string message = string.Format(CultureInfo.InvariantCulture, "Invalid ServiceId: \"{0}\".", rpcItem.ServiceId);
                            Log.Rpc.TraceError(
                                new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                "RpcConnection.DispatchDatagram - Error: {0}",
                                message
                                );
                            var rpcWorkItem = new RpcWorkItem
                            {
                                Connection = this,
                                Request = rpcItem,
                                ReplyStopwatch = stopwatch,
                                Reply = new RpcItem { MessageId = rpcItem.MessageId, ItemType = RpcItemType.Fault, Result = new RpcFault { Code = RpcFaultCode.InvalidServiceId, Message = message } }
                            };
                            EnqueueWorkItem(rpcWorkItem);
                        }
                        else
                        {
                            OperationInvoker operationInvoker;
                            if (!serviceInvoker.OperationInvokers.TryGetValue(rpcItem.OperationId, out operationInvoker))
                            {
                                string message = string.Format(CultureInfo.InvariantCulture, "Invalid OperationId: \"{0}\".", rpcItem.OperationId);
                                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                    "RpcConnection.DispatchDatagram - Error: {0}", message);

                                var rpcWorkItem = new RpcWorkItem
                                {
                                    Connection = this,
                                    Request = rpcItem,
                                    ReplyStopwatch = stopwatch,
                                    Reply = new RpcItem { MessageId = rpcItem.MessageId, ItemType = RpcItemType.Fault, Result = new RpcFault { Code = RpcFaultCode.InvalidOperationId, Message = message } }
                                };
                                EnqueueWorkItem(rpcWorkItem);
                            }
                            else if (operationInvoker.ContinuationFunction == null)
                            {
                                // Operations without a continuation function run synchronously,
                                // one-way ones on their own pool; operations with one return a
                                // task and go to the async dispatch pool.
                                if (operationInvoker.IsOneWay)
                                {
                                    // don't hold up digestion of the entire packet by dispatching on the correct data thread pool item.
                                    m_owner.m_oneWaydispatchThreadPool.Enqueue(new OneWayReceiveWorkItem { Connection = this, Request = rpcItem, ReplyStopwatch = stopwatch, Invoker = operationInvoker, Target = serviceInvoker.Target });
                                }
                                else
                                {
                                    // don't hold up digestion of the entire packet by dispatching on the correct data thread pool item.
                                    m_owner.m_dispatchThreadPool.Enqueue(new SynchronousReceiveWorkItem { Connection = this, Request = rpcItem, ReplyStopwatch = stopwatch, Invoker = operationInvoker, Target = serviceInvoker.Target });
                                }
                            }
                            else
                            {
                                m_owner.m_asyncDispatchThreadPool.Enqueue(new AsyncReceiveWorkItem { Connection = this, Request = rpcItem, ReplyStopwatch = stopwatch, Invoker = operationInvoker, Target = serviceInvoker.Target });
                            }
                        }
                    }
                    else
                    {
                        // Any non-request item is a reply or fault for a pending call, matched by
                        // message id and removed from the owner's table.
                        ++answerCount;
                        ResultHandlerBase handler;
                        if (m_owner.m_resultHandlers.TryRemove(rpcItem.MessageId, out handler))
                        {
                            if (rpcItem.ItemType == RpcItemType.Fault)
                            {
                                // Faults are converted to an exception by the owner before
                                // completing the handler; a handler that refuses the result only
                                // produces a warning.
                                if (!handler.TrySetException(rpcItem, m_owner.ConvertResultToException(this, rpcItem.Result)))
                                {
                                    Log.Rpc.TraceWarning(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                        "RpcConnection.DispatchDatagram - TrySetException returned false for [MessageId={0}]", rpcItem.MessageId);
                                }
                            }
                            else
                            {
                                if (!handler.TrySetResult(rpcItem))
                                {
                                    Log.Rpc.TraceWarning(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                        "RpcConnection.DispatchDatagram - TrySetResult returned false for [MessageId={0}]", rpcItem.MessageId);
                                }
                            }
                            // Timing arithmetic. Example: now 50 ms, remote MethodTime 10 ms,
                            // remote DispatchTime 15 ms and SendTime 2 ms give
                            // computeWithRoundtripTime 40 ms, rpcComputeTime 5 ms and
                            // rpcTransportTime 40 - (5 + 2) = 33 ms, all passed to OnRpcRoundtrip.
                            TimeSpan now = handler.SendStopwatch.Elapsed;
                            TimeSpan computeWithRoundtripTime = now - rpcItem.MethodTime;
                            TimeSpan rpcComputeTime = rpcItem.DispatchTime - rpcItem.MethodTime;
                            TimeSpan rpcTransportTime = computeWithRoundtripTime - (rpcComputeTime + handler.SendTime);
                            m_owner.OnRpcRoundtrip(handler, now, rpcItem.MethodTime, handler.SendTime, rpcTransportTime, rpcComputeTime, computeWithRoundtripTime);
                        }
                        else
                        {
                            // A reply whose message id is no longer in the table is logged and
                            // dropped.
                            Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                "RpcConnection.DispatchDatagram - TryRemove returned false for [MessageId={0}]", rpcItem.MessageId);
                        }
                    }
                }
            }
            else if (secondShort == 0xFFFE)
            {
                // Ownership of the receive segments passes on; BytesWorkItem releases them with
                // Cleanup after the receiver returns.
                receiveStream.IsSegmentsOwner = true;
                m_owner.m_bytesDispatchThreadPool.Enqueue(new BytesWorkItem { Connection = this, Bytes = receiveStream });
            }
            else
            {
                // Target lookup relies on exceptions for misses: a null slot or an index past the
                // end is logged as an unknown id, while the same exception with a valid stream
                // present is rethrown. With no target streams registered the data is dropped
                // silently.
                RpcBytesTargetStream[] streams = m_targetStreams;
                if (streams != null)
                {
                    try
                    {
                        RpcBytesTargetStream targetStream = streams[secondShort];

                        receiveStream.IsSegmentsOwner = true;
                        targetStream.BytesReceived(receiveStream);
                    }
                    catch (NullReferenceException)
                    {
                        if (streams[secondShort] != null)
                        {
                            throw;
                        }

                        Log.Rpc.TraceWarning(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } }, "RpcConnection.DispatchDatagram - Streaming id not found: {0}", secondShort);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        if (secondShort < streams.Length)
                        {
                            throw;
                        }

                        Log.Rpc.TraceWarning(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } }, "RpcConnection.DispatchDatagram - Streaming idnot found: {0}", secondShort);
                    }
                }
            }
        }

        /// <summary>
        /// Transport callback: the owner's OnDisconnectingAsync runs first, with errors logged,
        /// then the shared teardown in InternalDisconnectedAsync.
        /// </summary>
        async Task IDatagramHandler.DisconnectedAsync(DisconnectedReason reason, string closeStatusDescription, Exception exceptionCaught)
        {
            // Server callback
            try
            {
                await m_owner.OnDisconnectingAsync(this, reason, closeStatusDescription, exceptionCaught).ConfigureAwait(false);
            }
            // Crashing hard is not the preferable behavior here. The expectation is that
            // the user wouldnt care about this Exception. Even if they care, there's nothing
            // we can do about it. Therefore, we log and swallow it.
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception exception)
            {
                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                    "RpcConnection.Disconnected - OnDisconnected failed. Error: {0}", exception);
            }
#pragma warning restore CA1031 // Do not catch general exception types

            await InternalDisconnectedAsync(reason, closeStatusDescription, exceptionCaught).ConfigureAwait(false);
        }

        /// <summary>
        /// Teardown that can be called more than once: only the caller that swaps m_sendQueue to
        /// null goes on. Pending calls are cancelled after a clean close or failed with
        /// RpcDisconnectedException when an exception caused it, except on OwnerStop. Then targets
        /// flagged DisposeTarget are disposed, a non-virtual transport is closed, the owner's
        /// OnDisconnectedAsync runs, and the pending calls are cancelled or failed again.
        /// </summary>
        internal async Task InternalDisconnectedAsync(DisconnectedReason reason, string closeStatusDescription, Exception exceptionCaught)
        {
            if (exceptionCaught == null)
            {
                Log.Rpc.TraceEntry(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                    "RpcConnection.InternalDisconnectedAsync - Reason: {0}", reason);
            }
            else
            {
                Log.Rpc.TraceEntry(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                    "RpcConnection.InternalDisconnectedAsync - Reason: {0}, Caused by: {1}", reason, exceptionCaught.GetBaseException().Message);
            }

            try
            {
                ConcurrentQueue<RpcWorkItem> sendQueue = m_sendQueue;

                // for idempotency
                if (sendQueue == null || Interlocked.Exchange(ref m_sendQueue, null) == null)
                {
                    return;
                }

                RpcDisconnectedException disconnectedException = null;
                // On OwnerStop the pending calls are left untouched.
                ConcurrentDictionary<string, ResultHandlerBase> resultHandlers = reason == DisconnectedReason.OwnerStop ? null : m_owner.m_resultHandlers;
                if (resultHandlers != null)
                {
                    if (exceptionCaught == null)
                    {
                        CancellAllCalls(resultHandlers);
                    }
                    else
                    {
                        disconnectedException = new RpcDisconnectedException("Disconnected.", reason, exceptionCaught);
                        FailAllCalls(resultHandlers, disconnectedException);
                    }
                }

                try
                {
                    if (m_serviceInvokers != null)
                    {
                        foreach (ServiceInvoker serviceInvoker in m_serviceInvokers.Values)
                        {
                            if (serviceInvoker.DisposeTarget)
                            {
                                IDisposable disposable = serviceInvoker.Target as IDisposable;
                                if (disposable != null)
                                {
                                    try
                                    {
                                        disposable.Dispose();
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                            "RpcConnection.InternalDisconnectedAsync - Disposing ServiceId: \"{0}\", Type: \"{1}\" failed.  Error: {2}", serviceInvoker.RpcService.ServiceId, serviceInvoker.Target.GetType().FullName, exception);
                                    }
                                }
                            }
                        }
                        m_serviceInvokers = null;
                    }
                }
                catch (Exception exception)
                {
                    Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                        "RpcConnection.InternalDisconnectedAsync - Error disposing service invokers: {0}", exception);
                }

                // We do not close a virtual connection, it is an application resource used
                // for publishing messages so it lives for the duration of the application.
                bool isVirtual = false;
                IRpcWebSocketTransport webSocketTransport = m_webSocketTransport;
                if (webSocketTransport != null)
                {
                    isVirtual = webSocketTransport.IsVirtual;
                    if (!isVirtual)
                    {
                        // for idempotency
                        webSocketTransport = Interlocked.Exchange(ref m_webSocketTransport, null);
                        if (webSocketTransport != null)
                        {
                            try
                            {
                                await webSocketTransport.CloseAsync(reason, null).ConfigureAwait(false);
                            }
                            catch (Exception exception)
                            {
                                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                    "RpcConnection.InternalDisconnectedAsync - WebSocketTransport.CloseAsync failed. Error: {0}", exception);
                            }
                        }
                    }
                }

                // Virtual connections skip OnDisconnectedAsync as well as the close.
                if (!isVirtual)
                {
                    try
                    {
                        await m_owner.OnDisconnectedAsync(this, reason, closeStatusDescription, exceptionCaught).ConfigureAwait(false);
                    }
                    catch (Exception exception)
                    {
                        Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                            "RpcConnection.Disconnected - OnDisconnected failed. Error: {0}", exception);
                    }
                }

                // Second pass for calls registered after the first one, for example by Send on
                // another thread whose enqueue is dropped because m_sendQueue is now null.
                if (resultHandlers != null)
                {
                    if (disconnectedException == null)
                    {
                        CancellAllCalls(resultHandlers);
                    }
                    else
                    {
                        FailAllCalls(resultHandlers, disconnectedException);
                    }
                }
            }
            finally
            {
                Log.Rpc.TraceExit(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } }, "RpcConnection.InternalDisconnectedAsync");
            }
        }

        void IDatagramHandler.AddBytesSent(long count)
        {
            Interlocked.Add(ref m_owner.m_transportBytesSent, count);
        }

        string IDatagramHandler.Tcms => m_owner.m_tcms;

        /// <summary>
        /// Cancels, without removing, every call in the shared table that belongs to this
        /// connection; an error during enumeration is logged.
        /// </summary>
        void CancellAllCalls(ConcurrentDictionary<string, ResultHandlerBase> resultHandlers)
        {
            try
            {
                foreach (KeyValuePair<string, ResultHandlerBase> pair in resultHandlers)
                {
                    if (object.ReferenceEquals(pair.Value.Connection, this))
                    {
                        pair.Value.TrySetCanceled();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                    "RpcConnection.CancellAllCalls - Error: {0}", exception);
            }
        }

        /// <summary>
        /// Fails, without removing, every call in the shared table that belongs to this connection
        /// with the given exception; an error during enumeration is logged.
        /// </summary>
        void FailAllCalls(ConcurrentDictionary<string, ResultHandlerBase> resultHandlers, RpcDisconnectedException disconnectedException)
        {
            try
            {
                foreach (KeyValuePair<string, ResultHandlerBase> pair in resultHandlers)
                {
                    if (object.ReferenceEquals(pair.Value.Connection, this))
                    {
                        pair.Value.TrySetException(null, disconnectedException);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                    "RpcConnection.FaultAllCalls - Error: {0}", exception);
            }
        }

        /// <summary>
        /// Client-side connect: sets up targets, then notifies each target implementing
        /// IRpcClientService and the bytes receiver if it implements IRpcClientBytesService. A
        /// failing callback is logged and does not stop the others.
        /// </summary>
        internal void OnConnected(RpcClientConnectedEventArgs eventArgs)
        {
            try
            {
                this.SetupTargets(eventArgs.AcceptData, eventArgs.AcceptTag);
                if (m_serviceInvokers != null)
                {
                    foreach (ServiceInvoker serviceInvoker in m_serviceInvokers.Values)
                    {
                        IRpcClientService service = serviceInvoker.Target as IRpcClientService;
                        if (service != null)
                        {
                            try
                            {
                                service.Connected(serviceInvoker.RpcService, eventArgs);
                            }
                            catch (Exception exception)
                            {
                                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                    "RpcConnection.OnConnected - Error: {0}", exception);
                            }
                        }
                    }
                }
                if (m_bytesReceiver != null)
                {
                    IRpcClientBytesService service = m_bytesReceiver as IRpcClientBytesService;
                    if (service != null)
                    {
                        try
                        {
                            service.Connected(eventArgs);
                        }
                        catch (Exception exception)
                        {
                            Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                "RpcConnection.OnConnected - Error: {0}", exception);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                    "RpcConnection.OnConnected - Error: {0}", exception);
            }
        }

        /// <summary>
        /// Server-side counterpart, notifying IRpcServerService targets and an
        /// IRpcServerBytesService receiver.
        /// </summary>
        internal void OnConnected(RpcServerConnectedEventArgs eventArgs)
        {
            try
            {
                this.SetupTargets(eventArgs.AcceptData, eventArgs.AcceptTag);
                if (m_serviceInvokers != null)
                {
                    foreach (ServiceInvoker serviceInvoker in m_serviceInvokers.Values)
                    {
                        IRpcServerService service = serviceInvoker.Target as IRpcServerService;
                        if (service != null)
                        {
                            try
                            {
                                service.Connected(serviceInvoker.RpcService, eventArgs);
                            }
                            catch (Exception exception)
                            {
                                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                    "RpcConnection.OnConnected - Error: {0}", exception);
                            }
                        }
                    }
                }
                if (m_bytesReceiver != null)
                {
                    IRpcServerBytesService service = m_bytesReceiver as IRpcServerBytesService;
                    if (service != null)
                    {
                        try
                        {
                            service.Connected(eventArgs);
                        }
                        catch (Exception exception)
                        {
                            Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                                "RpcConnection.OnConnected - Error: {0}", exception);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Rpc.TraceError(new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                    "RpcConnection.OnConnected - Error: {0}", exception);
            }
        }

        /// <summary>
        /// Runs a one-way request on the one-way pool with the work item as the current RpcContext.
        /// No reply is produced, and errors are only logged.
        /// </summary>
        void OneWayDispatch(RpcWorkItem rpcWorkItem)
        {
            RpcContext._current.Value = rpcWorkItem;

            if (m_requestInInspector != null)
            {
                try
                {
                    m_requestInInspector.OnRequestIn(rpcWorkItem);
                }
                catch (Exception exception)
                {
                    Log.Rpc.TraceError(
                        new TC(m_owner.m_tcms)
                        {
                            { "ConnectionId", ConnectionId },
                            { "MessageId", rpcWorkItem.Request.MessageId },
                            { "ServiceId", rpcWorkItem.Request.ServiceId },
                            { "OperationId", rpcWorkItem.Request.OperationId }
                        },
                        "RpcConnection.OneWayDispatch - Connection's OnRequestIn failed. Error: {0}",
                        exception
                        );
                }
            }

            try
            {
                OperationInvoker invoker = rpcWorkItem.Invoker;
                invoker.MethodInvoker(rpcWorkItem.Target, rpcWorkItem.Request.Args);
                RpcContext._current.Value = null;
            }
            catch (Exception exception)
            {
                Log.Rpc.TraceError(
                    new TC(m_owner.m_tcms)
                    {
                        { "ConnectionId", ConnectionId },
                        { "MessageId", rpcWorkItem.Request.MessageId },
                        { "ServiceId", rpcWorkItem.Request.ServiceId },
                        { "OperationId", rpcWorkItem.Request.OperationId }
                    },
                    "RpcConnection.OneWayDispatch - Error: {0}",
                    exception);
            }
        }

        /// <summary>
        /// Runs a two-way request on the dispatch pool and queues its reply. MethodTime covers only
        /// the invocation and is set before the reply-out inspector runs; on an exception the reply
        /// becomes a fault from ConvertExceptionToResult and the inspector can read the exception
        /// in m_exception.
        /// </summary>
        void SynchronousDispatch(RpcWorkItem rpcWorkItem)
        {
            RpcItem rpcRequestItem = rpcWorkItem.Request;
            RpcItem rpcReplyItem = new RpcItem { MessageId = rpcRequestItem.MessageId };
            rpcWorkItem.Reply = rpcReplyItem;

            RpcContext._current.Value = rpcWorkItem;

            if (m_requestInInspector != null)
            {
                try
                {
                    m_requestInInspector.OnRequestIn(rpcWorkItem);
                }
                catch (Exception exception)
                {
                    Log.Rpc.TraceError(
                        new TC(m_owner.m_tcms)
                        {
                            { "ConnectionId", ConnectionId },
                            { "MessageId", rpcRequestItem.MessageId },
                            { "ServiceId", rpcRequestItem.ServiceId },
                            { "OperationId", rpcRequestItem.OperationId }
                        },
                        "RpcConnection.SynchronousDispatch - Connection's OnRequestIn failed. Error: {0}",
                        exception
                        );
                }
            }

            TimeSpan beginInvokeTime = rpcWorkItem.ReplyStopwatch.Elapsed;
            try
            {
                OperationInvoker invoker = rpcWorkItem.Invoker;
                rpcReplyItem.ItemType = RpcItemType.Reply;
                rpcReplyItem.Result = invoker.MethodInvoker(rpcWorkItem.Target, rpcRequestItem.Args);
                rpcReplyItem.MethodTime = rpcWorkItem.ReplyStopwatch.Elapsed - beginInvokeTime;
                if (m_replyOutInspector != null)
                {
                    try
                    {
                        m_replyOutInspector.OnReplyOut(rpcWorkItem);
                    }
                    catch (Exception exception)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms)
                            {
                                { "ConnectionId", ConnectionId },
                                { "MessageId", rpcRequestItem.MessageId },
                                { "ServiceId", rpcRequestItem.ServiceId },
                                { "OperationId", rpcRequestItem.OperationId }
                            },
                            "RpcConnection.SynchronousDispatch - Connection's OnRequestIn failed. Error: {0}",
                            exception
                            );
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Rpc.TraceError(
                    new TC(m_owner.m_tcms)
                    {
                        { "ConnectionId", ConnectionId },
                        { "MessageId", rpcRequestItem.MessageId },
                        { "ServiceId", rpcRequestItem.ServiceId },
                        { "OperationId", rpcRequestItem.OperationId }
                    },
                    "RpcConnection.SynchronousDispatch - Error: {0}",
                    exception);

                rpcReplyItem.ItemType = RpcItemType.Fault;
                rpcReplyItem.Result = m_owner.ConvertExceptionToResult(this, exception);
                rpcReplyItem.MethodTime = rpcWorkItem.ReplyStopwatch.Elapsed - beginInvokeTime;
                if (m_replyOutInspector != null)
                {
                    rpcWorkItem.m_exception = exception;
                    try
                    {
                        m_replyOutInspector.OnReplyOut(rpcWorkItem);
                    }
                    catch (Exception exception2)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms)
                            {
                                { "ConnectionId", ConnectionId },
                                { "MessageId", rpcRequestItem.MessageId },
                                { "ServiceId", rpcRequestItem.ServiceId },
                                { "OperationId", rpcRequestItem.OperationId }
                            },
                            "RpcConnection.SynchronousDispatch - Connection's OnRequestIn failed. Error: {0}",
                            exception2
                            );
                    }
                }
            }

            // The same work item, now carrying Reply, goes back on the send queue, where the send
            // worker stamps its DispatchTime.
            this.EnqueueWorkItem(rpcWorkItem);

            RpcContext._current.Value = null;
        }

        /// <summary>
        /// Runs a task-returning operation. The returned task passes through the operation's
        /// ContinuationFunction, and a second continuation builds the reply or fault, runs the
        /// reply-out inspector and queues it; both use the send thread pool's TaskScheduler with
        /// ExecuteSynchronously. A synchronous exception from the invoker, or a result that is not
        /// a Task, produces a fault at once.
        /// </summary>
        void AsyncDispatch(RpcWorkItem rpcWorkItem)
        {
            RpcItem rpcRequestItem = rpcWorkItem.Request;
            RpcItem rpcReplyItem = new RpcItem { MessageId = rpcRequestItem.MessageId };
            rpcWorkItem.Reply = rpcReplyItem;

            RpcContext._current.Value = rpcWorkItem;

            if (m_requestInInspector != null)
            {
                try
                {
                    m_requestInInspector.OnRequestIn(rpcWorkItem);
                }
                catch (Exception exception)
                {
                    Log.Rpc.TraceError(
                        new TC(m_owner.m_tcms)
                        {
                            { "ConnectionId", ConnectionId },
                            { "MessageId", rpcRequestItem.MessageId },
                            { "ServiceId", rpcRequestItem.ServiceId },
                            { "OperationId", rpcRequestItem.OperationId }
                        },
                        "RpcConnection.AsyncDispatch - Connection's OnRequestIn failed. Error: {0}",
                        exception
                        );
                }
            }

            TimeSpan beginInvokeTime = rpcWorkItem.ReplyStopwatch.Elapsed;
            try
            {
                OperationInvoker invoker = rpcWorkItem.Invoker;
                Task methodTask = (Task)invoker.MethodInvoker(rpcWorkItem.Target, rpcRequestItem.Args);
                TaskScheduler taskScheduler = m_owner.m_sendQueueThreadPool.TaskScheduler;
                methodTask.ContinueWith(invoker.ContinuationFunction, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, taskScheduler).ContinueWith(task =>
                {
                    RpcItem localItem = rpcWorkItem.Reply;
                    localItem.MethodTime = rpcWorkItem.ReplyStopwatch.Elapsed - beginInvokeTime;

                    if (task.IsFaulted)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms)
                            {
                                { "ConnectionId", ConnectionId },
                                { "MessageId", rpcRequestItem.MessageId },
                                { "ServiceId", rpcRequestItem.ServiceId },
                                { "OperationId", rpcRequestItem.OperationId }
                            },
                            "RpcConnection.AsyncDispatch - Error: {0}",
                            task.Exception
                            );

                        localItem.ItemType = RpcItemType.Fault;
                        // GetBaseException unwraps the AggregateException so the fault reflects
                        // the underlying error.
                        localItem.Result = m_owner.ConvertExceptionToResult(this, task.Exception.GetBaseException());
                    }
                    else
                    {
                        localItem.ItemType = RpcItemType.Reply;
                        localItem.Result = task.Result;
                    }

                    rpcWorkItem.Reply = localItem;
                    if (m_replyOutInspector != null)
                    {
                        try
                        {
                            m_replyOutInspector.OnReplyOut(rpcWorkItem);
                        }
                        catch (Exception exception)
                        {
                            Log.Rpc.TraceError(
                                new TC(m_owner.m_tcms)
                                {
                                    { "ConnectionId", ConnectionId },
                                    { "MessageId", rpcRequestItem.MessageId },
                                    { "ServiceId", rpcRequestItem.ServiceId },
                                    { "OperationId", rpcRequestItem.OperationId }
                                },
                                "RpcConnection.AsyncDispatch - Connection's OnRequestIn failed. Error: {0}",
                                exception
                                );
                        }
                    }

                    this.EnqueueWorkItem(rpcWorkItem);

                    // Clears the context on whichever thread ran the continuation.
                    RpcContext._current.Value = null;
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, taskScheduler);
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception exception)
#pragma warning restore CA1031 // Do not catch general exception types
            {
                Log.Rpc.TraceError(
                    new TC(m_owner.m_tcms)
                    {
                        { "ConnectionId", ConnectionId },
                        { "MessageId", rpcRequestItem.MessageId },
                        { "ServiceId", rpcRequestItem.ServiceId },
                        { "OperationId", rpcRequestItem.OperationId }
                    },
                    "RpcConnection.AsyncDispatch - Error: {0}",
                    exception);

                RpcItem localItem = new RpcItem
                {
                    MessageId = rpcRequestItem.MessageId,
                    ItemType = RpcItemType.Fault,
                    Result = m_owner.ConvertExceptionToResult(this, exception),
                    MethodTime = rpcWorkItem.ReplyStopwatch.Elapsed - beginInvokeTime
                };

                if (m_replyOutInspector != null)
                {
                    rpcWorkItem.m_exception = exception;
                    try
                    {
                        m_replyOutInspector.OnReplyOut(rpcWorkItem);
                    }
                    catch (Exception exception2)
                    {
                        Log.Rpc.TraceError(
                            new TC(m_owner.m_tcms)
                            {
                                { "ConnectionId", ConnectionId },
                                { "MessageId", rpcRequestItem.MessageId },
                                { "ServiceId", rpcRequestItem.ServiceId },
                                { "OperationId", rpcRequestItem.OperationId }
                            },
                            "RpcConnection.AsyncDispatch - Connection's OnRequestIn failed. Error: {0}",
                            exception2
                            );
                    }
                }

                rpcWorkItem.Reply = localItem;
                EnqueueWorkItem(rpcWorkItem);
                RpcContext._current.Value = null;
            }
        }

        /// <summary>
        /// Builds the ordinal ServiceId-to-invoker map in two passes. Services with their own
        /// target get one from GetTarget, stored in temp by array index; services with
        /// m_sharedTargetService then reuse temp[m_serviceIndex], so that index must be the shared
        /// service's position in rpcServices. Example: services [A, B] where B shares A's target
        /// give A a new target and B the same object. Duplicate ServiceIds make Dictionary.Add
        /// throw.
        /// </summary>
        Dictionary<string, ServiceInvoker> CreateServiceInvokers(RpcService[] rpcServices, object acceptData, object acceptTag)
        {
            Dictionary<string, ServiceInvoker> serviceInvokers = new Dictionary<string, ServiceInvoker>(rpcServices.Length, StringComparer.Ordinal);

            object[] temp = new object[rpcServices.Length];
            for (int i = rpcServices.Length - 1; i >= 0; --i)
            {
                RpcService rpcService = rpcServices[i];
                if (rpcService.m_sharedTargetService == null)
                {
                    temp[i] = rpcService.GetTarget(this, acceptData, acceptTag);
                    serviceInvokers.Add(rpcService.ServiceId, new ServiceInvoker(rpcService, temp[i], rpcService.DisposeTarget));
                }
            }
            // The second pass is skipped when every service received its own target.
            if (serviceInvokers.Count < rpcServices.Length)
            {
                for (int i = rpcServices.Length - 1; i >= 0; --i)
                {
                    RpcService rpcService = rpcServices[i];
                    if (rpcService.m_sharedTargetService != null)
                    {
                        object target = temp[rpcService.m_sharedTargetService.m_serviceIndex];
                        serviceInvokers.Add(rpcService.ServiceId, new ServiceInvoker(rpcService, target, rpcService.DisposeTarget));
                    }
                }
            }

            return serviceInvokers;
        }

        /// <summary>
        /// Recovery after a batch failed to encode: each item is written alone into sendStream. A
        /// failing request faults its pending call and is left out; a failing reply is turned into
        /// an RpcFault holding the exception text and encoded again. Items becomes null when
        /// nothing was written, which callers test to skip sending; otherwise the original list is
        /// kept.
        /// </summary>
        void HandleEncodeException(SendStream sendStream, RpcPacket rpcPacket, Exception exception)
        {
            using (Log.Rpc.TraceEntryExit(
                new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                "RpcConnection.HandleEncodeException - Error: {0}",
                exception))
            {
                // One single-item packet is reused so each item is encoded as its own packet into
                // the same stream.
                RpcPacket singleItemPacket = new RpcPacket { Items = new List<RpcItem> { null } };
                List<RpcItem> itemsWrittenSuccessfully = new List<RpcItem>(rpcPacket.Items.Count);
                foreach (RpcItem rpcItem in rpcPacket.Items)
                {
                    try
                    {
                        singleItemPacket.Items[0] = rpcItem;
                        m_owner.m_encoder.Encode(sendStream, singleItemPacket);
                        itemsWrittenSuccessfully.Add(rpcItem);
                    }
                    // encoding failure, fail any outstanding calls for this request and just don't encode this item.
#pragma warning disable CA1031 // Do not catch general exception types
                    catch (Exception exception2)
#pragma warning restore CA1031 // Do not catch general exception types
                    {
                        if (rpcItem.ItemType == RpcItemType.Request)
                        {
                            ResultHandlerBase resultHandler;
                            if (m_owner.m_resultHandlers.TryRemove(rpcItem.MessageId, out resultHandler))
                            {
                                resultHandler.TrySetException(rpcItem, exception2);
                            }
                        }
                        else
                        {
                            rpcItem.ItemType = RpcItemType.Fault;
                            rpcItem.Result = new RpcFault { Code = RpcFaultCode.Other, Message = exception2.ToString() };
                            m_owner.m_encoder.Encode(sendStream, singleItemPacket);
                            itemsWrittenSuccessfully.Add(rpcItem);
                        }
                    }
                }

                rpcPacket.Items = itemsWrittenSuccessfully.Count > 0 ? rpcPacket.Items : null;
            }
        }

        /// <summary>
        /// Decode recovery through the optional IRpcDecoderRecovery interface. Recovered requests,
        /// marked by a null ItemType, get a fault reply queued; recovered replies fault the
        /// matching pending call with the decode exception. It returns null in every case, so the
        /// packet itself is never dispatched.
        /// </summary>
        RpcPacket HandleDecodeException(ReceiveStream receiveStream, Exception exception)
        {
            using (Log.Rpc.TraceEntryExit(
                new TC(m_owner.m_tcms) { { "ConnectionId", ConnectionId } },
                "RpcConnection.HandleDecodeException - Error: {0}",
                exception))
            {
                IRpcDecoderRecovery rpcDecoderRecovery = m_owner.m_decoder as IRpcDecoderRecovery;
                // recovery support is an optional interface
                if (rpcDecoderRecovery != null)
                {
                    IEnumerable<RpcDecoderRecoveryItem> recoveredReplies;
                    try
                    {
                        recoveredReplies = rpcDecoderRecovery.Recover(receiveStream);
                    }
                    // If recovery fails just eat and eventually the pending call will timeout.
#pragma warning disable CA1031 // Do not catch general exception types
                    catch
#pragma warning restore CA1031 // Do not catch general exception types
                    {
                        return null;
                    }

                    // One fault built from the decode exception is shared by all recovered
                    // requests.
                    var fault = m_owner.ConvertExceptionToResult(this, exception);
                    foreach (RpcDecoderRecoveryItem item in recoveredReplies)
                    {
                        var request = new RpcItem { ItemType = RpcItemType.Request, MessageId = item.MessageId, ServiceId = item.ServiceId, OperationId = item.OperationId };
                        if (item.ItemType == null)
                        {
                            // is a request failled to decode so just send back a fault
                            RpcWorkItem rpcWorkItem = new RpcWorkItem { Connection = this, Request = request, ReplyStopwatch = Stopwatch.StartNew(), Reply = new RpcItem { MessageId = item.MessageId, ItemType = RpcItemType.Fault, Result = fault } };
                            EnqueueWorkItem(rpcWorkItem);
                        }
                        else
                        {
                            ResultHandlerBase resultHandler;
                            if (m_owner.m_resultHandlers.TryRemove(item.MessageId, out resultHandler))
                            {
                                resultHandler.TrySetException(request, exception);
                            }
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Appends a batch summary to a log line. Example: 2 requests, 1 reply, 512 bytes, 3 calls
        /// in flight and 4 pending acks give "2 REQUESTS, 1 Reply (512 bytes)  [InCall=3, PA=4]"
        /// followed by the owner's thread-pool summary; PA is omitted when pendingAcks is -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void PrettyPrintRequestsAndReplies(StringBuilder sb, int requests, int replies, long bytes, int pendingAcks)
        {
            if (requests > 0)
            {
                if (requests == 1)
                {
                    sb.Append("1 Request");
                }
                else
                {
                    sb.Append(requests.ToString(CultureInfo.InvariantCulture));
                    sb.Append(" REQUESTS");
                }
            }
            if (replies > 0)
            {
                if (requests != 0)
                {
                    sb.Append(", ");
                }

                if (replies == 1)
                {
                    sb.Append("1 Reply");
                }
                else
                {
                    sb.Append(replies.ToString(CultureInfo.InvariantCulture));
                    sb.Append(" REPLIES");
                }
            }
            sb.Append(" (");
            sb.Append(bytes.ToString(CultureInfo.InvariantCulture));
            sb.Append(" bytes)  [InCall=");
            sb.Append(m_owner.m_resultHandlers.Count.ToString(CultureInfo.InvariantCulture));
            if (pendingAcks >= 0)
            {
                sb.Append(", PA=");
                sb.Append(pendingAcks.ToString(CultureInfo.InvariantCulture));
            }
            sb.Append(']');

            m_owner.PrettyPrintThreadPools(sb);
        }

        // for lock convenience in Sdk tests.
        internal object SyncRoot => m_connectionId;

        /// <summary>
        /// Send-pool target for plain RPC mode; each dispatch is one RpcSendWorker run.
        /// </summary>
        sealed class RpcSendTarget : IDispatchThreadPoolTarget
        {
            readonly RpcConnection m_connection;

            public RpcSendTarget(RpcConnection connection)
            {
                m_connection = connection;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IDispatchThreadPoolTarget.Dispatch()
            {
                m_connection.RpcSendWorker();
            }
        }

        /// <summary>
        /// Send-pool target for bytes mode; it runs the worker in queue-draining mode with state
        /// null.
        /// </summary>
        sealed class RpcPlusBytesSendTarget : IDispatchThreadPoolTarget
        {
            readonly RpcConnection m_connection;

            public RpcPlusBytesSendTarget(RpcConnection connection)
            {
                m_connection = connection;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IDispatchThreadPoolTarget.Dispatch()
            {
                m_connection.RpcPlusBytesSendWorker(null);
            }
        }

        /// <summary>
        /// Streaming-pool target carrying one source chunk read by GetNextSourceStream; it runs the
        /// bytes worker in streaming mode, where the chunk uses the queue-count unit the previous
        /// run kept.
        /// </summary>
        sealed class RpcPlusBytesStreamingTarget : IDispatchThreadPoolTarget
        {
            readonly RpcConnection m_connection;
            readonly SegmentedStream m_state;

            public RpcPlusBytesStreamingTarget(RpcConnection connection, SegmentedStream state)
            {
                m_connection = connection;
                this.m_state = state;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IDispatchThreadPoolTarget.Dispatch()
            {
                m_connection.RpcPlusBytesSendWorker(m_state);
            }
        }

        /// <summary>
        /// Receive-side work items: each is the RpcWorkItem for one request and dispatches itself
        /// to the matching method on its connection.
        /// </summary>
        sealed class OneWayReceiveWorkItem : RpcWorkItem, IDispatchThreadPoolTarget
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IDispatchThreadPoolTarget.Dispatch()
            {
                Connection.OneWayDispatch(this);
            }

            public override RpcSemantics Semantic => RpcSemantics.OneWayDispatch;
        }

        sealed class SynchronousReceiveWorkItem : RpcWorkItem, IDispatchThreadPoolTarget
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IDispatchThreadPoolTarget.Dispatch()
            {
                Connection.SynchronousDispatch(this);
            }

            public override RpcSemantics Semantic => RpcSemantics.SynchronowsDispatch;
        }

        sealed class AsyncReceiveWorkItem : RpcWorkItem, IDispatchThreadPoolTarget
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void IDispatchThreadPoolTarget.Dispatch()
            {
                Connection.AsyncDispatch(this);
            }

            public override RpcSemantics Semantic => RpcSemantics.AsyncDispatch;
        }

        /// <summary>
        /// Delivers a raw bytes datagram to the connection's bytes receiver on the bytes dispatch
        /// pool. Receiver errors are logged, and the receive stream is cleaned up in finally, so
        /// the receiver cannot use it after the call returns.
        /// </summary>
        internal sealed class BytesWorkItem : IDispatchThreadPoolTarget
        {
            public RpcConnection Connection;
            public ReceiveStream Bytes;

            public void Dispatch()
            {
                try
                {
                    Connection.m_bytesReceiver.BytesReceived(Connection, Bytes);
                }
                catch (Exception exception)
                {
                    Log.Rpc.TraceError(new TC(Connection.m_owner.m_tcms) { { "ConnectionId", Connection.ConnectionId } }, "BytesWorkItem.Dispatch - Error: {0}", exception);
                }
                finally
                {
                    Bytes.Cleanup();
                }
            }
        }
    }
}
