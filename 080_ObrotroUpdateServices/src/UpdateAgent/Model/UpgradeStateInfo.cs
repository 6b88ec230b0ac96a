/*
 * Serialized as the body of the schedule state PUT; StatusMessage keeps its default only if never
 * assigned.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    /// <summary> Upgrade state info. </summary>
    public class UpgradeStateInfo
    {
        public MachineScheduleState State { get; set; }

        public string StatusMessage { get; set; } = "Not provided";
    }
}
