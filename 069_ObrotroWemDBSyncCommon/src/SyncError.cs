namespace Obrotro.Wem.DBSync.Common
{
    /// <summary>
    /// Enumerates the status of the last or of the current replication.
    /// </summary>
    public enum SyncError
    {
        /// <summary>
        /// First member, so it is also the default value of an uninitialized SyncError.
        /// </summary>
        NoError,

        /// <summary>
        /// Sync failed
        /// </summary>
        SyncFailed,

        /// <summary>
        /// Access denied (e.g. no SignedOn user)
        /// </summary>
        AccessDenied,

        /// <summary>
        /// invalid Options are in the Database, specially: Source or Target are not available
        /// </summary>
        InvalidOptions,

        /// <summary>
        /// Sync could not start because there is already a sync in progress on
        /// the machine.
        /// A scheduler should retry later.
        /// This error is also triggered when a DBSyncer instance is already running on that machine.
        /// </summary>
        AnotherSyncInProgress,

        /// <summary>
        /// This error occurs when the DBSyncer was started with replication settings
        /// not supported by the method that was called. As example, this error can appear
        /// when the InitializeTarget() is called to prepare a target database for event replication.
        /// </summary>
        SyncNotSupported,

        // The names below are the ones the sync client and its caller use; each stands for the
        // member above with the same meaning, so the client's exit code reads the same on both sides.
        Success = NoError,
        UnknownError = SyncFailed,
        InvalidInputOption = InvalidOptions,
        AnotherTaskInProgress = AnotherSyncInProgress,
        Busy = AnotherSyncInProgress,
        UnsupportedRemoteDatabase = SyncNotSupported,
        NotSupported = SyncNotSupported
    }
}
