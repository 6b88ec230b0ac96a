/*
 * Keeps this hub client's set of server connections current on each tick of a sequenced timer. A
 * run may first check the existing connections, then decide whether a fresh connect round is
 * needed. If so, it takes candidate URIs from a one-time suggested server or from the URI
 * provider, drops hosts that already have a real connection, and connects to the rest: all in
 * parallel under a semaphore, or one by one up to a configured limit. Non-gateway clients then
 * also connect to any listed server that has no connection yet. The run's connected and failed
 * counts decide m_lastRunHadFailures, which the next run reads, and a restart request disposes the
 * timer and schedules the owner to restart.
 */
namespace Obrotro.Networking.WebSocket.Hub
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Runtime.ExceptionServices;
    using System.Security;

    using Obrotro.Diagnostics.Tracing;
    using Obrotro.Networking.WebSocket.Core;
    using Obrotro.Networking.WebSocket.Tracing;
    using CWSC = Obrotro.Networking.WebSocket.Core;
    using Obrotro.Networking.WebSocket.Rpc;
    using CWSR = Obrotro.Networking.WebSocket.Rpc;
    #endregion

    public partial class RpcHubClient : IDisposable, CWSR.IHaveRpcRequestReplyInspectors, CWSR.IHaveRpcInspectorsCallerSide, CWSR.IHaveRpcRequestOutInspector, CWSR.IHaveRpcReplyInInspector, CWSR.IHaveRpcInspectorsDispatchSide, CWSR.IHaveRpcRequestInInspector, CWSR.IHaveRpcReplyOutInspector
    {
        /// <summary>
        /// Timer dispatch handler. e tells whether this is a long-interval run and the longest time
        /// until the next one, and a failing serial connect may set e.ResetDelay. Errors in the
        /// main body are caught, logged and recorded in m_lastRunHadFailures. The finally block
        /// then logs a summary and acts on mustRestart.
        /// </summary>
        async Task OnSequencedTimerAsync(object sender, CWSC.SequencedTimerEventArgs e)
        {
            const string MethodName = "RpcHubClient.OnSequencedTimerAsync";
            const string SourceFilePath = @"C:\tc\work\7f780e55774f1d3e\libs\csharp\websocket\src\hub\RpcHubClient.cs";

            // Appends an atomically increasing run number to the trace context, so that log lines
            // from overlapping runs can be told apart; the third run traces as "..., Run=3".
            string tcms = string.Concat(this.m_tcms, ", Run=", Interlocked.Increment(ref this.m_sequencedTimerRun).ToString(CultureInfo.InvariantCulture));
            using (Tracing.Log.Hub.TraceEntryExit(new TC(tcms, 2357, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName))
            {
                // These counters are read in the finally block for the summary. The parallel
                // lambdas update connectedCount and failedCount with Interlocked because several
                // attempts can finish at once.
                int totalUris = 0;
                int connectedCount = 0;
                int failedCount = 0;
                bool mustRestart = false;
                bool noConnections = false;
                try
                {
                    try
                    {
                        // Built before a connect round can reset the held revision to zero, which
                        // is why that reset also updates the request's revision.
                        RpcHubCheckConnectionRequest request = new RpcHubCheckConnectionRequest()
                        {
                            ServersListRevisionNumber = this.m_serversListRevisionNumber,
                            NextCallIn = e.MaxTimeToNextLongIntervalRun
                        };
                        // Skips the check when there are no connections, or on a short-interval
                        // run whose held revision already reaches the revision to fetch. For
                        // example, held 5 and wanted 7 checks on every run, while held 7 and
                        // wanted 7 checks only on long intervals.
                        if (!(this.m_connections.Length == 0 || ((!e.IsLongInterval) && this.m_serversListRevisionNumber >= this.m_serversListRevisionNumberToFetch)))
                        {
                            // A true result ends the run here; the finally block then disposes the
                            // timer and schedules the restart.
                            mustRestart = await this.CheckExistingConnectionsAsync(request).ConfigureAwait(false);
                            if (mustRestart)
                            {
                                return;
                            }
                        }

                        // Captured before connecting, so that a run starting from zero connections
                        // still runs the check once its connect round is done, since the check
                        // above was skipped for it.
                        noConnections = (this.m_connections.Length == 0);
                        bool mustConnect = noConnections;
                        if (!mustConnect)
                        {
                            // A zero limit selects the connect-to-all path below. With connections
                            // already open, a new round happens only if the last run had failures,
                            // or on a long interval when no servers list is held.
                            if (this.m_options.MaxBaseUrisToConnectTo == 0)
                            {
                                if (this.m_lastRunHadFailures)
                                {
                                    mustConnect = true;
                                }

                                if ((this.m_serversList == null) && e.IsLongInterval)
                                {
                                    mustConnect = true;
                                }
                            }
                            else if (this.m_isGatewayClient && (this.m_gatewayConnection == null))
                            {
                                // With a nonzero limit, a gateway client that has no gateway
                                // connection disconnects every connection it holds, waiting for
                                // each in turn. A failed disconnect is logged unless the client is
                                // disposed, and the loop goes on to the next one. mustConnect is
                                // not set in this branch.
                                foreach (RpcHubConnection connection in this.m_connections)
                                {
                                    try
                                    {
                                        TC tc = new TC(this.m_tcms, 2401, nameof(this.OnSequencedTimerAsync), SourceFilePath);
                                        tc.Add("*Event");
                                        tc.Add("Guid", "45DBFF1A-32E7-4919-93BB-E4BA14E1D56A");
                                        Tracing.Log.Hub.TraceWarning(tc, MethodName + " - UNEXPECTED: Removing dangling Virtual connection  [HostId=\"{0}\", ConnectionId=\"{1}\"]", connection.HostId, connection.ConnectionId);
                                        connection.Connection.DisconnectAsync(null).ConfigureAwait(false).GetAwaiter().GetResult();
                                    }
                                    catch (Exception ex)
                                    {
                                        if (!this.IsDisposed)
                                        {
                                            Tracing.Log.Hub.TraceError(new TC(this.m_tcms, 2413, nameof(this.OnSequencedTimerAsync), SourceFilePath), string.Concat(MethodName + " - Error attempting to disconnect [{0}]:", Environment.NewLine, "{1}"), connection, ex);
                                        }
                                    }
                                }
                            }
                        }

                        if (mustConnect)
                        {
                            // Drops the held servers list and its revision under ThisLock, so the
                            // round starts with no list. The request built earlier is zeroed to
                            // report the same revision.
                            lock (ThisLock)
                            {
                                this.m_serversListRevisionNumber = 0L;
                                this.m_serversList = null;
                                request.ServersListRevisionNumber = 0L;
                            }

                            RpcHubUriInfo[] allHubUriInfo;
                            bool hasWildCard;
                            // A suggested server takes precedence over the provider, and it has no
                            // wildcard and is not shuffled. Interlocked.Exchange reads and clears
                            // the field in one step, so one suggestion feeds one run.
                            if (this.m_suggestedServer != null)
                            {
                                allHubUriInfo = new RpcHubUriInfo[] { Interlocked.Exchange(ref this.m_suggestedServer, null) };
                                hasWildCard = false;
                            }
                            else
                            {
                                try
                                {
                                    // The provider receives the timer args. If it throws, the run
                                    // is marked failed and ends, because there is nothing to
                                    // connect to.
                                    allHubUriInfo = (await this.m_getUrisToConnectToAsync(e).ConfigureAwait(false)).ToVector();
                                }
                                catch (Exception ex)
                                {
                                    this.m_lastRunHadFailures = true;
                                    if (!this.IsDisposed)
                                    {
                                        Tracing.Log.Hub.TraceError(new TC(tcms, 2447, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - Error getting uris to connect to: {0}", ex);
                                    }
                                    return;
                                }

                                // Returns before m_lastRunHadFailures is recomputed, so the
                                // previous run's value stands unless the finally block sets it.
                                if (allHubUriInfo == null || allHubUriInfo.Length == 0)
                                {
                                    Tracing.Log.Hub.TraceInformation(new TC(tcms, 2453, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - No uris to connect to");
                                    return;
                                }

                                // A null HostId marks a wildcard entry. If any entry is one, every
                                // entry below is matched by its URI's host name instead of by
                                // HostId.
                                hasWildCard = allHubUriInfo.Any((i) => { return i.HostId == null; });
                                // Shuffles only when there is more than one entry to reorder and
                                // the option asks for it; this mainly affects the serial path,
                                // which connects in list order.
                                if ((allHubUriInfo.Length > 1) && this.m_options.ShuffleBaseUris)
                                {
                                    allHubUriInfo = RpcHubClient.Shuffle(allHubUriInfo);
                                }
                            }

                            Tracing.Log.Hub.TraceVerbose(new TC(tcms, 2470, nameof(this.OnSequencedTimerAsync), SourceFilePath), string.Format(CultureInfo.InvariantCulture, MethodName + " - {0} uri(s): {{" + Environment.NewLine + "   {1}" + Environment.NewLine + "}}", allHubUriInfo.Length, string.Join("," + Environment.NewLine + "   ", from uri in allHubUriInfo select "\"" + uri.ToString() + "\"")));

                            // Keys ignore case. Virtual connections are left out, so they never
                            // stop a real connection to the same host. If two connections share a
                            // host, the first one's URI is kept.
                            Dictionary<string, Uri> uriHostsConnectedTo = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);
                            foreach (RpcHubConnection connection in this.m_connections)
                            {
                                if (!connection.IsVirtual)
                                {
                                    // The key type must match the filter below: request host names
                                    // when a wildcard is present, host ids otherwise.
                                    string hostId = hasWildCard ? connection.RequestUri.Host : connection.HostId;
                                    if (!uriHostsConnectedTo.ContainsKey(hostId))
                                    {
                                        uriHostsConnectedTo.Add(hostId, connection.RequestUri);
                                    }
                                }
                            }

                            if (hasWildCard)
                            {
                                // For example, candidates with hosts "h1" and "h2" and a real
                                // connection whose host is "H1" leave only "h2", since the
                                // comparison ignores case.
                                allHubUriInfo = (from h in allHubUriInfo where !uriHostsConnectedTo.ContainsKey(h.Uri.Host) select h).EnumerableToVector();
                            }
                            else
                            {
                                // No entry is a wildcard here, so each HostId is non-null and can
                                // be looked up directly.
                                allHubUriInfo = (from h in allHubUriInfo where !uriHostsConnectedTo.ContainsKey(h.HostId) select h).EnumerableToVector();
                            }

                            // Counts only the URIs left after filtering, plus any additional
                            // servers later on. It is used only in the summary.
                            totalUris += allHubUriInfo.Length;
                            if (totalUris != 0)
                            {
                                if (this.m_options.MaxBaseUrisToConnectTo == 0)
                                {
                                    // Limits concurrent attempts to eight per processor, so four
                                    // processors allow 32 at once. The semaphore is disposed only
                                    // after WhenAll completes, so no lambda uses it afterwards.
                                    using (SemaphoreSlim semaphore = new SemaphoreSlim(Environment.ProcessorCount * 8))
                                    {
                                        await Task.WhenAll(allHubUriInfo.Select(async (uriInfo) =>
                                        {
                                            await semaphore.WaitAsync().ConfigureAwait(false);
                                            try
                                            {
                                                DateTime connectTime = DateTime.UtcNow;
                                                // Each attempt takes a fresh connect sequence and
                                                // UTC time and sends them as headers, with the time
                                                // in the "R" (RFC 1123) format, along with the hub
                                                // version and this host's id.
                                                int connectSequence = this.IncrementConnectSequence();
                                                CWSC.ConnectOptions connectOptions = new CWSC.ConnectOptions();
                                                connectOptions.Proxy = this.m_defaultWebProxy;
                                                connectOptions.TraceExceptions = false;
                                                connectOptions = connectOptions.SetRequestHeader(RpcHubClient.RpcHubVersionHeaderKey, RpcHubClient.RpcHubVersion.ToString()).SetRequestHeader(RpcHubClient.HostIdHeaderKey, this.m_hostId).SetRequestHeader(RpcHubClient.ConnectSequenceHeaderKey, connectSequence.ToString(CultureInfo.InvariantCulture)).SetRequestHeader(RpcHubClient.ConnectTimeHeaderKey, connectTime.ToString("R", CultureInfo.InvariantCulture));
                                                if (this.m_isGatewayClient)
                                                {
                                                    connectOptions.SetRequestHeader(GatewayClientHeaderKey, Boolean.TrueString);
                                                }

                                                // Connecting handlers may replace the URI or
                                                // options, which is why ConnectAsync reads them back
                                                // from connectingArgs. They may also set Skip.
                                                RpcHubClientConnectingEventArgs connectingArgs = new RpcHubClientConnectingEventArgs(uriInfo.Uri, connectOptions, false, uriInfo.HostId, uriInfo.Properties, connectSequence, connectTime);
                                                await this.OnClientConnectingAsync(connectingArgs).ConfigureAwait(false);
                                                if (connectingArgs.Skip)
                                                {
                                                    // A skipped URI counts as neither connected nor
                                                    // failed. The finally block still releases the
                                                    // semaphore.
                                                    return;
                                                }

                                                // Counted as connected only once ConnectAsync
                                                // completes. A throw from it or from a handler
                                                // counts as failed instead. Releasing the slot in
                                                // finally keeps one failure from blocking the
                                                // others.
                                                await this.m_rpcClient.ConnectAsync(connectingArgs.Uri, connectingArgs.ConnectOptions, connectingArgs).ConfigureAwait(false);
                                                Interlocked.Increment(ref connectedCount);
                                            }
                                            catch (Exception ex)
                                            {
                                                Interlocked.Increment(ref failedCount);
                                                if (!this.IsDisposed)
                                                {
                                                    Tracing.Log.Hub.TraceError(new TC(tcms, 2638, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - [Uri=\"{0}\"] Error: {1}", uriInfo.Uri, ex);
                                                }
                                            }
                                            finally
                                            {
                                                semaphore.Release();
                                            }
                                        })).ConfigureAwait(false);
                                    }
                                }
                                else
                                {
                                    // With a nonzero limit, connects one at a time in list order
                                    // until the limit of successes is reached. With limit 2 and
                                    // URIs a, b, c where a fails, b and c are both tried and the
                                    // loop stops after c.
                                    foreach (RpcHubUriInfo uriInfo in allHubUriInfo)
                                    {
                                        try
                                        {
                                            Tracing.Log.Hub.TraceInformation(new TC(tcms, 2582, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - [Uri=\"{0}\"] Connecting...", uriInfo.Uri);
                                            // The performance scope logs the elapsed time of every
                                            // attempt, including skipped and failed ones, because
                                            // leaving the using block by continue or by throwing
                                            // still disposes it.
                                            using (Tracing.Log.Hub.TracePerformance(new TC(tcms, 2583, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - [Uri=\"{0}\"] Took: {{Elapsed}}", uriInfo.Uri))
                                            {
                                                DateTime connectTime = DateTime.UtcNow;
                                                int connectSequence = this.IncrementConnectSequence();
                                                Core.ConnectOptions connectOptions = new Core.ConnectOptions();
                                                connectOptions.Proxy = this.m_defaultWebProxy;
                                                connectOptions.TraceExceptions = false;
                                                connectOptions = connectOptions.SetRequestHeader(RpcHubClient.RpcHubVersionHeaderKey, RpcHubClient.RpcHubVersion.ToString()).SetRequestHeader(RpcHubClient.HostIdHeaderKey, this.m_hostId).SetRequestHeader(RpcHubClient.ConnectSequenceHeaderKey, connectSequence.ToString(CultureInfo.InvariantCulture)).SetRequestHeader(RpcHubClient.ConnectTimeHeaderKey, connectTime.ToString("R", CultureInfo.InvariantCulture));
                                                if (this.m_isGatewayClient)
                                                {
                                                    connectOptions.SetRequestHeader(GatewayClientHeaderKey, Boolean.TrueString);
                                                }

                                                RpcHubClientConnectingEventArgs connectingArgs = new RpcHubClientConnectingEventArgs(uriInfo.Uri, connectOptions, false, uriInfo.HostId, uriInfo.Properties, connectSequence, connectTime);
                                                await this.OnClientConnectingAsync(connectingArgs).ConfigureAwait(false);
                                                if (connectingArgs.Skip)
                                                {
                                                    Tracing.Log.Hub.TraceInformation(new TC(tcms, 2608, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - Event handler requested to SKIP connection: [Uri=\"{0}\"]", uriInfo.Uri);
                                                    // Moves on to the next URI without counting this one
                                                    // either way.
                                                    continue;
                                                }

                                                try
                                                {
                                                    await this.m_rpcClient.ConnectAsync(connectingArgs.Uri, connectingArgs.ConnectOptions, connectingArgs).ConfigureAwait(false);
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Failing handlers may ask for a positive
                                                    // ResetDelay, which is handed to the timer through
                                                    // e; zero or negative values are ignored. Rethrowing
                                                    // lets the outer catch count the failure and log it.
                                                    RpcHubClientConnectingFailedEventArgs failedArgs = new RpcHubClientConnectingFailedEventArgs(uriInfo.Uri, connectOptions, ex, connectSequence, connectTime);
                                                    await this.OnClientConnectingFailedAsync(failedArgs).ConfigureAwait(false);
                                                    if (failedArgs.ResetDelay > TimeSpan.Zero)
                                                    {
                                                        e.ResetDelay = failedArgs.ResetDelay;
                                                    }

                                                    throw;
                                                }

                                                // Pre-increments and then compares, so the loop
                                                // stops on the success that makes the count equal
                                                // the limit; a limit of 1 stops after the first
                                                // success. This path is serial, so no Interlocked is
                                                // needed.
                                                if (this.m_options.MaxBaseUrisToConnectTo == ++connectedCount)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Counts both connect failures and throws from the
                                            // connecting handlers, then moves on to the next URI.
                                            failedCount++;
                                            if (!this.IsDisposed)
                                            {
                                                Tracing.Log.Hub.TraceError(new TC(tcms, 2638, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - [Uri=\"{0}\"] Error: {1}", uriInfo.Uri, ex);
                                            }
                                        }
                                    }
                                }
                            }

                            // A run that began with no connections had skipped the check at the
                            // top, so it runs it now, and that check may in turn ask for a
                            // restart.
                            if (noConnections)
                            {
                                mustRestart = await this.CheckExistingConnectionsAsync(request).ConfigureAwait(false);
                                if (mustRestart)
                                {
                                    return;
                                }
                            }
                        }

                        // Non-gateway clients also connect to every server in the held list, which
                        // maps host id to URI, that has no connection of any kind. Unlike the
                        // filter above, virtual connections count here.
                        if (!this.m_isGatewayClient)
                        {
                            if ((this.m_serversList != null) && (this.m_serversList.Count > 0))
                            {
                                // Host ids are compared ignoring case. For example, a list with
                                // "A" and "B" and a connection whose HostId is "a" leaves only
                                // "B".
                                Dictionary<string, Uri> additionalHubUriInfo = this.m_serversList.Where((item) => { return !this.m_connections.Any((c) => { return string.Equals(c.HostId, item.Key, StringComparison.OrdinalIgnoreCase); }); }).ToDictionary((item) => { return item.Key; }, (item) => { return item.Value; }, StringComparer.Ordinal);
                                if (additionalHubUriInfo.Count > 0)
                                {
                                    totalUris += additionalHubUriInfo.Count;
                                    Tracing.Log.Hub.TraceInformation(new TC(tcms, 2671, nameof(this.OnSequencedTimerAsync), SourceFilePath), string.Format(CultureInfo.InvariantCulture, MethodName + " - Additional servers [Count={0}, RevisionNumber={1}]" + Environment.NewLine + "{{" + Environment.NewLine + "   {2}" + Environment.NewLine + "}}", additionalHubUriInfo.Count, request.ServersListRevisionNumber, string.Join("," + Environment.NewLine + "   ", from item in additionalHubUriInfo select string.Format(CultureInfo.InvariantCulture, "{{ \"{0}\", \"{1}\" }}", item.Key, item.Value))));
                                    using (SemaphoreSlim semaphore = new SemaphoreSlim(Environment.ProcessorCount * 8))
                                    {
                                        // Same bounded parallel pattern as above, but with no
                                        // gateway header and no URI properties, since the list
                                        // carries only host id and URI.
                                        await Task.WhenAll(additionalHubUriInfo.Select(async (item) =>
                                        {
                                            await semaphore.WaitAsync().ConfigureAwait(false);
                                            try
                                            {
                                                DateTime connectTime = DateTime.UtcNow;
                                                int connectSequence = this.IncrementConnectSequence();
                                                CWSC.ConnectOptions connectOptions = new CWSC.ConnectOptions();
                                                connectOptions.Proxy = this.m_defaultWebProxy;
                                                connectOptions.TraceExceptions = false;
                                                connectOptions = connectOptions.SetRequestHeader(RpcHubClient.RpcHubVersionHeaderKey, RpcHubClient.RpcHubVersion.ToString()).SetRequestHeader(RpcHubClient.HostIdHeaderKey, this.m_hostId).SetRequestHeader(RpcHubClient.ConnectSequenceHeaderKey, connectSequence.ToString(CultureInfo.InvariantCulture)).SetRequestHeader(RpcHubClient.ConnectTimeHeaderKey, connectTime.ToString("R", CultureInfo.InvariantCulture));

                                                RpcHubClientConnectingEventArgs connectingArgs = new RpcHubClientConnectingEventArgs(item.Value, connectOptions, false, item.Key, null, connectSequence, connectTime);
                                                await this.OnClientConnectingAsync(connectingArgs).ConfigureAwait(false);
                                                if (connectingArgs.Skip)
                                                {
                                                    return;
                                                }

                                                await this.m_rpcClient.ConnectAsync(connectingArgs.Uri, connectingArgs.ConnectOptions, connectingArgs).ConfigureAwait(false);
                                                Interlocked.Increment(ref connectedCount);
                                            }
                                            catch (Exception ex)
                                            {
                                                Interlocked.Increment(ref failedCount);
                                                if (!this.IsDisposed)
                                                {
                                                    Tracing.Log.Hub.TraceError(new TC(tcms, 2638, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - [Uri=\"{0}\"] Error: {1}", item.Value, ex);
                                                }
                                            }
                                            finally
                                            {
                                                semaphore.Release();
                                            }
                                        })).ConfigureAwait(false);
                                    }
                                }
                                else
                                {
                                    Tracing.Log.Hub.TraceInformation(new TC(tcms, 2750, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - No additional servers to connect to");
                                }
                            }
                            else
                            {
                                Tracing.Log.Hub.TraceInformation(new TC(tcms, 2755, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - No servers list");
                            }
                        }

                        // Reached only if the body ran to its end without an early return. An
                        // early return leaves this to the finally block, which can only raise the
                        // flag.
                        this.m_lastRunHadFailures = (failedCount > 0);
                    }
                    catch (Exception ex)
                    {
                        // Any unexpected error marks the run as failed, so the next run forces a
                        // new connect round when the limit is zero.
                        this.m_lastRunHadFailures = true;
                        if (!this.IsDisposed)
                        {
                            Tracing.Log.Hub.TraceError(new TC(tcms, 2768, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - Error: {0}", ex);
                        }
                    }
                }
                finally
                {
                    // Neither count moved when nothing was attempted, or when every attempt was
                    // skipped.
                    if ((connectedCount == 0) && (failedCount == 0))
                    {
                        Tracing.Log.Hub.TraceInformation(new TC(tcms, 2777, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - No changes to existing {0} connection(s)", this.m_connections.Length);
                    }
                    else
                    {
                        // Catches failures on paths that returned early, such as a restart
                        // requested after a connect round had failed attempts.
                        if ((failedCount > 0) && (!this.m_lastRunHadFailures))
                        {
                            this.m_lastRunHadFailures = true;
                        }

                        if (this.m_isGatewayClient)
                        {
                            Tracing.Log.Hub.TraceInformation(new TC(tcms, 2788, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - Out of {0} uri(s): {1} connected, {2} failed, Connections={3}, Virtual={4}", totalUris, connectedCount, failedCount, this.m_connections.Length, this.m_connections.Count((c) => { return c.IsVirtual; }));
                        }
                        else
                        {
                            Tracing.Log.Hub.TraceInformation(new TC(tcms, 2792, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - Out of {0} uri(s): {1} connected, {2} failed, Connections={3}", totalUris, connectedCount, failedCount, this.m_connections.Length);
                        }
                    }

                    // Under ThisLock, a restart unhooks this handler before disposing the timer,
                    // so no further ticks arrive, ignores any error from disposing, and clears the
                    // field. The null check means that if overlapping runs both ask for a restart,
                    // only the first one schedules RestartOwner, which runs ten seconds later.
                    lock (ThisLock)
                    {
                        if (mustRestart && (this.m_sequencedTimer != null))
                        {
                            this.m_sequencedTimer.DispatchAsync -= this.OnSequencedTimerAsync;
                            try
                            {
                                this.m_sequencedTimer.Dispose();
                            }
                            catch
                            {
                            }
                            finally
                            {
                                this.m_sequencedTimer = null;
                            }

                            Tracing.Log.Hub.TraceWarning(new TC(tcms, 2803, nameof(this.OnSequencedTimerAsync), SourceFilePath), MethodName + " - Restarting in 10 seconds...");
                            StaticThreadPoolDeferredScheduler.Instance.ScheduleIn(CWSR.Constants.TimeSpanTenSeconds, new WaitCallback(this.RestartOwner));
                        }
                    }
                }
            }
        }
    }
}
