/*
 * Property bag pairing an upgrade id with a schedule state and status message; it holds no logic.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    /// <summary> Upgrade state info. </summary>
    public class StatusCacheModel
    {
        public string UpgradeId { get; set; }

        public MachineScheduleState MachineScheduleState { get; set; }

        public string StatusMessage { get; set; }
    }
}
