/*
 * Implements the client end of an RPC protocol carried over WebSockets. A connect call lazily
 * starts the client, opens a ClientWebSocket that offers the "RpcPlusBytes" and "Rpc"
 * subprotocols, and wraps it in a transport. A ConnectHandler waits for the server's accept
 * packet; the client then raises accepted, connecting and connected events and registers an
 * RpcConnection. The started or stopped state lives in m_internalStopAsyncTask: null means
 * started. Starting freezes the options and builds thread pools, encoders, proxy factories and
 * dispatchers; StopAsync disconnects every connection, cancels pending calls and resets that
 * per-start state. Separate methods translate exceptions into fault results and back.
 */
namespace Obrotro.Networking.WebSocket.Rpc
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Net.WebSockets;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.ServiceModel;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;

	using Obrotro.Diagnostics.Tracing;
	using Obrotro.Networking.WebSocket.Core;
	using Obrotro.Networking.WebSocket.Hub;
	using Obrotro.Networking.WebSocket.Resources;
	using Obrotro.Networking.WebSocket.Tracing;

	/// <summary>
	/// Owns a set of RpcConnections plus the state they share: encoders, proxy factories, services,
	/// result handlers, thread pools, inspectors and byte counters. It raises lifecycle events and
	/// serves as the bytes receiver that turns incoming byte streams into the BytesReceived event.
	/// </summary>
	public class RpcClient :
		IDisposable,
		IRpcBytesReceiver,
		IHaveRpcRequestReplyInspectors
	{
		//----------------------------------------------------------------------------------------------------
		//
		#region Rpc Client Members

		internal const string RpcPlusBytesSubProtocol = "RpcPlusBytes";
		internal const string RpcSubProtocol = "Rpc";

		internal IRpcEncoder m_encoder;
		internal IRpcDecoder m_decoder;
		/// <summary>
		/// Set back to 0 by ResetNonDisposables on every stop.
		/// </summary>
		internal int m_messageId;
		/// <summary>
		/// Keyed by ordinal string and created fresh on each start; set to null on stop, and both
		/// CancelCalls and EnumerateCalls treat null as "no calls".
		/// </summary>
		internal ConcurrentDictionary<string, ResultHandlerBase> m_resultHandlers;
		/// <summary>
		/// Filled by CreateProxyFactories on start and keyed by each factory's ServiceId; null
		/// before the first start and again after each stop.
		/// </summary>
		internal Dictionary<string, ProxyFactoryAndServiceIndex> m_proxyFactories;
		/// <summary>
		/// Sorted by ServiceId, with each service's m_serviceIndex equal to its position in this
		/// array; start keeps an existing value, so services assigned before start survive it.
		/// </summary>
		internal RpcService[] m_rpcServices;

		/// <summary>
		/// Each of the six pools below comes either from the options or from the shared static
		/// default pool. Stop hands each one to the deferred disposer and nulls the field.
		/// </summary>
		internal IDispatchThreadPool m_oneWaydispatchThreadPool;
		internal IDispatchThreadPool m_dispatchThreadPool;
		internal IDispatchThreadPool m_asyncDispatchThreadPool;
		internal IDispatchThreadPool m_bytesDispatchThreadPool;
		internal IDispatchThreadPool m_sendQueueThreadPool;
		internal IDispatchThreadPool m_streamingQueueThreadPool;

		/// <summary>
		/// Replaced wholesale by a new empty dictionary when stopping; m_readOnlyConnections must
		/// be rebuilt at the same moment so Connections shows the new instance.
		/// </summary>
		internal ConcurrentDictionary<string, RpcConnection> m_connections;
		private ReadOnlyDictionary<string, RpcConnection> m_readOnlyConnections;

		internal RpcBytesService m_bytesService;
		/// <summary>
		/// The handshake handler adds to these counters with Interlocked; the properties below read
		/// them without a lock.
		/// </summary>
		internal long m_transportBytesReceived;
		internal long m_transportBytesSent;
		internal RpcOptions m_options;
		/// <summary>
		/// Collects every Exception-derived type from the options' additional encoder known types;
		/// IsSerializable uses it. Nothing here ever clears it, so it grows across restarts, with
		/// the HashSet dropping duplicates.
		/// </summary>
		private HashSet<Type> m_knownExceptionTypes;
		private TimeSpan? m_keepAliveInterval;

		/// <summary>
		/// The four inspector fields are overwritten from the options on every start, so a value
		/// set through a property before start is replaced then.
		/// </summary>
		internal IRpcRequestOutInspector m_requestOutInspector;
		internal IRpcRequestInInspector m_requestInInspector;
		internal IRpcReplyOutInspector m_replyOutInspector;
		internal IRpcReplyInInspector m_replyInInspector;

		#endregion
		//----------------------------------------------------------------------------------------------------
		#region Public Properties

		public static TimeSpan DefaultStopTimeout
		{
			// Used by the parameterless StopAsync overload.
			get { return Obrotro.Networking.WebSocket.Core.Constants.TimeSpanTenSeconds; }
		}

		public static TimeSpan DefaultSendTimeout
		{
			get { return TimeSpan.FromMinutes(60); }
		}

		public static TimeSpan LowestSendTimeout
		{
			get { return Obrotro.Networking.WebSocket.Core.Constants.TimeSpanOneSecond; }
		}

		public static TimeSpan HighestSendTimeout
		{
			// int.MaxValue milliseconds, about 24.8 days, the largest millisecond count that fits
			// in an int.
			get { return TimeSpan.FromMilliseconds(int.MaxValue); }
		}

		public TimeSpan SendTimeout
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_sendTimeout; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				// Out-of-range values are clamped rather than rejected: 500 ms becomes 1 s, and
				// anything above HighestSendTimeout becomes that ceiling.
				if (value < RpcClient.LowestSendTimeout)
				{
					value = RpcClient.LowestSendTimeout;
				}
				if (value > RpcClient.HighestSendTimeout)
				{
					value = RpcClient.HighestSendTimeout;
				}
				m_sendTimeout = value;
			}
		}

		/// <summary>
		/// Sixty minutes unless the SendTimeout setter changes it.
		/// </summary>
		internal TimeSpan m_sendTimeout = RpcClient.DefaultSendTimeout;
		/// <summary>
		/// Overwritten after every successful WebSocket handshake, so on a client with several
		/// connections it reflects the subprotocol of the most recent one.
		/// </summary>
		internal bool m_bytesEnabled = RpcOptions.DefaultBytesEnabled;
		/// <summary>
		/// Passed as the first argument of every TC trace context built here; the Tcms setter maps
		/// null to an empty string, so it is never null.
		/// </summary>
		protected internal string m_tcms = String.Empty;

		/// <summary>
		/// The stop task starts as a completed Task.FromResult(false), so a new client reports not
		/// started until the first connect starts it.
		/// </summary>
		public bool IsStarted
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_internalStopAsyncTask == null; }
		}

		public RpcOptions Options
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_options; }
			set
			{
				// Options can only be swapped while stopped; starting also sets the options object
				// read-only, and stopping clears that flag.
				if (IsStarted)
				{
					throw new InvalidOperationException("Options cannot be changed while started.");
				}
				m_options = value;
			}
		}

		public string Tcms
		{
			get { return m_tcms; }
			set { m_tcms = value ?? String.Empty; }
		}

		public IReadOnlyDictionary<string, RpcConnection> Connections
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_readOnlyConnections; }
		}
		/// <summary>
		/// EnsureStartedAsync refuses to start if this has subscribers and Options.BytesService is
		/// also set.
		/// </summary>
		public event EventHandler<RpcBytesReceivedEventArgs> BytesReceived;
		public event AsyncEventHandler<EventArgs> RestartedAsync;
		public event AsyncEventHandler<EventArgs> StoppedAsync;
		// Lets a derived RestartAsync save and restore the RestartedAsync subscribers that a stop clears.
		protected AsyncEventHandler<EventArgs> RestartedAsyncHandlers { get { return RestartedAsync; } set { RestartedAsync = value; } }

		private object m_tag;
		public object Tag
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_tag; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { m_tag = value; }
		}

		/// <summary>
		/// Gets the cumulative sum of the number of bytes received off the transport in
		/// I/O read operations.
		/// </summary>
		public long TransportBytesReceived
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_transportBytesReceived; }
		}

		/// <summary>
		/// Gets the cumulative sum of the number of bytes sent to the transport in
		/// I/O write operations.
		/// </summary>
		public long TransportBytesSent
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_transportBytesSent; }
		}

		#endregion
		//----------------------------------------------------------------------------------------------------
		#region Protected Properties & Members
		protected readonly object ThisLock = new object();
		/// <summary>
		/// Null means started. Otherwise it is the last stop: StopAsync completes it with true,
		/// while construction and Dispose leave a completed false. EnsureStartedAsync reads that
		/// result as "isRestarting".
		/// </summary>
		private Task<bool> m_internalStopAsyncTask = Task.FromResult(false);
		internal TimeSpan m_connectTimeout = RpcClient.DefaultConnectTimeout;
		public static TimeSpan DefaultConnectTimeout
		{
			get { return TimeSpan.FromSeconds(60); }
		}
		public static TimeSpan LowestConnectTimeout
		{
			get { return Obrotro.Networking.WebSocket.Core.Constants.TimeSpanOneSecond; }
		}
		public TimeSpan ConnectTimeout
		{
			get { return m_connectTimeout; }
			set
			{
				// Only a lower bound applies: a connect timeout below 1 s becomes 1 s, with no
				// upper limit.
				if (value < LowestConnectTimeout)
				{
					value = LowestConnectTimeout;
				}
				m_connectTimeout = value;
			}
		}

		/// <summary>
		/// Gets or sets keep-alive interval on the underlying Websocket.
		/// </summary>
		public TimeSpan? KeepAliveInterval
		{
			get { return m_keepAliveInterval; }
			set
			{
				// The stored value is copied onto each new ClientWebSocket's options during
				// connect; null leaves the socket's own default.
				if (IsStarted)
				{
					throw new InvalidOperationException("KeepAliveInterval cannot be changed after started.");
				}
				m_keepAliveInterval = value;
			}
		}

		#endregion
		//----------------------------------------------------------------------------------------------------
		#region Constructors

		public RpcClient(RpcOptions rpcOptions = null)
		{
			// The read-only view wraps this dictionary, so it must be built right after it.
			m_connections = new ConcurrentDictionary<string, RpcConnection>();
			m_readOnlyConnections = new ReadOnlyDictionary<string, RpcConnection>(m_connections);
			m_options = rpcOptions ?? new RpcOptions();
		}

		#endregion
		//----------------------------------------------------------------------------------------------------
		#region Connecting & Connection Events
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Task<RpcConnection> ConnectAsync(
			Uri remoteUri,
			object connectTag = null)
		{
			// Passes CancellationToken.None, so this overload applies no ConnectTimeout at all,
			// unlike the overload that takes ConnectOptions.
			return ConnectAsync(remoteUri, (ConnectOptions)null, CancellationToken.None, connectTag);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Task<RpcConnection> ConnectAsync(
			Uri remoteUri,
			ConnectOptions connectOptions,
			object connectTag = null)
		{
			// Uses the ConnectTimeout property, which is at least 1 s.
			return ConnectAsync(remoteUri, connectOptions, ConnectTimeout, connectTag);
		}

		public async Task<RpcConnection> ConnectAsync(
			Uri remoteUri,
			ConnectOptions connectOptions,
			TimeSpan connectTimeout,
			object connectTag = null)
		{
			// The source cancels itself once connectTimeout elapses and is disposed when the
			// connect finishes either way.
			using (var cancellationTokenSource = new CancellationTokenSource(connectTimeout))
			{
				try
				{
					return (await ConnectExAsync(remoteUri, connectOptions, cancellationTokenSource.Token, connectTag)
						.ConfigureAwait(false)).Item1;
				}
				catch (TaskCanceledException exception)
				{
					// May replace the cancellation with a TimeoutException; if it returns, the
					// original TaskCanceledException is rethrown.
					HandleTaskCanceledException(exception, remoteUri);
					throw;
				}
			}
		}

		public async Task<RpcConnection> ConnectAsync(
			Uri remoteUri,
			ConnectOptions connectOptions,
			CancellationToken cancellationToken,
			object connectTag = null)
		{
			// The caller's token alone governs cancellation here; no timeout is added.
			return (await ConnectExAsync(remoteUri, connectOptions, cancellationToken, connectTag)
				.ConfigureAwait(false)).Item1;
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Task<Tuple<RpcConnection, RpcClientConnectionAcceptedEventArgs>> ConnectExAsync(
			Uri remoteUri,
			object connectTag = null)
		{
			// Like the matching ConnectAsync overload, this has no timeout because it passes
			// CancellationToken.None.
			return ConnectExAsync(remoteUri, (ConnectOptions)null, CancellationToken.None, connectTag);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Task<Tuple<RpcConnection, RpcClientConnectionAcceptedEventArgs>> ConnectExAsync(
			Uri remoteUri,
			ConnectOptions connectOptions,
			object connectTag = null)
		{
			return ConnectExAsync(remoteUri, connectOptions, ConnectTimeout, connectTag);
		}

		public async Task<Tuple<RpcConnection, RpcClientConnectionAcceptedEventArgs>> ConnectExAsync(
			Uri remoteUri,
			ConnectOptions connectOptions,
			TimeSpan connectTimeout,
			object connectTag = null)
		{
			// Same timeout wrapping as the ConnectAsync overload above, but it returns both the
			// connection and the accepted-event arguments.
			using (var cancellationTokenSource = new CancellationTokenSource(connectTimeout))
			{
				try
				{
					return await ConnectExAsync(
						remoteUri, connectOptions, cancellationTokenSource.Token, connectTag)
						.ConfigureAwait(false);
				}
				catch (TaskCanceledException exception)
				{
					HandleTaskCanceledException(exception, remoteUri);
					throw;
				}
			}
		}

		/// <summary>
		/// Throws a TimeoutException naming the URI and the ConnectTimeout property only when the
		/// exception's token reports no cancellation request; otherwise it returns without effect.
		/// </summary>
		private void HandleTaskCanceledException(TaskCanceledException exception, Uri remoteUri)
		{
			// https://referencesource.microsoft.com/mscorlib/a/en/ndp/clr/src/BCL/System/Threading/CancellationTokenSource.cs
			// line912, the callback link will be break after cts disposed and the possibility of this race condition is considered low;
			if (!exception.CancellationToken.IsCancellationRequested)
			{
				throw new TimeoutException($"Timed out trying to connect to: \"{remoteUri}\". ConnectTimeout={ConnectTimeout}.", exception);
			}
		}

		/// <summary>
		/// Runs the full handshake. It starts the client, opens the WebSocket, waits for the accept
		/// packet, raises the accepted event (which may reject), swaps the transport's handler to a
		/// new RpcConnection, registers it and raises the connected events. A disconnect or
		/// cancellation is checked for again after each await.
		/// </summary>
		public async Task<Tuple<RpcConnection, RpcClientConnectionAcceptedEventArgs>> ConnectExAsync(
			Uri remoteUri,
			ConnectOptions connectOptions,
			CancellationToken cancellationToken,
			object connectTag = null)
		{
			// Starting must come first, because the transport uses m_sendQueueThreadPool and the
			// handshake decoder uses m_decoder, and both are created by the start.
			await EnsureStartedAsync().ConfigureAwait(false);
			var webSocket = new ClientWebSocket();
			if (m_keepAliveInterval != null)
			{
				webSocket.Options.KeepAliveInterval = (TimeSpan)m_keepAliveInterval;
			}
			if (connectOptions != null)
			{
				// Subprotocols are reserved for the RPC negotiation below, so callers cannot
				// supply their own.
				if (connectOptions.SubProtocols.Count > 0)
				{
					throw new InvalidOperationException("SubProtocols cannot be specified for RPC");
				}
				connectOptions.Apply(webSocket);
			}
			// The bytes-capable protocol is added first, so it is the first one offered.
			if (m_options.m_bytesEnabled)
			{
				webSocket.Options.AddSubProtocol(RpcClient.RpcPlusBytesSubProtocol);
			}
			webSocket.Options.AddSubProtocol(RpcClient.RpcSubProtocol);

			try
			{
				await webSocket.ConnectAsync(remoteUri, cancellationToken).ConfigureAwait(false);
				// The server chooses the subprotocol, so bytes stay disabled if it answered with
				// plain "Rpc" even when the options enabled them.
				m_bytesEnabled = RpcPlusBytesSubProtocol == webSocket.SubProtocol;
			}
			catch (WebSocketException exception)
			{
				try
				{
					// The failed socket goes to the deferred disposer rather than being disposed
					// inline; any error there is only traced, so the original exception still
					// propagates.
					StaticDeferredDisposer.Instance.Add(webSocket);
				}
				catch (Exception ex)
				{
					try
					{
						Log.Core.TraceError(new TC(m_tcms, 521), "RpcClient.ConnectAsync - Error: {0}", ex);
					}
					catch{}
				}
				if (connectOptions != null && connectOptions.TraceExceptions)
				{
					Log.Rpc.TraceError(new TC(m_tcms, 525), "RpcClient.ConnectExAsync - Error: {0}", exception);
				}
				// When the handshake failed with an HTTP response, the HTTP status description
				// becomes a ConnectionRejectedException message; otherwise the WebSocketException
				// is rethrown unchanged.
				var webException = exception.InnerException as System.Net.WebException;
				if (webException != null)
				{
					var httpWebResponse = 
						webException.Response as HttpWebResponse;
					if (httpWebResponse != null)
					{
						throw new ConnectionRejectedException(httpWebResponse.StatusDescription, exception);
					}
				}
				throw;
			}

			var webSocketTransport = CreateTransport(webSocket);

			// Set only in the catch block, where it becomes the close-status description sent when
			// closing after a failure.
			string rejectReason;
			ConnectHandler connectHandler = null;
			try
			{
				// The handler decodes only the first datagram, which must be the server's accept
				// packet.
				connectHandler = new ConnectHandler(this, receiveStream =>
				{
					// Broken out so exceptions are attributed to correct call.
					if (m_options.m_dumpSerialization)
					{
						// Dumping reads the stream, so Position is reset to 0 before the real
						// decode reads it again from the start.
						var dump = m_decoder.ToText<RpcPacket>(receiveStream);
						receiveStream.Position = 0;
						Log.Rpc.TraceVerbose(new TC(m_tcms, 550), "RpcClient.ConnectAsync - Received:\n{0}", dump);
					}
					return m_decoder.Decode<RpcPacket>(receiveStream);
				});

				// Cancellation fails the handler's task, which ends the await below. The immediate
				// check covers a token that was already cancelled before the registration.
				cancellationToken.Register(() => connectHandler.TrySetCanceled(), useSynchronizationContext: false);
				cancellationToken.ThrowIfCancellationRequested();

				// Until this handler is replaced by the RpcConnection, every datagram from the
				// transport goes to ConnectHandler.
				webSocketTransport.DatagramHandler = connectHandler;
				webSocketTransport.Start();

				// Completes when the accept packet is decoded, or faults if decoding fails, the
				// socket disconnects or the token is cancelled.
				await connectHandler.Task.ConfigureAwait(false);

				var connectionId = connectHandler.AcceptPacket.ConnectReply.ConnectionId;

				webSocketTransport.InitGatewayHeader(connectionId);

				var rpcConnectionAcceptedEventArgs = new RpcClientConnectionAcceptedEventArgs(
					remoteUri,
					connectOptions,
					connectTag,
					connectionId,
					connectHandler.AcceptPacket.ConnectReply.AcceptData,
					cancellationToken);

				// A disconnect during the handshake is recorded in DisconnectedException even
				// after the accept packet has completed the task, so it is checked again at each
				// step.
				if (connectHandler.DisconnectedException != null)
				{
					throw connectHandler.DisconnectedException;
				}
				cancellationToken.ThrowIfCancellationRequested();

				// Handler exceptions are traced and swallowed there, so the only way for a
				// subscriber to refuse the connection is to set RejectReason.
				await OnClientConnectionAcceptedAsync(rpcConnectionAcceptedEventArgs).ConfigureAwait(false);

				if (rpcConnectionAcceptedEventArgs.RejectReason != null)
				{
					throw new ConnectionRejectedException(rpcConnectionAcceptedEventArgs.RejectReason);
				}

				var rpcConnection = new RpcConnection(this, true, connectionId, webSocketTransport);

				// From this point the transport delivers datagrams straight to the connection.
				webSocketTransport.DatagramHandler = rpcConnection;

				// Releases any datagrams that arrived after the accept packet and are blocked
				// inside ConnectHandler, forwarding them to the connection.
				connectHandler.SetConnection(rpcConnection);

				if (connectHandler.DisconnectedException != null)
				{
					throw connectHandler.DisconnectedException;
				}
				cancellationToken.ThrowIfCancellationRequested();

				var rpcClientConnectedEventArgs =
					new RpcClientConnectedEventArgs(rpcConnection, rpcConnectionAcceptedEventArgs);

				await OnClientConnectingAsync(rpcClientConnectedEventArgs).ConfigureAwait(false);

				// The connection is registered before OnConnected and ClientConnectedAsync run, so
				// it is already in Connections when those handlers see it.
				m_connections.TryAdd(connectionId, rpcConnection);

				rpcConnection.OnConnected(rpcClientConnectedEventArgs);

				await OnClientConnectedAsync(rpcClientConnectedEventArgs).ConfigureAwait(false);

				var tuple = new Tuple<RpcConnection, RpcClientConnectionAcceptedEventArgs>(
					rpcConnection,
					rpcConnectionAcceptedEventArgs);

				if (connectHandler.DisconnectedException != null)
				{
					throw connectHandler.DisconnectedException;
				}
				cancellationToken.ThrowIfCancellationRequested();
				return tuple;
			}
			catch(Exception exception)
			{
				// Unblocks any waiting datagrams with null so they are dropped. If SetConnection
				// already ran, this TrySetResult does nothing.
				connectHandler?.SetNoConnection();
				// If the client was disposed mid-connect, the transport is closed with
				// ClientDisposed and an ObjectDisposedException replaces the original error.
				if (IsDisposed)
				{
					try
					{
						await webSocketTransport.CloseAsync(DisconnectedReason.ClientDisposed, null).ConfigureAwait(false);
					}
					catch
					{}
					throw new ObjectDisposedException(GetType().FullName);
				}


				if (connectOptions != null && connectOptions.TraceExceptions)
				{
					Log.Rpc.TraceError(new TC(m_tcms, 622), "RpcClient.ConnectExAsync - Error: {0}", exception);
				}

				// The innermost exception decides the close reason: a ConnectionRejectedException
				// passes its message to the server, and anything else closes with no description.
				var connectionRejectedException =
					exception.GetBaseException() as ConnectionRejectedException;
				rejectReason = connectionRejectedException != null
					? connectionRejectedException.Message
					: null;
				try
				{
					await webSocketTransport.CloseAsync(
						DisconnectedReason.ErrorConnecting,
						rejectReason).ConfigureAwait(false);
				}
				catch
				{}
				// Close failures are ignored so that the original connect error is what the caller
				// sees.
				throw;
			}
		}

		/// <summary>
		/// Stops, disposes and starts again, then raises RestartedAsync. The subscribers are
		/// captured first because the stop clears RestartedAsync.
		/// </summary>
		public virtual async Task RestartAsync()
		{
			using (Log.Rpc.TraceEntryExit(new TC(m_tcms, 712), "RpcClient.RestartAsync"))
			{
				if (IsDisposed)
				{
					Log.Rpc.TraceWarning(new TC(m_tcms, 716), "RpcClient.RestartAsync - Already disposed. Restart cancelled.");
					return;
				}

				var restartedAsync = RestartedAsync;

				try
				{
					// Stop errors are ignored; the Dispose that follows resets the stop task to a
					// completed false either way.
					await StopAsync().ConfigureAwait(false);
				}
				catch
				{}
				// Dispose leaves m_isDisposed set. MarkAsStarted, reached through
				// EnsureStartedAsync, clears it and re-registers the finalizer.
				Dispose();
				StaticDeferredDisposer.Instance.Stop(true);
				// Stops the shared deferred disposer, then resumes it with a zero TimeSpan, after
				// the pools of the stopped run have been handed to it.
				StaticDeferredDisposer.Instance.Resume(default(TimeSpan));
				await EnsureStartedAsync().ConfigureAwait(false);

				RestartedAsync = restartedAsync;
				await OnRestartedAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// This and the other event raisers below share one pattern: they copy the delegate, await
		/// its handlers, and trace and swallow any exception unless the client is disposed. A
		/// failing subscriber therefore never aborts the connect or disconnect flow.
		/// </summary>
		protected virtual async Task OnClientConnectionAcceptedAsync(RpcClientConnectionAcceptedEventArgs eventArgs)
		{
			using (Log.Rpc.TraceEntryExit(new TC(m_tcms, 750), "RpcClient.OnClientConnectionAcceptedAsync"))
			{
				var handler = ClientConnectionAcceptedAsync;
				if (handler != null)
				{
					try
					{
						await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
					}
					catch (Exception exception)
					{
						if (!IsDisposed)
						{
							Log.Rpc.TraceError(new TC(m_tcms, 764), "RpcClient.OnClientConnectionAcceptedAsync - Error: {0}", exception);
						}
					}
				}
			}
		}

		protected virtual async Task OnClientConnectingAsync(RpcClientConnectedEventArgs eventArgs)
		{
			using (Log.Rpc.TraceEntryExit(new TC(m_tcms, 779), "RpcClient.OnClientConnectingAsync"))
			{
				// Runs after the RpcConnection exists and is the transport's handler, but before
				// it is added to m_connections.
				var handler = ClientConnectingAsync;
				if (handler != null)
				{
					try
					{
						await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
					}
					catch (Exception exception)
					{
						if (!IsDisposed)
						{
							Log.Rpc.TraceError(new TC(m_tcms, 793), "RpcClient.OnClientConnectingAsync - Error: {0}", exception);
						}
					}
				}
			}
		}

		protected virtual async Task OnClientConnectedAsync(RpcClientConnectedEventArgs eventArgs)
		{
			using (Log.Rpc.TraceEntryExit(new TC(m_tcms, 808), "RpcClient.OnClientConnectedAsync"))
			{
				var handler = ClientConnectedAsync;
				if (handler != null)
				{
					try
					{
						await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
					}
					catch (Exception exception)
					{
						if (!IsDisposed)
						{
							Log.Rpc.TraceError(new TC(m_tcms, 822), "RpcClient.OnClientConnectedAsync - Error: {0}", exception);
						}
					}
				}
			}
		}

		/// <summary>
		/// Lets connections report an imminent disconnect; only wraps the arguments and raises
		/// ClientDisconnectingAsync.
		/// </summary>
		internal virtual async Task OnDisconnectingAsync(
			RpcConnection rpcConnection,
			DisconnectedReason reason,
			string closeStatusDescription,
			Exception exceptionCaught)
		{
			using (Log.Rpc.TraceEntryExit(new TC(m_tcms, 850), "RpcClient.OnDisconnectingAsync"))
			{
				await OnClientDisconnectingAsync(new RpcClientDisconnectedEventArgs(
					rpcConnection, reason, closeStatusDescription, exceptionCaught)).ConfigureAwait(false);
			}
		}

		protected virtual async Task OnClientDisconnectingAsync(RpcClientDisconnectedEventArgs eventArgs)
		{
			var handler = ClientDisconnectingAsync;
			if (handler != null)
			{
				try
				{
					await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
				}
				catch (Exception exception)
				{
					if (!IsDisposed)
					{
						Log.Rpc.TraceError(new TC(m_tcms, 881), "RpcClient.ClientDisconnectingAsync - Error: {0}", exception);
					}
				}
			}
		}

		internal virtual async Task OnDisconnectedAsync(
			RpcConnection rpcConnection,
			DisconnectedReason reason,
			string closeStatusDescription,
			Exception exceptionCaught)
		{
			using (Log.Rpc.TraceEntryExit(new TC(m_tcms, 904), "RpcClient.OnDisconnectedAsync"))
			{
				RpcConnection ignore;
				// Removes by ConnectionId from the current dictionary. During a stop the
				// dictionary has already been replaced, so nothing is removed, which is harmless.
				m_connections.TryRemove(rpcConnection.ConnectionId, out ignore);

				await OnClientDisconnectedAsync(new RpcClientDisconnectedEventArgs(
					rpcConnection, reason, closeStatusDescription, exceptionCaught)).ConfigureAwait(false);
			}
		}

		protected virtual async Task OnClientDisconnectedAsync(RpcClientDisconnectedEventArgs eventArgs)
		{
			var handler = ClientDisconnectedAsync;
			if (handler != null)
			{
				try
				{
					await handler.InvokeAsync(eventArgs).ConfigureAwait(false);
				}
				catch (Exception exception)
				{
					if (!IsDisposed)
					{
						Log.Rpc.TraceError(new TC(m_tcms, 937), "RpcClient.ClientDisconnectedAsync - Error: {0}", exception);
					}
				}
			}
		}

		/// <summary>
		/// Raised in this order during a connect: accepted, connecting, connected. The disconnect
		/// events come from the connection through the internal hooks above.
		/// </summary>
		public event AsyncEventHandler<RpcClientConnectionAcceptedEventArgs> ClientConnectionAcceptedAsync;
		public event AsyncEventHandler<RpcClientConnectedEventArgs> ClientConnectingAsync;
		public event AsyncEventHandler<RpcClientConnectedEventArgs> ClientConnectedAsync;
		public event AsyncEventHandler<RpcClientDisconnectedEventArgs> ClientDisconnectingAsync;
		public event AsyncEventHandler<RpcClientDisconnectedEventArgs> ClientDisconnectedAsync;

		#endregion
		//----------------------------------------------------------------------------------------------------
		#region Request/Reply Inspector Members

		public IRpcRequestOutInspector RequestOutInspector
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_requestOutInspector; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { m_requestOutInspector = value; }
		}

		public IRpcRequestInInspector RequestInInspector
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_requestInInspector; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { m_requestInInspector = value; }
		}

		public IRpcReplyOutInspector ReplyOutInspector
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_replyOutInspector; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { m_replyOutInspector = value; }
		}

		public IRpcReplyInInspector ReplyInInspector
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_replyInInspector; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { m_replyInInspector = value; }
		}

		#endregion
		//----------------------------------------------------------------------------------------------------
		#region Start & Internal Start

		protected virtual Task EnsureStartedAsync()
		{
			// Fast path: already started, nothing to do. Otherwise the start work runs on a pool
			// thread and checks again under the lock, because a concurrent caller may have
			// finished starting meanwhile.
			lock (ThisLock)
			{
				if (m_internalStopAsyncTask == null)
				{
					return Task.CompletedTask;
				}
			}
			return Task.Run(() =>
			{
				try
				{
					lock (ThisLock)
					{
						if (m_internalStopAsyncTask == null)
						{
							return Task.CompletedTask;
						}
						// Blocks until any pending stop completes. The result is true after a
						// StopAsync and false after construction or Dispose, and it decides below
						// whether default encoders are rebuilt.
						var isRestarting = m_internalStopAsyncTask.ConfigureAwait(false).GetAwaiter().GetResult();

						if (BytesReceived != null && BytesReceived.GetInvocationList().Length > 0 &&
						    m_options.m_bytesService != null)
						{
							throw new InvalidOperationException(
								"BytesReceived event and Options.BytesService are mutually exclusive");
						}

						// Records whether the options were already read-only before freezing them.
						// In that case the pools are not started again here, but a ref-counted
						// pool still gets an AddRef.
						var optionsWereReadOnly = m_options.IsReadOnly;
						m_options.IsReadOnly = true;

						// Flips to the started state before building anything. If any later step
						// throws, the catch disposes the client, which stops it again.
						MarkAsStarted();
						ValidateProxyContracts();

						// Do not overwrite services if already user-set. This way they may be used prior to StartAsync.
						if (m_rpcServices == null && m_options.m_rpcServices != null)
						{
							m_rpcServices = ValidateAndPrepareServiceContracts(m_options.m_rpcServices);
						}

						// Each start gets an empty, ordinal-keyed call table.
						m_resultHandlers = new ConcurrentDictionary<string, ResultHandlerBase>(StringComparer.Ordinal);

						// The same rule holds for all six pools. A pool from the options gets an
						// AddRef when it is ref-counted and either the options were already
						// read-only or its Start() returns true; without a pool in the options,
						// the shared default is used.
						if (m_options.m_oneWayDispatchThreadPool != null)
						{
							m_oneWaydispatchThreadPool = m_options.m_oneWayDispatchThreadPool;

							if (optionsWereReadOnly || m_oneWaydispatchThreadPool.Start())
							{
								var refCountedDisposable = m_options.m_oneWayDispatchThreadPool as IRefCountedDisposable;
								if (refCountedDisposable != null)
								{
									refCountedDisposable.AddRef();
								}
							}
						}
						else
						{
							m_oneWaydispatchThreadPool = GetDefaultDispatchThreadPool();
						}

						if (m_options.m_dispatchThreadPool != null)
						{
							m_dispatchThreadPool = m_options.m_dispatchThreadPool;

							if (optionsWereReadOnly || m_dispatchThreadPool.Start())
							{
								var refCountedDisposable = m_options.m_dispatchThreadPool as IRefCountedDisposable;
								if (refCountedDisposable != null)
								{
									refCountedDisposable.AddRef();
								}
							}
						}
						else
						{
							m_dispatchThreadPool = GetDefaultDispatchThreadPool();
						}

						if (m_options.m_asyncDispatchThreadPool != null)
						{
							m_asyncDispatchThreadPool = m_options.m_asyncDispatchThreadPool;

							if (optionsWereReadOnly || m_asyncDispatchThreadPool.Start())
							{
								var refCountedDisposable = m_options.m_asyncDispatchThreadPool as IRefCountedDisposable;
								if (refCountedDisposable != null)
								{
									refCountedDisposable.AddRef();
								}
							}
						}
						else
						{
							m_asyncDispatchThreadPool = GetDefaultDispatchThreadPool();
						}
						
						if (m_options.m_bytesDispatchThreadPool != null)
						{
							m_bytesDispatchThreadPool = m_options.m_bytesDispatchThreadPool;

							if (optionsWereReadOnly || m_bytesDispatchThreadPool.Start())
							{
								var refCountedDisposable = m_options.m_bytesDispatchThreadPool as IRefCountedDisposable;
								if (refCountedDisposable != null)
								{
									refCountedDisposable.AddRef();
								}
							}
						}
						else
						{
							m_bytesDispatchThreadPool = GetDefaultDispatchThreadPool();
						}

						if (m_options.m_sendQueueThreadPool != null)
						{
							m_sendQueueThreadPool = m_options.m_sendQueueThreadPool;

							if (optionsWereReadOnly || m_sendQueueThreadPool.Start())
							{
								var refCountedDisposable = m_options.m_sendQueueThreadPool as IRefCountedDisposable;
								if (refCountedDisposable != null)
								{
									refCountedDisposable.AddRef();
								}
							}
						}
						else
						{
							m_sendQueueThreadPool = GetDefaultDispatchThreadPool();
						}
						
						if (m_options.m_streamingQueueThreadPool != null)
						{
							m_streamingQueueThreadPool = m_options.m_streamingQueueThreadPool;
							
							if (optionsWereReadOnly || m_streamingQueueThreadPool.Start())
							{
								var refCountedDisposable = m_options.m_streamingQueueThreadPool as IRefCountedDisposable;
								if (refCountedDisposable != null)
								{
									refCountedDisposable.AddRef();
								}
							}
						}
						else
						{
							m_streamingQueueThreadPool = GetDefaultDispatchThreadPool();
						}

						// The non-short-circuit "|" evaluates both operands; the result matches
						// "||" here. The default factory is built when none was given, or rebuilt
						// on every restart.
						if (m_options.m_encodersFactory == null | isRestarting)
						{
							// isRestarting - If client is restarting and the user did not give us factory, time to
							// recreate defaults. Neat wrinkle ... if user gave us one, we did not create one, so
							// this should be null.
							using (Log.Rpc.TraceEntryExit(new TC(m_tcms, 1138), "RpcClient.EnsureStartedAsync - Calling CreateDefaultEncodersFactory... [EncodersFactory {0} null] [isRestarting={1}]", /*0*/ m_options.m_encodersFactory == null ? "==" : "!=", /*1*/ isRestarting))
							{
								m_options.CreateDefaultEncodersFactory();
							}
						}
						else
						{
							Log.Rpc.TraceVerbose(new TC(m_tcms, 1145), "RpcClient.EnsureStartedAsync - CreateDefaultEncodersFactory skipped because [Options.EncodersFactory != null && isRestarting == false]");
						}

						// Encoders need the factory chosen above, and proxy factories rely on the
						// ServiceIds filled in by ValidateProxyContracts.
						CreateEncoders();
						CreateProxyFactories();

						// Without a service from the options, a default bytes service is built
						// whose selector returns this client for any connection.
						m_bytesService = m_options.m_bytesService ??
						                 new RpcBytesService<RpcClient>(con => this);

						m_requestOutInspector = m_options.RequestOutInspector;
						m_requestInInspector = m_options.RequestInInspector;
						m_replyOutInspector = m_options.ReplyOutInspector;
						m_replyInInspector = m_options.ReplyInInspector;

						// Dispatchers are built for m_rpcServices, which may have been set
						// directly, but only when the options also list services.
						if (m_options.m_rpcServices != null)
						{
							CreateDispatchers();
						}
					}
					return Task.CompletedTask;
				}
				catch
				{
					Dispose();
					throw;
				}
			});
		}

		/// <summary>
		/// Every client without its own pool shares this one static instance.
		/// </summary>
		private static IDispatchThreadPool GetDefaultDispatchThreadPool()
		{
			return StaticClrDispatchThreadPool.Instance;
		}

		/// <summary>
		/// Returns true when a disposed client is being revived. Throws if already started, or if
		/// the stop task has not run to completion, including one that faulted or was cancelled.
		/// </summary>
		protected bool MarkAsStarted()
		{
			var wasRestarting = false;
			lock (ThisLock)
			{
				if (m_internalStopAsyncTask == null)
				{
					throw new InvalidOperationException(
						MainResources.DatagramClient_Exception_AlreadyStarted);
				}
				if (m_internalStopAsyncTask.Status != TaskStatus.RanToCompletion)
				{
					throw new InvalidOperationException(MainResources
						.DatagramClient_Exception_StopAsyncInProgress);
				}
				if (m_isDisposed)
				{
					wasRestarting = true;
					m_isDisposed = false;
					GC.ReRegisterForFinalize(this);
				}
				m_internalStopAsyncTask = null;
			}
			return wasRestarting;
		}

		/// <summary>
		/// Traces each measured span in milliseconds with two decimals: a 1.5 ms network latency
		/// appears as "NL=1.50". Derived clients can override this to capture the timings.
		/// </summary>
		protected internal virtual void OnRpcRoundtrip(
			IRpcRoundtripArgs rpcRoundtripArgs,
			TimeSpan localElapsed,
			TimeSpan remoteElapsed,
			TimeSpan sendLatency,
			TimeSpan networkLatency,
			TimeSpan dispatchLatency,
			TimeSpan totalLatency)
		{
			var tc = new TC(m_tcms, 1236);
			tc.Add("ConnectionId", rpcRoundtripArgs.Connection.ConnectionId);
			Log.Rpc.TraceInformation(
				tc,
				"RpcClient.OnRpcRoundtrip - [MessageId=\"{0}\", ServiceId=\"{1}\", OperationId=\"{2}\", Local={3:0.00}, Remote={4:0.00}, SL={5:0.00}, NL={6:0.00}, DL={7:0.00}, TL={8:0.00}]",
				/*0*/ rpcRoundtripArgs.RequestInfo.MessageId,
				/*1*/ rpcRoundtripArgs.RequestInfo.ServiceId,
				/*2*/ rpcRoundtripArgs.RequestInfo.OperationId,
				/*3*/ localElapsed.TotalMilliseconds,
				/*4*/ remoteElapsed.TotalMilliseconds,
				/*5*/ sendLatency.TotalMilliseconds,
				/*6*/ networkLatency.TotalMilliseconds,
				/*7*/ dispatchLatency.TotalMilliseconds,
				/*8*/ totalLatency.TotalMilliseconds);
		}

		protected internal virtual async Task OnRestartedAsync()
		{
			using (Log.Rpc.TraceEntryExit(new TC(m_tcms, 1254), "RpcClient.OnRestartedAsync"))
			{
				var handler = RestartedAsync;
				if (handler != null)
				{
					try
					{
						await handler.InvokeAsync().ConfigureAwait(false);
					}
					catch (Exception exception)
					{
						if (!IsDisposed)
						{
							Log.Rpc.TraceError(new TC(m_tcms, 1268), "RpcClient.OnRestartedAsync - Error: {0}", exception);
						}
					}
				}
			}
		}

		protected virtual async Task OnStoppedAsync()
		{
			using (Log.Rpc.TraceEntryExit(new TC(m_tcms, 1282), "RpcClient.OnStoppedAsync"))
			{
				var handler = StoppedAsync;
				if (handler != null)
				{
					try
					{
						await handler.InvokeAsync().ConfigureAwait(false);
					}
					catch (Exception exception)
					{
						if (!IsDisposed)
						{
							Log.Rpc.TraceError(new TC(m_tcms, 1296), "RpcClient.OnStoppedAsync - Error: {0}", exception);
						}
					}
				}
			}
		}

		internal virtual RpcWebSocketTransport CreateTransport(WebSocket webSocket)
		{
			// Each transport shares the client's send-queue pool, so it must be called only after
			// start has set that pool.
			return new RpcWebSocketTransport(webSocket, m_options.m_sendMultipleAcks, m_sendQueueThreadPool);
		}

		internal virtual RpcConnection LookupConnectionForForwarding(Guid connectionId)
		{
			RpcConnection connection;
			// The key is the Guid's default "D" string (lowercase, hyphenated), so only
			// connections whose id is stored in that form are found; otherwise this returns null.
			m_connections.TryGetValue(connectionId.ToString(), out connection);
			return connection;
		}

		internal virtual void HandleInterGatewayNotFound(RpcConnection rpcConnection, string interGatewayId)
		{
			// This class always throws; gateway support must come from an override.
			throw new NotSupportedException("An RpcHubInterGateway instance must be configured and passed in to StartServerAsync in order to support gateway functionality.");
		}

		internal virtual void HandleGatewayDestinationNotFound(RpcConnection rpcConnection, string destinationId)
		{
			// Converts the RPC connection to its hub counterpart and lets the hub owner decide
			// what to do.
			var hubConnection = RpcHubConnection.FromRpc(rpcConnection);
			hubConnection.Owner.HandleGatewayDestinationNotFound(hubConnection, destinationId);
		}

		public IEnumerable<IRpcProxyFactory<Object>> GetProxyFactories()
		{
			// Projects lazily over the current dictionary, so the result reflects whatever
			// m_proxyFactories holds when it is enumerated.
			return m_proxyFactories.Values.Select(factoryAndIndex => factoryAndIndex.Factory);
		}

		public IRpcProxyFactory<Object> GetProxyFactory(string serviceId)
		{
			// Reads the field once, so a stop that nulls it midway cannot affect this lookup; when
			// stopped, the miss surfaces as an ArgumentException.
			Dictionary<string, ProxyFactoryAndServiceIndex> proxyFactories = m_proxyFactories;
			ProxyFactoryAndServiceIndex factoryAndIndex;
			if (proxyFactories != null && proxyFactories.TryGetValue(serviceId, out factoryAndIndex))
			{
				return factoryAndIndex.Factory;
			}
			throw new ArgumentException(string.Format(
				CultureInfo.CurrentCulture,
				"Proxy \"{0}\" not found. Are you missing a \"new RpcProxy<...>{{ ServiceId=\"{0}\" }}\" in RpcOptions.Outbound?",
				serviceId),
			"serviceId");
		}

		public IRpcProxyFactory<TContract> GetProxyFactory<TContract>(string serviceId)
		{
			Dictionary<string, ProxyFactoryAndServiceIndex> proxyFactories = m_proxyFactories;
			ProxyFactoryAndServiceIndex factoryAndIndex;
			if (proxyFactories != null && proxyFactories.TryGetValue(serviceId, out factoryAndIndex))
			{
				// The cast throws InvalidCastException if the factory registered under serviceId
				// was built for a different contract.
				return (IRpcProxyFactory<TContract>)factoryAndIndex.Factory;
			}
			throw new ArgumentException(string.Format(
				CultureInfo.CurrentCulture,
				"Proxy \"{1}\" not found. Are you missing a \"new RpcProxy<{0}>{{ ServiceId=\"{1}\" }}\" in RpcOptions.Outbound?",
				typeof(TContract).Name,
				serviceId),
			"serviceId");
		}

		public IRpcProxyFactory<TContract> GetProxyFactory<TContract>()
		{
			Dictionary<string, ProxyFactoryAndServiceIndex> proxyFactories = m_proxyFactories;
			ProxyFactoryAndServiceIndex factoryAndIndex;
			// Looks up by the contract's type name, which is the default ServiceId set by
			// ValidateProxyContracts; a proxy registered with a custom ServiceId is not found this
			// way.
			if (proxyFactories != null && proxyFactories.TryGetValue(typeof(TContract).Name, out factoryAndIndex))
			{
				return (IRpcProxyFactory<TContract>)factoryAndIndex.Factory;
			}
			throw new InvalidOperationException(string.Format(
				CultureInfo.CurrentCulture,
				"Proxy \"{0}\" not found. Are you missing a \"new RpcProxy<{0}>()\" in RpcOptions.Outbound?",
				typeof(TContract).Name));
		}
		#endregion
		//----------------------------------------------------------------------------------------------------
		#region IRpcBytesReceiver methods

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		void IRpcBytesReceiver.BytesReceived(RpcConnection rpcConnection, Stream stream)
		{
			OnBytesReceived(rpcConnection, stream);
		}

		protected virtual void OnBytesReceived(RpcConnection rpcConnection, Stream stream)
		{
			BytesReceived?.Invoke(this, new RpcBytesReceivedEventArgs(rpcConnection, stream));
		}

		#endregion
		//----------------------------------------------------------------------------------------------------
		#region Private utility methods

		#region Contract Creations

		private void ValidateProxyContracts()
		{
			// Fills in a missing ServiceId on the contract object itself with its contract type's
			// name. Uniqueness is checked case-insensitively, so "Calc" and "calc" are rejected
			// together even though the factory lookup is ordinal.
			var proxyContractsEnumerable = m_options.m_rpcProxies; // may be read-only, don't use Linq to Add stuff.
			if (proxyContractsEnumerable == null) return;

			var nameHashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var proxyContract in proxyContractsEnumerable)
			{
				if (proxyContract.ServiceId == null) proxyContract.ServiceId = proxyContract.ContractType.Name;
				if (nameHashSet.Contains(proxyContract.ServiceId))
				{
					throw new InvalidOperationException("Outbound contracts' service ids must be distinct.");
				}
				nameHashSet.Add(proxyContract.ServiceId);
			}
		}

		/// <summary>
		/// Sorts proxies by ServiceId with ordinal comparison and gives each its position as index.
		/// For ids "Orders" and "Billing", Billing gets 0 and Orders gets 1. A proxy with an
		/// InterceptorType gets the interceptor factory type.
		/// </summary>
		private void CreateProxyFactories()
		{
			var proxyContractsEnumerable = m_options.m_rpcProxies;
			if (proxyContractsEnumerable == null) return;
			var proxyFactoryGenericType = typeof(RpcProxyFactory<>);
			var interceptorProxyFactory = typeof(RpcInterceptorProxyFactory<>);

			m_proxyFactories = proxyContractsEnumerable
				.OrderBy(proxyContract => proxyContract.ServiceId, StringComparer.Ordinal)
				.Select((proxyContract, index) => new ProxyFactoryAndServiceIndex(
					proxyContract.InterceptorType == null
						? (IRpcProxyFactory<object>) Activator.CreateInstance( // create generic type...
							proxyFactoryGenericType.MakeGenericType( // ...from generic type given...
								proxyContract.ContractType), // ...and type arg .
							this,
							index,
							proxyContract)
						: (IRpcProxyFactory<object>) Activator.CreateInstance( // create generic type...
							interceptorProxyFactory.MakeGenericType( // ...from generic type given...
								proxyContract.ContractType), // ...and type arg .
							this,
							index,
							proxyContract),
					index))
				.ToDictionary(factoryAndIndex => factoryAndIndex.Factory.ServiceId, StringComparer.Ordinal);
		}

		private static RpcService[] ValidateAndPrepareServiceContracts(IEnumerable<RpcService> rpcServices)
		{
			// The order of the sort below fixes each service's index, and the dictionary passes
			// find share targets among the services that share nothing.
			var vector = rpcServices.ToVector();

			// Change the order of the services. Sorted by name.
			// This is a major design decision. It enables unlimited extensibility without impacting others at all.
			Array.Sort(vector, (left, right) =>
				String.Compare(left.ServiceId, right.ServiceId, StringComparison.Ordinal));

			var dictionary = new Dictionary<string, RpcService>(StringComparer.Ordinal);
			var originalIndex = vector.Length;
			// Counts down from Length-1 to 0. Two non-sharing services with the same id make
			// Dictionary.Add throw ArgumentException.
			while (0 <= --originalIndex)
			{
				var rpcService = vector[originalIndex];
				rpcService.m_serviceIndex = originalIndex; // Map array index back to other servers in request context!
				if (rpcService.m_shareTargetFrom == null)
				{
					dictionary.Add(rpcService.ServiceId, rpcService);
				}
			}

			originalIndex = vector.Length;
			// Second pass resolves sharing. A service may only share from one that shares nothing,
			// because sharing services never enter the dictionary.
			while (0 <= --originalIndex)
			{
				var rpcService = vector[originalIndex];
				if (rpcService.m_shareTargetFrom != null)
				{
					RpcService targetFromService;
					if (!dictionary.TryGetValue(rpcService.m_shareTargetFrom, out targetFromService))
					{
						throw new InvalidOperationException(string.Format(
							CultureInfo.CurrentCulture,
							"Service spec with id \"{0}\" specifies that it shared the target from service id \"{1}\" but the latter is not found.",
							rpcService.ServiceId,
							rpcService.m_shareTargetFrom));
					}
					// Check compatability
					if (!rpcService.ContractType.IsAssignableFrom(targetFromService.ServiceType))
					{
						throw new InvalidOperationException(string.Format(
							CultureInfo.CurrentCulture,
							"Service spec with id \"{0}\" specifies that it shared the target from service id \"{1}\" but the latter does not implement \"{2}\".",
							rpcService.ServiceId,
							rpcService.m_shareTargetFrom,
							rpcService.ContractType));
					}
					// The sharing service takes the target's ServiceType, so its dispatcher builds
					// invokers against the same implementation type.
					rpcService.m_sharedTargetService = targetFromService; // To allow dispatchers on the same target to share caches
					rpcService.ServiceType = targetFromService.ServiceType;
				}
			}
			return vector;
		}

		private void CreateDispatchers()
		{
			if (m_rpcServices == null) return;
			var index = m_rpcServices.Length;
			while (0 <= --index)
			{
				var service = m_rpcServices[index];
				// Writes the invokers straight into each service's m_operationInvokers field
				// through the shared cache.
				DispatcherInvokersCache.Instance.GetOrCreateOperationInvokers(
					this,
					service.ContractType,
					service.ServiceType,
					service.ServiceId,
					out service.m_operationInvokers);
			}
		}

		private void CreateEncoders()
		{
			// Both encoder and decoder are rooted at RpcPacket, the type every datagram is encoded
			// and decoded as.
			var encoders = m_options.m_encodersFactory.Create(new RpcEncodersCreationParamters
			{
				EncoderRootType = typeof (RpcPacket),
				DecoderRootType = typeof (RpcPacket)
			});
			m_encoder = encoders.Encoder;
			m_decoder = encoders.Decoder;
			if (m_options.m_additionalEncoderKnownTypes != null)
			{
				foreach (Type addditionalKnownType in m_options.m_additionalEncoderKnownTypes)
				{
					// Only Exception-derived known types matter here; they decide which exceptions
					// may travel as objects instead of text.
					if (typeof (Exception).IsAssignableFrom(addditionalKnownType))
					{
						if (m_knownExceptionTypes == null) m_knownExceptionTypes = new HashSet<Type>();
						m_knownExceptionTypes.Add(addditionalKnownType);
					}
				}
			}
		}

		#endregion
		//----------------------------------------------------------------------------------------------------
		#region Exceptions conversions
		protected internal virtual object ConvertExceptionToResult(
			RpcConnection rpcConnection, Exception exception)
		{
			// Virtual hook over the internal conversion, so derived clients can change how faults
			// are encoded.
			return InternalConvertExceptionToResult(rpcConnection, exception);
		}

		/// <summary>
		/// Three outcomes. For a FaultException&lt;T&gt;, its Detail object. For another
		/// FaultException, an ApplicationFault with only the message. For any other exception,
		/// either the exception itself under Code Exception (pass-through enabled and the type
		/// serializable) or its ToString text under Code Other.
		/// </summary>
		internal object InternalConvertExceptionToResult(
			RpcConnection rpcConnection, Exception exception)
		{
			var faultException = exception as FaultException;
			if (faultException == null)
			{
				if (m_options.m_passThroughKnownExceptions && IsSerializable(exception))
				{
					// Keeps the original stack trace on the exception before it is sent as a fault
					// result.
					ExceptionExtension.InternalPreserveStackTrace(exception);
					return new RpcFault { Code = RpcFaultCode.Exception, Exception = exception };
				}
				return new RpcFault { Code = RpcFaultCode.Other, Message = exception.ToString() };
			}
			try
			{
				var exceptionType = faultException.GetType();
				if (exceptionType.IsGenericType &&
					exceptionType.GetGenericTypeDefinition() == typeof(FaultException<>))
				{
					// Provides us a hook into the serialized content of the reply.
					// Client may also attempt to create their own instance to create a fault
					// matching their contract.
					var faultDescription = exceptionType.GetMethod(@"get_Detail", BindingFlags.Instance | BindingFlags.Public).Invoke(faultException, null);
					return faultDescription;
				}
			}
			catch
			{ }
			return new RpcFault
			{
				Code = RpcFaultCode.ApplicationFault,
				Message = faultException.Message // We cannot know what type to create.
			};
		}

		private bool IsSerializable(Exception exception)
		{
			// Without known types, only an exception of exact type System.Exception whose inner
			// exceptions are all exactly Exception qualifies. With known types, the outer type and
			// every inner type must be Exception or in the set; an InvalidOperationException
			// outside the set yields false.
			var exceptionType = exception.GetType();
			if (m_knownExceptionTypes == null)
			{
				if (typeof (Exception) == exceptionType)
				{
					return ExceptionExtension
						.GetInnerExceptionTypes(exception)
						.All(t => typeof (Exception) == t);
				}
			}
			else if (typeof (Exception) == exceptionType || m_knownExceptionTypes.Contains(exceptionType))
			{
				return ExceptionExtension
					.GetInnerExceptionTypes(exception)
					.All(t => typeof (Exception) == t || m_knownExceptionTypes.Contains(t));
			}
			return false;
		}

		protected internal virtual Exception ConvertResultToException(
			RpcConnection rpcConnection,
			object result)
		{
			return InternalConvertResultToException(rpcConnection, result);
		}

		/// <summary>
		/// Reverses the fault encoding. Null and unrecognised results become RpcForwardedException,
		/// id faults become the not-found exceptions, ApplicationFault becomes a FaultException
		/// with sender code, and Code Exception returns the carried exception.
		/// </summary>
		internal Exception InternalConvertResultToException(
			RpcConnection rpcConnection, object result)
		{
			if (result == null) return new RpcForwardedException("Null fault received.");
			var rpcFault = result as RpcFault;
			if (rpcFault == null)
			{
				try
				{
					// A non-RpcFault result is taken as a fault detail and wrapped as
					// FaultException<T> of its runtime type, mirroring the Detail extraction on
					// the sending side.
					return (Exception)Activator.CreateInstance(
						typeof(FaultException<>).MakeGenericType(result.GetType()), result);
				}
				catch // Exception Ignored: Failed to create an instance of a FaultException<> of ....
				{ }
				return new RpcForwardedException("Unable to recreate the application fault received.");
			}
			// The fault code's name serves as the message when none was sent.
			if (rpcFault.Code == RpcFaultCode.InvalidOperationId)
			{
				var message = rpcFault.Message ?? RpcFaultCode.InvalidOperationId.ToString();
				return new RpcOperationIdNotFoundException(message);
			}
			if (rpcFault.Code == RpcFaultCode.InvalidServiceId)
			{
				var message = rpcFault.Message ?? RpcFaultCode.InvalidServiceId.ToString();
				return new RpcServiceIdNotFoundException(message);
			}
			if (rpcFault.Code == RpcFaultCode.ApplicationFault)
			{
				return new FaultException(new FaultReason(
						string.IsNullOrWhiteSpace(rpcFault.Message)
							? "Fault reply of type FaultResultType.ApplicationFault has no message."
							: rpcFault.Message), //content
					new FaultCode("Sender"),
					null);
			}
			// Code Exception with no exception attached falls through to a forwarded exception
			// built from the message.
			if (rpcFault.Code == RpcFaultCode.Exception && rpcFault.Exception != null)
			{
				return rpcFault.Exception;
			}
			return new RpcForwardedException(rpcFault.Message);
		}
		#endregion

		#region Stop (InternalStopAsync, ResetNonDisposables)

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Task<bool> StopAsync()
		{
			return StopAsync(DefaultStopTimeout);
		}

		/// <summary>
		/// Only the caller that starts the stop gets a task yielding true; later callers get a
		/// continuation of the same stop yielding false. Either task rethrows a stop failure
		/// through Wait.
		/// </summary>
		public Task<bool> StopAsync(TimeSpan timeout)
		{
			lock (ThisLock)
			{
				if (m_internalStopAsyncTask == null)
				{
					// The outer task is created cold and started only after
					// m_internalStopAsyncTask is assigned under the lock, so concurrent callers
					// and EnsureStartedAsync already see the pending stop.
					var unwrappedTask = new Task<Task>(() => InternalStopAsync(timeout));
					m_internalStopAsyncTask = unwrappedTask
						.Unwrap()
						.ContinueWith(task2 =>
						{
							task2.Wait();
							return true;
						}, TaskScheduler.Default);
					unwrappedTask.Start();
					return m_internalStopAsyncTask;
				}
				return m_internalStopAsyncTask.ContinueWith(task =>
				{
					task.Wait();
					return false;
				}, TaskScheduler.Default);
			}
		}

		/// <summary>
		/// Runs every teardown step even when earlier ones fail. Failures are collected: a single
		/// one is rethrown as is, and several are wrapped in an AggregateException.
		/// </summary>
		protected virtual async Task InternalStopAsync(TimeSpan timeout)
		{
			using (Log.RpcDebug.TraceEntryExit(new TC(m_tcms, 1838), "RpcClient.InternalStopAsync"))
			{
				// Each disconnect is given at least one second, even after the overall timeout has
				// passed.
				var timeoutTracker = new TimeoutTracker(timeout)
				{
					MinTimeLeft = Constants.TimeSpanOneSecond, // Eliminate 0 time anywhere in code.
				};

				// Make a snap-shot of the connections, and re-initialize the connections to be an empty list.
				var connections = m_connections.Values;
				// New connects and the connections' own removals go to the fresh dictionary, while
				// the snapshot is disconnected below.
				m_connections = new ConcurrentDictionary<string, RpcConnection>();
				m_readOnlyConnections = new ReadOnlyDictionary<string, RpcConnection>(m_connections);

				List<Exception> exceptions = null;
				try
				{
					// Calls are cancelled both before and after disconnecting, so calls started
					// while connections close are caught too.
					CancelCalls();
				}
				catch (Exception exception)
				{
					if (exceptions == null)
					{
						exceptions = new List<Exception>();
					}
					exceptions.Add(exception);
				}

				try
				{
					// Wait for all connections to close.
					await Task.WhenAll(connections.Select(rpcConnection =>
						rpcConnection.DisconnectAsync(DisconnectedReason.OwnerStop, timeoutTracker.TimeLeft))).ConfigureAwait(false);
				}
				catch (Exception exception)
				{
					if (exceptions == null)
					{
						exceptions = new List<Exception>();
					}
					exceptions.Add(exception);
				}

				try
				{
					// CancelResultHandlers again in-case anyone was added while we closed.
					CancelCalls();
				}
				catch (Exception exception)
				{
					if (exceptions == null)
					{
						exceptions = new List<Exception>();
					}
					exceptions.Add(exception);
				}


				try
				{
					// Wait for thread-pools to shut down.
					StaticDeferredDisposer.Instance.AddAndNull(ref m_oneWaydispatchThreadPool);
					StaticDeferredDisposer.Instance.AddAndNull(ref m_dispatchThreadPool);
					StaticDeferredDisposer.Instance.AddAndNull(ref m_asyncDispatchThreadPool);
					StaticDeferredDisposer.Instance.AddAndNull(ref m_bytesDispatchThreadPool);
					StaticDeferredDisposer.Instance.AddAndNull(ref m_sendQueueThreadPool);
					StaticDeferredDisposer.Instance.AddAndNull(ref m_streamingQueueThreadPool);
				}
				catch (Exception exception)
				{
					if (exceptions == null)
					{
						exceptions = new List<Exception>();
					}
					exceptions.Add(exception);
				}

				try
				{
					ResetNonDisposables();
				}
				catch (Exception exception)
				{
					if (exceptions == null)
					{
						exceptions = new List<Exception>();
					}
					exceptions.Add(exception);
				}

				try
				{
					await OnStoppedAsync().ConfigureAwait(false);
				}
				catch (Exception exception)
				{
					if (exceptions == null)
					{
						exceptions = new List<Exception>();
					}
					exceptions.Add(exception);
				}

				if (exceptions != null)
				{
					throw exceptions.Count == 1 ? exceptions[0] : new AggregateException(exceptions);
				}
			}
		}

		/// <summary>
		/// Clearing encoders, handlers, factories and services gives a ConnectAsync made from a
		/// StoppedAsync handler a cleanly unstarted client. Unfreezing the options lets them be
		/// changed again.
		/// </summary>
		private void ResetNonDisposables()
		{
			// Put resettable variables back to default state:
			try
			{
				// Per logic that if ConnectAsync inside event handler would reenter immediately ... give them unstarted state.
				m_encoder = null;
				m_decoder = null;
				m_messageId = 0;
				m_resultHandlers = null;
				m_proxyFactories = null;
				m_rpcServices = null;
				m_options.IsReadOnly = false;

				// Clearing this is why RestartAsync and RestartedAsyncHandlers save and restore
				// the subscribers around a stop.
				RestartedAsync = null;
			}
			catch (Exception exception)
			{
				try
				{
					Log.Rpc.TraceError(new TC(m_tcms, 1952), "RpcClient.ResetNonDisposables - Error: {0}", exception);
				}
				catch
				{ }
			}
		}
		#endregion

		#region Call Cancellation

		public IEnumerable<IRpcCall> EnumerateCalls()
		{
			// Reads the field once; enumeration then runs lazily over the concurrent dictionary,
			// which tolerates changes made while it runs.
			var copy = m_resultHandlers;
			return copy == null
				? Enumerable.Empty<IRpcCall>()
				: copy.Select(pair => pair.Value);
		}

		/// <summary>
		/// Returns how many calls this request cancelled. Calls that had already completed are not
		/// counted, and a stopped client returns 0.
		/// </summary>
		public int CancelCalls()
		{
			var copy = m_resultHandlers;
			if (copy == null) return 0;
			int count = 0;
			foreach (var pair in copy)
			{
				if (pair.Value.TrySetCanceled())
				{
					++count;
				}
			}
			return count;
		}
		#endregion

		#region Pretty print stuff

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void PrettyPrintThreadPools(StringBuilder sb)
		{
			// Builds a bracketed list in the order S, A, O, B, skipping pools that return null.
			// With only S="2" and B="1" it appends "  [TP: S=2, B=1]"; the two leading spaces
			// appear only when S is present.
			var start = sb.Length;
			var threads = m_dispatchThreadPool.PrettyPrintThreads();
			if (threads != null)
			{
				sb.Append("  [TP: ");
				sb.Append("S=");
				sb.Append(threads);
			}
			threads = m_asyncDispatchThreadPool.PrettyPrintThreads();
			if (threads != null)
			{
				if (sb.Length > start)
				{
					sb.Append(", ");
				}
				else
				{
					sb.Append("[TP: ");
				}
				sb.Append("A=");
				sb.Append(threads);
			}
			threads = m_oneWaydispatchThreadPool.PrettyPrintThreads();
			if (threads != null)
			{
				if (sb.Length > start)
				{
					sb.Append(", ");
				}
				else
				{
					sb.Append("[TP: ");
				}
				sb.Append("O=");
				sb.Append(threads);
			}
			threads = m_bytesDispatchThreadPool.PrettyPrintThreads();
			if (threads != null)
			{
				if (sb.Length > start)
				{
					sb.Append(", ");
				}
				else
				{
					sb.Append("[TP: ");
				}
				sb.Append("B=");
				sb.Append(threads);
			}
			// The closing bracket is added only when at least one pool printed something.
			if (sb.Length > start)
			{
				sb.Append(']');
			}
		}
		#endregion

		#region Dispose (Protected Disposal)
		protected bool IsDisposed { [MethodImpl(MethodImplOptions.AggressiveInlining)]get { return m_isDisposed; } }
		private bool m_isDisposed;

		/// <summary>
		/// Finalization is suppressed even if Dispose(true) throws.
		/// </summary>
		public void Dispose()
		{
			try
			{
				Dispose(true);
			}
			finally
			{
				GC.SuppressFinalize(this);
			}
		}

		~RpcClient()
		{
			// The finalizer only sets the disposed flag; the stop and reset steps run only when
			// disposing is true.
			Dispose(false);
		}

		/// <summary>
		/// Marks the client disposed exactly once. When disposing, it synchronously waits for a
		/// stop if the client is started or a stop is still running, then resets the stop task to a
		/// completed false so a later connect can restart it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			try
			{
				lock (ThisLock)
				{
					if (m_isDisposed) return;
					m_isDisposed = true;
				}
			}
			catch (Exception exception)
			{
				try
				{
					Log.Rpc.TraceError(new TC(m_tcms, 2114), "DatagramClient.Dispose - Error: {0}", exception);
				}
				catch
				{ }
			}

			if (disposing)
			{
				try
				{
					Task task = null;
					lock (ThisLock)
					{
						if (m_internalStopAsyncTask == null ||
						    m_internalStopAsyncTask.Status < TaskStatus.RanToCompletion)
						{
							// StopAsync runs on a pool thread, and its task is waited on only
							// after the lock is released.
							task = Task.Run(() => StopAsync());
						}
					}
					task?.ConfigureAwait(false).GetAwaiter().GetResult();
				}
				catch (Exception exception)
				{
					try
					{
						Log.Rpc.TraceError(new TC(m_tcms, 2135), "DatagramClient.Dispose - Error: {0}", exception);
					}
					catch
					{ }
				}
				try
				{
					lock (ThisLock)
					{
						// Prepare for next to Start Async ...
						m_internalStopAsyncTask = Task.FromResult(false);
					}
				}
				catch (Exception exception)
				{
					try
					{
						Log.Rpc.TraceError(new TC(m_tcms, 2149), "DatagramClient.Dispose - Error: {0}", exception);
					}
					catch
					{ }
				}
			}
		}
		#endregion
		#endregion

		#region Connect ResultHandler

		/// <summary>
		/// Serves as the transport's handler during the handshake. Its own task completes with null
		/// once the accept packet is decoded, and fails on a decode error or disconnect. Datagrams
		/// that come later are held until the real connection is known.
		/// </summary>
		internal sealed class ConnectHandler : TaskCompletionSource<Object>, IDatagramHandler
		{
			/// <summary>
			/// Its result is the handler that later datagrams are forwarded to: the RpcConnection
			/// on success, null on failure.
			/// </summary>
			private readonly TaskCompletionSource<IDatagramHandler> m_connectionTcs =
				new TaskCompletionSource<IDatagramHandler>();

			private readonly Func<ReceiveStream, RpcPacket> m_getAcceptPacket;
			private readonly RpcClient m_owner;
			/// <summary>
			/// ConnectExAsync reads these fields directly: the accept packet for the connection id
			/// and accept data, and the exception to rethrow at its checkpoints.
			/// </summary>
			public RpcPacket AcceptPacket;
			public Exception DisconnectedException;

			public ConnectHandler(RpcClient owner, Func<ReceiveStream, RpcPacket> getAcceptPacket)
			{
				m_owner = owner;
				m_getAcceptPacket = getAcceptPacket;
			}

			public void SetConnection(IDatagramHandler connection)
			{
				// Uses SetResult, which throws if a result is already set, so it must run once,
				// before any SetNoConnection.
				m_connectionTcs.SetResult(connection);
			}

			public void SetNoConnection()
			{
				m_connectionTcs.TrySetResult(null);
			}

			bool IDatagramHandler.IsClient
			{
				get { return true; }
			}

			int IDatagramHandler.MaxMessageSize
			{
				get { return m_owner.Options.MaxMessageSize; }
			}

			void IDatagramHandler.DatagramReceived(ReceiveStream receiveStream)
			{
				if (AcceptPacket == null)
				{
					try
					{
						// The accept packet's size counts toward the client's total bytes
						// received.
						Interlocked.Add(ref m_owner.m_transportBytesReceived, receiveStream.GetLength());
						AcceptPacket = m_getAcceptPacket(receiveStream);
						TrySetResult(null);
					}
					catch (Exception exception)
					{
						TrySetException(exception);
					}
				}
				else
				{
					// Datagrams that arrive after the accept packet wait here on Task.Result until
					// SetConnection supplies the connection. They are forwarded, and dropped only
					// when the connect failed.
					m_connectionTcs.Task.Result?.DatagramReceived(receiveStream);
				}
			}

			Task IDatagramHandler.DisconnectedAsync(
				DisconnectedReason reason,
				string closeStatusDescription,
				Exception exceptionCaught)
			{
				// A disconnect with an exception is also recorded in DisconnectedException,
				// because the task may already have completed and ignore TrySetException. A clean
				// close becomes a rejection only while the accept packet is still pending.
				if (exceptionCaught != null)
				{
					DisconnectedException = exceptionCaught;
					TrySetException(exceptionCaught);
				}
				else
				{
					TrySetException(new ConnectionRejectedException("The server closed the connection."));
				}
				return System.Threading.Tasks.Task.CompletedTask;
			}

			void IDatagramHandler.AddBytesSent(long count)
			{
				// Bytes the transport sends during the handshake are added to the owner's total.
				Interlocked.Add(ref m_owner.m_transportBytesSent, count);
			}

			string IDatagramHandler.Tcms
			{
				get { return m_owner.m_tcms; }
			}
		}
		#endregion
	}
}
