/*
 * Data contract that pairs a task with the id of its assignment, plus an optional extra parameter
 * string. The KnownType list lets the serializer send the listed special subtypes through the Task
 * member.
 */
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Dravenor.Common.Data.Tasks.Special;

namespace Dravenor.Common.Data.Tasks
{
    [KnownType(typeof(UploadDataTask))]
    [KnownType(typeof(CachedActionsResetTask))]
    [KnownType(typeof(ExecutableTaskTask))]
    [KnownType(typeof(RefreshSettingsTask))]
    [KnownType(typeof(RefreshUPMConfigurationStatusTask))]
    [KnownType(typeof(ObrotroOptimizerProcessTask))]
    [KnownType(typeof(RefreshCacheTask))]
    [KnownType(typeof(RefreshProfileContainerMonitoringStatusTask))]
    [KnownType(typeof(SendWoLMessageTask))]
    [KnownType(typeof(AgentsSilentRefreshTask))]
    [KnownType(typeof(MicrosoftUsvSettingsResetTask))]
    [KnownType(typeof(VmwarePersonaSettingsResetTask))]
    [KnownType(typeof(ObrotroUpmSettingsResetTask))]
    [DataContract]
    public sealed class AppliedTask
    {
        public AppliedTask(long assignedTaskId, Task task, string extraParameters = null)
        {
            AssignedTaskId = assignedTaskId;
            // Task here is this namespace's Task class, not System.Threading.Tasks.Task, because a
            // type in the enclosing namespace takes precedence over using directives.
            Task = task;
            Reserved01 = extraParameters;
        }

        [DataMember]
        public long AssignedTaskId { get; private set; }

        [DataMember]
        public Task Task { get; private set; }

        /// <summary>
        /// This member is optional, so data without it still deserializes and leaves it null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Reserved01 { get; private set; }
    }
}
