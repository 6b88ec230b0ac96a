/*
 * Keeps the hub client's connection table current and checks it. When a client connection drops,
 * it is removed from m_connectionsByHostId and from the published m_connections array under one
 * lock. A gateway client then reports the virtual connections that went with it, the disconnected
 * event is raised, and the sequenced timer is scheduled to reconnect.
 * CheckExistingConnectionsAsync polls each real client connection, applies server lists,
 * disconnects failed connections and tells its caller when a reset is needed. Server-list
 * revisions live in m_serversListRevisionNumber and m_serversListRevisionNumberToFetch under
 * ThisLock; OnRefreshServersListAsync raises the latter and schedules a timer run to fetch it.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Rpc.WcfProxy;
using Obrotro.Networking.WebSocket.Security;
using Obrotro.Networking.WebSocket.Tracing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotro.Networking.WebSocket.Hub
{
   public partial class RpcHubClient : IDisposable, IHaveRpcRequestReplyInspectors, IHaveRpcInspectorsCallerSide, IHaveRpcRequestOutInspector, IHaveRpcReplyInInspector, IHaveRpcInspectorsDispatchSide, IHaveRpcRequestInInspector, IHaveRpcReplyOutInspector
   {
      /// <summary>
      /// Handles a dropped client connection. Every exception is traced (unless disposed) and
      /// swallowed, so the event source never sees a failure. The table changes first, then comes
      /// the gateway update, then the event, then the reconnect schedule.
      /// </summary>
      private async Task RpcClient_ClientDisconnectedAsync(RpcClientDisconnectedEventArgs eventArgs)
      {
         using (Log.Hub.TraceEntryExit(new TC(this.m_tcms, 2183, "RpcClient_ClientDisconnectedAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId=\"{0}\"]", eventArgs.Connection.ConnectionId))
         {
            try
            {
               long connectionsRevision;
               // Tag must hold the RpcHubConnection; any other type throws InvalidCastException,
               // which the outer catch traces.
               var rpcHubConnection = (RpcHubConnection)eventArgs.Connection.Tag;
               RpcHubConnection[] connections;
               // Removal, snapshot rebuild and revision bump all happen under this lock, so the
               // map, the array and the revision stay in step when several connections drop at
               // once.
               lock (m_connectionsByHostId)
               {
                  // A replaced connection no longer owns its map entry, so nothing is removed and
                  // the reported revision comes from the connection itself.
                  if (rpcHubConnection.GetReplacedBy() == null)
                  {
                     if (m_connectionsByHostId.TryGetValue(rpcHubConnection.HostId, out var removed))
                     {
                        // Only the same instance is removed; a different instance means a newer
                        // connection for this host is registered and must stay.
                        if (removed == rpcHubConnection)
                        {
                           m_connectionsByHostId.TryRemove(rpcHubConnection.HostId, out _);
                           // Publishes the new array for lock-free readers such as the loop in
                           // CheckExistingConnectionsAsync. Exchange returns the previous array,
                           // which still holds the dropped connection and is searched below for
                           // its virtual connections.
                           connections = Interlocked.Exchange(ref m_connections,
                              m_connectionsByHostId.Select(i => i.Value).ToArray());
                           // The revision grows only when an entry is actually removed.
                           connectionsRevision = ++this.m_connectionsRevision;
                        }
                        else
                        {
                           connections = null;
                           connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                           var tcNotSame = new TC(this.m_tcms, 2209, "RpcClient_ClientDisconnectedAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs");
                           tcNotSame.Add("*Event");
                           tcNotSame.Add("Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A");
                           Log.Hub.TraceWarning(tcNotSame, "RpcHubClient.RpcClient_ClientDisconnectedAsync - UNEXPECTED: disconnected connection: {0} \nis not the same as existing connection: {1}", rpcHubConnection, removed);
                        }
                     }
                     else
                     {
                        connections = null;
                        connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                        var tcLookup = new TC(this.m_tcms, 2224, "RpcClient_ClientDisconnectedAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs");
                        tcLookup.Add("*Event");
                        tcLookup.Add("Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A");
                        Log.Hub.TraceWarning(tcLookup, "RpcHubClient.RpcClient_ClientDisconnectedAsync - UNEXPECTED: Failed to lookup disconnected connection: {0}", rpcHubConnection);
                     }
                  }
                  else
                  {
                     connections = null;
                     connectionsRevision = rpcHubConnection.GetConnectionsRevision();
                  }
               }

               // Runs only when this instance is a gateway client, the dropped connection was one
               // too, and this call removed it from the table.
               if (this.m_isGatewayClient && rpcHubConnection.IsGatewayClient && connections != null)
               {
                  // Clears m_gatewayConnection only if it still points at the dropped connection,
                  // which leaves a newer gateway in place.
                  Interlocked.CompareExchange(ref m_gatewayConnection, null, rpcHubConnection);
                  // Virtual connections routed over the dropped gateway, taken from the snapshot
                  // that Exchange returned above.
                  RpcHubConnection[] removed = connections.Where(c => c.Connection.Gateway == eventArgs.Connection).EnumerableToVector();
                  if (removed.Length > 0)
                  {
                     var updateConnectionsRequest = new RpcGatewayClientUpdateConnectionsRequest
                     {
                        Removed = removed.Select(c => new RpcInterGatewayVirtualConnectionInfo(c.HostId, c.ConnectionId, c.RpcHubVersion.ToString(), c.ConnectSequence, c.ConnectTime))
                     };
                     // Above 100 connections only the count is traced, which keeps the trace entry
                     // bounded.
                     if (removed.Length <= 100)
                     {
                        Log.Hub.TraceVerbose(new TC(this.m_tcms, 2255, "RpcClient_ClientDisconnectedAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId=\"{0}\"] Updating self: [{1}] with Removed: {2} Connection(s): {3}, \nConnectionsRevision={4}", rpcHubConnection.ConnectionId, this, removed.Length, "\n{\n   " + string.Join(",\n   ", removed.Select(c => "[" + c + "]")) + "\n}", connectionsRevision);
                     }
                     else
                     {
                        Log.Hub.TraceVerbose(new TC(this.m_tcms, 2266, "RpcClient_ClientDisconnectedAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId=\"{0}\"] Updating self: [{1}] with Removed: {2} Connection(s), ConnectionsRevision={3}", rpcHubConnection.ConnectionId, this, removed.Length, connectionsRevision);
                     }

                     this.UpdateVirtualConnections(this.m_rpcClient, true, rpcHubConnection, updateConnectionsRequest);
                  }
               }
               else
               {
                  connectionsRevision = rpcHubConnection.GetConnectionsRevision();
               }

               Log.Hub.TraceInformation(new TC(this.m_tcms, 2283, "RpcClient_ClientDisconnectedAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId=\"{0}\", HostId=\"{1}\", Uri=\"{2}\"], ConnectionsRevision={3}{4}", rpcHubConnection.ConnectionId, rpcHubConnection.HostId, rpcHubConnection.RequestUri, connectionsRevision, eventArgs.ExceptionCaught != null ? " caused by: " + Environment.NewLine + eventArgs.ExceptionCaught.GetBaseException().Message : string.Empty);

               var eventArgsClientDisconnected = new RpcHubClientDisconnectedEventArgs(rpcHubConnection, connectionsRevision, eventArgs.CloseStatusDescription, eventArgs.ExceptionCaught);
               var connectedFor = DateTime.UtcNow - rpcHubConnection.ConnectedAt;
               // The reconnect delay is what remains of MinReconnectInterval since connect. With a
               // 30 s minimum, connected 5 s gives 25 s. Connected 25 s gives 5 s, raised to 10 s
               // after a clean close but kept after an exception. Connected 40 s gives -10 s,
               // replaced by 10 s after a clean close or 1 s after an exception.
               eventArgsClientDisconnected.ScheduleReconnectIn = this.m_options.MinReconnectInterval - connectedFor;
               if (eventArgsClientDisconnected.ScheduleReconnectIn < Constants.TimeSpanOneSecond)
               {
                  eventArgsClientDisconnected.ScheduleReconnectIn = eventArgs.ExceptionCaught == null ? Constants.TimeSpanTenSeconds : Constants.TimeSpanOneSecond;
               }
               else if (eventArgs.ExceptionCaught == null && eventArgsClientDisconnected.ScheduleReconnectIn < Constants.TimeSpanTenSeconds)
               {
                  eventArgsClientDisconnected.ScheduleReconnectIn = Constants.TimeSpanTenSeconds;
               }

               // Handlers may change ScheduleReconnectIn; whatever they set is then raised to at
               // least one second.
               await OnClientDisconnectedAsync(eventArgsClientDisconnected).ConfigureAwait(false);
               if (eventArgsClientDisconnected.ScheduleReconnectIn < Constants.TimeSpanOneSecond)
               {
                  eventArgsClientDisconnected.ScheduleReconnectIn = Constants.TimeSpanOneSecond;
               }

               // m_sequencedTimer is read under ThisLock. Scheduling goes through Task.Run and is
               // not awaited, so this handler does not wait for it and it does not run on this
               // thread while the lock is held.
               lock (this.ThisLock)
               {
                  if (m_sequencedTimer != null)
                  {
                     Log.Hub.TraceInformation(new TC(this.m_tcms, 2321, "RpcClient_ClientDisconnectedAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.RpcClient_ClientDisconnectedAsync - [ConnectionId=\"{0}\"] Scheduling timer run in {1} seconds...", rpcHubConnection.ConnectionId, eventArgsClientDisconnected.ScheduleReconnectIn.TotalSeconds);
                     Task.Run(() => m_sequencedTimer.ScheduleInAsync(eventArgsClientDisconnected.ScheduleReconnectIn, true, true));
                  }
               }
            }
            catch (Exception exception)
            {
               // Errors after disposal are dropped silently; other errors are only traced.
               if (!IsDisposed)
               {
                  Log.Hub.TraceError(new TC(this.m_tcms, 2337, "RpcClient_ClientDisconnectedAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.RpcClient_ClientDisconnectedAsync - Error: {0}", exception);
               }
            }
         }
      }

      /// <summary>
      /// Returns the next connect sequence under ThisLock; at Int32.MaxValue it wraps to 1 instead
      /// of overflowing to a negative number.
      /// </summary>
      private int IncrementConnectSequence()
      {
         lock (ThisLock)
         {
            if (this.m_connectSequence == Int32.MaxValue)
            {
               this.m_connectSequence = 1;
            }
            else
            {
               ++this.m_connectSequence;
            }

            return this.m_connectSequence;
         }
      }

      /// <summary>
      /// Only a counter of exactly 0 changes, to -1; any other value is left alone, so this does
      /// not undo IncrementConnectSequence.
      /// </summary>
      private void DecrementConnectSequence()
      {
         lock (ThisLock)
         {
            if (this.m_connectSequence == 0)
            {
               this.m_connectSequence = -1;
            }
         }
      }

      /// <summary>
      /// The sequence is compared first, and a higher incoming sequence wins; failing that, a later
      /// connect time still wins. Existing 5 at 10:00 against incoming 3 at 10:01 gives true; equal
      /// sequence and equal time give false. The time test also covers a sequence that wrapped to
      /// 1.
      /// </summary>
      protected bool IncomingConnectionIsNewer(string hostId,
                                              int existingConnectSequence, DateTime existingConnectTime,
                                              int incomingConnectSequence, DateTime incomingConnectTime)
      {
         Log.Hub.TraceEntry(new TC(this.m_tcms, 2856, "IncomingConnectionIsNewer", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.IsNewConnectSequence - [HostId={0}] [CurrentSequence={1}, CurrentTime={2}] [IncomingSequence={3}, IncomingTime={4}]", hostId, existingConnectSequence, existingConnectTime, incomingConnectSequence, incomingConnectTime);

         if (incomingConnectSequence > existingConnectSequence)
         {
            Log.Hub.TraceExit(new TC(this.m_tcms, 2865, "IncomingConnectionIsNewer", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.IsNewConnectSequence - - Return true because incoming has higher sequence");
            return true;
         }

         if (incomingConnectTime > existingConnectTime)
         {
            Log.Hub.TraceExit(new TC(this.m_tcms, 2872, "IncomingConnectionIsNewer", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.IsNewConnectSequence - Return true because incoming has newer time");
            return true;
         }

         Log.Hub.TraceExit(new TC(this.m_tcms, 2876, "IncomingConnectionIsNewer", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.IsNewConnectSequence - Return false");
         return false;
      }

      /// <summary>
      /// Hook run once before each check pass, with the request that is about to be sent; it does
      /// nothing here.
      /// </summary>
      internal virtual void BeforeCheckConnection(RpcHubCheckConnectionRequest request)
      {
      }

      /// <summary>
      /// Hook run after each successful CheckConnectionAsync reply, once per connection; it does
      /// nothing here.
      /// </summary>
      internal virtual void AfterCheckConnection(RpcHubConnection rpcHubConnection, RpcHubCheckConnectionReply reply)
      {
      }

      /// <summary>
      /// Sends one check request to each non-virtual client connection in turn. Returns true when
      /// the caller should reset: either a server answered Reset, or a refresh was wanted but no
      /// reply carried a servers list. The same request object is reused, so a revision learned
      /// from one reply is sent with the next.
      /// </summary>
      private async Task<bool> CheckExistingConnectionsAsync(RpcHubCheckConnectionRequest rpcHubCheckConnectionRequest)
      {
         using (Log.Hub.TraceEntryExit(new TC(this.m_tcms, 2892, "CheckExistingConnectionsAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.CheckExistingConnectionsAsync - Check existing connections"))
         {
            this.BeforeCheckConnection(rpcHubCheckConnectionRequest);
            IReadOnlyDictionary<string, Uri> serversList = null;
            bool       checkConnectionAsyncCalled = false;

            bool doReset = false;
            // m_connections is read once, so an array published meanwhile by the disconnect
            // handler does not change this loop.
            foreach (var rpcHubConnection in m_connections.Where(c => !c.IsVirtual && c.IsClient))
            {
               try
               {
                  IRpcHubServer rpcHubServer = rpcHubConnection.GetChannel<IRpcHubServer>(RpcHubServerServiceId);
                  RpcContext.CallerSide.SendTimeout = this.m_options.CheckConnectionTimeout;
                  var reply = await rpcHubServer.CheckConnectionAsync(rpcHubCheckConnectionRequest).ConfigureAwait(false);
                  // Reset ends the loop at once and leaves later connections unchecked; the
                  // gateway's dangling-connection cleanup below still runs before true is
                  // returned.
                  if (reply.Status == RpcHubCheckConnectionStatus.Reset)
                  {
                     doReset = true;
                     Log.Hub.TraceWarning(new TC(this.m_tcms, 2922, "CheckExistingConnectionsAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.CheckExistingConnectionsAsync - [HostId=\"{0}\", ConnectionId=\"{1}\", Status={2}]", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, reply.Status);
                     break;
                  }
                  Log.Hub.TraceInformation(new TC(this.m_tcms, 2927, "CheckExistingConnectionsAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.CheckExistingConnectionsAsync - [HostId=\"{0}\", ConnectionId=\"{1}\", Status={2}]", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, reply.Status);

                  // A received list is stored and announced, and its revision is copied to the
                  // request; if several replies carry lists, the last one is applied below.
                  if (reply.ServersList != null)
                  {
                     await NewServersListAsync(rpcHubConnection, reply.ServersList, reply.ServersListRevisionNumber).ConfigureAwait(false);
                     serversList = reply.ServersList;
                     rpcHubCheckConnectionRequest.ServersListRevisionNumber = reply.ServersListRevisionNumber;
                  }

                  this.m_connectedClients.Record(reply.ConnectedClients);
                  this.AfterCheckConnection(rpcHubConnection, reply);
                  // Records that at least one check succeeded, which the servers-list test at the
                  // end needs.
                  checkConnectionAsyncCalled = true;
               }
               catch (Exception exception)
               {
                  // A failed check on a connection that is already closing only gets a warning.
                  // Otherwise the error is traced and the connection is disconnected. Either way
                  // the loop goes on with the next connection.
                  if (!IsDisposed)
                  {
                     if (rpcHubConnection.Connection.IsClosedOrClosing)
                     {
                        var tcDisconnected = new TC(this.m_tcms, 2950, "CheckExistingConnectionsAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs");
                        tcDisconnected.Add("*Event");
                        tcDisconnected.Add("EventName", "CheckConnectionAsyncFailed");
                        Log.Hub.TraceWarning(tcDisconnected, "RpcHubClient.CheckExistingConnectionsAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Disconnected", rpcHubConnection.HostId, rpcHubConnection.ConnectionId);
                     }
                     else
                     {
                        var tcFailed = new TC(this.m_tcms, 2959, "CheckExistingConnectionsAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs");
                        tcFailed.Add("*Event");
                        tcFailed.Add("EventName", "CheckConnectionAsyncFailed");
                        Log.Hub.TraceError(tcFailed, "RpcHubClient.CheckExistingConnectionsAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Error: {2}", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, exception);
                        try
                        {
                           await rpcHubConnection.Connection.DisconnectAsync().ConfigureAwait(false);
                        }
                        catch (Exception stopException)
                        {
                           if (!IsDisposed)
                           {
                              Log.Hub.TraceError(new TC(this.m_tcms, 2973, "CheckExistingConnectionsAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.CheckExistingConnectionsAsync - Error attempting to disconnect [{0}]:" + Environment.NewLine + "{1}", rpcHubConnection, stopException);
                           }
                        }
                     }
                  }
               }
            }

            if (m_isGatewayClient)
            {
               // Virtual connections that are still open although their gateway is closing or
               // closed.
               var danglingConnections = m_connections.Where(c => c.IsVirtual && !c.IsClosedOrClosing && c.Gateway.IsClosedOrClosing).EnumerableToVector();
               if (danglingConnections.Length > 0)
               {
                  // Cleanup waits ten seconds and rechecks each connection, so connections closed
                  // meanwhile by the normal path are skipped. DisconnectAsync is waited on
                  // synchronously, one at a time, and each failure is traced without stopping the
                  // rest.
                  StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(Constants.TimeSpanTenSeconds,
                   _ =>
                   {
                      foreach (var conn in danglingConnections)
                      {
                         try
                         {
                            if (!conn.IsClosedOrClosing)
                            {
                               var tcDangling = new TC(this.m_tcms, 2997, "CheckExistingConnectionsAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs");
                               tcDangling.Add("*Event");
                               tcDangling.Add("Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A");
                               Log.Hub.TraceWarning(tcDangling, "RpcHubClient.CheckExistingConnectionsAsync - UNEXPECTED: Removing dangling Virtual connection  [HostId=\"{0}\", ConnectionId=\"{1}\"]", conn.HostId, conn.ConnectionId);
                               conn.Connection.DisconnectAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                            }
                         }
                         catch (Exception exception)
                         {
                            if (!IsDisposed)
                            {
                               Log.Hub.TraceError(new TC(this.m_tcms, 3010, "CheckExistingConnectionsAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.CheckExistingConnectionsAsync - Error attempting to disconnect [{0}]:" + Environment.NewLine + "{1}", conn, exception);
                            }
                         }
                      }
                   });
               }
            }

            if (doReset)
            {
               return true;
            }

            // Each listed URI goes to the non-virtual connection with the same host id; host ids
            // not in the table are ignored.
            if (serversList != null)
            {
               foreach (var item in serversList)
               {
                  var rpcHubConnection = default(RpcHubConnection);
                  if (m_connectionsByHostId.TryGetValue(item.Key, out rpcHubConnection) &&
                     !rpcHubConnection.IsVirtual)
                  {
                     rpcHubConnection.RequestUri = item.Value;
                  }
               }
            }
            else if (checkConnectionAsyncCalled && rpcHubCheckConnectionRequest.ServersListRevisionNumber < m_serversListRevisionNumberToFetch)
            {
               // Reached when a check succeeded, no reply carried a list, and the request's
               // revision is still below the one to fetch. With to-fetch 7 and request revision 5,
               // both revisions become 0, the list is cleared and true is returned.
               lock (ThisLock)
               {
                  m_serversListRevisionNumber = m_serversListRevisionNumberToFetch = 0;
                  m_serversList = null;
               }
               Log.Hub.TraceWarning(new TC(this.m_tcms, 3047, "CheckExistingConnectionsAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.CheckExistingConnectionsAsync - ServersList was expected but never retrieved.");
               return true;
            }
         }

         // No reset needed: no server answered Reset and no expected list is missing.
         return false;
      }

      /// <summary>
      /// Stores the list and its revision under ThisLock, then traces it and raises the received
      /// event outside the lock. The to-fetch revision only grows: with to-fetch 9, a list of
      /// revision 7 sets the current revision to 7 and leaves to-fetch at 9.
      /// </summary>
      private async Task NewServersListAsync(RpcHubConnection rpcHubConnection, IReadOnlyDictionary<string, Uri> serversList, long serversListRevisionNumber)
      {
         lock (ThisLock)
         {
            m_serversListRevisionNumber = serversListRevisionNumber;
            m_serversList = serversList;
            if (serversListRevisionNumber > m_serversListRevisionNumberToFetch)
            {
               m_serversListRevisionNumberToFetch = serversListRevisionNumber;
            }
         }

         // Doubled braces emit literal braces, and the invariant culture formats the numbers the
         // same on every machine.
         var message = string.Format(CultureInfo.InvariantCulture,
           "RpcHubClient.NewServersList - [Count={0}, RevisionNumber={1}]" + Environment.NewLine +
           "{{" + Environment.NewLine +
           "   {2}" + Environment.NewLine +
           "}}" + Environment.NewLine +
           "Received from: [{3}]",
           serversList.Count, serversListRevisionNumber, string.Join("," + Environment.NewLine + "   ", serversList.Select(item => string.Format(CultureInfo.InvariantCulture, "{{ \"{0}\", \"{1}\" }}", item.Key, item.Value))), rpcHubConnection);
         Log.Hub.TraceInformation(new TC(this.m_tcms, 3075, "NewServersListAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), message);
         await OnServersListReceivedAsync(new RpcHubServersListReceivedEventArgs(rpcHubConnection, serversList, serversListRevisionNumber)).ConfigureAwait(false);
      }

      /// <summary>
      /// Asks for a newer servers list. A timer run is scheduled only when the new revision exceeds
      /// both the current one and the one to fetch, and a timer exists. Raising the to-fetch
      /// revision then stops repeats: with current 4 and to-fetch 4, new 5 schedules a run after
      /// delay and sets to-fetch to 5, while a second call with 5 schedules nothing. The returned
      /// task is already complete and holds the current revision.
      /// </summary>
      private Task<long> OnRefreshServersListAsync(RpcHubConnection from, long newRevisionNumber, TimeSpan delay, bool force)
      {
         lock (ThisLock)
         {
            if (force)
            {
               // Force zeroes the current revision, so only the to-fetch test can block the
               // schedule; that zero is also what gets returned.
               m_serversListRevisionNumber = 0;
            }

            if (newRevisionNumber > m_serversListRevisionNumber && newRevisionNumber > this.m_serversListRevisionNumberToFetch && m_sequencedTimer != null)
            {
               Log.Hub.TraceInformation(new TC(this.m_tcms, 3101, "OnRefreshServersListAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.OnRefreshServersListAsync - [From=\"{0}\", CurrentRevisionNumber={1}, RevisionNumberToFetch={2}, NewRevisionNumber={3}, Force={4}]", from.HostId, m_serversListRevisionNumber, m_serversListRevisionNumberToFetch, newRevisionNumber, force);
               m_serversListRevisionNumberToFetch = newRevisionNumber;
               Log.Hub.TraceInformation(new TC(this.m_tcms, 3110, "OnRefreshServersListAsync", "C:\\tc\\work\\7f780e55774f1d3e\\libs\\csharp\\websocket\\src\\hub\\RpcHubClient.cs"), "RpcHubClient.OnRefreshServersListAsync - Scheduling timer run...");
               // Started through Task.Run and not awaited, so the timer call does not run on this
               // thread under ThisLock.
               Task.Run(() => m_sequencedTimer.ScheduleInAsync(delay, false, true));
            }

            return Task.FromResult(m_serversListRevisionNumber);
         }
      }

      /// <summary>
      /// Shuffles the given array in place with a Fisher–Yates pass and returns the same array;
      /// arrays of length 0 or 1 come back unchanged.
      /// </summary>
      private static T[] Shuffle<T>(T[] uris)
      {
         var rnd = new Random();
         var shuffle = uris.Length;
         while (shuffle > 1)
         {
            // Next receives the old count as its exclusive bound before the decrement, so a
            // position may swap with itself. For length 3, index 2 swaps with one of 0..2, then
            // index 1 with 0..1, then the loop stops.
            var chose = rnd.Next(shuffle--);
            var temp = uris[shuffle];
            uris[shuffle] = uris[chose];
            uris[chose] = temp;
         }

         return uris;
      }
   }
}
