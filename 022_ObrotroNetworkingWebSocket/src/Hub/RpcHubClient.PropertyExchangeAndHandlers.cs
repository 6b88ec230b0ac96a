#undef TRACING_ON
#if DEBUG || FORCE_LOG_ON
#define TRACING_ON
#endif

using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Collections.Generic;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Diagnostics;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Tracing;


namespace Obrotro.Networking.WebSocket.Hub
{
    public partial class RpcHubClient : IDisposable, IHaveRpcRequestReplyInspectors, 
                                         IHaveRpcInspectorsCallerSide, 
                                         IHaveRpcRequestOutInspector, IHaveRpcReplyInInspector, 
                                         IHaveRpcInspectorsDispatchSide, 
                                         IHaveRpcRequestInInspector, IHaveRpcReplyOutInspector
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public async Task<DynamicProperties> ExchangePropertiesAsync(DynamicProperties properties)
        {
            var connection = GetConnectionRoundRobin();

            if (connection == null)
            {
                throw new InvalidOperationException("No channels are aavailable.");
            }

            Properties response = (await GetChannelRoundRobin<IRpcHub>(connection.Connection.IsClient? RpcHubServerServiceId : RpcHubClientServiceId)
                .ExchangePropertiesAsync(new Properties {Dictionary = properties })
                .ConfigureAwait(false));

            return (DynamicProperties)response.Dictionary;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public async Task<DynamicProperties> ExchangePropertiesAsync(string hostId, DynamicProperties properties)
        {
            if (!m_connectionsByHostId.TryGetValue(hostId, out RpcHubConnection connection))
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "HostId \"{0}\" not found", hostId));
            }

            Properties response = (await connection.Connection.GetProxy<IRpcHub>(connection.Connection.IsClient ? RpcHubServerServiceId : RpcHubClientServiceId)
                .ExchangePropertiesAsync(new Properties {Dictionary = properties })
                .ConfigureAwait(false));
            return (DynamicProperties)response.Dictionary;

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SendPropertiesOneWay(DynamicProperties properties)
        {
            var connection = GetConnectionRoundRobin();

            if (connection == null)
            {
                throw new InvalidOperationException("No channels are aavailable.");
            }
            GetChannelRoundRobin<IRpcHub>(connection.Connection.IsClient ? RpcHubServerServiceId : RpcHubClientServiceId).SendPropertiesOneWay(new Properties {Dictionary = properties });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SendPropertiesOneWay(string hostId, DynamicProperties properties)
        {
            if (!m_connectionsByHostId.TryGetValue(hostId, out RpcHubConnection connection))
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "HostId \"{0}\" not found", hostId));
            }
            connection.Connection.GetProxy<IRpcHub>(connection.Connection.IsClient ? RpcHubServerServiceId : RpcHubClientServiceId).SendPropertiesOneWay(new Properties {Dictionary = properties });
        }

        /// <summary>
        /// Invokes <see cref="IRpcHub.MulticastPropertiesAsync"/> for RPC on all current connections.
        /// If <paramref name="oneWay"/> is specified <c>true</c>, then invokes <see cref="IRpcHub.MulticastPropertiesOneWay"/> for maximum performance.
        /// </summary>
        public async Task<IDictionary<RpcHubConnection, object>> MulticastPropertiesAsync(DynamicProperties properties, bool oneWay = true, int maxDegreeOfParallelism = 0)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.MulticastPropertiesAsync"))
            {
                if (maxDegreeOfParallelism <= 0)
                {
                    maxDegreeOfParallelism = Math.Max(Environment.ProcessorCount * 8, 1);
                }
                var results = new ConcurrentDictionary<RpcHubConnection, object>();
                var semaphore = new SemaphoreSlim(maxDegreeOfParallelism);

                try
                {

                    await Task.WhenAll(m_connections.Select(async rpcHubConnection => {
                        await semaphore.WaitAsync().ConfigureAwait(false);
                        try
                        {
                            Log.Hub.TraceInformation(m_tcms, "RpcHubClient.MulticastPropertiesAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Sending...", rpcHubConnection.HostId, rpcHubConnection.ConnectionId);

                            using (Log.Hub.TracePerformance(m_tcms, "RpcHubClient.MulticastPropertiesAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Took: {{Elapsed}}", rpcHubConnection.HostId, rpcHubConnection.ConnectionId))
                            {
                                var proxy = rpcHubConnection.Connection.GetProxy<IRpcHub>(rpcHubConnection.Connection.IsClient ? RpcHubServerServiceId : RpcHubClientServiceId);

                                if (oneWay)
                                {
                                    proxy.MulticastPropertiesOneWay(new Properties {Dictionary = properties });
                                }
                                else
                                {
                                    Properties result = await proxy.MulticastPropertiesAsync(new Properties {Dictionary = properties })
                                        .ConfigureAwait(false);

                                    results.TryAdd(rpcHubConnection, result.Dictionary);
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            results.TryAdd(rpcHubConnection, ex);
                            if (!IsDisposed)
                            {
                                Log.Hub.TraceError(m_tcms, "RpcHubClient.MulticastPropertiesAsync - [HostId=\"{0}\", ConnectionId=\"{1}\"] Error: {2}", rpcHubConnection.HostId, rpcHubConnection.ConnectionId, ex);
                            }
                        }
                        finally
                        {
                            semaphore.Release();
                        }

                    })).ConfigureAwait(false);
                }
                finally
                {
                    semaphore?.Dispose();
                }
             
                return results;
            }
        }

        public IRpcRequestOutInspector ClientRequestOutInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcClient.RequestOutInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_rpcClient.RequestOutInspector = value; }
        public IRpcRequestInInspector ClientRequestInInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcClient.RequestInInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_rpcClient.RequestInInspector = value; }

        public IRpcReplyOutInspector ClientReplyOutInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcClient.ReplyOutInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_rpcClient.ReplyOutInspector = value; }
        public IRpcReplyInInspector ClientReplyInInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_rpcClient.ReplyInInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_rpcClient.ReplyInInspector = value; }


        public virtual IRpcRequestOutInspector RequestOutInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => ClientRequestOutInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => ClientRequestOutInspector = value; }
        public virtual IRpcRequestInInspector RequestInInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => ClientRequestInInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => ClientRequestInInspector = value; }

        public virtual IRpcReplyOutInspector ReplyOutInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => ClientReplyOutInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => ClientReplyOutInspector = value; }
        public virtual IRpcReplyInInspector ReplyInInspector { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => ClientReplyInInspector; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => ClientReplyInInspector = value; }

        protected virtual async Task OnClientConnectingAsync(RpcHubClientConnectingEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.OnClientConnectingAsync"))
            {
                var handler = ClientConnectingAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs)
                                     .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(m_tcms, "RpcHubClient.OnClientConnectingAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }

        protected virtual async Task OnClientConnectingFailedAsync(RpcHubClientConnectingFailedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.OnClientConnectingFailedAsync"))
            {
                var handler = ClientConnectingFailedAsync;
                if (handler != null)
                {
                    try
                    { 
                        await handler.InvokeAsync(eventArgs)
                                     .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(m_tcms, "RpcHubClient.OnClientConnectingFailedAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }


        protected virtual async Task OnClientConnectionAcceptedAsync(RpcHubClientConnectionAcceptedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.OnClientConnectionAcceptedAsync"))
            {
                var handler = ClientConnectionAcceptedAsync;
                if (handler != null)
                {
                    try
                    {

                        await handler.InvokeAsync(eventArgs)
                                     .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(m_tcms, "RpcHubClient.OnClientConnectionAcceptedAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }

        protected virtual async Task OnClientConnectedAsync(RpcHubClientConnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.OnClientConnectedAsync"))
            {
                if (m_connections.Length <= 100)
                {
                    Log.Hub.TraceVerbose(m_tcms, "RpcHubClient.OnClientConnectedAsync - {0} Connection(s): {1} \nConnectionsRevision={2}", m_connections.Length, m_connections.Length > 0 ? "\n{\n  " + string.Join(",\n  ", m_connections.Select(c => (eventArgs.Connection == c ? "*[" : " [") + c + "]")) + "\n}" : "{ }", eventArgs.ConnectionsRevision);
                }
                else
                {
                    Log.Hub.TraceVerbose(m_tcms, "RpcHubClient.OnClientConnectedAsync - {0} Connection(s): \n{{\n  *[{1}]\n   . . .\n}} ConnectionsRevision={2}", m_connections.Length, eventArgs.Connection, eventArgs.ConnectionsRevision);
                }

                var handler = ClientConnectedAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs)
                                     .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(m_tcms, "RpcHubClient.OnClientConnectedAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }

        protected virtual async Task OnClientDisconnectedAsync(RpcHubClientDisconnectedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.OnClientDisconnectedAsync - [{0}]", eventArgs.Connection))
            {
                if (m_connections.Length <= 100)
                {
                    Log.Hub.TraceVerbose(m_tcms, "RpcHubClient.OnClientDisconnectedAsync - {0} Connection(s): {1} \nConnectionsRevision={2}", m_connections.Length, m_connections.Length > 0 ? "\n{\n   " + string.Join(",\n   ", m_connections.Select(c => "[" + c + "]")) + "\n}" : "{ }", eventArgs.ConnectionsRevision);
                }
                else
                {
                    Log.Hub.TraceVerbose(m_tcms, "RpcHubClient.OnClientDisconnectedAsync - {0} Connection(s): {{ . . . }} ConnectionsRevision={1}", m_connections.Length, eventArgs.ConnectionsRevision);
                }

                var handler = ClientDisconnectedAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs)
                            .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(m_tcms, "RpcHubClient.OnClientDisconnectedAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }

        protected virtual async Task<DynamicProperties> OnClientPropertiesReceivedAsync(RpcHubConnection from,
            DynamicProperties properties, PropertiesReceivedScenario scenario)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.OnClientPropertiesReceivedAsync"))
            {
                var ev = ClientPropertiesReceivedAsync;
                if (ev != null)
                {
                    var eventArgs = new RpcHubClientPropertiesReceivedEventArgs(from, properties, scenario);

                    await ev.InvokeAsync(eventArgs)
                        .ConfigureAwait(false);

                    return eventArgs.Response;
                }
                return null;
            }
        }

        protected virtual async Task OnPropertiesReceivedOneWayAsync(RpcHubConnection from, DynamicProperties properties, PropertiesReceivedScenario scenario)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.OnPropertiesReceivedOneWayAsync"))
            {
                var ev = ClientPropertiesReceivedAsync;
                if (ev != null)
                {
                    try
                    {
                        var eventArgs = new RpcHubClientPropertiesReceivedEventArgs(from, properties, scenario);
                        await ev.InvokeAsync(eventArgs)
                            .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(m_tcms, "RpcHubClient.OnPropertiesReceivedOneWayAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }


        protected virtual async Task OnServersListReceivedAsync(RpcHubServersListReceivedEventArgs eventArgs)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.OnServersListReceivedAsync"))
            {
                var handler = ServersListReceivedAsync;
                if (handler != null)
                {
                    try
                    {
                        await handler.InvokeAsync(eventArgs)
                                     .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (!IsDisposed)
                        {
                            Log.Hub.TraceError(m_tcms, "RpcHubClient.OnServersListReceivedAsync - Error: {0}", ex);
                        }
                    }
                }
            }
        }

        protected virtual async Task OnClientPreDisconnectAsync(RpcHubConnection from, DynamicProperties properties)
        {
            using (Log.Hub.TraceEntryExit(m_tcms, "RpcHubClient.OnClientPreDisconnectAsync"))
            {
                var ev = ClientPreDisconnectAsync;
                if (ev != null)
                {
                    var eventArgs = new RpcHubClientPreDisconnectEventArgs(from, properties);

                    await ev.InvokeAsync(eventArgs)
                        .ConfigureAwait(false);
                }
            }
        }

        protected virtual RpcClient Owner => m_rpcClient;

        protected internal virtual void OnRpcRoundtrip(IRpcHubRoundtripArgs rpcHubRoundtripArgs, TimeSpan localElapsed, TimeSpan remoteElapsed, TimeSpan sendLatency, TimeSpan networkLatency, TimeSpan dispatchLatency, TimeSpan totalLatency)
        {
            Log.Rpc.TraceInformation((new TC(m_tcms)).Add("ConnectionId", rpcHubRoundtripArgs.Connection.ConnectionId), "RpcHubClient.OnRpcRoundtrip - [MessageId=\"{0}\", ServiceId=\"{1}\", OperationId=\"{2}\", Local={3:0.00}, Remote={4:0.00}, SL={5:0.00}, NL={6:0.00}, DL={7:0.00}, TL={8:0.00}, HostId=\"{9}\"]",
                                                rpcHubRoundtripArgs.RequestInfo.MessageId,
                                                rpcHubRoundtripArgs.RequestInfo.ServiceId,
                                                rpcHubRoundtripArgs.RequestInfo.OperationId,
                                                localElapsed.TotalMilliseconds, remoteElapsed.TotalMilliseconds,
                                                sendLatency.TotalMilliseconds, networkLatency.TotalMilliseconds, dispatchLatency.TotalMilliseconds, totalLatency.TotalMilliseconds,
                                                rpcHubRoundtripArgs.Connection.HostId
                                               );
        }
        protected virtual RpcClient CreateInternalRpcClient()
        {
            return m_isGatewayClient ? new GatewayRpcClient(this, m_rpcOptions) : new InternalRpcClient(this, m_rpcOptions);
        }
    }
}
