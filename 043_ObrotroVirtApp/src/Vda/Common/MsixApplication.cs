/*
 * Describes an MSIX packaged application built from a semicolon-separated start-details policy or
 * from explicit fields. The version must parse and the source must be an http(s), UNC or
 * network-mapped path. The string constructor splits and chains to the element constructor, which
 * picks fields by position and chains to the validating constructor before recording the raw
 * policy. Equality and hashing compare five fields case-insensitively.
 */
namespace Obrotro.VirtApp.Vda.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    [CLSCompliant(true)]
    public class MsixApplication : PackagedApplication
    {
        public const string VersionConstant = "Version";

        public string PackageName { get; private set; }

        public string PackageFamilyName { get; set; }

        public string Publisher { get; private set; }

        public string Version { get; private set; }

        public MsixApplication(string msixStartDetailsPolicy) : this(msixStartDetailsPolicy.Split(';'))
        {
            // The setter keeps the first stored value, so this leaves the policy joined by the
            // chained constructor in place, which is the same text since splitting and rejoining
            // on ';' round-trips.
            StartDetailsPolicy = msixStartDetailsPolicy;
        }

        /// <summary>
        /// Needs at least six elements, else ElementAt throws, and element 0 is never read. For
        /// "a;\\srv\share\p.msix;Pkg;Pub;1.0;App" the source is element 1, then name Pkg, publisher
        /// Pub, version 1.0 and identifier App.
        /// </summary>
        public MsixApplication(IEnumerable<string> msixStartDetailsPolicyElements) :
            this(msixStartDetailsPolicyElements.ElementAt(2),
            msixStartDetailsPolicyElements.ElementAt(3),
            msixStartDetailsPolicyElements.ElementAt(4),
            msixStartDetailsPolicyElements.ElementAt(5),
            msixStartDetailsPolicyElements.ElementAt(1))
        {
            StartDetailsPolicy = string.Join(';'.ToString(), msixStartDetailsPolicyElements);
        }

        public MsixApplication(string packageName, string publisher, string version, string applicationIdentifier, string sourcePath)
        {

            // System.Version needs two to four numeric parts, so "1.0" passes but "1" or
            // "1.0-beta" throws.
            if (!System.Version.TryParse(version, out _))
            {
                throw new ArgumentException("The value must be a valid version string", nameof(version));
            }

            if (!Uri.TryCreate(sourcePath, UriKind.Absolute, out Uri uriSourcePath))
            {
                throw new ArgumentException("The value must be a valid http(s), unc or network mapped path", nameof(sourcePath));
            }

            // A local path such as C:\x parses as a file URI, so it is kept only when its drive
            // root is a network-mapped drive. The "http" prefix also admits https.
            if (!uriSourcePath.IsUnc && !uriSourcePath.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                var driveInfo = new DriveInfo(Path.GetPathRoot(sourcePath));
                if (driveInfo.DriveType != DriveType.Network)
                {
                    throw new ArgumentException("The value must be a valid http(s), unc or network mapped path", nameof(sourcePath));
                }
            }

            // Checks the whole path for invalid path characters and its last segment for invalid
            // file-name characters.
            if (sourcePath.ToCharArray().Intersect(Path.GetInvalidPathChars()).Any() || Path.GetFileName(sourcePath).ToCharArray().Intersect(Path.GetInvalidFileNameChars()).Any())
            {
                throw new ArgumentException("The value contains illegal characters in the path or filename", nameof(sourcePath));
            }

            PackageName = packageName;
            Publisher = publisher;
            Version = version;
            ApplicationIdentifier = applicationIdentifier;
            SourcePath = sourcePath;
            OptionalMetadata = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Upper-casing mirrors the case-insensitive Equals so equal instances hash alike.
        /// PackageFamilyName and metadata are left out, as in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (PackageName?.ToUpperInvariant().GetHashCode() ?? 0) * 397 ^ (Publisher?.ToUpperInvariant().GetHashCode() ?? 0) ^ (Version?.ToUpperInvariant().GetHashCode() ?? 0) ^ (SourcePath?.ToUpperInvariant().GetHashCode() ?? 0) ^ (ApplicationIdentifier?.ToUpperInvariant().GetHashCode() ?? 0);
        }

        // override object.Equals
        public override bool Equals(object obj)
        {
            // The exact type check means a derived-type instance never equals this one.
            if (obj == null || obj.GetType() != typeof(MsixApplication))
            {
                return false;
            }

            return obj is MsixApplication application && (string.Equals(PackageName, application.PackageName, StringComparison.OrdinalIgnoreCase) && string.Equals(Publisher, application.Publisher, StringComparison.OrdinalIgnoreCase) && string.Equals(Version, application.Version, StringComparison.OrdinalIgnoreCase) && string.Equals(SourcePath, application.SourcePath, StringComparison.OrdinalIgnoreCase) && string.Equals(ApplicationIdentifier, application.ApplicationIdentifier, StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString()
        {
            return ApplicationIdentifier;
        }

    }
}
