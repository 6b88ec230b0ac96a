/*
 * Names the states an apply operation can report; Pending, being zero, is the default.
 */
using System;

namespace Dravenor.Common.Data.Tasks
{
    [Serializable]
    public enum ApplyStatus
    {
        Pending,
        ConnectionIssue,
        Started,
        Successful,
        Failed,
        Busy
    }
}
