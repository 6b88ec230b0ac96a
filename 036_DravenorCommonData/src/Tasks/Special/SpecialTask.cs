/*
 * Abstract base for special tasks. It fixes TaskType to Special and records which special kind it
 * is in SpecialTaskType, which only the constructors set.
 */
using Dravenor.Vuem.Common.Libraries;
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Tasks.Special
{
    [DataContract]
    public abstract class SpecialTask : Task
    {
        protected SpecialTask(SpecialTaskType specialTaskType)
            : base(TaskType.Special)
        {
            SpecialTaskType = specialTaskType;
        }

        protected SpecialTask(long id, long revisionId, string name, string description, SpecialTaskType specialTaskType)
            : base(id, revisionId, name, description, TaskType.Special)
        {
            SpecialTaskType = specialTaskType;
        }

        /// <summary>
        /// The private setter still lets the data-contract serializer restore the value.
        /// </summary>
        [DataMember]
        public SpecialTaskType SpecialTaskType { get; private set; }
    }
}
