namespace Obrotro.VirtApp.Vda.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// This class encapsulates an MSIX/App-Attach application.
    /// </summary>
    [CLSCompliant(true)]
    public class AppAttachApplication : PackagedApplication
    {
        /// <summary>
        /// Gets the parent folder name.
        /// </summary>
        /// <value>
        /// The name of the parent folder.
        /// </value>
        public string ParentFolder
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the full name of the package.
        /// </summary>
        /// <value>
        /// The full name of the package.
        /// </value>
        public string PackageFullName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the family name of the package.
        /// </summary>
        /// <value>
        /// The family name of the package.
        /// </value>
        public string PackageFamilyName
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppAttachApplication"/> class.
        /// </summary>
        /// <param name="appAttachStartDetailsPolicy">The appAttachStartDetailsPolicy.</param>
        /// Example values:
        /// MSIX;SFAddr:://storage.example/vda-msixstorage/package_56f61543-f239-42b6-9ace-f84b4214ce72;applicationIdentifier
        /// MSIX;SFAddr:////$badroot/test/fail_missing/testPackageName;UncFailMissingPackageConstant
        /// MSIX;SFAddr:////$badserver/test/fail_timeout/testPackageName;UncFailTimeoutConstant
        /// MSIX;SFAddr:////$badserver/test/fail_offline/testPackageName;UncFailOfflineConstant
        public AppAttachApplication(string appAttachStartDetailsPolicy)
            : this(appAttachStartDetailsPolicy.Split(';'))
        {
            // Keeps the caller's exact string, overwriting the rejoined value set by the chained
            // constructor, which would be identical anyway for a split on ';'.
            this.StartDetailsPolicy = appAttachStartDetailsPolicy;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppAttachApplication"/> class.
        /// </summary>
        /// <param name="appAttachStartDetailsPolicyElements">The AppV StartDetailsPolicy elements.</param>
        public AppAttachApplication(IEnumerable<string> appAttachStartDetailsPolicyElements)
           : this(
                appAttachStartDetailsPolicyElements.ElementAt(1),  // sourcePath will be index 1
                appAttachStartDetailsPolicyElements.ElementAt(2))  // applicationIdentifier will be index 2
        {
            //// regardless of which constructor was used:  added to support the new 'endpoint methods' which need to access the as-provided string
            this.StartDetailsPolicy = string.Join(';'.ToString(), appAttachStartDetailsPolicyElements);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppAttachApplication" /> class.
        /// </summary>
        /// <param name="packageRootPath">This value can be a network mapped drive path, unc path or a web url to the mounted MSIX disk image file.
        /// e.g. Z:\FtaPkgs\Package_23f15ced-097a-42a7-a69a-b36c01bfef2b or \\storage.example\storefront\Package_5e8f0201-2105-
        /// 454d-8f21-1ebbf8e06ad3 or https://storage.example/storefront/Package_5e8f0201-2105-454d-8f21-1ebbf8e06ad3.vhd</param>
        /// <param name="applicationIdentifier">This value is used by the VDA to uniquely identify the client application in AppLaunchEvent notifications and used
        /// by the endpoint method to specify a named MSIX application to start.</param>
        public AppAttachApplication(string packageRootPath, string applicationIdentifier)
        {
            // The path is walked upward: for "X:\a\b\c" the package full name is "c", the parent
            // folder is "b", and the source path is "X:\a".
            if (Uri.TryCreate(packageRootPath, UriKind.Absolute, out var webUri) && webUri.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                var trimmed = packageRootPath.TrimEnd('/');
                var nameIndex = trimmed.LastIndexOf('/');
                var parentIndex = trimmed.LastIndexOf('/', nameIndex - 1);
                SourcePath = trimmed.Substring(0, parentIndex);
                ParentFolder = trimmed.Substring(parentIndex + 1, nameIndex - parentIndex - 1);
                PackageFullName = trimmed.Substring(nameIndex + 1);
            }
            else
            {
                var parent = new DirectoryInfo(packageRootPath);
                // A path with fewer than two parent levels leaves Parent null and throws
                // NullReferenceException here.
                SourcePath = parent.Parent.Parent.FullName; // $SHARE$/MSIX/package_d78283d1-16e3-4429-87ca-a96d03978bfd/appname.vhd
                ParentFolder = parent.Parent.Name; // In PackageManager Grid, ParentFolder is first column..
                PackageFullName = parent.Name;
            }

            // Validation runs on the derived source path, two levels up, not on the path as given.
            if (!Uri.TryCreate(SourcePath, UriKind.Absolute, out var uri))
            {
                throw new ArgumentException("The value must be a valid http(s), unc or network mapped path", "packageRootPath");
            }
            else if (!uri.IsUnc && !uri.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // Anything that is neither UNC nor http(s), such as a drive letter, must resolve
                // to a mapped network drive; a local disk is rejected.
                var driveInfo = new DriveInfo(Path.GetPathRoot(SourcePath));
                if (driveInfo.DriveType != DriveType.Network) // Must be a mapped drive. 
                {
                    throw new ArgumentException("The value must be a valid http(s), unc or network mapped path", "packageRootPath");
                }
            }

            // The file-name check uses the last segment of the original path, which is the package
            // full name.
            if (SourcePath.ToCharArray().Intersect(Path.GetInvalidPathChars()).Any() || Path.GetFileName(packageRootPath).ToCharArray().Intersect(Path.GetInvalidFileNameChars()).Any())
            {
                throw new ArgumentException("The value contains illegal characters in the path or filename", "packageRootPath");
            }

            ApplicationIdentifier = applicationIdentifier;
            OptionalMetadata = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Uppercasing before hashing keeps the hash consistent with the case-insensitive
            // Equals below. The 397 multiplier is applied only to the source path term.
            return ((this.SourcePath != null) ? this.SourcePath.ToUpperInvariant().GetHashCode() : 0) * 397
                ^ ((this.ParentFolder != null) ? this.ParentFolder.ToUpperInvariant().GetHashCode() : 0)
                ^ ((this.PackageFullName != null) ? this.PackageFullName.ToUpperInvariant().GetHashCode() : 0)
                ^ ((this.ApplicationIdentifier != null) ? this.ApplicationIdentifier.ToUpperInvariant().GetHashCode() : 0);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The exact type must match, so a subclass instance is never equal to this class even
            // with the same fields.
            if (obj == null || !(obj.GetType() == typeof(AppAttachApplication)))
            {
                return false;
            }

            AppAttachApplication appAttachApplication = obj as AppAttachApplication;

            // Equality covers all four identifying fields, compared case-insensitively; metadata
            // and the start details string are ignored.
            return appAttachApplication != null && string.Equals(SourcePath, appAttachApplication.SourcePath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(ParentFolder, appAttachApplication.ParentFolder, StringComparison.OrdinalIgnoreCase)
                && string.Equals(PackageFullName, appAttachApplication.PackageFullName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(ApplicationIdentifier, appAttachApplication.ApplicationIdentifier, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns null if no identifier was set.
            return this.ApplicationIdentifier;
        }
    }
}
