/*
 * Entity task outcomes as combinable bits, so one result can report several outcomes, such as
 * Success | FilterValidated = 1 | 32 = 33.
 */
using System;

namespace Dravenor.Vuem.Common.Libraries
{
    [Flags]
    public enum EntityTaskResult : int
    {
        None = 0,
        Success = 1,
        Warning = 2,
        Error = 4,
        ExecutionSkipped = 8,
        AlreadyExecuted = 16,
        FilterValidated = 32,
        FilterDenied = 64,
        IntegrityCheckFailed = 128,
        FilterEnforcementDisabled = 256,
        EntityActionFilterRevertSuccess = 512,
        EntityActionFilterRevertError = 1024,
        EntityActionFilterRevertDisabled = 2048,
        NoAssignedEntityAction = 4096,
        ExecuteAtLogonAndRefresh = 8192,
        ExceptionThrown = 16384,

        // Names other parts use for these values.
        Skipped = ExecutionSkipped,
        /// <summary>
        /// Less is a new bit, 32768, not an alias for another value.
        /// </summary>
        Less = 32768,
    }
}
