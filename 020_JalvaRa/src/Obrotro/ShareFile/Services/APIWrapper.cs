using System;
using System.Collections.Generic;
using JalvaRa.Diagnostics;
using System.Threading;

namespace Obrotro.ShareFile.Services
{
    /// <summary>
    /// Abstract client for the remote file service; the public Success and Error fields carry the
    /// outcome of a call and are set by the implementations.
    /// </summary>
    public abstract class APIWrapper : IDisposable
	{
        /// <summary>
        /// Progress callback receiving the bytes transferred so far and the expected total.
        /// </summary>
        public delegate void StatusHandler(Int64 bytesDone, Int64 bytesTotal);

        public bool Success;
        public String ErrorCode;
        public String ErrorMessage;
        public Exception InnerException;

        public static Int32 HttpTimeoutMs
        {
            get
            {
                return _httpTimeoutMs;
            }
            set
            {
                _httpTimeoutMs = value;
            }
        }
        /// <summary>
        /// Shared by all instances; a change through HttpTimeoutMs affects every wrapper in the
        /// process.
        /// </summary>
        private static Int32 _httpTimeoutMs = 600 * 1000; // 10 minutes

        // ----- Normal Get/Send of files to/from net shares ----

        public abstract FileUploadResult SendFileSingleChunk(String localFilepath, String remoteFilename, String parentID, String encParams, StatusHandler statusHandler, CancellationToken cancellationToken);
        /// <summary>
        /// Threading, chunk sizes and retries come from threadParams.
        /// </summary>
        public abstract FileUploadResult SendFileThreaded(String localFilepath, String remoteFilename, String parentID, String encParams, StatusHandler statusHandler, ThreadedUploadParameters threadParams, CancellationToken cancellationToken);
        public abstract string SendFileAnon(string localFilepath, string remoteFilename, string parentID, string batchID, string encParams, bool isBatch, bool isBatchLast, bool overwrite, String tool, String appUrl, StatusHandler statusHandler);
        public abstract string SendFileJava(String localFilepath, String remoteFilename, String parentID, String batchID, String encParams, Boolean isBatch, Boolean isBatchLast, Boolean overwrite, String tool, StatusHandler statusHandler);

        // ----- Read-only getting of directory info ----
        public abstract DirectoryEntry4[] GetDirectory(String parentIdOrPath, bool recursive, Boolean foldersOnly);

        // ----- Filesystem operations -----

        // Copy the same item to a new filename (and optionally a new location)
        public abstract string CopySameFolder(String itemIdOrPath, String newFilename);

        // ----- Authentication -----

        public abstract void ConfigureAPI(string subdomain, String tld = "sharefile.com");

        // ----- User Management -----

        public abstract DirectoryEntry4 GetItemInfo(String IDorPath);
        /// <summary>
        /// Unlike GetItemInfo, this takes only an item id, not a path.
        /// </summary>
        public abstract DirectoryEntry4 GetItemInfoByID(String ID);
        public abstract string[] GetBreadcrumbs(String folderId);

        public abstract OutlookPluginAccountSettings GetOutlookPluginAccountSettings();

        public abstract void ConfirmUser(String settings);
        public abstract void ChangePassword(String newPassword);

        // ----- Share Management -----

        public abstract String CreateNewSendShareID(
            String type, // not used
            String title, // not used
            bool requireLogin,
            bool requireUserInfo,
            String parentId,
            String[] itemsToSend,
            DateTime expirationDate,
            int maxDownloads,
            bool notify);

        // call when one or more transfers have been completed to add "see other" aliases so other files are downloadable easily 
        public abstract String CreateAliasForEmail(String email, String shareID);

        /// <summary>
        /// Takes only a list of email addresses; no share id is passed.
        /// </summary>
        public abstract void CreateAndNotify(String[] emails);

        // revoke a shareID so it stops working
        public abstract Boolean DeleteShareIDRecord(String shareID);

        // -----  Item Operations -------------------------------------------
        public abstract Boolean MoveFile(String itemIdOrPath, String newParentIdOrPath);
        /// <summary>
        /// This overload moves the file and renames it in the same call.
        /// </summary>
        public abstract Boolean MoveFile(String itemIdOrPath, String newParentIdOrPath, String newFilename);
        public abstract String RenameFile(String itemIdOrPath, String newFilename);
        public abstract Boolean DeleteFile(String itemIDOrPath);

        public abstract String CheckoutOwnerID(String itemIDOrPath);
        /// <summary>
        /// The out value is null when the implementation supplies no expiry.
        /// </summary>
        public abstract Boolean CheckOutFile(String itemIDOrPath, out DateTime? coExpirationDateUtc);
        public abstract Boolean CheckInFile(String itemIDOrPath);

        // ----- Folder Operations -----------------------------------------
        public abstract String CreateFolderIfNecessary(String parentIdOrPath, String newFolderName);
        /// <summary>
        /// When failIfFolderNotEmpty is true, a folder with content is not deleted.
        /// </summary>
        public abstract Boolean DeleteFolder(String sfIDorPath, Boolean failIfFolderNotEmpty);

        // ----- User management -----
        public abstract String GetUserNameByID(String userID);
        public abstract String GetCurrentUserID();

        // ----- Download management -----
        public abstract Boolean Download(
            String id, // is item ID
            Int64 fileSizeBytes,
            Int32 numberOfThreads,
            String tempFilePath,
            StatusHandler statusHandler);

        // ----- Single file download management -----
        public abstract String GetDownloadUrlSingleFile(String sfIDorPath);
        /// <summary>
        /// Like GetDownloadUrlSingleFile, but it takes an item id only.
        /// </summary>
        public abstract String GetDownloadUrlSingleFile3(String id);

        // ----- Folder version -----
        public abstract Boolean GetFolderVersionSupport(String id);

        #region Unmanaged mixed-mode SharePlugin Only Methods ---------

        // ----- Report error -----
        public abstract void ReportError(String subject, String message);

        // ----- Error logs -----
        public abstract Boolean SendErrorLog(String applicationCode, String applicationAuthString, String subject, String body, Dictionary<String, Byte[]> attachments);

        // ----- Statistics / API calls count -----
        public abstract void ResetCalls();
        /// <summary>
        /// Writes out the collected call counts, then clears them, as ResetCalls does.
        /// </summary>
        public abstract void LogCallsAndReset();

        // ----- SSO related functions -----
        public abstract IList<SSOInfo> GetSSOInfo(String subdomain);
        public abstract bool IsSSOUser(string username);

        public abstract String GetExternalAuthId();

        /// <summary>
        /// Returns the storage center URL and hands back the auth id separately.
        /// </summary>
        public abstract String GetStorageCenterUrlAndAuthID(out String authID);

        public abstract String GetUploadEncParams(String parentIDorPath);
        public abstract String GetUploadEncParams(String parentIDorPath, DateTime expirationDate);
        /// <param name="parentIDorPath"></param>
        /// <param name="expirationDays">Defaults to one.</param>
        /// <param name="useFolderDefault">Defaults to true, meaning that the expiration period will take into account the folder permission. ie. If its set then the upload will expire when the folder expiration ends and not after the parameter you just sent</param>
        /// <param name="neverExpire">If set to true, it sends values to server to ignore upload permission setting (never expires). This is only applicable to personal folders of a registered user.</param>
        /// <returns></returns>
        public abstract String GetUploadEncParams(String parentIDorPath, Int32 expirationDays, Boolean useFolderDefault = true, Boolean neverExpire = false);

        /// <summary>
        /// Anonymous form that also hands back the auth id it used.
        /// </summary>
        public abstract String GetUploadEncParamsAnon(String parentIDorPath, out String authID);


        /// <summary>
        /// Returns the device id to store; a null deviceID parameter is left for the implementation
        /// to handle.
        /// </summary>
        public abstract String RegisterDeviceUser(
                String deviceName, // Human name
                String deviceID = null);

        public abstract String RegisterDeviceUserWithType(
                String deviceName, // Human name
                String deviceType, // Non-Human name value
                String deviceID = null);

        public abstract void Logout();

        #endregion

        /// <summary>
        /// Defaults to true; implementations read it to decide whether file timestamps are kept.
        /// </summary>
        public bool PersistFileTimeStamp
        {
            get
            {
                return _bPersistFileTimeStamp;
            }
            set
            {
                _bPersistFileTimeStamp = value;
            }
        }
        
        private bool _bPersistFileTimeStamp = true;

        /// <summary>
        /// Returns the ids the service reports for this device's wipe check.
        /// </summary>
        public abstract List<string> CheckWipe(
            String applicationCode,
            String applicationAuthString,
            String deviceID);

        public abstract bool AppReport(String version);

        /// <summary>
        /// Reports the users that were wiped, and returns a list from the service.
        /// </summary>
        public abstract List<string> ReportWipe(
            String applicationCode,
            String applicationAuthString,
            String deviceID,
            List<String> wipedUserIDs);

        public abstract Boolean ReportWipeDone(String deviceID);

        public abstract int UpdateHashes();

        /// <summary>
        /// Standard dispose pattern: subclasses release resources in Dispose(bool) and no finalizer
        /// runs afterwards.
        /// </summary>
        public  void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No-op in the base class; overrides should call it so the pattern stays intact.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public abstract String[] getPlanFeatures();

        public abstract String getPlanName();

        public abstract String getAuthID();

        public abstract String getCompanyName();

        public abstract string[] GetDownloadTokensMultipleFiles(String[] itemIds);
    }
}
