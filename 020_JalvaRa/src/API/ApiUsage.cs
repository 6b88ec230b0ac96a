/*
 * Describes why an API call is made: a sync reason and an optional root folder type, plus shared
 * presets for common reasons.
 */
namespace JalvaRa.API
{
    public enum SyncReason
    {
        Other = 0,
        Transfer,
        UI,
        IPC,
        StartupSync, // includes the reconciler
        ManualSync, // includes the manual check
        EnsTriggeredSync, // early notification service
        FailsafeTimerSync,
        FilesystemTriggeredSync,
		CapabilitiesCheck,
        UnitTest
    }

    public enum RootFolderType
    {
        Home,
        Shared,
        Favorite,
        Unknown
    }

    public class ApiUsage
    {
        public SyncReason Reason { get; set; }

        public RootFolderType? RootFolderType { get; set; }

        /// <summary>
        /// Presets are shared static objects with public setters, so changing a property on one
        /// changes it for every caller; their RootFolderType stays null.
        /// </summary>
        public static ApiUsage Other = new ApiUsage {Reason = SyncReason.Other};
        public static ApiUsage IPC = new ApiUsage {Reason = SyncReason.IPC };
        public static ApiUsage UI = new ApiUsage {Reason = SyncReason.UI };
        public static ApiUsage UnitTest = new ApiUsage {Reason = SyncReason.UnitTest };
    }
}
