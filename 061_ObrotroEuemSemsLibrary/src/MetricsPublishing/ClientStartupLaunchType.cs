/*
 * Enumerates client startup launch kinds; Unknown is zero, so it is the default value.
 */
namespace Obrotro.Euem.Sems.Library.MetricsPublishing
{
    internal enum ClientStartupLaunchType
    {
        #region enum_values
        Unknown,
        WI,
        PN,
        PNA,
        MSAM,
        Outdated
        #endregion
    };
}
