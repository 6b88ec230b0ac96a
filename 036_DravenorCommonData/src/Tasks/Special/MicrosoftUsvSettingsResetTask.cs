/*
 * Data-free SpecialTask subtype whose type carries the meaning. It is declared as a known type on
 * AppliedTask so it can travel in the Task member.
 */
using Dravenor.Vuem.Common.Libraries;
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Tasks.Special
{
    [DataContract]
    public class MicrosoftUsvSettingsResetTask : SpecialTask
    {
        public MicrosoftUsvSettingsResetTask(SpecialTaskType specialTaskType)
            : base(specialTaskType)
        {
        }

        public MicrosoftUsvSettingsResetTask(long id, long revisionId, string name, string description, SpecialTaskType specialTaskType)
            : base(id, revisionId, name, description, specialTaskType)
        {
        }
    }
}
