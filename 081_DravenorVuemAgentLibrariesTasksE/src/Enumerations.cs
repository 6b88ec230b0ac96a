namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Action state: a maintenance action keeps its shortcuts, pointed at the maintenance application.
    /// </summary>
    internal enum VuemState
    {
        Maintenance = 2
    }

    /// <summary>
    /// The AppType of an assigned application.
    /// </summary>
    internal enum VuemApplicationType
    {
        NativeWindowsApplication = 0,
        WinStore = 1,
        LocalVirtualMachineApplication = 2,
        RemoteVirtualMachineApplication = 3,
        URL = 4,
        RecieverApplication = 5
    }

    internal enum YesNoAdmin
    {
        Yes = 1
    }

    /// <summary>
    /// Advanced option ids (VUEMActionAdvancedOption.SettingId).
    /// </summary>
    internal enum ActionSettings
    {
        SET_AS_HOMEDRIVE = 1
    }

    /// <summary>
    /// ActionType values of the assigned actions, one class per entity.
    /// </summary>
    internal static class RegValueActionTypes
    {
        public const int Add = 0;
        public const int Remove = 1;
    }

    internal static class PortActionType
    {
        public const int Map = 0;
        public const int Delete = 1;
    }

    internal static class NetDrvActionType
    {
        public const int Map = 0;
    }

    internal static class VUEMIniFileOperationTypes
    {
        public const int Write = 0;
    }

    internal static class VUEMFileSystemOperationTypes
    {
        public const int CopyFileOrFolder = 0;
        public const int RemoveFileOrFolder = 1;
        public const int ReplaceFileOrFolder = 2;
        public const int CreateFileFolderSymbolicLink = 3;
        public const int CopyFolderContentOnly = 4;
        public const int RemoveFilesInFolderOnly = 5;
        public const int ReplaceFolderContentOnly = 6;
        public const int CreateFileSymbolicLink = 7;
        public const int EnsureFolderExists = 8;
    }
}
