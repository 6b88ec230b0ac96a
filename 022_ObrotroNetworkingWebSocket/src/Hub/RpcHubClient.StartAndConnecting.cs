/*
 * Part of RpcHubClient that raises the hub's connection and byte events, starts the client lazily
 * and registers incoming connections. Every event raiser catches handler exceptions and logs them,
 * unless the client is disposed. EnsureStartedAsync treats a non-null m_internalStopAsyncTask as
 * "stopped". It waits for that task, clears it through MarkAsStarted, registers the hub proxy and
 * service, and copies hub options into the RPC options. For each new connection, the connecting
 * callback builds an RpcHubConnection, indexes it by host id (replacing any older one) and stores
 * it on the accept tag. The connected callback then reads it back from that tag, so it relies on
 * the connecting callback having run first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Hub
{
	public partial class RpcHubClient : IDisposable, IHaveRpcRequestReplyInspectors, IHaveRpcInspectorsCallerSide, IHaveRpcInspectorsDispatchSide
	#region RpcHubClient.cs
	{
		/// <summary>
		/// A failing subscriber is logged rather than propagated to the caller.
		/// </summary>
		protected virtual void OnVirtualConnectionsAdded(RpcHubVirtualConnectionsAddedEventArgs eventArgs)
		{
			using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnVirtualConnectionsAdded"))
			{
				// The delegate is copied to a local, so a concurrent unsubscribe between the null
				// check and the invoke cannot cause a null call.
				var projector = VirtualConnectionsAdded;
				if (projector != null)
				{
					try
					{
						projector?.Invoke(this, eventArgs);
					}
					catch (Exception exception)
					{
						if (!IsDisposed)
						{
							Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnVirtualConnectionsAdded - Error: {0}", exception);
						}
					}
				}
			}
		}

		protected virtual void OnVirtualConnectionsRemoved(RpcHubVirtualConnectionsRemovedEventArgs eventArgs)
		{
			using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.OnVirtualConnectionsRemoved"))
			{
				var projector = VirtualConnectionsRemoved;
				if (projector != null)
				{
					try
					{
						projector?.Invoke(this, eventArgs);
					}
					catch (Exception exception)
					{
						if (!IsDisposed)
						{
							Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnVirtualConnectionsRemoved - Error: {0}", exception);
						}
					}
				}
			}
		}

		/// <summary>
		/// Both conversions forward to the inner RPC client with the hub connection's underlying
		/// connection. A subclass can override them to map results differently per hub connection.
		/// </summary>
		protected virtual object ConvertExceptionToResult(RpcHubConnection rpcHubConnection, Exception exception)
		{
			return m_rpcClient.InternalConvertExceptionToResult(rpcHubConnection.Connection, exception);
		}

		protected virtual Exception ConvertResultToException(RpcHubConnection rpcHubConnection, object result)
		{
			return m_rpcClient.InternalConvertResultToException(rpcHubConnection.Connection, result);
		}

		/// <summary>
		/// Raised synchronously on the calling thread without entry/exit tracing. Handler errors
		/// are logged, not rethrown.
		/// </summary>
		protected internal virtual void OnBytesReceived(RpcHubConnection rpcHubConnection, Stream stream)
		{
			var projector = BytesReceived;
			if (projector != null)
			{
				try
				{
					projector?.Invoke(this, new RpcHubBytesReceivedEventArgs(rpcHubConnection, stream));
				}
				catch (Exception e)
				{
					if (!IsDisposed)
					{
						Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.OnBytesReceived - Error: {0}", e);
					}
				}
			}
		}
	}
	#endregion

	#region RpcHubClient
	public partial class RpcHubClient
	{
		/// <summary>
		/// Returns at once when already started. Otherwise it does the start work on a thread-pool
		/// thread and re-checks under the lock, since another caller may have started the client in
		/// between.
		/// </summary>
		protected virtual Task EnsureStartedAsync()
		{
			lock (ThisLock)
			{
				if (m_internalStopAsyncTask is null)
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
						if (m_internalStopAsyncTask is null)
						{
							return Task.CompletedTask;
						}

						// Blocks under the lock until the previous stop finishes. Its result marks
						// a restart, which forces the encoders factory to be recreated below.
						bool isRestarting = m_internalStopAsyncTask.ConfigureAwait(false).GetAwaiter().GetResult();

						// After this the stop task is null, so later calls take the fast path at
						// the top.
						MarkAsStarted();

						using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.BeforeStartAsync"))
						{
							// The connected-clients average is recreated on every start.
							m_connectedClients = new MovingAverage(10);
							// Registers a proxy for calling the server and a service the server
							// calls back, each under its fixed service id.
							AddProxies(new RpcProxy[]
							{
								new RpcProxy<IRpcHubServer>() { m_serviceId = RpcHubServerServiceId }
							});
							AddServices(new RpcService[]
							{
								new RpcService<IRpcHubClient, RpcHubClientTarget>() { m_serviceId = RpcHubClientServiceId },
							});

							// This race is fine. There is the possibility of overriding explicitly set m_rpcOptions.[SendMultipleAcks, MaxBatchSize, MaxPending], but we
							// would have to lock anyway. This is way simpler.
							m_rpcOptions.BytesEnabled = m_options.BytesEnabled;
							m_rpcOptions.MaxBatchSize = m_options.MaxBatchSize;
							m_rpcOptions.MaxPendingAcks = m_options.MaxPendingAcks;
							m_rpcOptions.SendMultipleAcks = m_options.SendMultipleAcks;
							m_rpcOptions.DumpSerialization = m_options.DumpSerialization;

							// Chosen only when no pool was supplied. -1 uses the shared CLR pool,
							// 0 an unbounded pool, and any other value a bounded pool. For
							// example, MaxDispatchConcurrency 4 gives a bounded pool of 4 threads
							// with the configured idle time.
							if (m_rpcOptions.DispatchThreadPool is null)
							{
								if (m_options.MaxDispatchConcurrency == -1)
								{
									m_rpcOptions.DispatchThreadPool = StaticClrDispatchThreadPool.Instance;
								}
								else if (m_options.MaxDispatchConcurrency == 0)
								{
									m_rpcOptions.DispatchThreadPool = DefaultUnbondedDispatchThreadPool.GetInstance();
								}
								else
								{
									m_rpcOptions.DispatchThreadPool = DefaultBondedDispatchThreadPool.GetInstance(m_options.MaxDispatchConcurrency, m_options.MaxDispatchThreadIdleTime);
								}
							}

							if (m_options.FavorSynchronousOutbound)
							{
								// Using the Dispatch pool (which contains just one thread and no work stealing as the Xpm session is serialized) for everything,
								// so the same dispatcher thread that invokes the client / server hub method does the respond.
								// If we can disconnect streams to/from a given pool, then we could assign the dispatcher thread only to that RPC hub.
								if (m_options.MaxDispatchConcurrency >= 0 || m_rpcOptions.DispatchThreadPool is not null)
								{
									// The pools are reassigned only when they are not already the
									// same pool, so a restart does not add references again. The
									// two AddRef calls cover the send queue and the streaming
									// queue as new holders of a ref-counted dispatch pool.
									if (m_rpcOptions.StreamingQueueThreadPool != m_rpcOptions.SendQueueThreadPool || m_rpcOptions.SendQueueThreadPool != m_rpcOptions.DispatchThreadPool)
									{
										m_rpcOptions.SendQueueThreadPool = m_rpcOptions.DispatchThreadPool;
										m_rpcOptions.StreamingQueueThreadPool = m_rpcOptions.DispatchThreadPool;
										if (m_rpcOptions.DispatchThreadPool is IRefCountedDisposable refCountedDispatchPool)
										{
											refCountedDispatchPool.AddRef();
											refCountedDispatchPool.AddRef();
										}
									}
								}
							}

							// A restart always rebuilds the encoders factory, even when one is
							// already set.
							if (m_rpcOptions.EncodersFactory is null || isRestarting)
							{
								using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.EnsureStartedAsync - Calling CreateDefaultEncodersFactory... [EncodersFactory {0} null] [isRestarting={1}]", m_rpcOptions.EncodersFactory is null ? "==" : "!=", isRestarting))
								{
									// Called Async because it can use a thread
									m_rpcOptions.CreateDefaultEncodersFactory(m_options.UseJsonEncoding, m_options.CompressionLevel);
								}
							}
							else
							{
								Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubClient.EnsureStartedAsync - CreateDefaultEncodersFactory skipped because [Options.EncodersFactory != null && isRestarting == false]");
							}
						}
					}

					return Task.CompletedTask;
				}
				catch
				{
					// Dispose if starting throws. This is not hit inside another lock block, so this is all synchronized
					Dispose();
					// Rethrown after disposal so the returned task faults with the start error.
					throw;
				}
			});
		}

		/// <summary>
		/// Returns true if the client was disposed before being started, false otherwise.
		/// </summary>
		protected bool MarkAsStarted()
		{
			// Throws if already started (null stop task) or if the stop task did not run to
			// completion. A disposed instance is revived: the flag is cleared and it is
			// re-registered for finalization.
			bool wasDisposed = false;
			lock (ThisLock)
			{
				if (m_internalStopAsyncTask is null)
				{
					throw new InvalidOperationException(Resources.MainResources.DatagramClient_Exception_AlreadyStarted);
				}

				if (m_internalStopAsyncTask.Status != TaskStatus.RanToCompletion)
				{
					throw new InvalidOperationException(Resources.MainResources.DatagramClient_Exception_StopAsyncInProgress);
				}

				if (m_isDisposed)
				{
					wasDisposed = true;
					m_isDisposed = false;
					// Might not be disposed anymore
					GC.ReRegisterForFinalize(this);
				}

				m_internalStopAsyncTask = null;
			}
			return wasDisposed;
		}

		private Task RpcClient_ClientConnectingAsync(RpcClientConnectedEventArgs eventArgs)
		{
			using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.RpcClient_ClientConnectingAsync"))
			{
				try
				{
					// These casts throw if the tags are not hub types; the catch below logs and
					// rethrows.
					var acceptData = (RpcHubAcceptData)eventArgs.AcceptData;
					{
						var connectEventArgs = (RpcHubClientConnectingEventArgs)eventArgs.ConnectTag;
						var rpcHubConnection = new RpcHubConnection(RpcHubVersionFromString(acceptData.RpcHubVersion), this, eventArgs.Connection, acceptData.HostId, eventArgs.RequestUri, acceptData.ConnectionProperties, connectEventArgs.ConnectSequence, connectEventArgs.ConnectTime);
						eventArgs.Connection.Tag = rpcHubConnection;
						Log.Hub.TraceInformation(new TC(m_tcms), "RpcHubClient.RpcClient_ClientConnectingAsync - [HostId=\"{0}\", ConnectionId=\"{1}\", Uri=\"{2}\"]", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, rpcHubConnection.RequestUri);

						var acceptTag = (RpcHubClientAcceptTag)eventArgs.AcceptTag;
						// The lock keeps the revision counter, the host-id map and the
						// m_connections snapshot consistent. Each accepted connection bumps the
						// revision, so the third connection accepted gets revision 3.
						lock (m_connectionsByHostId)
						{
							acceptTag.ConnectionsRevision = ++m_connectionsRevision;
							// Only one connection is kept per host id. The older one is marked as
							// replaced with the new id and revision, its id is recorded on the
							// accept tag, and it is disconnected in the background.
							if (m_connectionsByHostId.TryGetValue(rpcHubConnection.HostId, out var existingRpcHubConnection))
							{
								m_connectionsByHostId.TryRemove(rpcHubConnection.HostId, out _);
								// The snapshot array is rebuilt so that readers of m_connections,
								// who do not take the lock, never see the removed connection.
								Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(i => i.Value).ToArray());

								existingRpcHubConnection.MarkAsReplaced(rpcHubConnection.ConnectionId, acceptTag.ConnectionsRevision);
								acceptTag.ReplacedConnectionId = existingRpcHubConnection.ConnectionId;
								Log.Hub.TraceWarning(new TC(m_tcms), "RpcHubClient.RpcClient_ClientConnectingAsync - Existing connection found for HostId \"{0}\": [ConnectionId=\"{1}\"] being replaced by: [ConnectionId=\"{2}\"] ConnectionsRevision={3}",
									rpcHubConnection.HostId, acceptTag.ReplacedConnectionId, rpcHubConnection.ConnectionId, acceptTag.ConnectionsRevision);

								// DO NOT 'AWAIT'
								//+ do not await here because it's inside a 'lock'
								Task.Run(() => existingRpcHubConnection.Connection.DisconnectAsync(DisconnectedReason.LocalClose, m_options.SendTimeout))
									.ContinueWith(task =>
									{
										try
										{
											// Wait rethrows a failed disconnect so it can be
											// logged. The continuation also keeps the fault from
											// going unobserved.
											task.Wait();
										}
										catch (Exception exc)
										{
											if (!IsDisposed)
											{
												Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.RpcClient_ClientConnectingAsync - Error attempting to disconnect [{0}]:" + Environment.NewLine + "{1}", existingRpcHubConnection, exc);
											}
										}

									}, TaskScheduler.Default);
							}

							// Any existing entry for this host id was removed above under the same
							// lock, so this add succeeds.
							m_connectionsByHostId.TryAdd(rpcHubConnection.HostId, rpcHubConnection);
							Interlocked.Exchange(ref m_connections, m_connectionsByHostId.Select(i => i.Value).ToArray());
						}

						if (acceptData.Properties is not null)
						{
							// Received properties are handled fire-and-forget, so connecting does
							// not wait on property handlers.
							_ = Task.Run(() => OnPropertiesReceivedOneWayAsync(rpcHubConnection, acceptData.Properties, PropertiesReceivedScenario.OnConnected));
						}

						if (m_serversList is not null)
						{
							// When the server list maps this host id, the listed URI replaces the
							// one used to connect.
							if (m_serversList.TryGetValue(rpcHubConnection.HostId, out var serverUri))
							{
								var oldUri = rpcHubConnection.RequestUri;
								rpcHubConnection.RequestUri = serverUri;
								Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubClient.RpcClient_ClientConnectingAsync - Changing RequestUri from: {0} to: [{1}]", oldUri, rpcHubConnection);
							}
							else
							{
								Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubClient.RpcClient_ClientConnectingAsync - rpcHubConnection.HostId '{0}' not found in m_serversList", rpcHubConnection.HostId);
							}
						}
						else
						{
							Log.Hub.TraceVerbose(new TC(m_tcms), "RpcHubClient.RpcClient_ClientConnectingAsync - m_serversList==null");
						}

						// The connected callback reads the connection from here.
						acceptTag.RpcHubConnection = rpcHubConnection;
					}

					return Task.CompletedTask;
				}
				catch (Exception exception)
				{
					if (!IsDisposed)
					{
						Log.Hub.TraceError(new TC(m_tcms), "RpcHubClient.RpcClient_ClientConnectingAsync - Error: {0}", exception);
					}

					// Rethrown so the RPC client sees the connecting failure.
					throw;
				}
			}
		}

		private async Task RpcClient_ClientConnectedAsync(RpcClientConnectedEventArgs eventArgs)
		{
			using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.RpcClient_ClientConnectedAsync"))
			{
				var acceptTag = (RpcHubClientAcceptTag)eventArgs.AcceptTag;
				// The revision and replaced id computed during connecting are passed through to
				// the connected event.
				await OnClientConnectedAsync(new RpcHubClientConnectedEventArgs(acceptTag.RpcHubConnection, acceptTag.RpcHubClientConnectionAcceptedEventArgs, acceptTag.ConnectionsRevision, acceptTag.ReplacedConnectionId)).ConfigureAwait(false);

				// The gateway reference is set only after connected handlers finish. If several
				// gateway clients connect, the last one to reach this line wins.
				if (acceptTag.RpcHubConnection.IsGatewayClient)
				{
					Interlocked.Exchange(ref m_gatewayConnection, acceptTag.RpcHubConnection);
				}
			}
		}
	}
	#endregion
}
