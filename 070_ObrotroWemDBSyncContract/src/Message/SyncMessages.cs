/*
 * Defines the request and response pair for each sync step, carried as binary or JSON payloads
 * through PayloadConverter. Every message derives from BasicSyncMessage, so a SyncContext travels
 * with each request and each response. The classes are marked Serializable without data contracts,
 * which is what BinaryFormatter needs. The Net… subclasses add a DmSetSurrogate schema to a
 * framework message.
 */
using System;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Dotmim.Sync;
using Dotmim.Sync.Batch;
using Dotmim.Sync.Data.Surrogate;
using Dotmim.Sync.Enumerations;
using Dotmim.Sync.Messages;

namespace Obrotro.Wem.DBSync.Contract.Message
{
    [Serializable]
    public class BasicSyncMessage
    {
        /// <summary>
        /// Shared by every message. Any type added to a message must pass PayloadConverter's
        /// binder, so it must come from this assembly or from the assembly holding SyncContext, or
        /// be one of the binder's listed base types, lists, arrays or nullables of them.
        /// </summary>
        public SyncContext SyncContext { get; set; }
    }

    [Serializable]
    public class BeginSessionRequest : BasicSyncMessage
    {
        
    }

    [Serializable]
    public class BeginSessionResponse : BasicSyncMessage
    {
        public SyncConfiguration SyncConfiguration { get; set; }
    }

    [Serializable]
    public class EndSessionRequest : BasicSyncMessage
    {
        
    }

    [Serializable]
    public class EndSessionResponse : BasicSyncMessage
    {
        
    }

    [Serializable]
    public class NetMessageEnsureDatabase : MessageEnsureDatabase
    {
        /// <summary>
        /// Adds the schema, in surrogate form, to the inherited framework message for ensuring the
        /// database.
        /// </summary>
        public DmSetSurrogate Schema { get; set; }
    }

    [Serializable]
    public class EnsureDatabaseRequest : BasicSyncMessage
    {
        public NetMessageEnsureDatabase MessageEnsureDatabase { get; set; }
    }

    [Serializable]
    public class EnsureDatabaseResponse : BasicSyncMessage
    {
        
    }

    [Serializable]
    public class EnsureSchemaRequest : BasicSyncMessage
    {
        
    }

    [Serializable]
    public class EnsureSchemaResponse : BasicSyncMessage
    {
        /// <summary>
        /// The schema comes back in the same surrogate form the requests use.
        /// </summary>
        public DmSetSurrogate Schema { get; set; }
    }

    [Serializable]
    public class EnsureScopesRequest : BasicSyncMessage
    {
        public MessageEnsureScopes MessageEnsureScopes { get; set; }
    }

    [Serializable]
    public class EnsureScopesResponse : BasicSyncMessage
    {
        public System.Collections.Generic.List<ScopeInfo> Scopes { get; set; }
    }

    [Serializable]
    public class NetMessageGetChangesBatch : MessageGetChangesBatch
    {
        /// <summary>
        /// The same schema addition as NetMessageEnsureDatabase, here on the message that asks for
        /// a change batch.
        /// </summary>
        public DmSetSurrogate Schema { get; set; }
    }

    [Serializable]
    public class GetChangeBatchRequest : BasicSyncMessage
    {
        public NetMessageGetChangesBatch MessageGetChangesBatch { get; set; }
        public int BatchIndexRequested { get; set; }
    }

    [Serializable]
    public class GetChangeBatchResponse : BasicSyncMessage
    {
        public bool InMemory { get; set; }
        public BatchPartInfo BatchPartInfo { get; set; }
        public DmSetSurrogate Set { get; set; }
        public DatabaseChangesSelected ChangesSelected { get; set; }
    }

    [Serializable]
    public class GetLocalTimestampRequest : BasicSyncMessage
    {
        public MessageTimestamp MessageTimestamp { get; set; }
    }

    [Serializable]
    public class GetLocalTimestampResponse : BasicSyncMessage
    {
        public long LocalTimestamp { get; set; }
    }

    [Serializable]
    public class WriteScopesRequest : BasicSyncMessage
    {
        public MessageWriteScopes MessageWriteScopes { get; set; }
    }

    [Serializable]
    public class WriteScopesResponse : BasicSyncMessage
    {
        
    }

}
