/*
 * Lists files on a peer and copies them over the RPC byte-stream connection, acting as either side
 * of the exchange. On the receiving side, GetSources/GetSourcesAsync ask the peer for a keyed file
 * listing, and ReceiveAsync pulls the chosen files into a local folder. ReceiveAsync groups the
 * keys into subsets; for each subset it opens target files, registers them with the connection,
 * sends one SendStreams request naming their stream ids, then waits for every stream and disposes
 * it. On the serving side, the overridden OnBefore hooks list files under the process's current
 * directory and open each requested file as a source stream under the id the receiver supplied.
 * Wrapper streams sit between the files and the connection and report byte counts to
 * OnBytesWritten and OnBytesRead.
 */
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Hub;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotro.Networking.WebSocket.Rpc
{
    using static Obrotro.Networking.WebSocket.Tracing.Log;

    public class RpcFileStreamer : RpcStreamer
    {
        /// <summary>
        /// FileStream buffer size used when both writing received files and reading served files;
        /// copied into BufferSize by the constructor.
        /// </summary>
        public const int DefaultBufferSize = 16 * 1024;
        /// <summary>
        /// Used by ReceiveAsync when the caller passes a batch size of zero or less.
        /// </summary>
        public const int DefaultReceiveBatchSize = 10;
        /// <summary>
        /// Used by ReceiveAsync when the caller passes a concurrency of zero or less.
        /// </summary>
        public const int DefaultMaxReceiveConcurrency = 10;
        public const int DefaultMaxSendConcurrency = 100;

        /// <summary>
        /// Read each time a FileStream is opened, so a change affects only files opened afterwards.
        /// </summary>
        public int BufferSize { get; set; }
        /// <summary>
        /// Caps how many targets of one SendStreams request are served at once; each request gets
        /// its own semaphore, so the cap applies per request, not across requests.
        /// </summary>
        public int MaxSendConcurrency { get; set; }

        /// <summary>
        /// A new array is built on every call, holding the three payload types this class places
        /// into criteria, reply properties and send properties.
        /// </summary>
        public static Type[] AdditionalKnownTypes
        {
            get
            {
                return new Type[]
                {
                    typeof(RpcFileStreamerCriteria),
                    typeof(RpcFileStreamerFileInfo),
                    typeof(RpcFileStreamerSendStreamsProperties)
                };
            }
        }

        public RpcFileStreamer(string serviceId = null)
            : base(serviceId)
        {
            using (RpcDebug.TraceEntryExit(new TC(), "RpcFileStreamer.Ctor"))
            {
                BufferSize = DefaultBufferSize;
                MaxSendConcurrency = DefaultMaxSendConcurrency;
            }
        }

        /// <summary>
        /// Synchronous listing: asks the peer's streamer at Outbound.ServiceId for sources matching
        /// path and searchOption. A null reply or null Sources yields an empty dictionary. The
        /// result is keyed case-insensitively, so two keys differing only in case make ToDictionary
        /// throw ArgumentException.
        /// </summary>
        public virtual IDictionary<string, RpcFileStreamerFileInfo> GetSources(RpcConnection connection,
            string path, SearchOption searchOption = SearchOption.TopDirectoryOnly, DynamicProperties other = null)
        {
            using (Rpc.TraceEntryExit(new TC(), "RpcFileStreamer.GetSources"))
            {
                if (connection == null) throw new ArgumentNullException(nameof(connection));
                var rpcStreamer = connection.GetProxy<IRpcStreamer>(Outbound.ServiceId);

                if (other != null) { Rpc.TraceInformation(new TC(), "RpcFileStreamer.GetSources - Request.Other =\n{0}", other.ToString(",\n")); }
                var reply = rpcStreamer.GetSources(new RpcStreamingGetSourcesRequest
                {
                    Criteria = new RpcFileStreamerCriteria
                    {
                        SourcePath = path,
                        SearchOption = searchOption
                    },
                    Other = other
                });
                if (reply == null || reply.Sources == null) return new Dictionary<string, RpcFileStreamerFileInfo>(StringComparer.OrdinalIgnoreCase);
                if (reply.Other != null) { Rpc.TraceInformation(new TC(), "RpcFileStreamer.GetSources - Reply.Other =\n{0}", reply.Other.ToString(",\n")); }

                return reply.Sources.ToDictionary(i => i.Key, i => (RpcFileStreamerFileInfo)i.Properties, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The three overloads taking only other send a null path and a top-directory search, so
        /// the request carries little beyond other.
        /// </summary>
        public Task<IDictionary<string, RpcFileStreamerFileInfo>> GetSourcesAsync(RpcHubConnection connection, DynamicProperties other)
        {
            return GetSourcesAsync(connection, null, SearchOption.TopDirectoryOnly, other);
        }

        public Task<IDictionary<string, RpcFileStreamerFileInfo>> GetSourcesAsync(RpcConnection connection, DynamicProperties other)
        {
            return GetSourcesAsync(connection, null, SearchOption.TopDirectoryOnly, other);
        }

        public Task<IDictionary<string, RpcFileStreamerFileInfo>> GetSourcesAsync(IRpcStreamer rpcStreamer, DynamicProperties other)
        {
            return GetSourcesAsync(rpcStreamer, null, SearchOption.TopDirectoryOnly, other);
        }

        /// <summary>
        /// A hub connection provides the streamer through GetChannel, a plain connection through
        /// GetProxy; both use Outbound.ServiceId and end in the IRpcStreamer overload.
        /// </summary>
        public Task<IDictionary<string, RpcFileStreamerFileInfo>> GetSourcesAsync(RpcHubConnection connection,
            string path, SearchOption searchOption = SearchOption.TopDirectoryOnly, DynamicProperties other = null)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            return GetSourcesAsync(connection.GetChannel<IRpcStreamer>(Outbound.ServiceId), path, searchOption, other);
        }

        public Task<IDictionary<string, RpcFileStreamerFileInfo>> GetSourcesAsync(RpcConnection connection,
            string path, SearchOption searchOption = SearchOption.TopDirectoryOnly, DynamicProperties other = null)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            return GetSourcesAsync(connection.GetProxy<IRpcStreamer>(Outbound.ServiceId), path, searchOption, other);
        }

        /// <summary>
        /// Async form of GetSources with the same empty-result and case-insensitive-key rules;
        /// every other GetSourcesAsync overload ends here.
        /// </summary>
        public virtual async Task<IDictionary<string, RpcFileStreamerFileInfo>> GetSourcesAsync(IRpcStreamer rpcStreamer,
            string path, SearchOption searchOption = SearchOption.TopDirectoryOnly, DynamicProperties other = null)
        {
            using (Rpc.TraceEntryExit(new TC(), "RpcFileStreamer.GetSourcesAsync"))
            {
                if (rpcStreamer == null) throw new ArgumentNullException(nameof(rpcStreamer));

                if (other != null) { Rpc.TraceInformation(new TC(), "RpcFileStreamer.GetSourcesAsync - Request.Other =\n{0}", other.ToString(",\n")); }
                var reply = await rpcStreamer.GetSourcesAsync(new RpcStreamingGetSourcesRequest
                {
                    Criteria = new RpcFileStreamerCriteria
                    {
                        SourcePath = path,
                        SearchOption = searchOption
                    },
                    Other = other
                }).ConfigureAwait(false);
                if (reply == null || reply.Sources == null) return new Dictionary<string, RpcFileStreamerFileInfo>(StringComparer.OrdinalIgnoreCase);
                if (reply.Other != null) { Rpc.TraceInformation(new TC(), "RpcFileStreamer.GetSourcesAsync - Reply.Other =\n{0}", reply.Other.ToString(",\n")); }

                return reply.Sources.ToDictionary(i => i.Key, i => (RpcFileStreamerFileInfo)i.Properties, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Both overloads without a sourcePath send null as the serving side's SourcePath.
        /// </summary>
        public Task ReceiveAsync(RpcHubConnection connection, IDictionary<string, RpcFileStreamerFileInfo> sources,
            string targetPath, char flattenChar = '\0',
            int maxReceiveConcurrency = 0, int receiveBatchSize = 0,
            DynamicProperties other = null)
        {
            return ReceiveAsync(connection, null, sources, targetPath, flattenChar, maxReceiveConcurrency, receiveBatchSize, other);
        }

        public Task ReceiveAsync(RpcConnection connection, IDictionary<string, RpcFileStreamerFileInfo> sources,
            string targetPath, char flattenChar = '\0',
            int maxReceiveConcurrency = 0, int receiveBatchSize = 0,
            DynamicProperties other = null)
        {
            return ReceiveAsync(connection, null, sources, targetPath, flattenChar, maxReceiveConcurrency, receiveBatchSize, other);
        }

        public Task ReceiveAsync(RpcHubConnection connection, string sourcePath, IDictionary<string, RpcFileStreamerFileInfo> sources,
            string targetPath, char flattenChar = '\0',
            int maxReceiveConcurrency = 0, int receiveBatchSize = 0,
            DynamicProperties other = null)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            return ReceiveAsync(connection.GetChannel<IRpcStreamer>(Outbound.ServiceId), sourcePath, sources, targetPath, flattenChar, maxReceiveConcurrency, receiveBatchSize, other);
        }

        public Task ReceiveAsync(RpcConnection connection, string sourcePath, IDictionary<string, RpcFileStreamerFileInfo> sources,
            string targetPath, char flattenChar = '\0',
            int maxReceiveConcurrency = 0, int receiveBatchSize = 0,
            DynamicProperties other = null)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            return ReceiveAsync(connection.GetProxy<IRpcStreamer>(Outbound.ServiceId), sourcePath, sources, targetPath, flattenChar, maxReceiveConcurrency, receiveBatchSize, other);
        }

        /// <summary>
        /// Core receive path. It validates keys, fills in default limits, prepares the target
        /// folder tree, then receives subsets concurrently under a semaphore. The returned task
        /// faults if any subset's request or any stream fails.
        /// </summary>
        public virtual async Task ReceiveAsync(IRpcStreamer rpcStreamer, string sourcePath,
            IDictionary<string, RpcFileStreamerFileInfo> sources, string targetPath, char flattenChar = '\0',
            int maxReceiveConcurrency = 0, int receiveBatchSize = 0,
            DynamicProperties other = null)
        {
            using (Rpc.TraceEntryExit(new TC(), "RpcFileStreamer.ReceiveAsync"))
            {
                if (rpcStreamer == null) throw new ArgumentNullException(nameof(rpcStreamer));
                #region -Check sources-

                // Checking the keys first means no file is created when any key is bad. "a/../b"
                // and "a\.." are rejected, while "..x" passes because no segment equals "..". A
                // null sources throws NullReferenceException here.
                foreach (var i in sources)
                {
                    if (i.Key.Contains(@"..\") || i.Key.Contains("../") || Path.IsPathRooted(i.Key) || i.Key.Split('\\', '/').Contains(".."))
                        throw new InvalidOperationException($"Invalid source: \"{i.Key}\". Path traversal (two dots) or rooted path not allowed.");
                }
                if (maxReceiveConcurrency <= 0)
                    maxReceiveConcurrency = DefaultMaxReceiveConcurrency;
                if (receiveBatchSize <= 0)
                    receiveBatchSize = DefaultReceiveBatchSize;

                #endregion
                // The streamer must also be an IRpcProxy, which gives access to the connection
                // that owns the target streams; any other IRpcStreamer throws InvalidCastException
                // here.
                var rpcBytesStreamConnection = (IRpcProxy)rpcStreamer;
                var connection = rpcBytesStreamConnection.Connection;
                // The full path anchors the target at the current directory as it is now, so later
                // Path.Combine calls produce absolute file paths.
                targetPath = Path.GetFullPath(targetPath);
                // Failures are ignored here and surface later, when the FileStream for a file in
                // that folder fails to open.
                try { Directory.CreateDirectory(targetPath); } catch { }
                // Without flattening, the subfolder layout of the keys is recreated. "x/y/a.txt"
                // creates "x/y" under the target, while "a.txt" gives an empty directory name,
                // which combines to the target itself.
                if (flattenChar == '\0')
                {
                    foreach (var i in sources.Keys.Select(k => Path.GetDirectoryName(k)).Distinct())
                    {
                        try { Directory.CreateDirectory(Path.Combine(targetPath, i)); } catch { }
                    }
                }

                // All subset tasks start at once and wait on the semaphore, so at most
                // maxReceiveConcurrency SendStreams requests are in flight. Each subset from
                // SubsetsOf becomes one request.
                using (var semaphore = new SemaphoreSlim(maxReceiveConcurrency))
                    await Task.WhenAll(sources.SubsetsOf(receiveBatchSize).Select(async subset =>
                    {
                        await semaphore.WaitAsync().ConfigureAwait(false);
                        try
                        {
                            using (Rpc.TraceEntryExit(new TC(), "RpcFileStreamer.ReceiveAsync - Receiving subset of {0}", subset.Count))
                            {
                                // Collects every stream registered so far, so the finally block
                                // can remove and dispose them even if a later open, the request or
                                // a transfer fails.
                                var rpcBytesTargetStreams = new List<IRpcBytesTargetStream>();

                                try
                                {
                                    var request = new RpcStreamingSendStreamsRequest
                                    {
                                        Targets = new List<RpcStreamingTarget>(),
                                        Properties = new RpcFileStreamerSendStreamsProperties { SourcePath = sourcePath },
                                        Other = other
                                    };

                                    foreach (var i in subset)
                                    {
                                        // With flattening, the platform separator is replaced so
                                        // the file lands directly in the target folder. With '_'
                                        // on Windows, "sub\a.txt" becomes "sub_a.txt"; the
                                        // alternate separator '/' is left as is.
                                        string key = (flattenChar == '\0') ? i.Key : i.Key.Replace(Path.DirectorySeparatorChar, flattenChar);
                                        // FileMode.Create truncates an existing file, and
                                        // FileShare.ReadWrite lets other readers and writers open
                                        // it during the transfer.
                                        var fileStream = new FileStream(Path.GetFullPath(Path.Combine(targetPath, key)), FileMode.Create, FileAccess.Write, FileShare.ReadWrite, BufferSize, FileOptions.SequentialScan);
                                        var targetStreamWrapper = new TargetStreamWrapper(this, fileStream);

                                        // The connection assigns the stream its Id, which is sent
                                        // in the request so the peer can address its bytes to this
                                        // file. The wrapper receives the registered stream so its
                                        // Write can report progress against it.
                                        var rpcBytesTargetStream = connection.AddTargetStream(targetStreamWrapper);
                                        rpcBytesTargetStream.Name = i.Key;
                                        targetStreamWrapper.m_rpcBytesTargetStream = rpcBytesTargetStream;

                                        rpcBytesTargetStreams.Add(rpcBytesTargetStream);
                                        // The unflattened key is sent, so the serving side
                                        // resolves the file by its original relative path.
                                        request.Targets.Add(new RpcStreamingTarget
                                        {
                                            Key = i.Key,
                                            Id = rpcBytesTargetStream.Id
                                        });
                                    }

                                    // The request only starts the transfers. Each target stream's
                                    // Task then tracks its own file, and WhenAll faults if any of
                                    // them fails.
                                    await rpcStreamer.SendStreamsAsync(request).ConfigureAwait(false);
                                    await Task.WhenAll(rpcBytesTargetStreams.Select(ts => ts.Task)).ConfigureAwait(false);
                                }
                                finally
                                {
                                    #region -Close-

                                    // The continue in the catch block does not skip the inner
                                    // finally, so every stream is traced and disposed even when
                                    // removing it from the connection throws.
                                    foreach (var i in rpcBytesTargetStreams)
                                    {
                                        try { connection.TryRemoveTargetStream(i.Id); }
                                        catch (Exception e) { try { Rpc.TraceError(new TC(), "RpcFileStreamer.ReceiveAsync - Error: {0}", e); } catch { } continue; }
                                        finally
                                        {
                                            // Length must be read before Dispose, because
                                            // disposing the wrapper clears its inner stream
                                            // reference.
                                            Rpc.TraceInformation(new TC(), "RpcFileStreamer.ReceiveAsync - Name=\"{0}\", Length={1}", i.Name, i.Stream.Length);
                                            i.Stream.Dispose();
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }
                        finally { semaphore.Release(); }
                    })).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Server-side listing hook. The base handler runs first and can claim the request through
        /// IsHandled; otherwise the file listing is appended to Reply.Sources. The request's
        /// Criteria must be an RpcFileStreamerCriteria.
        /// </summary>
        protected internal override void OnBeforeGetSources(GetSourcesEventArgs eventArgs)
        {
            using (Rpc.TraceEntryExit(new TC(), "RpcFileStreamer.OnBeforeGetSources"))
            {
                if (eventArgs == null) throw new ArgumentNullException(nameof(eventArgs));
                base.OnBeforeGetSources(eventArgs);
                if (eventArgs.IsHandled) return;

                eventArgs.Reply.Sources.AddRange(GetStreamingSources((RpcFileStreamerCriteria)eventArgs.Request.Criteria));
            }
        }

        /// <summary>
        /// Async twin of OnBeforeGetSources, with the same base-first and IsHandled order.
        /// </summary>
        protected internal override async Task OnBeforeGetSourcesAsync(GetSourcesEventArgs eventArgs)
        {
            using (Rpc.TraceEntryExit(new TC(), "RpcFileStreamer.OnBeforeGetSourcesAsync"))
            {
                if (eventArgs == null) throw new ArgumentNullException(nameof(eventArgs));
                await base.OnBeforeGetSourcesAsync(eventArgs).ConfigureAwait(false);
                if (eventArgs.IsHandled) return;

                eventArgs.Reply.Sources.AddRange(GetStreamingSources((RpcFileStreamerCriteria)eventArgs.Request.Criteria));
            }
        }

        /// <summary>
        /// Serves one SendStreams request. Each target is opened and bound to the stream id chosen
        /// by the receiver, with at most MaxSendConcurrency targets open at once, and the method
        /// completes after every target's stream task ends.
        /// </summary>
        protected internal override async Task OnBeforeSendStreamsAsync(SendStreamsEventArgs eventArgs)
        {
            using (Rpc.TraceEntryExit(new TC(), "RpcFileStreamer.OnBeforeSendStreamsAsync"))
            {
                if (eventArgs == null) throw new ArgumentNullException(nameof(eventArgs));
                await base.OnBeforeSendStreamsAsync(eventArgs).ConfigureAwait(false);
                if (eventArgs.IsHandled) return;

                var rpcFileStreamerSendStreamsProperties = (RpcFileStreamerSendStreamsProperties)eventArgs.Request.Properties;

                using (var semaphore = new SemaphoreSlim(MaxSendConcurrency))
                    await Task.WhenAll(eventArgs.Request.Targets.Select(async rpcStreamingTarget =>
                    {
                        await semaphore.WaitAsync().ConfigureAwait(false);
                        try
                        {
                            using (Rpc.TraceEntryExit(new TC(), "RpcFileStreamer.OnBeforeSendStreamsAsync - SourceStream=\"{0}\"", rpcStreamingTarget.Key))
                            {
                                // Nested containment checks keep SourcePath inside the current
                                // directory and Key inside that folder. With a current directory
                                // of C:\srv, SourcePath "data" and Key "sub\a.txt" resolve to
                                // C:\srv\data\sub\a.txt, while Key "..\x" resolves to C:\srv\x and
                                // throws UnauthorizedAccessException, which faults this request's
                                // WhenAll.
                                var filePath = GetPathInside(GetPathInside(Directory.GetCurrentDirectory(), rpcFileStreamerSendStreamsProperties.SourcePath), rpcStreamingTarget.Key);
                                Stream fileStream;
                                // Every open failure, including denied access, is caught, so the
                                // receiver always gets a stream for each requested id and its wait
                                // can complete.
                                try { fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, BufferSize, FileOptions.SequentialScan); }
                                catch { fileStream = new MemoryStream(Array.Empty<byte>()); } // If file doesn't exist return empty stream
                                // Disposing the wrapper closes the file once the stream task has
                                // ended or failed.
                                using (var sourceStreamWrapper = new SourceStreamWrapper(this, fileStream))
                                {
                                    // The stream's name and the wrapper's back-reference are set
                                    // in the callback that AddSourceStream invokes, rather than
                                    // after it returns.
                                    var rpcBytesSourceStream = eventArgs.Connection.AddSourceStream(rpcStreamingTarget.Id, sourceStreamWrapper, bss =>
                                    {
                                        bss.Name = rpcStreamingTarget.Key;
                                        sourceStreamWrapper.m_rpcBytesSourceStream = bss;
                                    });
                                    // A failed transfer is traced and recorded on the stream, but
                                    // not rethrown, so other targets in the same request keep
                                    // running.
                                    try { await rpcBytesSourceStream.Task.ConfigureAwait(false); }
                                    catch (Exception e)
                                    {
                                        try { Rpc.TraceError(new TC(), "RpcFileStreamer.OnBeforeSendStreamsAsync - Error: {0}", e); } catch { }
                                        rpcBytesSourceStream.TrySetException(e);
                                    }
                                }
                            }
                        }
                        finally { semaphore.Release(); }
                    })).ConfigureAwait(false);
            }
        }

        private static void RpcBytesStream_Removed(object sender, EventArgs e)
        {
            var iRpcBytesStream = (IRpcBytesStream)sender;
            using (Rpc.TraceEntryExit(new TC(), "RpcFileStreamer.RpcBytesStream_Removed({0})", iRpcBytesStream.Id))
            {
                ((TaskCompletionSource<object>)iRpcBytesStream.Tag).SetResult(null);
            }
        }

        /// <summary>
        /// Builds the listing for a criteria object. SourcePath is resolved eagerly inside the
        /// current directory, while the file enumeration is a lazy query that runs when the caller
        /// consumes it.
        /// </summary>
        static IEnumerable<RpcStreamingSource> GetStreamingSources(RpcFileStreamerCriteria rpcFileStreamerCriteria)
        {
            var sourcePath = GetPathInside(Directory.GetCurrentDirectory(), rpcFileStreamerCriteria.SourcePath);

            // A null SearchPattern lists every file.
            var fileInfos = Directory.EnumerateFiles(sourcePath, rpcFileStreamerCriteria.SearchPattern ?? "*", rpcFileStreamerCriteria.SearchOption)
                .Select(f => new FileInfo(f));

            IEnumerable<RpcStreamingSource> sources;

            // A top-directory search keys each file by its bare name; a recursive search keys it
            // by its path relative to sourcePath, using the platform separator.
            if (rpcFileStreamerCriteria.SearchOption == SearchOption.TopDirectoryOnly)
            {
                sources = fileInfos
                    .Select(i => new RpcStreamingSource()
                    {
                        Key = i.Name,
                        Properties = GetFileInfoProperties(i)
                    });
            }
            else
            {
                // Length of sourcePath with trailing separators removed, plus one separator. For
                // C:\srv\data this gives 12, so C:\srv\data\sub\a.txt becomes "sub\a.txt".
                var subPathOffset = sourcePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1;

                sources = fileInfos
                    .Select(i => new RpcStreamingSource()
                    {
                        Key = i.FullName.Substring(subPathOffset),
                        Properties = GetFileInfoProperties(i)
                    });
            }

            return sources;
        }

        // A path a peer sends is taken relative to the folder (the served folder is the server's
        // current folder, against which relative source paths resolve) and must stay inside it.
        private static string GetPathInside(string folder, string path)
        {
            // The folder is normalized to end in exactly one separator, so the prefix test cannot
            // accept a sibling folder such as C:\srv2 for C:\srv.
            folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(folder, path));
            // Adding a separator lets the folder itself pass, as C:\srv plus a separator starts
            // with C:\srv plus a separator. A rooted path, which Path.Combine uses in place of the
            // folder, fails this check. The comparison ignores case.
            if (!(fullPath + Path.DirectorySeparatorChar).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException($"Invalid source: \"{path}\". Path outside the served folder not allowed.");
            return fullPath;
        }

        /// <summary>
        /// A snapshot of the file's metadata taken when the listing is consumed; the key itself is
        /// set separately by GetStreamingSources.
        /// </summary>
        private static RpcFileStreamerFileInfo GetFileInfoProperties(FileInfo fileInfo)
        {
            return new RpcFileStreamerFileInfo
            {
                Name = fileInfo.Name,
                DirectoryName = fileInfo.DirectoryName,
                Length = fileInfo.Length,
                Attributes = fileInfo.Attributes,
                CreationTimeUtc = fileInfo.CreationTimeUtc,
                LastAccessTimeUtc = fileInfo.LastAccessTimeUtc,
                LastWriteTimeUtc = fileInfo.LastWriteTimeUtc
            };
        }

        #region -Wrapper classes-

        /// <summary>
        /// Base for the two wrappers. It forwards every Stream member to the wrapped file or memory
        /// stream, so the subclasses override only the member they count.
        /// </summary>
        abstract class WrapperStream : Stream
        {
            protected Stream m_target;
            protected RpcFileStreamer m_rpcFileStreamer;
            protected WrapperStream(RpcFileStreamer rpcFileStreamer, Stream target)
            {
                this.m_rpcFileStreamer = rpcFileStreamer;
                this.m_target = target;
            }

            public override bool CanRead { get { return m_target.CanRead; } }
            public override bool CanSeek { get { return m_target.CanSeek; } }
            public override bool CanWrite { get { return m_target.CanWrite; } }
            public override long Length { get { return m_target.Length; } }

            public override long Position { get { return m_target.Position; } set { m_target.Position = value; } }

            public override void Flush()
            {
                m_target.Flush();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return m_target.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                m_target.SetLength(value);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return m_target.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                m_target.Write(buffer, offset, count);
            }

            protected override void Dispose(bool disposing)
            {
                // Errors from disposing the inner stream are traced rather than thrown. Clearing
                // the reference makes a second Dispose skip the inner stream.
                if (disposing && m_target != null) { try { m_target.Dispose(); } catch (Exception e) { try { Rpc.TraceError(new TC(), "WrapperStream.Dispose - Error: {0}", e); } catch { } } finally { m_target = null; } }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Receiving-side wrapper. It writes to the local file and then reports the full count to
        /// OnBytesWritten, together with the target stream registered for it.
        /// </summary>
        private sealed class TargetStreamWrapper : WrapperStream
        {
            public IRpcBytesTargetStream m_rpcBytesTargetStream;
            public TargetStreamWrapper(RpcFileStreamer rpcFileStreamer, Stream target)
            : base(rpcFileStreamer, target) { }

            public override void Write(byte[] buffer, int offset, int count)
            {
                m_target.Write(buffer, offset, count);
                m_rpcFileStreamer.OnBytesWritten(m_rpcBytesTargetStream, count);
            }
        }

        /// <summary>
        /// Serving-side wrapper. It reads from the file and reports the count actually read to
        /// OnBytesRead, which is zero at end of stream.
        /// </summary>
        private sealed class SourceStreamWrapper : WrapperStream
        {
            public IRpcBytesSourceStream m_rpcBytesSourceStream;
            public SourceStreamWrapper(RpcFileStreamer rpcFileStreamer, Stream target)
            : base(rpcFileStreamer, target) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int r = m_target.Read(buffer, offset, count);
                m_rpcFileStreamer.OnBytesRead(m_rpcBytesSourceStream, r);
                return r;
            }
        }

        #endregion
    }
}
