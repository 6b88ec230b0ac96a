/*
 * Abstract base for every task. To Entity it adds the task kind, a description, a restart flag and
 * delay, and a details string, all serialized. LocalParameter is excluded from serialization, so
 * it stays on the local side.
 */
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System;
using Dravenor.Common.Data.Entities;

namespace Dravenor.Common.Data.Tasks
{
    [DataContract]
    public abstract class Task : Entity
    {
        protected Task(TaskType type)
        {
            Name = string.Empty;
            TaskType = type;
            Description = string.Empty;
        }

        protected Task(long id, long revisionId, string name, string description, TaskType type) : base(id, revisionId, name)
        {
            TaskType = type;
            // A null description is stored as an empty string.
            Description = string.IsNullOrEmpty(description) ? string.Empty : description;
        }

        [DataMember]
        public TaskType TaskType { get; private set; }

        [DataMember]
        public string Description { get; set; }


        [DataMember]
        public bool RestartHost { get; set; }

        [DataMember]
        public uint RestartDelay { get; set; }

        [DataMember]
        public string TaskDetails { get; set; }

        [IgnoreDataMember]
        public Object LocalParameter { get; set; }
        
        /// <summary>
        /// Sets the ids after construction; the revision defaults to 1.
        /// </summary>
        public void SetIds(long id, long revisionId = 1)
        {
            Id = id;
            RevisionId = revisionId;
        }
    }
}
