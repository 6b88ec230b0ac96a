/*
 * Describes one sync call: the step to run, the payload's serialization format, and the message
 * bytes that PayloadConverter reads back.
 */
using System;
using System.Runtime.Serialization;
using Dotmim.Sync.Enumerations;
using Dotmim.Sync;

namespace Obrotro.Wem.DBSync.Contract
{
    public enum SyncStep
    {
        Unknown = 0,
        BeginSession,
        EnsureScopes,
        EnsureSchema,
        EnsureDatabase,
        GetChangeBatch,
        ApplyChanges,
        GetLocalTimestamp,
        WriteScopes,
        EndSession,

        // Name used by the sync client for EnsureScopes.
        EnsureScope = EnsureScopes
    }

    [Serializable]
    [DataContract]
    public class SyncRequest
    {
        [DataMember]
        public SyncStep Step { get; set; }

        [DataMember]
        public SerializationFormat Format { get; set; }

        [DataMember]
        public byte[] Payload { get; set; }
    }
}
