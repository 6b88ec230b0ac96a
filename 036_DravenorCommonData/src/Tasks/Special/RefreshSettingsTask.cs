/*
 * Adds no state to SpecialTask. Both constructors just forward, so the base sets TaskType to
 * Special and stores the caller's SpecialTaskType as given.
 */
using Dravenor.Vuem.Common.Libraries;
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Tasks.Special
{
    [DataContract]
    public class RefreshSettingsTask : SpecialTask
    {
        public RefreshSettingsTask(SpecialTaskType specialTaskType)
            : base(specialTaskType)
        {
        }

        public RefreshSettingsTask(long id, long revisionId, string name, string description, SpecialTaskType specialTaskType)
            : base(id, revisionId, name, description, specialTaskType)
        {
        }
    }
}
