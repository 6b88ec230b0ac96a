using System.Runtime.Serialization;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    /// <summary>
    /// Machine schedule states
    /// </summary>
    [DataContract]
    public enum MachineScheduleState
    {
        /// <summary>
        /// The machine schedule state
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// Upgrades created
        /// </summary>
        [EnumMember]
        UpgradeCreated = 1,

        /// <summary>
        /// Upgrades in upgrade window
        /// </summary>
        [EnumMember]
        UpgradeInUpgradeWindow = 2,

        /// <summary>
        /// Upgrades in progress
        /// </summary>
        [EnumMember]
        UpgradeInProgress = 3,

        /// <summary>
        /// Upgrades cancelled
        /// </summary>
        [EnumMember]
        UpgradeCancelled = 4,

        /// <summary>
        /// Upgrades failed
        /// </summary>
        [EnumMember]
        UpgradeFailed = 5,

        /// <summary>
        /// The upgrade success
        /// </summary>
        [EnumMember]
        UpgradeSuccess = 6,

        /// <summary>
        /// Upgrade validation failed
        /// </summary>
        [EnumMember]
        UpgradeValidationFailed = 7
    }
}
