/*
 * Shuts the hub client down by detaching its network-address-change handler, unhooking and
 * disposing the sequenced timer, taking the RpcClient out of its field and stopping and disposing
 * it, then calling ResetNonDisposables. Each step has its own try/catch, so a failing step does
 * not skip the later ones. Failures are collected and rethrown at the end, after every step has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Protocol;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Tracing;
using Obrotro.Networking.WebSocket.Utility;
using Obrotro.Networking.WebSocket.WebSocketTransport;

namespace Obrotro.Networking.WebSocket.Hub
{
    public partial class RpcHubClient : IDisposable, IHaveRpcRequestReplyInspectors
    {
        /// <summary>
        /// Frees resources held by this instance. The associated <see cref="RpcClient"/> is stopped and disposed.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        protected virtual async Task InternalStopAsync(TimeSpan timeout)
        {
            using (Log.RpcDebug.TraceEntryExit()) {
                // The tracker is created before any step runs, but TimeLeft is read only when
                // StopAsync is called below.
                TimeoutTracker timeoutTracker = new TimeoutTracker(timeout) { MinTimeLeft = Constants.TimeSpanOneSecond };
                // Stays null unless a step throws, so a clean stop allocates no list.
                List<Exception> exceptions = null;

                // remove events
                try {
                    NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
                }
                catch (Exception e) {
                    if (exceptions == null) {
                        exceptions = new List<Exception>();
                    }
                    exceptions.Add(e);
                }

                // The handler is removed before Dispose, and the field is cleared even if either
                // call threw, so a second stop skips the timer.
                if (m_sequencedTimer != null) {
                    try {
                        m_sequencedTimer.DispatchAsync -= OnSequencedTimerAsync;
                    }
                    catch (Exception e) {
                        if (exceptions == null) {
                            exceptions = new List<Exception>();
                        }
                        exceptions.Add(e);
                    }

                    try {
                        m_sequencedTimer.Dispose();
                    }
                    catch (Exception e) {
                        if (exceptions == null) {
                            exceptions = new List<Exception>();
                        }
                        exceptions.Add(e);
                    }
                    m_sequencedTimer = null;
                }

                // Swaps null in only if the field still holds the value just read; if a concurrent
                // stop already cleared it, this returns null and the block below is skipped, so
                // the same client is not stopped twice.
                RpcClient rpcClient = Interlocked.CompareExchange(ref m_rpcClient, null, m_rpcClient);
                if (rpcClient != null) {
                    try {
                        // Unsubscribed first so RpcClient_RestartedAsync is not invoked while this
                        // client is being stopped.
                        rpcClient.RestartedAsync -= RpcClient_RestartedAsync;
                    }
                    catch (Exception e) {
                        if (exceptions == null) {
                            exceptions = new List<Exception>();
                        }
                        exceptions.Add(e);
                    }

                    try {
                        // Dispose below still runs if this stop throws or times out.
                        await rpcClient.StopAsync(timeoutTracker.TimeLeft).ConfigureAwait(false);
                    }
                    catch (Exception e) {
                        if (exceptions == null) {
                            exceptions = new List<Exception>();
                        }
                        exceptions.Add(e);
                    }

                    try {
                        rpcClient.Dispose();
                    }
                    catch (Exception e) {
                        if (exceptions == null) {
                            exceptions = new List<Exception>();
                        }
                        exceptions.Add(e);
                    }
                }

                try {
                    // Runs last, even when earlier steps failed.
                    ResetNonDisposables();
                }
                catch (Exception e) {
                    if (exceptions == null) {
                        exceptions = new List<Exception>();
                    }
                    exceptions.Add(e);
                }

                if (exceptions != null) {
                    // A single failure is rethrown as is. If, for example, Dispose on the timer
                    // and StopAsync both fail, an AggregateException holds both exceptions in step
                    // order.
                    throw exceptions.Count == 1 ? exceptions[0] : new AggregateException(exceptions);
                }
            }
        }
    }
}
