/*
 * Runs one scheduled connection attempt for a keyed URI each time a sequenced timer fires, waiting
 * on the shared semaphore for the whole attempt. It builds connect options carrying host id,
 * connect sequence and connect time headers, then raises a connecting event whose handler may skip
 * the attempt or change the URI and options. A successful connect increments the connected count.
 * A failed connect rolls the sequence back, raises a failed event that may set the timer's reset
 * delay, and is then counted and logged with any other error unless the client is disposed.
 */
namespace Obrotro.Networking.WebSocket.Hub
{
    using Obrotro.Networking.WebSocket.Core;
    using Obrotro.Networking.WebSocket.Hub;
    using Obrotro.Networking.WebSocket.Rpc;
    using Obrotro.Networking.WebSocket.Security;
    using Obrotro.Networking.WebSocket.Tracing;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Globalization;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading;
    using global::System.Threading.Tasks;

    /// <summary>
    /// An implentation of Hub client.
    /// </summary>
    public partial class RpcHubClient : IDisposable, IHaveRpcRequestReplyInspectors
    {
        private async Task OnSequencedTimerAsync(SequencedTimerEventArgs timerEventArgs, KeyValuePair<string, Uri> item)
        {
            // The release in the finally block pairs with this wait, so a throwing attempt never
            // leaves the semaphore held.
            await this.semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                try
                {
                    Log.Hub.TraceInformation(
                        "RpcHubClient.OnSequencedTimerAsync - [Uri=\"{0}\"] Connecting...",
                        item.Value);
                    using (Log.Hub.TracePerformance(
                        "RpcHubClient.OnSequencedTimerAsync - [Uri=\"{0}\"] Took: {{Elapsed}}",
                        item.Value))
                    {
                        // Connect.
                        var connectTime = DateTime.UtcNow;
                        // The sequence is taken before connecting so the header can carry it; a
                        // failed connect gives it back at the catch below.
                        var connectSequence = this.IncrementConnectSequence();
                        var connectOptions = new ConnectOptions
                        {
                            Proxy = m_defaultWebProxy,
                            TraceExceptions = false,
                        }
                            .SetRequestHeader(HostIdHeaderKey, this.m_hostId)
                            .SetRequestHeader(ConnectSequenceHeaderKey, connectSequence.ToString(CultureInfo.InvariantCulture))
                            .SetRequestHeader(ConnectTimeHeaderKey, connectTime.ToString("R", CultureInfo.InvariantCulture));
                        if (this.m_isGatewayClient)
                        {
                            connectOptions.SetRequestHeader(GatewayClientHeaderKey, "True");
                        }

                        // The connect call below reads the URI and options from this event object
                        // rather than from the locals, so handler changes take effect.
                        var e = new RpcHubClientConnectingEventArgs(item.Value, connectOptions, true, item.Key, null, connectSequence, connectTime);

                        await this.OnClientConnectingAsync(e).ConfigureAwait(false);
                        if (!e.Skip)
                        {
                            try
                            {
                                await this.m_rpcClient.ConnectAsync(e.Uri, e.ConnectOptions, e).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                // Rolling back means the next attempt sends the same sequence
                                // number again instead of skipping one.
                                this.DecrementConnectSequence();
                                var e2 = new RpcHubClientConnectingFailedEventArgs(item.Value, connectOptions, ex, connectSequence, connectTime);
                                await this.OnClientConnectingFailedAsync(e2).ConfigureAwait(false);
                                // A zero or negative delay from the handler leaves the timer's
                                // reset delay as it was.
                                if (e2.ResetDelay > TimeSpan.Zero)
                                {
                                    timerEventArgs.ResetDelay = e2.ResetDelay;
                                }

                                // Rethrowing sends the error to the outer catch, which counts it
                                // as a failure and logs it.
                                throw;
                            }

                            Interlocked.Increment(ref this.connectedCount);
                        }
                        else
                        {
                            Log.Hub.TraceInformation(
                                "RpcHubClient.OnSequencedTimerAsync - Event handler requested to SKIP connection: [Uri=\"{0}\"]",
                                item.Value);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    // This count covers failed connects and also exceptions thrown by the
                    // connecting handler or tracing.
                    Interlocked.Increment(ref this.failedCount);
                    // Errors that occur once the client is disposed are still counted but not
                    // logged.
                    if (!this.IsDisposed)
                    {
                        Log.Hub.TraceError(
                            "RpcHubClient.OnSequencedTimerAsync - [Uri=\"{0}\"] Error: {1}",
                            item.Value,
                            ex2);
                    }
                }
            }
            finally
            {
                this.semaphore.Release();
            }
        }
    }
}
