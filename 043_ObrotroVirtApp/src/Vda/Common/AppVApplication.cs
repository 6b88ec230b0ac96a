namespace Obrotro.VirtApp.Vda.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// This class encapsulated an App-V application.
    /// </summary>
    [CLSCompliant(true)]
    public class AppVApplication : PackagedApplication
    {
        /// <summary>
        /// Gets the package unique identifier.
        /// </summary>
        /// <value>
        /// The package unique identifier.
        /// </value>
        public string PackageGuid
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the version unique identifier.
        /// </summary>
        /// <value>
        /// The version unique identifier.
        /// </value>
        public string VersionGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Version name/key which is used for as a key to get The ShellVersionGUID from policy 'MetadataCompletionForFileTypeAssociationsEnabled' policy
        /// </summary>
        public const string VersionConstant = "Version";

        /// <summary>
        /// Flag indicating whether the application is published toe the user. This key/value could exist in the 'OptionalMetaData' list and can have one of the following values:
        ///    "true": the user has access to the application.
        ///    "false": the user does not have access to the application.
        ///    "unknown": the user's access to the application could not be determined.
        /// </summary>
        public const string IsPublishedToUserConstant = "IsPublishedToUser";

        /// <summary>
        /// Flag indicating whether the application is pending for the current user or not.  This key/value could exist in the 'OptionalMetaData' list.
        /// </summary>
        public const string UserPendingConstant = "UserPending";

        /// <summary>
        /// Flag indicating whether the application is in use or currently running. This key/value could exist in the 'OptionalMetaData' list.
        /// </summary>
        public const string InUseConstant = "InUse";

        /// <summary>
        /// Flag indicating whether the application is in use/currently running for the current user instance or not.  This key/value is set when querying for application launch events.
        /// </summary>
        public const string InUseByCurrentUserConstant = "InUseByCurrentUser";

        /// <summary>
        /// Initializes a new instance of the <see cref="AppVApplication"/> class.
        /// </summary>
        /// <param name="applicationStartDetailsPolicy">The applicationStartDetailsPolicy.</param>
        public AppVApplication(string applicationStartDetailsPolicy)
           : this(applicationStartDetailsPolicy.Split(';'))
        {
            // Keeps the caller's exact string after the element-based constructor rejoins the
            // split parts.
            this.StartDetailsPolicy = applicationStartDetailsPolicy;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppVApplication"/> class.
        /// </summary>
        /// <param name="applicationStartDetailsPolicyElements">The applicationStartDetailsPolicyElements.</param>
        public AppVApplication(IEnumerable<string> applicationStartDetailsPolicyElements)
            : this(
                applicationStartDetailsPolicyElements.ElementAt(2),  // packageGuid is at index 2 (0 based)
                applicationStartDetailsPolicyElements.ElementAt(3),  // versionGuid is at index 3
                applicationStartDetailsPolicyElements.ElementAt(4),  // applicationIdentifier is at index 4
                applicationStartDetailsPolicyElements.ElementAt(1))  // sourcePath is at index 1
        {
            //// regardless of which constructor was used:  added to support the new 'endpoint methods' which need to access the as-provided string
            this.StartDetailsPolicy = string.Join(';'.ToString(), applicationStartDetailsPolicyElements);
        }

        /// <summary>
        /// A package found in the local package store, known only by its package and version folder
        /// names.
        /// </summary>
        public AppVApplication(string packageGuid, string versionGuid)
        {
            this.PackageGuid = packageGuid;
            this.VersionGuid = versionGuid;
            this.ApplicationIdentifier = string.Format(CultureInfo.CurrentCulture, "{0}_{1}", packageGuid, versionGuid);
            this.OptionalMetadata = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppVApplication" /> class.
        /// </summary>
        /// <param name="packageGuid">The package unique identifier.</param>
        /// <param name="versionGuid">The version unique identifier.</param>
        /// <param name="applicationIdentifier">The application identifier.</param>
        /// <param name="sourcePath">The source path, This value can network mapped drive path, unc path or a web url to the mounted vhd file.
        /// e.g. Q:\ or \\storage.example\vda-disks-rs1_000000 or https://storage.example/dda-disks-rs1_000056/dda-disks/dd78283d-16e3-4429-87ca-a96d03978bfd.appv</param>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        public AppVApplication(string packageGuid, string versionGuid, string applicationIdentifier, string sourcePath)
        {
            // Only the format is checked; the original string, not the parsed Guid, is stored, so
            // its case and braces are kept.
            if (!Guid.TryParse(packageGuid, out var result))
            {
                throw new ArgumentException("The value must be a valid guid", "packageGuid");
            }

            if (!Guid.TryParse(versionGuid, out result))
            {
                throw new ArgumentException("The value must be a valid guid", "versionGuid");
            }

            if (!Uri.TryCreate(sourcePath, UriKind.Absolute, out var uri))
            {
                throw new ArgumentException("The value must be a valid http(s), unc or network mapped path", "sourcePath");
            }
            else if (!uri.IsUnc && !uri.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // Non-UNC, non-http paths such as "Q:\" must be on a mapped network drive,
                // otherwise they are rejected.
                var driveInfo = new DriveInfo(Path.GetPathRoot(sourcePath));
                if (driveInfo.DriveType != DriveType.Network) // Must be a mapped drive. 
                {
                    throw new ArgumentException("The value must be a valid http(s), unc or network mapped path", "sourcePath");
                }
            }

            if ((sourcePath.ToCharArray().Intersect(Path.GetInvalidPathChars()).Any()) || Path.GetFileName(sourcePath).ToCharArray().Intersect(Path.GetInvalidFileNameChars()).Any())
            {
                throw new ArgumentException("The value contains illegal characters in the path or filename", "sourcePath");
            }

            this.PackageGuid = packageGuid;
            this.VersionGuid = versionGuid;
            // An empty or null identifier falls back to "packageGuid_versionGuid", so ToString
            // never returns empty after this constructor.
            this.ApplicationIdentifier = string.IsNullOrEmpty(applicationIdentifier) ? string.Format(CultureInfo.CurrentCulture, "{0}_{1}", packageGuid, versionGuid) : applicationIdentifier;
            this.SourcePath = sourcePath;
            this.OptionalMetadata = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Identity rests only on the two guids; the identifier and source path do not affect
            // hashing or equality.
            return ((this.PackageGuid != null) ? this.PackageGuid.ToUpperInvariant().GetHashCode() : 0) * 397 ^ ((this.VersionGuid != null) ? this.VersionGuid.ToUpperInvariant().GetHashCode() : 0);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/>, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Exact type match is required, so subclasses never compare equal.
            if (obj == null || !(obj.GetType() == typeof(AppVApplication)))
            {
                return false;
            }

            AppVApplication appVApplication = obj as AppVApplication;

            return appVApplication != null && string.Equals(PackageGuid, appVApplication.PackageGuid, StringComparison.OrdinalIgnoreCase) && string.Equals(VersionGuid, appVApplication.VersionGuid, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.ApplicationIdentifier;
        }
    }
}
