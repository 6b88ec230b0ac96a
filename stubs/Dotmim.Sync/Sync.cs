// Stand-in for the Dotmim.Sync 0.x sync framework (not served by NuGet here): the session, scope
// and configuration types that the sync contract's messages carry. Members as callers use them.
using System;
using System.Collections.Generic;
using Dotmim.Sync.Data;
using Dotmim.Sync.Enumerations;

namespace Dotmim.Sync
{
    [Serializable]
    public class SyncContext
    {
        public SyncContext()
        {
        }

        public SyncContext(Guid sessionId)
        {
            this.SessionId = sessionId;
        }

        public Guid SessionId { get; set; }

        public string ScopeName { get; set; }

        public SyncType SyncType { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime CompleteTime { get; set; }

        public int TotalChangesDownloaded { get; set; }

        public int TotalChangesUploaded { get; set; }

        public int TotalSyncErrors { get; set; }

        public override string ToString()
        {
            return $"Synchronization done.{Environment.NewLine}" +
                $"\tTotal changes downloaded: {this.TotalChangesDownloaded}{Environment.NewLine}" +
                $"\tTotal changes uploaded: {this.TotalChangesUploaded}{Environment.NewLine}" +
                $"\tTotal sync errors: {this.TotalSyncErrors}{Environment.NewLine}" +
                $"\tTotal duration: {this.CompleteTime - this.StartTime}";
        }
    }

    [Serializable]
    public class SyncConfiguration
    {
        public string ScopeInfoTableName { get; set; } = "scope_info";

        public SerializationFormat SerializationFormat { get; set; } = SerializationFormat.Json;

        public ConflictResolutionPolicy ConflictResolutionPolicy { get; set; } = ConflictResolutionPolicy.ServerWins;

        /// <summary>Names of the filter columns of the synced tables.</summary>
        public List<string> Filters { get; set; } = new List<string>();
    }

    /// <summary>Options of one provider.</summary>
    public class SyncOptions
    {
        /// <summary>Folder under which the batch parts of a session are written.</summary>
        public string BatchDirectory { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DotmimSync");

        /// <summary>Delete the batch files once the changes are handed on.</summary>
        public bool CleanMetadatas { get; set; }
    }

    [Serializable]
    public class ScopeInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>True for the row that describes the database that holds it.</summary>
        public bool IsLocal { get; set; }

        /// <summary>True until the scope has been through one sync.</summary>
        public bool IsNewScope { get; set; }

        public DateTime? LastSync { get; set; }

        public long LastSyncTimestamp { get; set; }
    }

    [Serializable]
    public class DatabaseChangesSelected
    {
        public int TotalChangesSelected { get; set; }
    }

    [Serializable]
    public class DatabaseChangesApplied
    {
        public int TotalAppliedChanges { get; set; }

        public int TotalAppliedChangesFailed { get; set; }
    }

    /// <summary>A failure in a sync session; the provider's own exception is the inner one.</summary>
    [Serializable]
    public class SyncException : Exception
    {
        public SyncException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }
    }

    /// <summary>Progress report of a session step (no member is read).</summary>
    public class ProgressArgs
    {
    }

    /// <summary>Hooks on the session steps (no member is read).</summary>
    public class InterceptorBase
    {
    }
}

namespace Dotmim.Sync.Enumerations
{
    public enum SerializationFormat
    {
        Json,
        Binary
    }

    public enum SyncType
    {
        /// <summary>Only the rows changed since the last sync.</summary>
        Normal,

        /// <summary>All the rows again; the local rows are dropped first.</summary>
        Reinitialize
    }

    public enum ConflictResolutionPolicy
    {
        ServerWins,
        ClientWins
    }

    public enum DmRowState
    {
        Added,
        Modified,
        Deleted
    }
}
