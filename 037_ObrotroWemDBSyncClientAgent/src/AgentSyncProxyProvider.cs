/*
 * Acts as the remote side of a Dotmim.Sync session by turning each provider step into a
 * SyncRequest sent over the agent's network channel and unpacking the typed response. Each step
 * serializes a request message through PayloadConverter, sends it with SendRequestAsync, and
 * deserializes the reply using the format the response reports. The session and scope steps
 * (BeginSession, EnsureScopes, GetLocalTimestamp, WriteScopes, EndSession) simply forward to the
 * server. EnsureSchemaAsync can answer from a preset local schema. GetChangeBatchAsync loops until
 * the server marks the last batch part. One cancellation source, armed by SetCancellationToken, is
 * shared by every request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Dotmim.Sync;
using Dotmim.Sync.Enumerations;
using Dotmim.Sync.Data;
using Dotmim.Sync.Data.Surrogate;
using Dotmim.Sync.Messages;
using Dotmim.Sync.Batch;

using Obrotro.Wem.DBSync.Contract;
using Obrotro.Wem.DBSync.Contract.Message;

namespace Obrotro.Wem.DBSync.Client.Agent
{
    /// <summary>
    ///     A proxy sync provider for WEM sync agent.
    /// </summary>
    internal class AgentSyncProxyProvider : IProvider
    {
        #region Private Fields

        /// <summary>
        /// Its Channel carries every request made by this provider.
        /// </summary>
        private readonly AgentSyncNetClient _client;
        /// <summary>
        /// Stays the default token until SetCancellationToken is called, and a default token never
        /// signals, so ThrowIfCancelled does nothing until then.
        /// </summary>
        private CancellationToken cancellationToken;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        ///     Gets provider's options.
        /// </summary>
        public SyncOptions Options { get; private set; } = new SyncOptions();

        /// <summary>
        ///     Gets provider's configuration.
        /// </summary>
        public SyncConfiguration Configuration { get; private set; } = new SyncConfiguration();

        #endregion Public Properties

        #region Private Task Surrogate Fields

        /// <summary>
        /// Created once per provider and never replaced. After the token fires it stays cancelled,
        /// so every later SendRequestAsync ends as cancelled as soon as it starts.
        /// </summary>
        private readonly TaskCompletionSource<SyncResponse> _tcs = new TaskCompletionSource<SyncResponse>();

        #endregion Private Task Surrogate Fields

        #region Public Fields

        /// <summary>
        /// JSON-serialized DmSetSurrogate bytes. While non-null, EnsureSchemaAsync builds the
        /// schema from these bytes and sends no request.
        /// </summary>
        public byte[] LocalSchema { get; set; }
        /// <summary>
        /// Filled only by EnsureSchemaAsync, as JSON bytes of the schema the server returned,
        /// whatever format the request used.
        /// </summary>
        public byte[] RemoteSchema { get; private set; }
        /// <summary>
        /// When set, EnsureScopesAsync compares it with the server's last sync timestamp and
        /// rejects a mismatch.
        /// </summary>
        public long? CachedRemoteTimestamp { get; set; }

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        ///     Constructor
        /// </summary>
        public AgentSyncProxyProvider(AgentSyncNetClient client)
        {
            // Makesure client is non-null
            _client = client ?? throw new ArgumentNullException("Invalid sync client.");
            // With both schemas null, the first EnsureSchemaAsync call goes to the server.
            LocalSchema = null;
            RemoteSchema = null;
        }

        #endregion Public Constructors

        #region IProvider Implementations

        /// <summary>
        /// Runs the caller's delegate against the existing Options instance. A null delegate leaves
        /// the defaults in place.
        /// </summary>
        public void SetOptions(Action<SyncOptions> options)
        {
            options?.Invoke(Options);
        }

        /// <summary>
        /// Same pattern as SetOptions: the delegate edits the existing Configuration, and null is
        /// ignored.
        /// </summary>
        public void SetConfiguration(Action<SyncConfiguration> configuration)
        {
            configuration?.Invoke(Configuration);
        }

        public void SetCancellationToken(CancellationToken token)
        {
            this.cancellationToken = token;
            // The registration completes _tcs as cancelled, which lets a pending SendRequestAsync
            // return without waiting for the channel. If the token is already cancelled, .NET runs
            // the callback at once.
            this.cancellationToken.Register(() => _tcs.TrySetCanceled());
        }

        public void SetProgress(IProgress<ProgressArgs> progress)
        {
            // NOT SUPPORTED FOR WEM CURRENTLY
        }

        public void SetInterceptor(InterceptorBase interceptorBase)
        {
            // NOT SUPPORTED FOR WEM CURRENTLY
        }

        /// <summary>
        /// Sends nothing to the server. It clears the incoming batch, passing the CleanMetadatas
        /// option, and reports an empty DatabaseChangesApplied.
        /// </summary>
        public Task<(SyncContext context, DatabaseChangesApplied changesApplied)> ApplyChangesAsync(SyncContext context, MessageApplyChanges message)
        {
            ThrowIfCancelled();

            // Changes may be null, and then there is nothing to clear.
            if (message.Changes != null)
                message.Changes.Clear(this.Options.CleanMetadatas);

            return Task.FromResult((context, new DatabaseChangesApplied()));
        }

        public async Task<(SyncContext context, SyncConfiguration serverSchema)> BeginSessionAsync(SyncContext context,
            MessageBeginSession message)
        {
            ThrowIfCancelled();

            // Begin and end session always send JSON, while the other steps use the format carried
            // by their message.
            var format = SerializationFormat.Json;
            SyncRequest request = new SyncRequest()
            {
                Step = SyncStep.BeginSession,
                Format = format,
                Payload = PayloadConverter.SerializeMessage<BeginSessionRequest>(new BeginSessionRequest
                {
                    SyncContext = context
                }, format)
            };
            
            var response = await SendRequestAsync(request);

            // Deserialized with response.Format rather than the request's format, so the server
            // may answer in a different format.
            var msgr = PayloadConverter.DeserializeMessage<BeginSessionResponse>(response.Payload, response.Format);
            return (msgr.SyncContext, msgr.SyncConfiguration);
        }

        public async Task<SyncContext> EndSessionAsync(SyncContext context)
        {
            ThrowIfCancelled();

            var format = SerializationFormat.Json;
            SyncRequest request = new SyncRequest()
            {
                Step = SyncStep.EndSession,
                Format = format,
                Payload = PayloadConverter.SerializeMessage<EndSessionRequest>(new EndSessionRequest()
                {
                    SyncContext = context
                }, format)
            };

            var response = await SendRequestAsync(request);

            return PayloadConverter.DeserializeMessage<EndSessionResponse>(response.Payload, response.Format)
                .SyncContext;
        }

        /// <summary>
        /// No request is sent; the context comes back unchanged.
        /// </summary>
        public Task<SyncContext> EnsureDatabaseAsync(SyncContext context, MessageEnsureDatabase message)
        {
            ThrowIfCancelled();

            // NOT SUPPORTED FOR WEM CURRENTLY

            return Task.FromResult(context);
        }

        public async Task<(SyncContext context, DmSet serverSchema)> EnsureSchemaAsync(SyncContext context,
            MessageEnsureSchema message)
        {
            ThrowIfCancelled();

            if (this.LocalSchema != null)
            {
                // LocalSchema is always read as JSON. The surrogate is cleared and disposed once
                // converted, because only the DmSet is returned.
                DmSetSurrogate dmss = PayloadConverter.DeserializeMessage<DmSetSurrogate>(LocalSchema, SerializationFormat.Json);
                DmSet ds = dmss.ConvertToDmSet();
                dmss.Clear();
                dmss.Dispose();
                return (context, ds);
            }
            
            SyncRequest request = new SyncRequest()
            {
                Step = SyncStep.EnsureSchema,
                Format = message.SerializationFormat,
                Payload = PayloadConverter.SerializeMessage<EnsureSchemaRequest>(new EnsureSchemaRequest
                {
                    SyncContext = context
                }, message.SerializationFormat)
            };
            
            var response = await SendRequestAsync(request);

            var msgr = PayloadConverter.DeserializeMessage<EnsureSchemaResponse>(response.Payload, response.Format);
            // Converted to a DmSet for the caller and also kept as JSON in RemoteSchema before the
            // surrogate is cleared and released.
            DmSet returnValue = msgr.Schema.ConvertToDmSet();
            RemoteSchema = PayloadConverter.SerializeMessage<DmSetSurrogate>(msgr.Schema, SerializationFormat.Json);
            msgr.Schema.Clear();
            msgr.Schema.Dispose();
            msgr.Schema = null;
            return (msgr.SyncContext, returnValue);
        }

        public async Task<(SyncContext context, List<ScopeInfo> scopes)> EnsureScopesAsync(SyncContext context,
            MessageEnsureScopes messsage)
        {
            ThrowIfCancelled();

            // A fresh MessageEnsureScopes is built from the caller's message, copying only these
            // four fields into the request.
            SyncRequest request = new SyncRequest()
            {
                Step = SyncStep.EnsureScope,
                Format = messsage.SerializationFormat,
                Payload = PayloadConverter.SerializeMessage<EnsureScopesRequest>(new EnsureScopesRequest
                {
                    SyncContext = context,
                    MessageEnsureScopes = new MessageEnsureScopes
                    {
                        ClientReferenceId = messsage.ClientReferenceId,
                        ScopeInfoTableName = messsage.ScopeInfoTableName,
                        ScopeName = messsage.ScopeName,
                        SerializationFormat = messsage.SerializationFormat
                    }
                }, messsage.SerializationFormat)
            };

            var response = await SendRequestAsync(request);

            var msgr = PayloadConverter.DeserializeMessage<EnsureScopesResponse>(response.Payload, response.Format);

            // Checking remote timestamp
            if (this.CachedRemoteTimestamp.HasValue && msgr.Scopes != null)
            {
                // Local scopes are ignored. The check below runs only when exactly one remote
                // scope comes back, so zero or several remote scopes skip it.
                var remoteScopes = msgr.Scopes.Where(scope => !scope.IsLocal).ToList();
                if (remoteScopes.Count == 1)
                {
                    // WEM only opt for 1-pair synchronization. We assume only one pair of remote sync scopes for the time being
                    long remoteTimestamp = remoteScopes.First().LastSyncTimestamp;
                    // For example, a cached value of 100 with a remote value of 120 throws
                    // ArgumentException, and the scopes are never returned.
                    if (remoteTimestamp != this.CachedRemoteTimestamp.Value)
                        throw new ArgumentException($"Different last sync timestamps detected. Local: {this.CachedRemoteTimestamp}; Remote: {remoteTimestamp}");
                }
            }

            // Return result
            return (msgr.SyncContext, msgr.Scopes);
        }

        public async Task<(SyncContext context, BatchInfo changes, DatabaseChangesSelected changesSelected)> GetChangeBatchAsync(
            SyncContext context, MessageGetChangesBatch message)
        {
            ThrowIfCancelled();            
            // Ends the request loop once the server marks a part as last, or once it returns no
            // part.
            bool isLastBatch = false;
            // Starts in memory, but each response overwrites InMemory with the server's choice,
            // which decides where that part is stored.
            var changes = new BatchInfo(true, this.Options.BatchDirectory); // Create in memory new batch info
            changes.GenerateNewDirectoryName();
            SyncContext syncContext = null;
            DatabaseChangesSelected changesSelected = null;

            while (!isLastBatch)
            {
                // Each pass asks for the part at changes.BatchIndex and resends the full schema
                // surrogate and filters every time.
                SyncRequest request = new SyncRequest()
                {
                    Step = SyncStep.GetChangeBatch,
                    Format = message.SerializationFormat,
                    Payload = PayloadConverter.SerializeMessage<GetChangeBatchRequest>(new GetChangeBatchRequest()
                    {
                        SyncContext = context,
                        MessageGetChangesBatch = new NetMessageGetChangesBatch()
                        {
                            ScopeInfo = message.ScopeInfo,
                            Schema = new DmSetSurrogate(message.Schema),
                            Filters = message.Filters,
                            Policy = message.Policy,
                            SerializationFormat = message.SerializationFormat
                        },
                        BatchIndexRequested = changes.BatchIndex
                    }, message.SerializationFormat)
                };

                var response = await SendRequestAsync(request);

                var msgr = PayloadConverter.DeserializeMessage<GetChangeBatchResponse>(response.Payload, response.Format);

                // Only the values from the last response are kept and returned.
                changesSelected = msgr.ChangesSelected;
                changes.InMemory = msgr.InMemory;

                syncContext = msgr.SyncContext;

                // get our batch part info
                var batchPartInfo = msgr.BatchPartInfo;

                // sets variables
                if (batchPartInfo != null)
                {
                    // Since we are in batch settings, a sync session can be made on multipart.
                    // Each batch can have several BPI. A session can have several batch
                    changes.BatchIndex = batchPartInfo.Index;
                    // Trace: the server returns part 0 with IsLastBatch false, so BatchIndex moves
                    // to 1 and part 1 is requested. The loop continues until a part reports
                    // IsLastBatch true.
                    changes.BatchPartsInfo.Add(batchPartInfo);
                    isLastBatch = batchPartInfo.IsLastBatch;
                }
                else
                {
                    // no batch changes. leave loop now.
                    changes.BatchIndex = 0;
                    // With no part info, BatchIndex is reset to 0 and the returned BatchInfo has
                    // no parts. The context and counts from this response are still returned.
                    isLastBatch = true;

                    // BatchPartsInfo is empty, don't do anything.
                    break;

                }

                // if memory we affect directly the DmSetSurrogate to the BatchPartInfo
                // since it will be stored in the BI list
                if (changes.InMemory)
                {
                    // In memory, the part holds the DmSet itself.
                    batchPartInfo.Set = msgr.Set.ConvertToDmSet();
                }
                else
                {
                    // if file, create a new one, then Serialize it, and clear DmSetSurrogate
                    string fileName = changes.GenerateNewFileName(changes.BatchIndex.ToString());

                    // more secure to use the batchinfo.GetDirectoryFullPath() has the tmp directory can
                    // be different from configuration
                    string fullPath = Path.Combine(changes.GetDirectoryFullPath(), fileName);

                    // BPI contains either DmSet or BatchFileName
                    BatchPart.Serialize(msgr.Set, fullPath);

                    // A file-backed part keeps only its file path. The following Clear drops any
                    // in-memory set, so a part holds either a set or a file name.
                    batchPartInfo.FileName = fullPath;

                    // set to null the inmemory changes
                    batchPartInfo.Clear();

                }

                // release DmSetSurrogate in memory
                if (msgr.Set != null)
                {
                    // Runs for both storage modes, since the surrogate has been converted or
                    // written to disk by now.
                    msgr.Set.Dispose();
                    msgr.Set = null;
                }

                // The index advances only while more parts are expected, so after the loop it
                // points at the last part received.
                if (!isLastBatch)
                    changes.BatchIndex++;
            }

            return (syncContext, changes, changesSelected);
        }

        /// <summary>
        /// The timestamp is read on the server through the channel, not from a local database.
        /// </summary>
        public async Task<(SyncContext context, long localTimestamp)> GetLocalTimestampAsync(SyncContext context,
            MessageTimestamp message)
        {
            ThrowIfCancelled();

            SyncRequest request = new SyncRequest()
            {
                Step = SyncStep.GetLocalTimestamp,
                Format = message.SerializationFormat,
                Payload = PayloadConverter.SerializeMessage<GetLocalTimestampRequest>(new GetLocalTimestampRequest()
                {
                    SyncContext = context,
                    MessageTimestamp = new MessageTimestamp()
                    {
                        ScopeInfoTableName = message.ScopeInfoTableName,
                        SerializationFormat = message.SerializationFormat
                    }
                }, message.SerializationFormat)
            };

            var response = await SendRequestAsync(request);

            var msgr = PayloadConverter.DeserializeMessage<GetLocalTimestampResponse>(response.Payload, response.Format);
            return (msgr.SyncContext, msgr.LocalTimestamp);
            
        }

        /// <summary>
        /// Sends the caller's scope list to the server and returns only the context from the reply.
        /// </summary>
        public async Task<SyncContext> WriteScopesAsync(SyncContext context, MessageWriteScopes message)
        {
            ThrowIfCancelled();

            SyncRequest request = new SyncRequest()
            {
                Step = SyncStep.WriteScopes,
                Format = message.SerializationFormat,
                Payload = PayloadConverter.SerializeMessage<WriteScopesRequest>(new WriteScopesRequest()
                {
                    SyncContext = context,
                    MessageWriteScopes = new MessageWriteScopes()
                    {
                        ScopeInfoTableName = message.ScopeInfoTableName,
                        Scopes = message.Scopes,
                        SerializationFormat = message.SerializationFormat
                    }
                }, message.SerializationFormat)
            };

            var response = await SendRequestAsync(request);

            return PayloadConverter.DeserializeMessage<WriteScopesResponse>(response.Payload, response.Format)
                .SyncContext;
        }
        #endregion IProvider Implementations

        #region Core Sync Method
        /// <summary>
        /// Task.WhenAny returns whichever task finishes first, and the second await unwraps it. A
        /// cancelled _tcs then surfaces as a TaskCanceledException, and a faulted channel call
        /// rethrows its own exception.
        /// </summary>
        private async Task<SyncResponse> SendRequestAsync(SyncRequest request)
        {
            // Wait until the first task completes.
            var response = await await Task.WhenAny(new List<Task<SyncResponse>>()
            {
                // Send remote async request
                 _client.Channel.ProcessSyncRequest(request),
                // Cancellation
                _tcs.Task
            });

            // A missing response or payload is raised as ArgumentException before any caller tries
            // to deserialize it.
            if (response == null || response.Payload == null)
                throw new ArgumentException("Invalid server response.");

            return response;
        }

        #endregion Core Sync Method

        #region Private Methods

        /// <summary>
        /// Called at the start of every step, so a step that begins after cancellation throws
        /// OperationCanceledException before building a request.
        /// </summary>
        private void ThrowIfCancelled()
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        #endregion Private Methods
    }
}
