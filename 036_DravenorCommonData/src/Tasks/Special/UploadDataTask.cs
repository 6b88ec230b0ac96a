/*
 * SpecialTask subtype with no fields of its own. Both constructors pass their arguments unchanged
 * to the base, including the caller's SpecialTaskType.
 */
using Dravenor.Vuem.Common.Libraries;
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Tasks.Special
{
    [DataContract]
    public class UploadDataTask : SpecialTask
    {
        public UploadDataTask(SpecialTaskType specialTaskType)
            : base(specialTaskType)
        {
        }

        public UploadDataTask(long id, long revisionId, string name, string description, SpecialTaskType specialTaskType)
            : base(id, revisionId, name, description, specialTaskType)
        {
        }
    }
}
