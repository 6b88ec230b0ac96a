/*
 * Enumerations for sync engine file actions, checkout states, notification codes, file error codes
 * and overall sync state.
 */
using JalvaRa.Utils;

namespace JalvaRa.SyncEngine
{
    public enum SFFileAction
    {
        NoAction,
        FileUploaded,
        FileDownloaded,
        FileCheckedoutBySelf,
        FileCheckedoutByOthers,
    }

    public enum SFCheckedOutState
    {
        NotCheckedOut,
        CheckedoutBySelf,
        CheckedoutByOthers
    }

    /// <summary>
    /// The second member takes the value 2 because the first is set to 1.
    /// </summary>
    public enum NotificationCode{
        UnableToDeleteItemRemotelyNotificationMessage = 1,
        UnableToDeleteRemotelyFileCOByOthersNotificationMessage
    };

    /// <summary>
    /// After AccessDenied (1), the next four members take 2 through 5, while 7 and 9 are set
    /// explicitly, so 6 and 8 have no member.
    /// </summary>
    public enum FileErrorCode
    {
        None = 0,
        AccessDeniedErrorMessage = 1,

        DLPRestrictedErrorMessage,

        FileConflictErrorMessage,

        FileIOFailureErrorMessage,

        FileIsTooLargeErrorMessage,

        PathIsTooLongErrorMessage = 7,
       
        UnableToGetInformationErrorMessage = 9
    }

    public enum SyncStateEnum
    {
        SyncStateNormal = 0,
        SyncStateSyncing = 1,
        SyncStatePaused = 2,
        SyncStateError = 3
    }
}
