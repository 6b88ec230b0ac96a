/*
 * Registry task holding an ordered list of RegistryModification entries. The list is created on
 * first read, so Changes is never null, even on an instance built without running a constructor.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Tasks
{
    [DataContract]
    public class RegistryTask : Task
    {
        private BindingList<RegistryModification> _changes;

        public RegistryTask()
            : base(TaskType.Registry)
        {

        }

        public RegistryTask(long id, long revisionId, string name, string description)
            : base(id, revisionId, name, description, TaskType.Registry)
        {

        }

        [DataMember]
        public BindingList<RegistryModification> Changes
        {
            get { return _changes ?? (_changes = new BindingList<RegistryModification>()); }
        }
    }
}
