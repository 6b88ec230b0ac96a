/*
 * Joins a hub server to a mesh of gateway peers, running its own RPC client and server and
 * relaying peer connection changes to the owner's gateway clients. Peers are ordered by ordinal
 * host ID. The client side only dials smaller IDs, and a host calls larger peers just to wake
 * them; those peers reject the call with 409 and fire their timer. Per-group client counts ride on
 * connection checks to feed load totals. A timestamp and host ID held under ThisLock settle which
 * host may rebalance. StartInterGatewayAsync sets the owner that most members rely on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Hub
{
   /// <summary>
   /// One instance per instance name, obtained through GetInterGatewayInstance; the constructor is
   /// protected, so outside code cannot create extra instances directly.
   /// </summary>
   public class RpcHubInterGateway : RpcHubServer
   {
      /// <summary>
      /// Rejection reason sent with the 409 to a smaller-ID caller. WakeUpPeerAsync compares the
      /// caught exception message with this exact text to recognize that its wake-up call reached
      /// the peer.
      /// </summary>
      private const string RpcGatewayServerAcceptConnectionRejectedDescription = "Gateway peer resolved as client instead.";
      /// <summary>
      /// Hub server this gateway serves, set by StartInterGatewayAsync. It supplies rebalance
      /// options and receives virtual connection announcements, so members that read it need that
      /// start call to have happened.
      /// </summary>
      private RpcHubServer m_ownerRpcHubServer;
      private RpcHubInterGatewayOptions m_options;
      /// <summary>
      /// Time and host of the latest rebalance known here, either claimed by this host or received
      /// from a peer; both are read and written under ThisLock. The default DateTime is the minimum
      /// value, so the first interval check in AdvertiseRebalanceIntent always passes.
      /// </summary>
      private DateTime m_lastRebalance;
      private string m_lastRebalanceHostId;

      public RpcHubInterGatewayOptions Options
      {
         get => m_options;
         // Setting also writes base.Options, so the base class and this typed property refer to
         // the same options object.
         protected set => base.Options = m_options = value;
      }

      public RpcHubServer HubServer => m_ownerRpcHubServer;

      /// <summary>
      /// Yields one entry per peer connection that has reported counts, keyed by the peer host ID,
      /// then a final entry with the owner's host ID and this host's live counts. With no reporting
      /// peers, the result holds only that last entry. As an iterator, it reads m_connections only
      /// when enumerated.
      /// </summary>
      public IEnumerable<KeyValuePair<string, IEnumerable<KeyValuePair<string, int>>>> GetLoadSummary()
      {
         foreach (RpcHubConnection connection in m_connections)
         {
            IEnumerable<KeyValuePair<string, int>> gatewayClientsByGroup = connection.GatewayClientsByGroup;
            if (gatewayClientsByGroup != null)
            {
               yield return new KeyValuePair<string, IEnumerable<KeyValuePair<string, int>>>(connection.HostId, gatewayClientsByGroup);
            }
         }

         yield return new KeyValuePair<string, IEnumerable<KeyValuePair<string, int>>>(m_ownerRpcHubServer.HostId, m_connectedClientsByGroup);
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static RpcHubInterGateway GetInterGatewayInstance(string instanceName = "")
      {
         return GetInstance(instanceName, () => new RpcHubInterGateway(instanceName));
      }

      /// <summary>
      /// Count of this host's gateway clients per rebalance group, seeded to 0 for each configured
      /// group at start. It is sent to peers on every connection check and counts as this host's
      /// own load in GetTotalGatewayClients.
      /// </summary>
      internal ConcurrentDictionary<string, int> m_connectedClientsByGroup = new ConcurrentDictionary<string, int>();

      protected RpcHubInterGateway(string instanceName)
         : base(instanceName)
      {
      }

      /// <summary>
      /// Binds this gateway to rpcHubServer and registers the inter-gateway proxy and service. It
      /// then starts the listener and the client loop, and finally wakes peers with larger host
      /// IDs. Throws if the gateway is already bound to a different server, or if any discovered
      /// URI lacks a host ID. Calling again with the same server passes the binding check. It
      /// changes interGatewayOptions in place.
      /// </summary>
      protected internal virtual async Task StartInterGatewayAsync(RpcHubServer rpcHubServer, string hostId, RpcHubGetUrisToConnectTo getInterGatewayUris, RpcHubInterGatewayOptions interGatewayOptions)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.StartInterGatewayAsync"))
         {
            // Only 0 is accepted for this setting, so any other value is overwritten on the
            // caller's options object and a warning is logged.
            if (interGatewayOptions.MaxBaseUrisToConnectTo != 0)
            {
               interGatewayOptions.MaxBaseUrisToConnectTo = 0;
               Log.Hub.TraceWarning(m_tcms, "RpcHubInterGateway.StartInterGatewayAsync - Coerced {0} = {1} because it's the only value supported by {2}.", nameof(interGatewayOptions.MaxBaseUrisToConnectTo), 0, nameof(RpcHubInterGateway));
            }

            lock (ThisLock)
            {
               if (m_ownerRpcHubServer != null && !ReferenceEquals(m_ownerRpcHubServer, rpcHubServer))
               {
                  throw new InvalidOperationException("Already associated to a hub server.");
               }

               m_ownerRpcHubServer = rpcHubServer;
            }

            try
            {
               // Each rebalance group starts at zero so later count lookups find a key; TryAdd
               // keeps an existing count if the group is already present. Errors here are logged
               // and start-up continues, unless the gateway has been disposed.
               if (rpcHubServer.Options.RebalanceGroups != null)
               {
                  foreach (KeyValuePair<string, Func<RpcHubConnection, bool>> keyValuePair in rpcHubServer.Options.RebalanceGroups)
                  {
                     // Initialize a counter mapping to 0
                     m_connectedClientsByGroup.TryAdd(keyValuePair.Key, 0);
                  }
               }
            }
            catch (Exception e)
            {
               if (IsDisposed)
               {
                  return;
               }

               Log.Hub.TraceError(m_tcms, "RpcHubInterGateway.StartInterGatewayAsync - Error initializing ConnectedClientsByGroup: {0}", e);
            }

            // Proxy and service share RpcInterGatewayServiceId. Each connection gets its own
            // RpcInterGatewayTarget, bound to the owner hub server, to receive peer calls.
            this.AddProxies(new RpcProxy<IRpcInterGateway> {m_serviceId = RpcInterGatewayServiceId});

            this.AddServices(new RpcService<IRpcInterGateway, RpcInterGatewayTarget>(rpcConnection => new RpcInterGatewayTarget(this.m_ownerRpcHubServer))
            {m_serviceId = RpcInterGatewayServiceId});

            RpcHubUriInfo[] uriInfos;
            try
            {
               // Discovery is called with null. A failure, unless the gateway is disposed, is
               // logged and treated as an empty list, which sends control to the background retry
               // with a null list below.
               IEnumerable<RpcHubUriInfo> arg = await getInterGatewayUris(null).ConfigureAwait(false);
               uriInfos = arg.ToVector();
            }
            catch (Exception e)
            {
               // It can happen that we are disposed between starting the clients/server or simply the app is shutting down.
               if (IsDisposed)
               {
                  return;
               }

               Log.Hub.TraceError(m_tcms, "RpcHubInterGateway.StartInterGatewayAsync - GetInterGatewayUris failed. Error: {0}", e);
               uriInfos = Array.Empty<RpcHubUriInfo>();
            }

            if (uriInfos.Any(uriInfo => uriInfo.HostId == null))
            {
               throw new InvalidOperationException("The getInterGatewayUris delegate returned invalid data." + nameof(RpcHubUriInfo.HostId) + " are all required to be non-null.");
            }

            if (interGatewayOptions.ListenerThreads == 0)
            {
               // Default listener thread count is a quarter of the processors, at least 2. For
               // example, 16 processors give 4, and 4 processors give max(2, 1) = 2.
               interGatewayOptions.ListenerThreads = Math.Max(2, Environment.ProcessorCount / 4);
            }

            // The server starts before any peer is woken, so a woken peer that dials back finds a
            // listener.
            await StartServerAsync(hostId, interGatewayOptions).ConfigureAwait(false);

            // The client's URI source re-queries discovery on every call and keeps only hosts
            // whose ID sorts ordinally before hostId. Between two peers, only the larger ID
            // therefore dials: host "B" dials "A" but never "C".
            RpcHubGetUrisToConnectTo getRetryInterGatewayUris = async n =>
            {
               IEnumerable<RpcHubUriInfo> retryUriInfos = await getInterGatewayUris(null).ConfigureAwait(false);
               return retryUriInfos.Where(retryUriInfo => string.CompareOrdinal(retryUriInfo.HostId, hostId) < 0);
            };

            await StartClientAsync(hostId, getRetryInterGatewayUris, interGatewayOptions, interGatewayOptions.WaitForFirstClientRun).ConfigureAwait(false);

            if (uriInfos.Length != 0)
            {
               // Wake-up targets are the hosts sorting after hostId. The dictionary compares keys
               // case-insensitively, so IDs that differ only in case collapse to the first one
               // added, although the ordering filter is case-sensitive.
               var wakeUpList = new ConcurrentDictionary<string, RpcHubUriInfo>(StringComparer.OrdinalIgnoreCase);
               foreach (RpcHubUriInfo uriInfo in uriInfos.Where(uriInfo => string.CompareOrdinal(uriInfo.HostId, hostId) > 0))
               {
                  wakeUpList.TryAdd(uriInfo.HostId, uriInfo);
               }

               // WakeUpPeersAsync returns true while any target is still unconfirmed. In that case
               // a long-running background loop keeps retrying, with its count starting at 1
               // because one attempt is already done. The task is started but not awaited.
               if (await WakeUpPeersAsync(wakeUpList).ConfigureAwait(false))
               {
                  Task.Factory.StartNew(() => RetryWakeUpPeersAsync(getInterGatewayUris, wakeUpList, 1), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
               }
            }
            else
            {
               // With no URIs at start, the retry loop begins with a null list and builds it from
               // fresh discovery results.
               Task.Factory.StartNew(() => RetryWakeUpPeersAsync(getInterGatewayUris, null, 0), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
         }
      }

      /// <summary>
      /// Retries waking larger-ID peers, waiting a Fibonacci-growing delay before each pass. A null
      /// wakeUpList is built from a fresh query; a non-null list first drops hosts already in
      /// Connections. The loop ends when the list is empty or a round confirms every target. It
      /// also ends when the shared retryCount hits one of its exact stop values, or when a failure
      /// occurs after disposal.
      /// </summary>
      private async Task RetryWakeUpPeersAsync(RpcHubGetUrisToConnectTo getInterGatewayUris, ConcurrentDictionary<string, RpcHubUriInfo> wakeUpList, int retryCount)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.RetryWakeUpPeersAsync"))
         {
            var fibonacci = new FibonacciTimeSpan();
            for (;;)
            {
               await StaticThreadPoolDeferredScheduler.Instance.Delay(fibonacci.GetNext()).ConfigureAwait(false);
               try
               {
                  if (wakeUpList == null)
                  {
                     // Only hosts sorting after this host are targets. If discovery returns none,
                     // the list stays null, no wake-up is tried, and the pass only advances the
                     // counter.
                     foreach (var retryUriInfo in (await getInterGatewayUris(null).ConfigureAwait(false)).Where(uriInfo => string.CompareOrdinal(uriInfo.HostId, this.m_hostId) > 0))
                     {
                        if (wakeUpList == null)
                        {
                           wakeUpList = new ConcurrentDictionary<string, RpcHubUriInfo>(StringComparer.OrdinalIgnoreCase);
                        }

                        wakeUpList.TryAdd(retryUriInfo.HostId, retryUriInfo);
                     }
                  }
                  else
                  {
                     // Remove any hosts that are already connected
                     foreach (var keyValuePair in this.Connections)
                     {
                        // Connections is keyed by host ID here, as the lookup in WakeUpPeerAsync
                        // also assumes, so connected peers leave the list without another call.
                        wakeUpList.TryRemove(keyValuePair.Key, out _);
                     }
                  }

                  if (wakeUpList != null)
                  {
                     // An empty list means every target is connected or confirmed, so retrying
                     // ends.
                     if (wakeUpList.IsEmpty)
                     {
                        break;
                     }

                     if (!await WakeUpPeersAsync(wakeUpList).ConfigureAwait(false))
                     {
                        break;
                     }
                  }

                  // The post-increment compares the value before adding one. Starting at 1, the
                  // tenth successful pass ends the loop; starting at 0, the eleventh does,
                  // provided no failed pass has moved the counter past 10.
                  if (retryCount++ == 10)
                  {
                     break;
                  }
               }
               catch (Exception e)
               {
                  if (IsDisposed)
                  {
                     return;
                  }

                  // Failed passes share the same counter, and the loop gives up only when the
                  // counter reads exactly 35. Any other failure is logged as a warning, and the
                  // next, longer delay follows.
                  if (retryCount++ == 35)
                  {
                     Log.Hub.TraceError(m_tcms, "RpcHubInterGateway.RetryWakeUpPeersAsync - Last attempt {0} failed. Error: {1}", retryCount, e);
                     break;
                  }

                  Log.Hub.TraceWarning(m_tcms, "RpcHubInterGateway.RetryWakeUpPeersAsync - Attempt {0} failed. Ignoring error: {1}", retryCount, e);
               }
            }
         }
      }

      /// <summary>
      /// Tries every entry concurrently. Each confirmed wake-up removes its own entry, which
      /// ConcurrentDictionary allows during enumeration, so true means at least one peer is still
      /// unconfirmed. Connect errors other than the recognized refusal are swallowed inside each
      /// attempt.
      /// </summary>
      private async Task<bool> WakeUpPeersAsync(ConcurrentDictionary<string, RpcHubUriInfo> wakeUpList)
      {
         await Task.WhenAll(wakeUpList.Select(item => WakeUpPeerAsync(item))).ConfigureAwait(false);

         return !wakeUpList.IsEmpty;

         async Task WakeUpPeerAsync(KeyValuePair<string, RpcHubUriInfo> item)
         {
            RpcHubUriInfo retryUriInfo = item.Value;

            var succeeded = false;
            Log.Hub.TraceEntry(m_tcms, "RpcHubInterGateway.WakeUpPeersAsync - Attempt to wakeup: \"{0}\"", retryUriInfo.HostId);
            try
            {
               RpcConnection retryRpcConnection = null;
               try
               {
                  try
                  {
                     bool connected;
                     // Peers already connected are skipped. The lookup is done under ThisLock.
                     lock (ThisLock)
                     {
                        connected = Connections.ContainsKey(retryUriInfo.HostId);
                     }

                     if (!connected)
                     {
                        // This host's ID is sent in the X-RpcHub-HostId header. A larger peer is
                        // expected to refuse, so exception tracing is turned off for this attempt.
                        var connectOptions = new ConnectOptions
                        {
                           Proxy = DefaultWebProxy,
                           TraceExceptions = false,
                        }.SetRequestHeader("X-RpcHub-HostId", m_hostId);

                        retryRpcConnection = await Owner.ConnectAsync(retryUriInfo.Uri, connectOptions).ConfigureAwait(false);
                     }
                  }
                  catch (Exception e)
                  {
                     // A failure counts as a confirmed wake-up only when it is a refusal with the
                     // exact rejection text and these exact HResults, carries the inner
                     // WebSocketException and WebException chain, and has a message containing
                     // "(409)". Any other failure leaves the entry in the list for a later retry.
                     if (e is ConnectionRejectedException cre && cre.HResult == -2146233088 && cre.Message == RpcGatewayServerAcceptConnectionRejectedDescription)
                     {
                        if (cre.InnerException is WebSocketException {HResult: -2147467259} ex && ex.WebSocketErrorCode == WebSocketError.Success && ex.InnerException is WebException we && we.HResult == -2146233079 && we.Message.Contains("(409)"))
                        {
                           succeeded = true;
                           wakeUpList.TryRemove(retryUriInfo.HostId, out _);
                        }
                     }
                  }
               }
               finally
               {
                  // If the peer accepted instead of refusing, the connection is closed again
                  // because this path exists only to wake the peer. The entry stays unconfirmed.
                  if (retryRpcConnection != null)
                  {
                     await retryRpcConnection.DisconnectAsync().ConfigureAwait(false);
                  }
               }
            }
            finally
            {
               Log.Hub.TraceExit(m_tcms, "RpcHubInterGateway.WakeUpPeersAsync - Attempt to wakeup: \"{0}\". Succeeded={1}", retryUriInfo.HostId, succeeded);
            }
         }
      }

      /// <summary>
      /// Tells a newly connected gateway client about every current peer connection, then tells
      /// each peer about that client, tagged with serverConnectionsRevision. When there are no peer
      /// connections, nothing is sent to anyone.
      /// </summary>
      internal void SendUpdatesForNewGatewayClient(RpcHubConnection newGatewayClientConnection, long serverConnectionsRevision)
      {
         // Works on an array snapshot of the peer connections; the revision sent with the list is
         // read under ThisLock.
         RpcHubConnection[] connections = m_connections;
         long connectionsRevision;
         lock (ThisLock)
         {
            if (connections.Length == 0)
            {
               return;
            }

            connectionsRevision = m_connectionsRevision;
         }

         // Now we notify the new GW client about all our GW peer connections
         var request1 = new RpcGatewayClientUpdateConnectionsRequest
         {
            Revision = connectionsRevision,
            Added = connections.Select(c => new RpcInterGatewayVirtualConnectionInfo(c.HostId, c.ConnectionId, c.RpcHubVersion.ToString(), c.ConnectSequence, c.ConnectTime)),
         };

         // Up to 100 connections are listed in the log one per line; above that, only the count is
         // logged.
         if (connections.Length <= 100)
         {
            Log.Hub.TraceVerbose(m_tcms, "RpcHubServer.SendUpdatesForNewGatewayClient - Updating gateway client: [{0}] with Added: {1} Connection(s): {2},\nConnectionsRevision={3}", newGatewayClientConnection, connections.Length, "\n{\n   " + string.Join(",\n   ", connections.Select(c => "[" + c + "]")) + "\n}",
               connectionsRevision);
         }
         else
         {
            Log.Hub.TraceVerbose(m_tcms, "RpcHubServer.SendUpdatesForNewGatewayClient - Updating gateway client: [{0}] with Added: {1} Connection(s), ConnectionsRevision={2}", newGatewayClientConnection, connections.Length,
               connectionsRevision);
         }

         (newGatewayClientConnection.GetChannel<IRpcGatewayClient>(RpcGatewayClientServiceId)).UpdateConnectionsOneWay(request1);

         // Let's also send this new connection to our peers.
         var request = new RpcInterGatewayUpdateConnectionsRequest
         {
            Revision = serverConnectionsRevision,
            Added = new[] {new RpcInterGatewayVirtualConnectionInfo(newGatewayClientConnection.HostId, newGatewayClientConnection.ConnectionId, newGatewayClientConnection.RpcHubVersion.ToString(), newGatewayClientConnection.ConnectSequence, newGatewayClientConnection.ConnectTime)}
         };

         ForEachConnectionOneWay(peerConnection =>
         {
            Log.Hub.TraceVerbose(m_tcms, "RpcHubServer.SendUpdatesForNewGatewayClient - Updating peer: [{0}] with Added: [{1}], ConnectionsRevision={2}", peerConnection, newGatewayClientConnection, serverConnectionsRevision);
            peerConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).UpdateConnectionsOneWay(request);
         });
      }

      /// <summary>
      /// After the base timer work, asks the owner to rebalance gateway clients once the time since
      /// the sequence start reaches RebalanceInterval and groups are configured. For example, with
      /// a 60 s interval and 75 s elapsed, it rebalances. Errors are logged unless the gateway is
      /// disposed.
      /// </summary>
      protected override async Task OnSequencedTimerAsync(SequencedTimerEventArgs e)
      {
         try
         {
            await base.OnSequencedTimerAsync(e).ConfigureAwait(false);

            TimeSpan elapsedSinceSequenceStart = e.ElapsedSinceSequenceStart;
            Log.Hub.TraceInformation(m_tcms, "RpcHubInterGateway.OnSequencedTimerAsync - ElapsedSinceSequenceStart={0}", elapsedSinceSequenceStart.TotalSeconds);
            if (elapsedSinceSequenceStart >= m_ownerRpcHubServer.Options.RebalanceInterval && m_ownerRpcHubServer.Options.RebalanceGroups != null)
            {
               m_ownerRpcHubServer.RebalanceGatewayClients();
            }
         }
         catch (Exception ex)
         {
            if (IsDisposed)
            {
               return;
            }

            Log.Hub.TraceError(m_tcms, "RpcHubInterGateway.OnSequencedTimerAsync - Error: {0}", ex);
         }
      }

      protected override async Task OnClientConnectingAsync(RpcHubClientConnectingEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.OnClientConnectingAsync"))
         {
            await base.OnClientConnectingAsync(eventArgs).ConfigureAwait(false);
         }
      }

      protected override async Task OnClientConnectingFailedAsync(RpcHubClientConnectingFailedEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.OnClientConnectingFailedAsync"))
         {
            await base.OnClientConnectingFailedAsync(eventArgs).ConfigureAwait(false);
         }
      }

      protected override async Task OnClientConnectionAcceptedAsync(RpcHubClientConnectionAcceptedEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.OnClientConnectionAcceptedAsync"))
         {
            await base.OnClientConnectionAcceptedAsync(eventArgs).ConfigureAwait(false);
         }
      }

      protected override async Task OnClientConnectedAsync(RpcHubClientConnectedEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.OnClientConnectedAsync"))
         {
            await base.OnClientConnectedAsync(eventArgs).ConfigureAwait(false);

            // Once a peer link is up and base handling is done, the owner announces that peer as a
            // virtual server to its own gateway clients.
            m_ownerRpcHubServer.MulticastAddedVirtualServerToAllGatewayClients(eventArgs.Connection);
         }
      }

      protected override async Task OnClientDisconnectedAsync(RpcHubClientDisconnectedEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.OnClientDisconnectedAsync"))
         {
            try
            {
               // The removal is announced before base teardown. Base runs in finally, so a failed
               // announcement cannot skip it.
               m_ownerRpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients(eventArgs.Connection);
            }
            finally
            {
               await base.OnClientDisconnectedAsync(eventArgs).ConfigureAwait(false);
            }
         }
      }

      protected override async Task OnServerAcceptConnectionAsync(RpcHubServerAcceptConnectionEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.OnServerAcceptConnectionAsync"))
         {
            // Peers with smaller host IDs call only to wake this host. They get a 409 with the
            // known text, and the sequenced timer is scheduled to run at once. Callers with equal
            // or larger IDs go through normal acceptance.
            if (string.CompareOrdinal(eventArgs.HostId, this.m_hostId) < 0)
            {
               eventArgs.Reject(409, RpcGatewayServerAcceptConnectionRejectedDescription);
               Log.Hub.TraceInformation(m_tcms, "RpcHubClient.OnServerAcceptConnectionAsync - Wakeup call received");
               await m_sequencedTimer.ScheduleInAsync(TimeSpan.Zero, true, true).ConfigureAwait(false);
               return;
            }

            await base.OnServerAcceptConnectionAsync(eventArgs).ConfigureAwait(false);
         }
      }

      protected override async Task OnServerConnectingAsync(RpcHubServerConnectedEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.OnServerConnectingAsync"))
         {
            await base.OnServerConnectingAsync(eventArgs).ConfigureAwait(false);
         }
      }

      protected override async Task OnServerConnectedAsync(RpcHubServerConnectedEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.OnServerConnectedAsync"))
         {
            await base.OnServerConnectedAsync(eventArgs).ConfigureAwait(false);

            // Same announcement as for client-side links, so the owner's gateway clients learn of
            // peers whichever side opened the connection.
            m_ownerRpcHubServer.MulticastAddedVirtualServerToAllGatewayClients(eventArgs.Connection);
         }
      }

      protected override async Task OnServerDisconnectedAsync(RpcHubServerDisconnectedEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.OnServerDisconnectedAsync"))
         {
            try
            {
               m_ownerRpcHubServer.MulticastRemovedVirtualServerToAllGatewayClients(eventArgs.Connection);
            }
            finally
            {
               await base.OnServerDisconnectedAsync(eventArgs).ConfigureAwait(false);
            }
         }
      }

      /// <summary>
      /// Both internal endpoints use gateway transports and forward by connection ID into the
      /// owner's server connections.
      /// </summary>
      protected override RpcClient CreateInternalRpcClient()
      {
         return new InterGatewayRpcClient(this, m_rpcOptions);
      }

      protected override RpcServer CreateInternalRpcServer()
      {
         return new InterGatewayRpcServer(this, m_rpcOptions);
      }

      /// <summary>
      /// Sends DispatchFailed for connectionId back over the link the message arrived on. Errors
      /// are logged unless the gateway is disposed.
      /// </summary>
      internal void PropagateGatewayDestinationNotFound(RpcHubConnection interGatewayConnection, string connectionId)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.PropagateGatewayDestinationNotFound - From: [{0}], ConnectionId=\"{1}\"", interGatewayConnection, connectionId))
         {
            try
            {
               // Notify the last hop we failed
               interGatewayConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).DispatchFailedOneWay(new RpcGatewayDispatchFailedRequest
               {
                  ConnectionId = connectionId,
               });
            }
            catch (Exception ex)
            {
               if (!IsDisposed)
               {
                  Log.Hub.TraceError(m_tcms, "RpcHubInterGateway.PropagateGatewayDestinationNotFound - Error: {0}", ex);
               }
            }
         }
      }

      /// <summary>
      /// Looks up connectionId among this gateway's client connections, then its server
      /// connections, and sends ClientDispatchFailed carrying serverConnection's ID on the first
      /// match. If neither holds the ID, nothing is sent.
      /// </summary>
      internal void PropagateClientDispatchFailed(RpcHubConnection serverConnection, string connectionId)
      {
         using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubInterGateway.PropagateClientDispatchFailed - From: [{0}]", serverConnection))
         {
            try
            {
               RpcConnection rpcConnection;
               if (m_rpcClient.m_connections.TryGetValue(connectionId, out rpcConnection) || m_rpcServer.m_connections.TryGetValue(connectionId, out rpcConnection))
               {
                  rpcConnection.GetProxy<IRpcInterGateway>(RpcInterGatewayServiceId).ClientDispatchFailedOneWay(new RpcGatewayDispatchFailedRequest
                  {
                     ConnectionId = serverConnection.ConnectionId,
                  });
               }
            }
            catch (Exception ex)
            {
               if (!IsDisposed)
               {
                  Log.Hub.TraceError(m_tcms, "RpcHubInterGateway.PropagateClientDispatchFailed - Error: {0}", ex);
               }
            }
         }
      }

      /// <summary>
      /// Connection checks carry load both ways: the requester attaches its counts here, and the
      /// handler stores them on its connection and replies with its own.
      /// </summary>
      internal override void BeforeCheckConnection(RpcHubCheckConnectionRequest request)
      {
         request.GatewayClientsByGroup = m_connectedClientsByGroup.CollectionToVector();
      }

      /// <summary>
      /// Stores the requester's counts on this link and answers with a snapshot of this host's
      /// counts.
      /// </summary>
      internal override void HandleCheckConnection(RpcHubConnection rpcHubConnection, RpcHubCheckConnectionRequest request, RpcHubCheckConnectionReply reply)
      {
         rpcHubConnection.GatewayClientsByGroup = request.GatewayClientsByGroup;
         reply.GatewayClientsByGroup = m_connectedClientsByGroup.CollectionToVector();
      }

      /// <summary>
      /// The requester stores the reply's counts, so after one check both ends hold each other's
      /// per-group load.
      /// </summary>
      internal override void AfterCheckConnection(RpcHubConnection rpcHubConnection, RpcHubCheckConnectionReply reply)
      {
         rpcHubConnection.GatewayClientsByGroup = reply.GatewayClientsByGroup;
      }

      /// <summary>
      /// Sums the named group's count across every peer that has reported, using the first matching
      /// entry per peer. It then adds this host's own count, which is 0 if the group is unknown.
      /// For example, peers with 3 and 5 plus 2 here give 10.
      /// </summary>
      internal int GetTotalGatewayClients(string groupName)
      {
         Log.Hub.TraceEntry(m_tcms, "RpcHubInterGateway.GetTotalGatewayClients - [GroupName={0}]", groupName);
         int peersLoad = 0;
         foreach (RpcHubConnection connection in m_connections)
         {
            IEnumerable<KeyValuePair<string, int>> gatewayClientsByGroup = connection.GatewayClientsByGroup;
            if (gatewayClientsByGroup != null)
            {
               foreach (KeyValuePair<string, int> keyValuePair in gatewayClientsByGroup)
               {
                  if (keyValuePair.Key == groupName)
                  {
                     peersLoad += keyValuePair.Value;
                     Log.Hub.TraceVerbose(m_tcms, "RpcHubInterGateway.GetTotalGatewayClients - [GroupName={0}, HostId='{1}, Load={2}, PeersTotal={3}]", groupName, connection.HostId, keyValuePair.Value, peersLoad);
                     break;
                  }
               }
            }
         }

         int myLoad;
         m_connectedClientsByGroup.TryGetValue(groupName, out myLoad);
         int total = myLoad + peersLoad;

         Log.Hub.TraceVerbose(m_tcms, "RpcHubInterGateway.GetTotalGatewayClients - [GroupName={0}, HostId='{1}, Load={2}, PeersTotal={3}]", groupName, m_hostId, myLoad, total);
         Log.Hub.TraceExit(m_tcms, "RpcHubInterGateway.GetTotalGatewayClients - [GroupName={0}, Peers={1}, Mine={2}, Result={3}]", groupName, peersLoad, myLoad, total);
         return total;
      }

      /// <summary>
      /// Returns the peer host with the lowest count for the group, together with that count; this
      /// host's own load is not considered. Ties keep the earlier peer. With no reporting peer, the
      /// result is (null, int.MaxValue). For example, peers A=4, B=2, C=2 give (B, 2).
      /// </summary>
      internal KeyValuePair<string, int> GetLeastLoadedServer(string groupName)
      {
         Log.Hub.TraceEntry(m_tcms, "RpcHubInterGateway.GetLeastLoadedServer - [GroupName={0}]", groupName);
         string hostId = null;
         int min = int.MaxValue;
         foreach (RpcHubConnection connection in m_connections)
         {
            IEnumerable<KeyValuePair<string, int>> gatewayClientsByGroup = connection.GatewayClientsByGroup;
            if (gatewayClientsByGroup != null)
            {
               foreach (KeyValuePair<string, int> keyValuePair in gatewayClientsByGroup)
               {
                  if (keyValuePair.Key == groupName)
                  {
                     if (keyValuePair.Value < min)
                     {
                        min = keyValuePair.Value;
                        hostId = connection.HostId;
                     }

                     Log.Hub.TraceVerbose(m_tcms, "RpcHubInterGateway.GetLeastLoadedServer - [GroupName={0}, HostId='{1}, Load={2}, Min={3}]", groupName, connection.HostId, keyValuePair.Value, min);
                     break;
                  }
               }

               // A count of zero cannot be beaten, so the scan ends early.
               if (min == 0)
               {
                  break;
               }
            }
         }

         Log.Hub.TraceExit(m_tcms, "RpcHubInterGateway.GetLeastLoadedServer - [GroupName={0}, Result='{1}', Min={2}]", groupName, hostId, min);
         return new KeyValuePair<string, int>(hostId, min);
      }

      /// <summary>
      /// Handles a peer's rebalance announcement. Only a strictly newer timestamp replaces the
      /// stored one, so the latest announcer wins and equal or older announcements are logged and
      /// ignored.
      /// </summary>
      private void BeforeRebalanceOneWay(RpcHubConnection interGatewayConnection, RpcGatewayBeforeRebalanceRequest request)
      {
         try
         {
            lock (ThisLock)
            {
               if (request.Timestamp > m_lastRebalance)
               {
                  m_lastRebalance = request.Timestamp;
                  m_lastRebalanceHostId = interGatewayConnection.HostId;
                  Log.Hub.TraceInformation(m_tcms, "RpcHubInterGateway.BeforeRebalanceOneWay - Update [LastRebalance='{0}', LastRebalanceHostId={1}]", m_lastRebalance, m_lastRebalanceHostId);
               }
               else
               {
                  Log.Hub.TraceInformation(m_tcms, "RpcHubInterGateway.BeforeRebalanceOneWay - Keep [LastRebalance='{0}', LastRebalanceHostId={1}] Ignore request with [LastRebalance='{2}', LastRebalanceHostId={3}]",
                     m_lastRebalance, m_lastRebalanceHostId, request.Timestamp, interGatewayConnection.HostId);
               }
            }
         }
         catch (Exception e)
         {
            if (!IsDisposed)
            {
               Log.Hub.TraceError(m_tcms, "RpcHubInterGateway.BeforeRebalanceOneWay - From: [{0}]. Error: {1}", interGatewayConnection, e);
            }
         }
      }

      /// <summary>
      /// Claims the rebalance slot. If the last known rebalance is younger than RebalanceInterval,
      /// it returns that host and sends nothing. Otherwise it records the owner with the current
      /// UTC time, sends that time to every peer, and returns null. With a 5-minute interval, a
      /// rebalance 3 minutes ago returns the stored host; one 6 minutes ago lets this host claim
      /// the slot.
      /// </summary>
      internal string AdvertiseRebalanceIntent()
      {
         DateTime utcNow;
         lock (ThisLock)
         {
            utcNow = DateTime.UtcNow;
            TimeSpan ts = utcNow - m_lastRebalance;
            if (ts < m_ownerRpcHubServer.Options.RebalanceInterval)
            {
               Log.Hub.TraceVerbose(m_tcms, "RpcHubInterGateway.CanRebalance - Return: '{0}' because it advertised at {1} ({2} seconds ago)", m_lastRebalanceHostId, m_lastRebalance, ts.TotalSeconds);
               return m_lastRebalanceHostId;
            }

            m_lastRebalance = utcNow;
            m_lastRebalanceHostId = m_ownerRpcHubServer.HostId;
         }

         // Peers are told after the lock is released. A failure for one peer is logged, and the
         // remaining peers still get the message.
         foreach (RpcHubConnection rpcHubConnection in m_connections)
         {
            try
            {
               Log.Hub.TraceVerbose(m_tcms, "RpcHubInterGateway.CanRebalance - Advertising rebalance intent to: '{0}'", rpcHubConnection.HostId);
               rpcHubConnection.GetChannel<IRpcInterGateway>(RpcInterGatewayServiceId).BeforeRebalanceOneWay(new RpcGatewayBeforeRebalanceRequest
               {
                  Timestamp = utcNow,
               });
            }
            catch (Exception e)
            {
               if (!IsDisposed)
               {
                  Log.Hub.TraceError(m_tcms, "RpcHubInterGateway.AdvertiseRebalanceIntent - Error: {0}", e);
               }
            }
         }

         return null;
      }

      internal TimeSpan TimeElapsedSinceLastRebalance()
      {
         TimeSpan result;
         lock (ThisLock)
         {
            result = DateTime.UtcNow - m_lastRebalance;
         }

         Log.Hub.TraceVerbose(m_tcms, "RpcHubInterGateway.CanRebalance - Return: {0}", result);
         return result;
      }

      /// <summary>
      /// Returns the stored host when the last rebalance was made by another host, or null when the
      /// owner made it. Before any rebalance, the stored ID is null, so the result is null then
      /// too.
      /// </summary>
      internal string CanRebalance()
      {
         lock (ThisLock)
         {
            if (m_ownerRpcHubServer.m_hostId != m_lastRebalanceHostId)
            {
               Log.Hub.TraceVerbose(m_tcms, "RpcHubInterGateway.CanRebalance - HostId='{0}' LastRebalanceHostId='{1}'", m_ownerRpcHubServer.m_hostId, m_lastRebalanceHostId);
               return m_lastRebalanceHostId;
            }

            Log.Hub.TraceVerbose(m_tcms, "RpcHubInterGateway.CanRebalance - Return null because LastRebalanceHostId='{0}' has not changed", m_lastRebalanceHostId);
            return null;
         }
      }

      /// <summary>
      /// Per-connection handler for calls from a peer. Connected records the hub connection from
      /// the RPC connection's Tag, and each one-way call passes that connection to the owner hub
      /// server.
      /// </summary>
      private sealed class RpcInterGatewayTarget : IRpcInterGateway, IRpcClientService, IRpcServerService
      {
         private readonly RpcHubServer m_rpcHubServer;
         private RpcHubConnection m_rpcHubConnection;

         public RpcInterGatewayTarget(RpcHubServer rpcHubServer)
         {
            m_rpcHubServer = rpcHubServer;
         }

         void IRpcClientService.Connected(RpcService rpcService, RpcClientConnectedEventArgs eventArgs)
         {
            if (rpcService == null)
            {
               throw new ArgumentNullException(nameof(rpcService));
            }

            if (eventArgs == null)
            {
               throw new ArgumentNullException(nameof(eventArgs));
            }

            m_rpcHubConnection = (RpcHubConnection) eventArgs.Connection.Tag;
         }

         void IRpcServerService.Connected(RpcService rpcService, RpcServerConnectedEventArgs eventArgs)
         {
            if (rpcService == null)
            {
               throw new ArgumentNullException(nameof(rpcService));
            }

            if (eventArgs == null)
            {
               throw new ArgumentNullException(nameof(eventArgs));
            }

            m_rpcHubConnection = (RpcHubConnection) eventArgs.Connection.Tag;
         }

         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         void IRpcInterGateway.UpdateConnectionsOneWay(RpcInterGatewayUpdateConnectionsRequest request)
         {
            // A peer's connection list updates are applied as virtual connections on the owner's
            // RPC server.
            m_rpcHubServer.UpdateVirtualConnections(m_rpcHubServer.m_rpcServer, false, m_rpcHubConnection, request);
         }

         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         void IRpcInterGateway.DispatchFailedOneWay(RpcGatewayDispatchFailedRequest request)
         {
            m_rpcHubServer.OnServerDispatchFailed(m_rpcHubConnection, request.ConnectionId);
         }

         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         void IRpcInterGateway.ClientDispatchFailedOneWay(RpcGatewayDispatchFailedRequest request)
         {
            m_rpcHubServer.HandleClientDispatchFailed(m_rpcHubConnection, request.ConnectionId);
         }

         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         void IRpcInterGateway.BeforeRebalanceOneWay(RpcGatewayBeforeRebalanceRequest request)
         {
            // Rebalance announcements go to the owner's inter-gateway, which compares and stores
            // them under its lock.
            m_rpcHubServer.m_interGateway.BeforeRebalanceOneWay(m_rpcHubConnection, request);
         }
      }

      /// <summary>
      /// Client side of the peer links. Forwarded messages are resolved by connection ID against
      /// the owner's RPC server connections, and unknown destinations are reported back to the
      /// sending peer.
      /// </summary>
      private sealed class InterGatewayRpcClient : RpcHubClient.InternalRpcClient
      {
         private readonly RpcHubInterGateway m_rpcHubInterGateway;
         private ConcurrentDictionary<string, RpcConnection> m_rpcServerConnections;

         public InterGatewayRpcClient(RpcHubClient rpcHubInterGateway, RpcOptions rpcOptions)
            : base(rpcHubInterGateway, rpcOptions)
         {
            m_rpcHubInterGateway = (RpcHubInterGateway) rpcHubInterGateway;

            RpcServer rpcServer = m_rpcHubInterGateway.m_ownerRpcHubServer.m_rpcServer;
            // When the owner's server stops, the lookup switches to whatever dictionary the server
            // holds at that moment.
            rpcServer.StoppedAsync += e =>
            {
               Interlocked.Exchange(ref m_rpcServerConnections, rpcServer.m_connections);
               return Task.CompletedTask;
            };

            // The dictionary is set only if it is still null, so a value already stored by the
            // stop handler is kept.
            Interlocked.CompareExchange(ref m_rpcServerConnections, rpcServer.m_connections, null);
         }

         internal override RpcWebSocketTransport CreateTransport(System.Net.WebSockets.WebSocket webSocket)
         {
            return new RpcGatewayTransport(webSocket, m_options.m_sendMultipleAcks, m_sendQueueThreadPool);
         }

         internal override RpcConnection LookupConnectionForForwarding(Guid connectionId)
         {
            // Keys are the GUID's default string form. The result is null when the connection is
            // not found.
            m_rpcServerConnections.TryGetValue(connectionId.ToString(), out var rpcConnection);
            return rpcConnection;
         }

         internal override void HandleGatewayDestinationNotFound(RpcConnection rpcConnection, string destinationId)
         {
            m_rpcHubInterGateway.PropagateGatewayDestinationNotFound((RpcHubConnection) rpcConnection.Tag, destinationId);
         }
      }

      /// <summary>
      /// Server counterpart of InterGatewayRpcClient, with the same forwarding lookup, stop
      /// handling and not-found reporting.
      /// </summary>
      internal class InterGatewayRpcServer : RpcHubServer.InternalRpcServer
      {
         private readonly RpcHubInterGateway m_rpcHubInterGateway;
         private ConcurrentDictionary<string, RpcConnection> m_rpcServerConnections;

         public InterGatewayRpcServer(RpcHubServer rpcHubInterGateway, RpcOptions rpcOptions)
            : base(rpcHubInterGateway, rpcOptions)
         {
            m_rpcHubInterGateway = (RpcHubInterGateway)rpcHubInterGateway;

            RpcServer rpcServer = m_rpcHubInterGateway.m_ownerRpcHubServer.m_rpcServer;
            rpcServer.StoppedAsync += e =>
            {
               Interlocked.Exchange(ref m_rpcServerConnections, rpcServer.m_connections);
               return Task.CompletedTask;
            };

            Interlocked.CompareExchange(ref m_rpcServerConnections, rpcServer.m_connections, null);
         }

         internal override RpcWebSocketTransport CreateTransport(System.Net.WebSockets.WebSocket webSocket)
         {
            return new RpcGatewayTransport(webSocket, m_options.m_sendMultipleAcks, m_sendQueueThreadPool);
         }

         internal override RpcConnection LookupConnectionForForwarding(Guid connectionId)
         {
            m_rpcServerConnections.TryGetValue(connectionId.ToString(), out var rpcConnection);
            return rpcConnection;
         }

         internal override void HandleGatewayDestinationNotFound(RpcConnection rpcConnection, string destinationId)
         {
            m_rpcHubInterGateway.PropagateGatewayDestinationNotFound((RpcHubConnection) rpcConnection.Tag, destinationId);
         }
      }
   }
}
