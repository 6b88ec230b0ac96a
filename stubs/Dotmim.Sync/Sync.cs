// Stand-in for the Dotmim.Sync 0.x sync framework (not served by NuGet here): the session, scope
// and configuration types that the sync contract's messages carry. Members as callers use them.
using System;

namespace Dotmim.Sync
{
    [Serializable]
    public class SyncContext
    {
    }

    [Serializable]
    public class SyncConfiguration
    {
    }

    [Serializable]
    public class ScopeInfo
    {
    }

    [Serializable]
    public class DatabaseChangesSelected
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
}

namespace Dotmim.Sync.Batch
{
    [Serializable]
    public class BatchPartInfo
    {
    }
}

namespace Dotmim.Sync.Data.Surrogate
{
    [Serializable]
    public class DmSetSurrogate
    {
    }
}
