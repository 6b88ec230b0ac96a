// Stand-in for the Dotmim.Sync 0.x sync framework (not served by NuGet here): the provider
// contract and the agent that runs one sync session between a local and a remote provider.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dotmim.Sync.Batch;
using Dotmim.Sync.Data;
using Dotmim.Sync.Enumerations;
using Dotmim.Sync.Messages;

namespace Dotmim.Sync
{
    public interface IProvider
    {
        SyncOptions Options { get; }

        SyncConfiguration Configuration { get; }

        void SetOptions(Action<SyncOptions> options);

        void SetConfiguration(Action<SyncConfiguration> configuration);

        void SetCancellationToken(CancellationToken token);

        void SetProgress(IProgress<ProgressArgs> progress);

        void SetInterceptor(InterceptorBase interceptorBase);

        Task<(SyncContext context, SyncConfiguration serverSchema)> BeginSessionAsync(SyncContext context, MessageBeginSession message);

        Task<(SyncContext context, List<ScopeInfo> scopes)> EnsureScopesAsync(SyncContext context, MessageEnsureScopes messsage);

        Task<(SyncContext context, DmSet serverSchema)> EnsureSchemaAsync(SyncContext context, MessageEnsureSchema message);

        Task<SyncContext> EnsureDatabaseAsync(SyncContext context, MessageEnsureDatabase message);

        Task<(SyncContext context, long localTimestamp)> GetLocalTimestampAsync(SyncContext context, MessageTimestamp message);

        Task<(SyncContext context, BatchInfo changes, DatabaseChangesSelected changesSelected)> GetChangeBatchAsync(SyncContext context, MessageGetChangesBatch message);

        Task<(SyncContext context, DatabaseChangesApplied changesApplied)> ApplyChangesAsync(SyncContext context, MessageApplyChanges message);

        Task<SyncContext> WriteScopesAsync(SyncContext context, MessageWriteScopes message);

        Task<SyncContext> EndSessionAsync(SyncContext context);
    }

    public class SyncAgent
    {
        public SyncAgent(string scopeName, IProvider localProvider, IProvider remoteProvider)
        {
            this.ScopeName = scopeName;
            this.LocalProvider = localProvider ?? throw new ArgumentNullException(nameof(localProvider));
            this.RemoteProvider = remoteProvider ?? throw new ArgumentNullException(nameof(remoteProvider));
        }

        public string ScopeName { get; }

        public IProvider LocalProvider { get; }

        public IProvider RemoteProvider { get; }

        /// <summary>
        /// One session: scopes, schema and timestamps of both sides, the local changes up, the
        /// remote changes down, then both sides record the sync in their scope tables. A provider
        /// failure comes out as a SyncException around it; a cancellation as itself.
        /// </summary>
        public async Task<SyncContext> SynchronizeAsync(SyncType syncType, CancellationToken cancellationToken)
        {
            var context = new SyncContext(Guid.NewGuid()) { ScopeName = this.ScopeName, SyncType = syncType, StartTime = DateTime.Now };

            // Only the cancellation token is passed to the providers. This stub's agent never
            // calls SetProgress, SetInterceptor, SetOptions or SetConfiguration on them, so no
            // progress or interceptor events reach the caller. A Dotmim.Sync agent can deliver
            // both.
            this.LocalProvider.SetCancellationToken(cancellationToken);
            this.RemoteProvider.SetCancellationToken(cancellationToken);

            try
            {
                var configuration = this.LocalProvider.Configuration ?? new SyncConfiguration();
                (context, _) = await this.LocalProvider.BeginSessionAsync(context, new MessageBeginSession { SyncConfiguration = configuration });
                SyncConfiguration serverConfiguration;
                (context, serverConfiguration) = await this.RemoteProvider.BeginSessionAsync(context, new MessageBeginSession { SyncConfiguration = configuration });
                configuration = serverConfiguration ?? configuration;
                var format = configuration.SerializationFormat;
                cancellationToken.ThrowIfCancellationRequested();

                List<ScopeInfo> scopes;
                (context, scopes) = await this.LocalProvider.EnsureScopesAsync(context, new MessageEnsureScopes { ScopeInfoTableName = configuration.ScopeInfoTableName, ScopeName = this.ScopeName, SerializationFormat = format });
                var localScope = scopes.First(s => s.IsLocal);
                (context, scopes) = await this.RemoteProvider.EnsureScopesAsync(context, new MessageEnsureScopes { ClientReferenceId = localScope.Id, ScopeInfoTableName = configuration.ScopeInfoTableName, ScopeName = this.ScopeName, SerializationFormat = format });
                var serverScope = scopes.First(s => s.Id != localScope.Id);
                var referenceScope = scopes.First(s => s.Id == localScope.Id);
                // Under SyncType.Reinitialize, the upload step below still runs here, and only the
                // IsNewScope flags change. In Dotmim.Sync, Reinitialize sends no client changes to
                // the server; uploading them first is what ReinitializeWithUpload adds.
                if (syncType == SyncType.Reinitialize)
                {
                    localScope.IsNewScope = true;
                    referenceScope.IsNewScope = true;
                }

                DmSet schema;
                (context, schema) = await this.RemoteProvider.EnsureSchemaAsync(context, new MessageEnsureSchema { SerializationFormat = format });
                context = await this.RemoteProvider.EnsureDatabaseAsync(context, new MessageEnsureDatabase { ScopeInfo = serverScope, Schema = schema, Filters = configuration.Filters, SerializationFormat = format });
                context = await this.LocalProvider.EnsureDatabaseAsync(context, new MessageEnsureDatabase { ScopeInfo = localScope, Schema = schema, Filters = configuration.Filters, SerializationFormat = format });
                cancellationToken.ThrowIfCancellationRequested();

                long clientTimestamp, serverTimestamp;
                (context, clientTimestamp) = await this.LocalProvider.GetLocalTimestampAsync(context, new MessageTimestamp { ScopeInfoTableName = configuration.ScopeInfoTableName, SerializationFormat = format });
                (context, serverTimestamp) = await this.RemoteProvider.GetLocalTimestampAsync(context, new MessageTimestamp { ScopeInfoTableName = configuration.ScopeInfoTableName, SerializationFormat = format });

                BatchInfo changes;
                DatabaseChangesApplied applied;
                (context, changes, _) = await this.LocalProvider.GetChangeBatchAsync(context, new MessageGetChangesBatch { ScopeInfo = localScope, Schema = schema, Filters = configuration.Filters, Policy = configuration.ConflictResolutionPolicy, SerializationFormat = format });
                (context, applied) = await this.RemoteProvider.ApplyChangesAsync(context, new MessageApplyChanges { FromScope = referenceScope, Schema = schema, Policy = configuration.ConflictResolutionPolicy, ScopeInfoTableName = configuration.ScopeInfoTableName, Changes = changes, SerializationFormat = format });
                context.TotalChangesUploaded += applied.TotalAppliedChanges;
                cancellationToken.ThrowIfCancellationRequested();

                (context, changes, _) = await this.RemoteProvider.GetChangeBatchAsync(context, new MessageGetChangesBatch { ScopeInfo = referenceScope, Schema = schema, Filters = configuration.Filters, Policy = configuration.ConflictResolutionPolicy, SerializationFormat = format });
                (context, applied) = await this.LocalProvider.ApplyChangesAsync(context, new MessageApplyChanges { FromScope = serverScope, Schema = schema, Policy = configuration.ConflictResolutionPolicy, ScopeInfoTableName = configuration.ScopeInfoTableName, Changes = changes, SerializationFormat = format });
                context.TotalChangesDownloaded += applied.TotalAppliedChanges;
                context.TotalSyncErrors += applied.TotalAppliedChangesFailed;
                cancellationToken.ThrowIfCancellationRequested();

                // Each side keeps its own scope as local and the other side's with the other's timestamp.
                var now = DateTime.Now;
                localScope.IsLocal = true;
                localScope.LastSync = now;
                localScope.LastSyncTimestamp = clientTimestamp;
                serverScope.IsLocal = false;
                serverScope.LastSync = now;
                serverScope.LastSyncTimestamp = serverTimestamp;
                context = await this.LocalProvider.WriteScopesAsync(context, new MessageWriteScopes { ScopeInfoTableName = configuration.ScopeInfoTableName, Scopes = new List<ScopeInfo> { localScope, serverScope }, SerializationFormat = format });

                serverScope.IsLocal = true;
                referenceScope.IsLocal = false;
                referenceScope.LastSync = now;
                referenceScope.LastSyncTimestamp = serverTimestamp;
                context = await this.RemoteProvider.WriteScopesAsync(context, new MessageWriteScopes { ScopeInfoTableName = configuration.ScopeInfoTableName, Scopes = new List<ScopeInfo> { serverScope, referenceScope }, SerializationFormat = format });

                context = await this.LocalProvider.EndSessionAsync(context);
                context = await this.RemoteProvider.EndSessionAsync(context);
                context.CompleteTime = DateTime.Now;

                return context;
            }
            catch (Exception e) when (!(e is OperationCanceledException) && !(e is SyncException))
            {
                throw new SyncException(e);
            }
        }
    }
}
