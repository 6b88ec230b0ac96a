/*
 * Starts the hub client and then keeps it connected: StartClientAsync records the host id and
 * options once, copies the options into the RPC settings, builds and starts the internal RPC
 * client, then starts a sequenced timer whose first run is due at once, and subscribes to network
 * address changes. Each timer run asks the caller's callback for candidate URIs and drops those
 * whose host is already reached through an existing connection. It then connects to the rest with
 * at most ten attempts in flight, raising a connecting event that can alter or skip each attempt
 * and a failed event that can change the timer's next delay.
 */
#pragma warning disable 1591

namespace Obrotro.Networking.WebSocket.Hub
{
    using System;
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.ServiceModel.Description;
    using System.Threading;
    using System.Threading.Tasks;
    using Obrotro.Networking.WebSocket.Rpc;
    using Obrotro.Networking.WebSocket.Core;
    using Obrotro.Diagnostics.Tracing;
    using Obrotro.Networking.WebSocket.Tracing;

    public partial class RpcHubClient : IDisposable, IHaveRpcRequestReplyInspectors
    {
        public async Task StartClientAsync(string hostId, RpcHubGetUrisToConnectTo getUrisToConnectToAsync, RpcHubClientOptions options = null, bool waitForFirstRun = false)
        {
            using (Log.Hub.TraceEntryExit(new TC(m_tcms), "RpcHubClient.StartClientAsync"))
            {
                if (hostId == null) { throw new ArgumentNullException(nameof(hostId)); }
                if (getUrisToConnectToAsync == null) { throw new ArgumentNullException(nameof(getUrisToConnectToAsync)); }
                if (options == null) { options = new RpcHubClientOptions(); }

                lock (ThisLock)
                {
                    // A repeated call with the same host id and the same options object passes
                    // both checks and runs the setup again; a different value for either throws.
                    if (m_hostId != null && m_hostId != hostId) { throw new InvalidOperationException("Already started."); }
                    m_hostId = hostId;
                    if (this.Options != null && this.Options != options) { throw new InvalidOperationException("Already started."); }
                    this.Options = options;
                }

                m_getUrisToConnectToAsync = getUrisToConnectToAsync;

                // When the default web proxy is not wanted, an empty WebProxy is created and later
                // passed as the Proxy of every connect; otherwise m_defaultWebProxy keeps whatever
                // value it already had.
                if (!m_options.UseDefaultWebProxy)
                {
                    m_defaultWebProxy = new WebProxy();
                }

                // These settings are copied before CreateInternalRpcClient is called, so they are
                // already set when the client is created.
                m_rpcOptions.MaxMessageSize = options.MaxMessageSize;
                m_rpcOptions.PassThroughKnownExceptions = options.PassThroughKnownExceptions;
                m_rpcOptions.RequestOutInspector = options.ClientRequestOutInspector;
                m_rpcOptions.RequestInInspector = options.ClientRequestInInspector;
                m_rpcOptions.ReplyOutInspector = options.ClientReplyOutInspector;
                m_rpcOptions.ReplyInInspector = options.ClientReplyInInspector;

                m_rpcClient = CreateInternalRpcClient();

                m_rpcClient.SendTimeout = m_options.SendTimeout;
                m_rpcClient.Tag = this;
                m_rpcClient.Tcms = m_tcms;
                m_rpcClient.KeepAliveInterval = m_options.KeepAliveInterval;
                // The restart handler is attached before EnsureStartedAsync runs.
                m_rpcClient.RestartedAsync += RpcClient_RestartedAsync;
                await EnsureStartedAsync().ConfigureAwait(false);

                // With no sequencer configured, a FibonacciIntervalSequencer sets the intervals
                // between connection checks.
                m_sequencedTimer = new SequencedTimer((m_options.CheckConnectionsIntervalSequencer ?? new FibonacciIntervalSequencer()), m_tcms);
                m_sequencedTimer.DispatchAsync += OnSequencedTimerAsync;

                Log.Hub.TraceInformation(new TC(m_tcms), "RpcHubClient.StartClientAsync - Scheduling timer run...");
                {
                    // The first run is due immediately; the task is only awaited when
                    // waitForFirstRun is set, and a cancelled first run does not fail the start.
                    var task = m_sequencedTimer.ScheduleInAsync(TimeSpan.Zero, true, true);
                    if (waitForFirstRun)
                    {
                        try { await task.ConfigureAwait(false); } catch (TaskCanceledException) { }
                    }
                }

                NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            }
        }

        // ----- Protected members -----

        private async Task OnSequencedTimerAsync(object sender, SequencedTimerEventArgs e)
        {
            var tcms = _TCMS("RpcHubClient.OnSequencedTimerAsync");

            var uriHostsConnectedTo =
                m_connectionsByHostId
                .Where(item => !item.Key.StartsWith("virtual:", StringComparison.OrdinalIgnoreCase))
                .Select(item => item.Value.Ip).Where(ip => ip != null).Distinct()
                .ToDictionary(ip => ip, ip => ip);
            var uriInfos =
                (
                    await m_getUrisToConnectToAsync().ConfigureAwait(false)
                )
                .ToArray(); // Why ToArray? to force the async enumerator to run to completion before the 'semaphore' below is acquired.

            // Caps concurrent connect attempts per timer run; the semaphore is created fresh for
            // each run.
            const int MaxParallelism = 10;

            // Limit the paralelism...
            var semaphore = new System.Threading.SemaphoreSlim(MaxParallelism);

            var connectedCount = 0;
            var failedCount = 0;

            // A URI is skipped when its host string equals an IP already connected, or when its
            // HostId already has a connection; a URI with a null HostId is filtered only by the IP
            // check. ToArray starts every attempt at once, and each then waits on the semaphore.
            var tasks =
            (
                from uriInfo in uriInfos
                where !uriHostsConnectedTo.ContainsKey(uriInfo.Uri.Host) // Skip already connected to this host via a different uri.
                where uriInfo.HostId == null || !m_connectionsByHostId.ContainsKey(uriInfo.HostId) // Skip already connected to this host via a different uri.
                select ConnectAgainIfNeededAsync(uriInfo)
            ).ToArray();
            // Each attempt catches its own exceptions, so a failed connect does not make WhenAll
            // throw.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            async Task ConnectAgainIfNeededAsync(RpcHubUriInfo uriInfo)
            {
                await semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    Log.Hub.TraceInformation(new TC(tcms), "RpcHubClient.OnSequencedTimerAsync - [Uri=\"{0}\"] Connecting...", uriInfo.Uri);

                    using (Log.Hub.TracePerformance(new TC(tcms), "RpcHubClient.OnSequencedTimerAsync - [Uri=\"{0}\"] Took: {{Elapsed}}", uriInfo.Uri))
                    {
                        // This value is a UTC timestamp, sent with the round-trip "R" format in
                        // the connect-time header.
                        var connectSequence = DateTime.UtcNow;
                        // The pending sequence number goes out in a request header and is taken
                        // back by DecrementConnectSequence when the connect throws.
                        var pendingConnectSequence = this.IncrementConnectSequence();

                        var connectOptions =
                            new ConnectOptions()
                            {
                                Proxy = m_defaultWebProxy,
                                TraceExceptions = false
                            }
                            .SetRequestHeader(RpcHubVersionHeaderKey, Hub.RpcHubClient.RpcHubVersion.ToString())
                            .SetRequestHeader(HostIdHeaderKey, m_hostId)
                            .SetRequestHeader(ConnectSequenceHeaderKey, pendingConnectSequence.ToString(CultureInfo.InvariantCulture))
                            .SetRequestHeader(ConnectTimeHeaderKey, connectSequence.ToString("R", CultureInfo.InvariantCulture))
                            ;
                        if (m_isGatewayClient)
                        {
                            connectOptions.SetRequestHeader(GatewayClientHeaderKey, "True");
                        }

                        // The handler receives the connect options object, so headers it sets are
                        // part of the request.
                        var connectingEventArgs = new RpcHubClientConnectingEventArgs(uriInfo.Uri, connectOptions, false, uriInfo.HostId, uriInfo.Properties, pendingConnectSequence, connectSequence);
                        await this.OnClientConnectingAsync(connectingEventArgs).ConfigureAwait(false);

                        // Returning here still releases the semaphore through the finally block.
                        if (connectingEventArgs.Skip)
                        {
                            Log.Hub.TraceInformation(new TC(tcms), "RpcHubClient.OnSequencedTimerAsync - Event handler requested to SKIP connection: [Uri=\"{0}\"]", uriInfo.Uri);
                            return;
                        }

                        try
                        {
                            // The URI and options are read back from the event args, so changes
                            // made by the connecting handler take effect.
                            var rpcConnection = (await m_rpcClient.ConnectAsync(connectingEventArgs.Uri, connectingEventArgs.ConnectOptions, context: connectingEventArgs).ConfigureAwait(false));
                        }
                        catch (Exception exception)
                        {
                            this.DecrementConnectSequence();
                            var connectingFailedEventArgs = new RpcHubClientConnectingFailedEventArgs(uriInfo.Uri, connectOptions, exception, pendingConnectSequence, connectSequence);
                            await this.OnClientConnectingFailedAsync(connectingFailedEventArgs).ConfigureAwait(false);
                            // Only a positive delay is copied to the timer args; when several
                            // attempts fail in the same run, the last one to write wins.
                            if (connectingFailedEventArgs.ResetDelay > TimeSpan.Zero)
                            {
                                e.ResetDelay = connectingFailedEventArgs.ResetDelay;
                            }
                            // Rethrowing sends the error to the outer catch, which counts and logs
                            // it.
                            throw;
                        }

                        Interlocked.Increment(ref connectedCount);
                    }
                }
                catch (Exception ex)
                {
                    Interlocked.Increment(ref failedCount);

                    // Errors are not logged once the client has been disposed.
                    if (!this.IsDisposed)
                    {
                        Log.Hub.TraceError(new TC(tcms), "RpcHubClient.OnSequencedTimerAsync - [Uri=\"{0}\"] Error: {1}", uriInfo.Uri, ex);
                    }
                }
                finally
                {
                    // Released in finally so skipped, failed and successful attempts all free a
                    // slot for the next URI.
                    semaphore.Release();
                }
            }
        }
    }
}
