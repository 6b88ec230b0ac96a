/*
 * Data types exchanged with the file service wrapper: storage zones with capability flags, upload
 * tuning values, upload results, directory entries with lock details and permission flags,
 * link-expiration settings and single sign-on info. They mostly carry state; the few methods
 * compare zones, convert results or derive display values.
 */
using System;
using System.Collections.Generic;

namespace Obrotro.ShareFile.Services
{
    public class Zone
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool UseCloudTransferThreadCount { get; set; }
        public bool SupportsStandardUpload { get; set; }
        public bool ZoneSupportsRangeRequest { get; set; }

        /// <summary>
        /// Shared presets with public setters, so a change to one is seen everywhere it is used;
        /// Unknown leaves UseCloudTransferThreadCount at its default of false.
        /// </summary>
        public static Zone Unknown = new Zone { Id = "unknown", Name="unknown", SupportsStandardUpload = true, ZoneSupportsRangeRequest = false};
        public static Zone Wasabi = new Zone { Id = "wasabi", Name = "wasabi", UseCloudTransferThreadCount = false, SupportsStandardUpload = true, ZoneSupportsRangeRequest = false };

        /// <summary>
        /// Zones are equal when their Ids match ordinally and case-sensitively, so any zone with Id
        /// "unknown" equals Zone.Unknown whatever its flags; a null or non-Zone argument gives
        /// false.
        /// </summary>
        public override bool Equals(object other)
        {
            return other is Zone && (this.Id.Equals(((Zone)other).Id));
        }

        /// <summary>
        /// Hashes the Id alone, matching Equals so zones work as dictionary keys and set members.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// Tuning values handed to APIWrapper.SendFileThreaded; nothing here applies defaults or range
    /// checks.
    /// </summary>
    public class ThreadedUploadParameters
    {
        public int NumberOfThreads { get; set; }
        public int InitialChunkSize { get; set; }
        public int MaximumChunkSize { get; set; }
        public int ChunkSizeScaleUpFactor { get; set; }
        public int ChunkRetryCount { get; set; }
    }

    public class FileUploadResult
    {
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public string Id { get; set; }
        public string Hash { get; set; }
        public string ParentId { get; set; }
        public long Size { get; set; }
        public string UploadId { get; set; }

        /// <summary>
        /// Private setters mean only NewError marks a failure; a result built with an object
        /// initializer keeps Error false, ErrorCode 0 and ErrorMessage null.
        /// </summary>
        public bool Error { get; private set; }
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Copies FileName into both FileName and Name; DisplayName and UploadId are not carried
        /// over, and the other entry fields keep their defaults.
        /// </summary>
        public DirectoryEntry4 ToDirectoryEntry()
        {
            return new DirectoryEntry4
            {
                Type = "file",
                ID = this.Id,
                FileName = this.FileName,
                Hash = this.Hash,
                Name = this.FileName,
                ParentID = this.ParentId,
                SizeBytes = this.Size
            };
        }

        /// <summary>
        /// A null message becomes an empty string, so ErrorMessage is never null on error results;
        /// the code defaults to -1.
        /// </summary>
        public static FileUploadResult NewError(String errorMessage = "", int errorCode = -1)
        {
            return new FileUploadResult { Error = true, ErrorMessage = (errorMessage ?? ""), ErrorCode = errorCode };
        }
    }

    public class DirectoryEntry4
    {
        public string Type;
        public string ID;
        public string ParentID;
        public string RelPath;

        public string FileName;
        public string Name; // either dir or file
        public string CreatorID;
        public string CreatorFirstName;
        public string CreatorLastName;
        public Int64 SizeBytes;
        public Int64 UploadedDateUtcTicks;

        // Specific to caching
        public string InternalFilePath;
        public string Hash;
        public Int32 FileCount;

        //added for storage quota
        public Int64 ProgenyEditDateUtcTicks;

        //added for file system metadata
        public Int64 ClientModifiedDateUtcTicks;
        public Int64 ClientCreatedDateUtcTicks;

        public FileLockDetails FileLockDetails;
        public bool? CanDownload;
        public bool? CanUpload;
        public bool? CanView;
        public bool? CanDeleteCurrentItemRemotely;
        public bool? IsVersioned;
        public String StreamId;

        /// <summary>
        /// Missing name parts become empty and Trim removes the leftover space: first name "Ann"
        /// with a null last name gives "Ann", and both null give an empty string.
        /// </summary>
        public string CreatorDisplayName
        {
            get
            {
                return string.Format("{0} {1}",
                    (this.CreatorFirstName ?? ""),
                    (this.CreatorLastName ?? "")).Trim();
            }
        }
    }

    public class OutlookPluginAccountSettings
    {
        public string LinkExpirationDefault { get; set; }
        public bool LinkExpirationLocked { get; set; }

        /// <summary>
        /// The constructor leaves LinkExpirationDefault as an empty string rather than null, and
        /// unlocked.
        /// </summary>
        public OutlookPluginAccountSettings()
        {
            this.LinkExpirationDefault = String.Empty;
            this.LinkExpirationLocked = false;
        }
    }

    public class SSOInfo
    {
        public string SSOMethod { get; private set; }
        public IDictionary<string, string> Properties { get; private set; }

        /// <summary>
        /// The serialized properties string is stored unparsed under the single key "url" in a new
        /// dictionary per instance.
        /// </summary>
        public SSOInfo(string ssoMethod, string serializedProperties)
        {
            this.SSOMethod = ssoMethod;
            this.Properties = new Dictionary<string, string>();
            this.Properties.Add("url", serializedProperties);
        }
    }

    public class FileLockDetails
    {
        public String FileLockOwnerID { get; set; }
        public String FileLockOwnerFullName { get; set; }
        public DateTime? ExpirationUtcDateTime { get; set; }
    }

}
