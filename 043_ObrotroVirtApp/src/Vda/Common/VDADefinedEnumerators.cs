/*
 * Declares integer-backed enums: zero-based field positions for start-detail and isolation-group
 * formats, App-V feature and configuration-file kinds, request task codes, response codes and
 * payload kinds. Each member has an explicit value, so the integer, not declaration order, fixes
 * its meaning.
 */
namespace Obrotro.VirtApp.Vda.Common
{
    /// <summary>
    /// In each position enum the values run consecutively from zero, so a member cast to int is a
    /// zero-based index; ApplicationIdentifier sits at 2 here but at 4 and 5 in the next two enums.
    /// </summary>
    public enum AppAttachStartDetailsParameterPosition
    {
        AppLibraryId = 0,
        DiskImagePackagePath = 1,
        ApplicationIdentifier = 2
    };

    public enum ApplicationStartDetailsParameterPosition
    {
        AppLibraryId = 0,
        SourcePath = 1,
        PackageGuid = 2,
        VersionGuid = 3,
        ApplicationIdentifier = 4
    };

    public enum MsixStartDetailsParameterPosition
    {
        AppLibraryId = 0,
        SourcePath = 1,
        PackageName = 2,
        Publisher = 3,
        Version = 4,
        ApplicationIdentifier = 5
    };

    // For AppV only 
    public enum AppVFeature
    {
        DynamicUserConfigurationFileSupport = 0,
        DynamicDeploymentConfigurationFileSupport = 1,
        ShortcutEnumerationSupport = 2,
        RedundantPackageCleanup = 3
    };

    public enum IsolationGroupPolicyFormatPosition
    {
        Metadata = 0,
        ApplicationStartDetailsBegin = 1
    };

    public enum IsolationGroupPolicyMetadataFormatPosition
    {
        Guid = 0,
        Name = 1,
        Description = 2
    };

    // For AppV only 
    public enum DynamicConfigurationFileType
    {
         UserConfiguration = 0,
         DeploymentConfiguration = 1
    };

    //Task names used as operations for the VDA plugin for Studio.

    public enum RequestTask
    {
        AddAppVPackage = 0,
        AddPublishingServer = 1,
        UpdateIsolationGroups = 2,
        RemoveAllPublishingServers = 3,
        CleanupCache = 4,
        StopNamedPipeServer = 5,
        AddMsixPackage = 6,
        MountAppAttachDisk = 7,
        StageAppAttachMsixPackage = 8,
        RegisterAppAttachMsixPackage = 9,
        PrepareAppVServerDiscovery = 10,
        StartAppVServerDiscovery = 11,
        StartPackageDiscovery = 12,
        ReportDiscoveryProgress = 13
    }

    /// <summary>
    /// None is 0, so a ResponseCode field left at its default reads as None, neither Error nor
    /// Success.
    /// </summary>
    public enum ResponseCode
    {
        None = 0,
        Error = 1,
        Success = 2
    };

    // Parameter sent in every request and response describing the payload
    public enum BlobType
    {
        ApplicationStartDetails = 0,
        IsolationGroup = 1,
        AppVServers = 2
    }
}
