using System;
using System.Linq;

namespace JalvaRa.SyncEngine
{
    /// <summary>
    /// Error codes sit in the 0xA0000000 range. Implicit members count up from the previous one, so
    /// inserting a member shifts every later code.
    /// </summary>
    public enum SfResult : uint
    {
        SfSuccess = 0,
        SfError_JobNotFound = (0xA0000000 + 1),
        SfError_NoMemory, //= A0000002
        SfError_NullPointer, //= A0000003
        SfError_BadArgument, //= A0000004
        SfError_JobNotPaused, //= A0000005
        SfError_FileNotFound, //= A0000006
        SfError_RegistrationFailed,//A0000007
        SfError_IpcCancelled, //= A0000008
        SfError_IpcNotFound, //= A0000009
        SfError_IpcNameTooLong, //= A000000A
        SfError_Reserved, //= A000000B
        SfError_IpcEnded, //= A000000C
        SfError_InvalidProtocol, //= A000000D
        SfError_UnknownCommand, //= A000000E
        SfError_LogonFailure, //= A000000F
        SfError_JobPaused, //= A0000010
        SfError_HomeFolderNotFound, //= A0000011
        SfError_WebServiceFailure, //= A0000012
        SfError_FileReplaceFailure, //= A0000013
        SfError_FileIOFailure, //= A0000014
        SfError_FileConflictResolutionFailure, //= A0000015
        SfError_JobAlreadyExits, //= A0000016
        SfError_JobNotMonitored, //= A0000017
        SfError_JobMonitorNotPaused, //= A0000018
        SfError_JobMonitorPaused, //= A0000019
        SfError_JobAlreadyMonitored, //= A000001A
        /// <summary>
        /// The explicit value resets counting here, which leaves 0xA000001B unused after
        /// SfError_JobAlreadyMonitored (0xA000001A).
        /// </summary>
        SfError_UserNotFound = (0xA0000000 + 0x1C),
        SfError_PathTooLong,//=A000001D
        SfError_NetworkFailed,//=A000001E
        SfError_DeviceWiped,//=A000001F
        SfError_TokenExpired,//=A0000020
        SfError_SyncEngineRestart,//A0000021
        /// <summary>
        /// From here up to the next explicit value, the codes run 0xA0000022 through 0xA0000029.
        /// </summary>
        SfError_JobIdRecordingFailed,
        SfError_SyncJobRootFolderNotFound,
        SfError_DatabaseError,
        SfError_AccessDenied,
        SfError_SyncNotEnabled,
        SfError_LogonFailureLockout,
        SfError_AnonymousLinksNotAllowed,
        SfError_JobError,
        /// <summary>
        /// The explicit value resets counting again and leaves 0xA000002A through 0xA000002F
        /// unused; new codes go at the end of this run.
        /// </summary>
        SfError_JobDeleted = (0xA0000000 + 0x30),
        SfError_JobStateUnexpected,
        SfError_JobsShouldNotExist,
        SfError_ZoneLogonFailure,
        SfError_NotAllowed,
        SfError_NetworkUnavailable,
        SFError_FailedToGetDistributedNotification,
        SfError_CICOConflict,
        SfError_RemoteWipeInitiated,
        SfError_FileTooLarge,
        SfError_OperationCancelled,
        SfIgnored_FileInUse,
        SfError_DowngradedToClient,
        SfError_NPSSurveyAvailable,
        SfError_NPSSurveyNotAvailable,
        SfError_AccountMaintenance,
		SfError_UnableToMoveItem,
        SfError_RemoteWipeDone,

        /// <summary>
        /// A separate range, 0xA1000000 plus an offset; for example, 0x6d added to the base gives
        /// SFError_WindowsPipeEnded = 0xA100006D.
        /// </summary>
        SFError_WindowsBase = 0xA1000000 + 0x00000000,
        SFError_WindowsPipeEnded = 0xA1000000 + 0x0000006d,
    }

    public enum SfNotifClass
    {
        sf_notif_state,
        sf_notif_progress,
        sf_notif_upload_progress
    }

    public enum SfNotifType
    {
        sf_type_file,
        sf_type_job,
        sf_type_listener,
        sf_type_queue
        // Do not change the order of the values without making it binary compatible
    }

    //The indicated object passed as chInfo in SfNotifCallback
    [Flags]
    public enum SfFileState : uint
    {
        /// <summary>
        /// These are single bits, so one file can combine states; test each one with a bitwise AND
        /// and do not compare for equality.
        /// </summary>
        file_synced = 1, //The file is completely synced and no changes

        file_conflict = 2, //The file is in conflict and a .conflict file exists
        file_in_progress = 4, //The file is currently uploading or downloading

        file_excluded = 8, //The file is excluded from sync. Only files will ever be marked with this state.

        file_error = 16, //There was an error syncing the file. At this time, no internal reference 
        //is made to what the error was.

        file_in_queue = 32, //The file is waiting to be synced. This state is only needed because this version of the GUIDoes not order by state

        file_checkedout_byothers = 64, //Checked out by another user
        file_checkedout_byself = 128, //Checked out by current user
        file_access_denied = 256 //User does not have access to perform the intended action 
    }

    /// <summary>
    /// The numeric values are shared with the engine and must stay as declared.
    /// </summary>
    public enum SfSyncJobState
    {
        job_idle = 0,       //done - represented by a green check in the ui

        job_running = 1,    //should be represented by a spinner in the UI - means the Job is running normally

        job_paused = 2,     //represented by a pause icon in the UI - means a the sync scheduler is paused and does not attempt to sync

        job_queued = 3,     //represented by a queued icon in the UI - means the job is waiting to sync after a user has resolved a conflict or upon startup during queue initialization

        job_error = 4,      //represented by an error icon - something went wrong - use sf_sync_job_info.error_cnt and info to get the user error message

        job_deleted = 5,     //for future use

        job_dummy = 6        //for future use
    }

    //Used to listen to state changed via SfNotifCallback. Corresponds to sf_sync_listener_state in syncengine.h
    public enum SfSyncListenerState { listener_terminated = 0 }

    //Used to listen to state changed via SfNotifCallback. Corresponds to sf_sync_queue_state in syncengine.h
    public enum SfSyncQueueState
    {
        queue_idle = 0,     //Nothing to do 
        queue_running = 1   //Scanning or doing IO
    }

    public enum SfAuthenticationType
    {
        /// <summary>
        /// ShareFile HTML forms, with username/password that must still be created and stored by ShareFile
        /// </summary>
        sharefile = 0,

        /// <summary>
        /// OpenID SAML 2.0 redirect, with username being the domain identifier
        /// </summary>
        saml = 1,

        /// <summary>
        /// Integrated Windows Authentication, performed using operating system credentials
        /// </summary>
        win_ad = 2,

        /// <summary>
        /// Windows Single Sign-on to SAML protocol using Integrated Windows Authentication
        /// </summary>
        win_sso = 3,

        // Note - Duplicating the value here to minimize code changes for now.
        last_old_auth = win_sso,

        /// <summary>
        /// OAuth 2.0 with username ShareFile
        /// </summary>
        oauth_sharefile = 4,

        /// <summary>
        /// OAuth 2.0 redirect, with username being the domain identifier. Uses SAML to authenticate
        /// </summary>
        oauth_saml = 5,

        /// <summary>
        /// OAuth 2.0 Integrated Windows Authentication, performed using operating system credentials
        /// </summary>
        oauth_win_ad = 6,

        /// <summary>
        /// OAuth 2.0 Windows Single Sign-on to SAML protocol using Integrated Windows Authentication
        /// </summary>
        oauth_win_sso = 7,

        /// <summary>
        /// OAuth 2.0 SAML Forms based auth, with username being the domain identifier
        /// </summary>
        oauth_saml_forms = 8,
    }
}
