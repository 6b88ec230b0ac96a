namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt
{
    public enum RuleType : int
    {
        File = 0,
        Publisher = 1,
        Hash = 2,

        /// <summary>
        /// Self-elevation kinds start at 3 so 0 to 2 keep the shared File, Publisher and Hash
        /// numbering.
        /// </summary>
        SelfElevationAllow = 3,
        SelfElevationDeny = 4,

        // Names other parts use for these values.
        Path = File,
        // The advanced (self-elevation) kinds, as the cache reader names them.
        AdvLegacy = SelfElevationAllow,
        AdvInstall = SelfElevationDeny,
    }
}
