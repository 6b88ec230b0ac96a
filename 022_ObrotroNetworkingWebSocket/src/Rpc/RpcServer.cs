/*
 * Extends RpcClient so that it also accepts WebSocket connections, acting as the handler of a
 * WebSocketListener. On accept it picks a subprotocol and raises the accept event. For each new
 * socket it builds a transport and connection, sends a connect reply carrying a fresh connection
 * id, registers the connection, and raises the connecting and connected events. Disconnect
 * callbacks remove the connection from the table and raise client or server events, depending on
 * which side the connection is. Stopping detaches and disposes the listener after the base stop;
 * restarting captures the prefixes, stops, disposes and starts again on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Rpc
{
	public class RpcServer: RpcClient, IWebSocketListenerHandler
	{
		private WebSocketListener m_webSocketListener;
		/// <summary>
		/// Splitting on both comma and space turns "a, b" into "a", "" and "b"; the empty entry
		/// never matches a subprotocol name.
		/// </summary>
		private static readonly char[] CommaSeparator = new[] { ',', ' ' };

		public IEnumerable<String> Prefixes
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_webSocketListener?.Prefixes; }
		}

		public Int32 ListenerThreads
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_webSocketListener == null ? 0 : m_webSocketListener.ListenerThreads; }
		}

		public event AsyncEventHandler<RpcServerAcceptConnectionEventArgs> ServerAcceptConnectionAsync;
		public event AsyncEventHandler<RpcServerConnectedEventArgs> ServerConnectingAsync;
		public event AsyncEventHandler<RpcServerConnectedEventArgs> ServerConnectedAsync;
		public event AsyncEventHandler<RpcServerDisconnectedEventArgs> ServerDisconnectingAsync;
		public event AsyncEventHandler<RpcServerDisconnectedEventArgs> ServerDisconnectedAsync;

		public RpcServer(RpcOptions rpcOptions = null)
			: base(rpcOptions)
		{
		}

		public Task StartServerAsync(params string[] prefixes)
		{
			return StartServerAsync(0, prefixes);
		}

		public async Task StartServerAsync(Int32 listenerThreads, params string[] prefixes)
		{
			// The base client is started before the listener. The lock allows one listener per
			// server, so a second start throws.
			await EnsureStartedAsync().ConfigureAwait(false);

			lock (ThisLock)
			{
				if (m_webSocketListener != null)
					throw new InvalidOperationException("Listener already started.");

				m_webSocketListener = new WebSocketListener(this, listenerThreads);
				// A count of 0 leaves the count chosen by the listener constructor untouched.
				if (listenerThreads != 0)
					m_webSocketListener.ListenerThreads = listenerThreads;
				m_webSocketListener.Start(prefixes);
			}
		}

		public override async Task RestartAsync()
		{
			using var functionLogger = Log.Rpc.TraceEntryExit();

			if (IsDisposed)
			{
				Log.Rpc.TraceWarning("RpcServer.RestartAsync - Already disposed. Restart cancelled.");
				return;
			}

			// The prefixes are captured before stopping, because InternalStopAsync clears
			// m_webSocketListener.
			String[] prefixes = m_webSocketListener.Prefixes.CollectionToVector();
			// The stop below clears RestartedAsync; the subscribers are restored before OnRestartedAsync.
			var restartedAsync = RestartedAsyncHandlers;

			// Stop errors are swallowed so the restart still goes ahead.
			try { await StopAsync().ConfigureAwait(false); }
			catch { }

			Dispose();

			StaticDeferredDisposer.Instance.Stop(true);
			StaticDeferredDisposer.Instance.Resume();

			// The overload without a thread count passes 0, so a custom listener thread count is
			// not carried over into the restarted server.
			await StartServerAsync(prefixes).ConfigureAwait(false);
			RestartedAsyncHandlers = restartedAsync;
			await OnRestartedAsync().ConfigureAwait(false);
		}

		protected virtual HttpListener CreateHttpListener()
		{
			return new HttpListener();
		}

		HttpListener IWebSocketListenerHandler.CreateHttpListener()
		{
			return CreateHttpListener();
		}

		async Task IWebSocketListenerHandler.ServerAcceptConnectionAsync(RpcServerAcceptConnectionEventArgs acceptConnectionEventArgs)
		{
			// The header holds the client's offered subprotocols. When it is absent, no
			// subprotocol is selected and m_bytesEnabled is left as it was.
			String addressFamily = acceptConnectionEventArgs.Context.Request.Headers["Sec-WebSocket-Protocol"];
			if (addressFamily != null)
			{
				String[] protocols = addressFamily.Split(CommaSeparator);

				String prefSubProtocol, otherSubProtocol;
				// The configured mode is preferred, and the other protocol is the fallback even if
				// the client did not offer it. For example, with bytes enabled and only
				// RpcSubProtocol offered, RpcSubProtocol is selected and m_bytesEnabled becomes
				// false.
				if (m_options.m_bytesEnabled)
				{
					prefSubProtocol = RpcPlusBytesSubProtocol;
					otherSubProtocol = RpcSubProtocol;
				}
				else
				{
					prefSubProtocol = RpcSubProtocol;
					otherSubProtocol = RpcPlusBytesSubProtocol;
				}

				if (protocols.Contains(prefSubProtocol, StringComparer.Ordinal))
				{
					acceptConnectionEventArgs.SelectedSubProtocol = prefSubProtocol;
					// m_bytesEnabled is a field of this server instance and is rewritten on every
					// accept that carries the header.
					m_bytesEnabled = m_options.m_bytesEnabled;
				}
				else
				{
					acceptConnectionEventArgs.SelectedSubProtocol = otherSubProtocol;
					m_bytesEnabled = !m_options.m_bytesEnabled;
				}
			}

			await OnServerAcceptConnectionAsync(acceptConnectionEventArgs).ConfigureAwait(false);
		}

		async Task IWebSocketListenerHandler.HandleNewConnectionAsync(RpcServerAcceptConnectionEventArgs acceptConnectionEventArgs, WebSocketContext webSocketContext)
		{
			RpcWebSocketTransport webSocketTransport = CreateTransport(webSocketContext.WebSocket);
			try
			{
				// A fresh GUID string serves as the connection id, as the gateway header, and as
				// the key in m_connections.
				String connectionId = Guid.NewGuid().ToString();
				webSocketTransport.InitGatewayHeader(connectionId);

				var newConnection = new RpcConnection(this, isClient: false, connectionId, webSocketTransport);

				var sendStream = new SendStream();
				try
				{
					RpcPacket connectReply = new RpcPacket
					{
						ConnectReply = new RpcConnectReply
						{
							ConnectionId = connectionId,
							AcceptData = acceptConnectionEventArgs.AcceptData
						}
					};

					// The reply is encoded and sealed now, but it is queued only after the
					// connection is registered.
					m_encoder.Encode(sendStream, connectReply);
					sendStream.Seal();

					if (m_options.m_dumpSerialization)
					{
						var traceValue = m_encoder.ToText(connectReply);
						Log.Rpc.TraceVerbose("RpcServer.HandleNewConnectionAsync - Sending connect reply:\n{0}", traceValue);
					}

					// Incoming datagrams are routed to the new connection, and the transport
					// starts before the connecting event is raised.
					webSocketTransport.DatagramHandler = newConnection;
					webSocketTransport.Start();

					var connectedEventArgs = new RpcServerConnectedEventArgs(newConnection, acceptConnectionEventArgs, webSocketContext);
					await OnServerConnectingAsync(connectedEventArgs).ConfigureAwait(false);

					// Registering first and then queuing the reply means the client receives its
					// connection id only once the server can find the connection in its table.
					AddConnection(connectedEventArgs);
					((IRpcWebSocketTransport)webSocketTransport).EnqueueStream(sendStream);
					await OnServerConnectedAsync(connectedEventArgs).ConfigureAwait(false);
				}
				catch (Exception exception)
				{
					// A NullReferenceException on an already closing transport is logged as a
					// disconnect instead of with the full exception text.
					Boolean gotDisconnected = webSocketTransport.IsClosedOrClosing && (exception is NullReferenceException);
					sendStream.Cleanup();
					// The unsent reply's buffers are released and the connection is closed with
					// the exception's type name as its description, then the error is rethrown to
					// the outer handler.
					await newConnection.DisconnectAsync(DisconnectedReason.ErrorAcceptingConnection, WebSocketTransport.DefaultCloseTimeout, exception.GetType().Name).ConfigureAwait(false);
					Log.Rpc.TraceError("RpcServer.HandleNewConnectionAsync - Error: {0}", gotDisconnected ? "Got disconnected" : exception.ToString());
					throw;
				}
			}
			catch (Exception exception)
			{
				// If the server was disposed meanwhile, the transport is closed directly and an
				// ObjectDisposedException replaces the original error.
				if (IsDisposed)
				{
					try { await webSocketTransport.CloseAsync(DisconnectedReason.ErrorAcceptingConnection, exception.GetType().Name).ConfigureAwait(false); }
					catch { }
					throw new ObjectDisposedException(GetType().FullName);
				}

				Log.Rpc.TraceError("RpcServer.HandleNewConnectionAsync - Error: {0}", exception);
				throw;
			}
		}

		/// <summary>
		/// TryAdd does not overwrite an existing entry with the same id; the connection is told it
		/// is connected after the insert either way.
		/// </summary>
		private void AddConnection(RpcServerConnectedEventArgs eventArgs)
		{
			RpcConnection connection = eventArgs.Connection;
			m_connections.TryAdd(connection.ConnectionId, connection);
			connection.OnConnected(eventArgs);
		}

		protected virtual async Task OnServerAcceptConnectionAsync(RpcServerAcceptConnectionEventArgs eventArgs)
		{
			using var functionLogger = Log.Rpc.TraceEntryExit();

			// Copying the event to a local keeps a concurrent unsubscribe from nulling it between
			// the check and the call. Subscriber errors are logged unless disposed, and are not
			// passed on, so they cannot abort the accept.
			var accepted = ServerAcceptConnectionAsync;
			if (accepted != null)
			{
				try { await accepted.InvokeAsync(eventArgs).ConfigureAwait(false); }
				catch (Exception exception) { if (!IsDisposed) Log.Rpc.TraceError("RpcServer.OnServerAcceptConnectionAsync - Error: {0}", exception); }
			}
		}

		protected virtual async Task OnServerConnectingAsync(RpcServerConnectedEventArgs eventArgs)
		{
			var connecting = ServerConnectingAsync;
			if (connecting != null)
			{
				try { await connecting.InvokeAsync(eventArgs).ConfigureAwait(false); }
				catch (Exception exception) { if (!IsDisposed) Log.Rpc.TraceError("RpcServer.OnServerConnectingAsync - Error: {0}", exception); }
			}
		}

		protected virtual async Task OnServerConnectedAsync(RpcServerConnectedEventArgs eventArgs)
		{
			using var functionLogger = Log.Rpc.TraceEntryExit();

			var connected = ServerConnectedAsync;
			if (connected != null)
			{
				try { await connected.InvokeAsync(eventArgs).ConfigureAwait(false); }
				catch (Exception exception) { if (!IsDisposed) Log.Rpc.TraceError("RpcServer.OnServerConnectedAsync - Error: {0}", exception); }
			}
		}

		/// <summary>
		/// The server also acts as a client, so each connection's IsClient flag chooses which event
		/// family to raise.
		/// </summary>
		internal override async Task OnDisconnectingAsync(RpcConnection rpcConnection, DisconnectedReason reason, String closeStatusDescription, Exception exceptionCaught)
		{
			using var functionLogger = Log.Rpc.TraceEntryExit();

			if (rpcConnection.IsClient)
				await OnClientDisconnectingAsync(new RpcClientDisconnectedEventArgs(rpcConnection, reason, closeStatusDescription, exceptionCaught)).ConfigureAwait(false);
			else
				await OnServerDisconnectingAsync(new RpcServerDisconnectedEventArgs(rpcConnection, reason, closeStatusDescription, exceptionCaught)).ConfigureAwait(false);
		}

		protected virtual async Task OnServerDisconnectingAsync(RpcServerDisconnectedEventArgs eventArgs)
		{
			var disconnecting = ServerDisconnectingAsync;
			if (disconnecting != null)
			{
				try { await disconnecting.InvokeAsync(eventArgs).ConfigureAwait(false); }
				catch (Exception exception) { if (!IsDisposed) Log.Rpc.TraceError("RpcServer.ServerDisconnectingAsync - Error: {0}", exception); }
			}
		}

		internal override async Task OnDisconnectedAsync(RpcConnection rpcConnection, DisconnectedReason reason, String closeStatusDescription, Exception exceptionCaught)
		{
			// The connection leaves the table before the disconnected events run.
			m_connections.TryRemove(rpcConnection.ConnectionId, out RpcConnection _);

			if (rpcConnection.IsClient)
				await OnClientDisconnectedAsync(new RpcClientDisconnectedEventArgs(rpcConnection, reason, closeStatusDescription, exceptionCaught)).ConfigureAwait(false);
			else
				await OnServerDisconnectedAsync(new RpcServerDisconnectedEventArgs(rpcConnection, reason, closeStatusDescription, exceptionCaught)).ConfigureAwait(false);
		}

		protected virtual async Task OnServerDisconnectedAsync(RpcServerDisconnectedEventArgs eventArgs)
		{
			var disconnected = ServerDisconnectedAsync;
			if (disconnected != null)
			{
				try { await disconnected.InvokeAsync(eventArgs).ConfigureAwait(false); }
				catch (Exception exception) { if (!IsDisposed) Log.Rpc.TraceError("RpcServer.OnServerDisconnectedAsync - Error: {0}", exception); }
			}
		}

		protected override async Task InternalStopAsync(TimeSpan timeout)
		{
			// Each step gets the time left from one shared tracker, with MinTimeLeft set to one
			// second.
			var timeoutTracker = new TimeoutTracker(timeout) { MinTimeLeft = Constants.TimeSpanOneSecond };
			List<Exception> exceptionList = null;

			// Takes the listener and clears the field in one step, so a second concurrent stop
			// finds null and only runs the base stop.
			WebSocketListener webSocketListener = Interlocked.CompareExchange(ref m_webSocketListener, null, m_webSocketListener);
			if (webSocketListener != null)
			{
				// The handler is detached first so the listener stops calling back into the server
				// while it shuts down.
				webSocketListener.SetHandler(null);

				// Connections are stopped through the base before the listener is disposed; errors
				// from either step are collected so the second step still runs.
				try { await base.InternalStopAsync(timeoutTracker.TimeLeft).ConfigureAwait(false); }
				catch (Exception exception) { (exceptionList ?? (exceptionList = new List<Exception>())).Add(exception); }

				try
				{
					// Give internal request handlers a chance to complete outstanding work
					await StaticThreadPoolDeferredScheduler.Instance.Delay(TimeSpan.FromMilliseconds(250d)).ConfigureAwait(false);

					// The listener's Dispose runs on the thread pool.
					await Task.Run(webSocketListener.Dispose).ConfigureAwait(false);
				}
				catch (Exception exception) { (exceptionList ?? (exceptionList = new List<Exception>())).Add(exception); }

				// One error is rethrown as it is; two are wrapped in an AggregateException.
				if (exceptionList != null)
					throw (exceptionList.Count == 1 ? exceptionList[0] : new AggregateException(exceptionList));

				webSocketListener = null;
				exceptionList = null;
			}
			else
				await base.InternalStopAsync(timeoutTracker.TimeLeft).ConfigureAwait(false);
		}
	}
}
