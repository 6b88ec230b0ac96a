/*
 * Gives each application-data request the numeric value of its AppDataRequests member, so the two
 * enums convert by a plain cast.
 */
using Obrotro.VirtApp.Vda.Common;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    /// The request bits of AppVServerApplication.GetRequestedData, one per AppDataRequests value.
    /// </summary>
    public enum AppData
    {
        /// <summary>
        /// Each value is copied from the AppDataRequests member named, so a change there carries
        /// over here with no edit.
        /// </summary>
        AppFtas = AppDataRequests.GetFtas,
        AppIcon = AppDataRequests.GetIcon,
        AppArgs = AppDataRequests.GetArgs,
        AppSeqLoc = AppDataRequests.GetSequenceLocation,
        AppAssignedUsers = AppDataRequests.GetUsers,
        AppPackageName = AppDataRequests.GetPackageName,
        AppWorkingDir = AppDataRequests.GetWorkingDirectory,
        AppVersion = AppDataRequests.GetVersion,
        AppExecPath = AppDataRequests.GetExecutablePath,
        AppName = AppDataRequests.GetName,
        AppTargetInPackage = AppDataRequests.GetTargetInPackage,
        AppPackageVersion = AppDataRequests.GetPackageVersion,
        AppPackageVersionGuid = AppDataRequests.GetPackageVersionGuid,
        AppPackageDescription = AppDataRequests.GetPackageDescription
    }
}
