// Stand-in for the Dotmim.Sync 0.x sync framework (not served by NuGet here): the per-step
// messages that the sync contract extends. Members as callers use them.
using System;

namespace Dotmim.Sync.Messages
{
    [Serializable]
    public class MessageEnsureDatabase
    {
    }

    [Serializable]
    public class MessageEnsureScopes
    {
    }

    [Serializable]
    public class MessageGetChangesBatch
    {
    }

    [Serializable]
    public class MessageTimestamp
    {
    }

    [Serializable]
    public class MessageWriteScopes
    {
    }
}
