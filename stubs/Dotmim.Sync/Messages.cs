// Stand-in for the Dotmim.Sync 0.x sync framework (not served by NuGet here): the per-step
// messages a provider takes, which the sync contract extends. Members as callers use them.
using System;
using System.Collections.Generic;
using Dotmim.Sync.Batch;
using Dotmim.Sync.Data;
using Dotmim.Sync.Enumerations;

namespace Dotmim.Sync.Messages
{
    public class MessageBeginSession
    {
        public SyncConfiguration SyncConfiguration { get; set; }
    }

    [Serializable]
    public class MessageEnsureDatabase
    {
        public ScopeInfo ScopeInfo { get; set; }

        public DmSet Schema { get; set; }

        public List<string> Filters { get; set; }

        public SerializationFormat SerializationFormat { get; set; }
    }

    public class MessageEnsureSchema
    {
        public DmSet Schema { get; set; }

        public SerializationFormat SerializationFormat { get; set; }
    }

    [Serializable]
    public class MessageEnsureScopes
    {
        /// <summary>Id of the client scope the server keeps a reference row for.</summary>
        public Guid? ClientReferenceId { get; set; }

        public string ScopeInfoTableName { get; set; }

        public string ScopeName { get; set; }

        public SerializationFormat SerializationFormat { get; set; }
    }

    [Serializable]
    public class MessageGetChangesBatch
    {
        /// <summary>Scope of the side the changes go to; its last sync timestamp bounds the changes.</summary>
        public ScopeInfo ScopeInfo { get; set; }

        public DmSet Schema { get; set; }

        public List<string> Filters { get; set; }

        public ConflictResolutionPolicy Policy { get; set; }

        public SerializationFormat SerializationFormat { get; set; }
    }

    public class MessageApplyChanges
    {
        /// <summary>Scope of the side the changes come from.</summary>
        public ScopeInfo FromScope { get; set; }

        public DmSet Schema { get; set; }

        public ConflictResolutionPolicy Policy { get; set; }

        public string ScopeInfoTableName { get; set; }

        public BatchInfo Changes { get; set; }

        public SerializationFormat SerializationFormat { get; set; }
    }

    [Serializable]
    public class MessageTimestamp
    {
        public string ScopeInfoTableName { get; set; }

        public SerializationFormat SerializationFormat { get; set; }
    }

    [Serializable]
    public class MessageWriteScopes
    {
        public string ScopeInfoTableName { get; set; }

        public List<ScopeInfo> Scopes { get; set; }

        public SerializationFormat SerializationFormat { get; set; }
    }
}
