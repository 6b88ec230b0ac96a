/*
 * Immutable records of local files for a recent-files list: a shared base holds the local path.
 * One subtype adds the UTC sync time, the creator's name and whether the current user created the
 * file. The other carries a FileErrorCode for a file that failed.
 */
using JalvaRa.Data;
using JalvaRa.SyncEngine.DeltaCollections;
using System;

namespace JalvaRa.SyncEngine.Dashboard
{
    public abstract class RecentFile
    {
        public readonly string LocalPath;

        public RecentFile(string localPath)
        {
            LocalPath = localPath;
        }
    }

    public class SyncedFile : RecentFile
    {
        public readonly DateTime SyncedAtUtc;
        public readonly string CreatorName;
        /// <summary>
        /// Carried apart from CreatorName, so callers can tell the user's own files without
        /// comparing names.
        /// </summary>
        public readonly bool CreatedBySelf;

        public SyncedFile(string localPath, DateTime syncedAtUtc, string creatorName, bool createdBySelf) : base(localPath)
        {
            SyncedAtUtc = syncedAtUtc;
            CreatorName = creatorName;
            CreatedBySelf = createdBySelf;
        }
    }

    public class ErroredFile : RecentFile
    {
        public readonly FileErrorCode ErrorCode;

        public ErroredFile(string localPath, FileErrorCode errorCode) : base(localPath)
        {
            ErrorCode = errorCode;
        }
    }
}
