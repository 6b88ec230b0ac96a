/*
 * Gathers fixed strings into one static class: two named-pipe names, property and element names
 * such as Package, VersionId and PackageGuid, folder tokens such as ProgramFilesX86, file type
 * association, shell command, shortcut and application field names, and shell folder names. All
 * are const, so each value is copied into every assembly that references it at compile time, and
 * changing one means rebuilding those callers too.
 */
namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    public static class StringConstants
    {

        /// <summary>
        /// A named pipe connection works only when both ends use the same name, so each of these
        /// two values has to stay identical to the one the peer process opens or connects to.
        /// </summary>
        public const string AppVServiceBrokerAgentPipeName = "galretiaAppVSeviceBrokerAgentPipe";
        public const string AppVServiceUserPipeName = "galretiaAppVSeviceUserPipe";
        public const string Package = "Package";
        public const string Identity = "Identity";
        public const string VersionId = "VersionId";
        public const string PackageId = "PackageId";
        public const string VersionGuid = "VersionGuid";
        public const string PackageGuid = "PackageGuid";
        public const string PackageLocation = "PackageLocation";
        public const string PackageName = "PackageName";
        public const string DeploymentConfiguration = "DeploymentConfiguration";
        public const string UserConfiguration = "UserConfiguration";


        /// <summary>
        /// Folder tokens: from Root through SystemX86 and the ProgramFilesCommon variants below,
        /// each value is the same text as its constant's name.
        /// </summary>
        public const string Root = "Root";
        public const string AppVPackageRoot = "AppVPackageRoot";
        public const string ProgramFilesX86 = "ProgramFilesX86";
        public const string ProgramFilesX64 = "ProgramFilesX64";
        public const string ProgramFiles = "ProgramFiles";
        public const string System = "System";
        public const string SystemX86 = "SystemX86";

        public const string ProgramFilesCommon = "ProgramFilesCommon";
        public const string ProgramFilesCommonX86 = "ProgramFilesCommonX86";
        public const string ProgramFilesCommonX64 = "ProgramFilesCommonX64";
        public const string Subsystems = "Subsystems";
        public const string FileTypeAssociations = "FileTypeAssociations";
        public const string Extensions = "Extensions";
        public const string Extension = "Extension";
        public const string Category = "Category";
        /// <summary>
        /// This value contains a dot, so it differs from its constant's name, as AppVShortcut below
        /// does too; code that builds or matches these names has to keep the dot.
        /// </summary>
        public const string AppVFileTypeAssociation = "AppV.FileTypeAssociation";
        public const string FileExtension = "FileExtension";
        public const string ProgId = "ProgId";
        public const string Name = "Name";
        public const string DisplayName = "DisplayName";
        public const string ContentType = "ContentType";
        public const string Description = "Description";

        public const string ShellCommands = "ShellCommands";
        public const string ShellCommand = "ShellCommand";
        public const string ApplicationId = "ApplicationId";

        /// <summary>
        /// These values contain a space, so they differ from their constant names; StartMenu,
        /// QuickLaunch, UserPinned, CommonStartup and LocalAppData below do the same.
        /// </summary>
        public const string CommonDesktop = "Common Desktop";
        public const string CommonPrograms = "Common Programs";
        public const string AppVShortcut = "AppV.Shortcut";
        public const string File = "File";
        public const string Icon = "Icon";
        public const string Shortcuts = "Shortcuts";
        public const string Arguments = "Arguments";



        public const string Applications = "Applications";
        public const string Application = "Application";
        public const string Id = "Id";
        public const string VisualElements = "VisualElements";
        public const string Version = "Version";
        public const string WorkingDirectory = "WorkingDirectory";
        public const string TargetInPackage = "TargetInPackage";
        public const string Target = "Target";
        /// <summary>
        /// The two file values start with a lowercase p while the manifest values start uppercase;
        /// any case-sensitive comparison against them depends on keeping that exact casing.
        /// </summary>
        public const string PackageAppVFile = "packageAppVFile";
        public const string AppManifestXml = "AppManifestXml";
        public const string PackageAppxFile = "packageAppxFile";
        public const string AppxManifestXml = "AppxManifestXml";
        public const string Group = "Group";
        public const string Shortcut = "Shortcut";
        public const string ShowCommand = "ShowCommand";

        public const string Properties = "Properties";
        public const string Publisher = "Publisher";
        public const string Executable = "Executable";

        // Constants for common locations of shortcuts on the Microsoft Windows platform

        public const string Programs = "Programs";
        public const string StartMenu = "Start Menu";
        public const string CommonStartMenu = "Common Start Menu";
        /// <summary>
        /// The value differs from the constant name: DesktopFolder maps to ThisPCDesktopFolder,
        /// whereas Desktop below is simply Desktop.
        /// </summary>
        public const string DesktopFolder = "ThisPCDesktopFolder";
        public const string Desktop = "Desktop";
        public const string SendTo = "SendTo";
        public const string QuickLaunch = "Quick Launch";
        public const string UserPinned = "User Pinned";
        public const string Startup = "Startup";
        public const string CommonStartup = "Common Startup";
        public const string Links = "Links";
        public const string AppData = "AppData";
        public const string LocalAppData = "Local AppData";
    }
}
