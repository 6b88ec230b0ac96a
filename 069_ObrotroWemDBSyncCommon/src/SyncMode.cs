namespace Obrotro.Wem.DBSync.Common
{
    /// <summary>
    ///     Describes what type of synchronization is pending/being
    ///     executed.
    /// </summary>
    public enum SyncMode
    {
        /// <summary>
        /// The sync is not supported
        /// </summary>
        SyncNotSupported,
        /// <summary>
        ///     A complete re-initialization is being done.
        /// </summary>
        Reinitialization,

        /// <summary>
        ///     Process only modified data.
        /// </summary>
        Normal,

        // Names used by the sync client for the members above.
        Unsupported = SyncNotSupported,
        FullSync = Reinitialization,
        DeltaSync = Normal
    };
}
