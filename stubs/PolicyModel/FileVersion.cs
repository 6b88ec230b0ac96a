// Stands in for Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel.FileVersion
// (Windows application-control policy model assembly, not on NuGet): a four-part file version
// "major.minor.build.revision" built from text or from the packed 64-bit form, compared part by part.
using System;
using System.Globalization;

namespace Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel
{
    public class FileVersion : IComparable<FileVersion>
    {
        private readonly ushort[] _parts = new ushort[4];

        /// <summary>Missing parts count as 0; text that is no version throws FormatException.</summary>
        public FileVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
                return;

            string[] parts = version.Split('.');
            if (parts.Length > 4)
                throw new FormatException("Invalid file version: " + version);

            for (int i = 0; i < parts.Length; i++)
                _parts[i] = ushort.Parse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>Each part is one 16-bit word, major in the high word.</summary>
        public FileVersion(ulong version)
        {
            for (int i = 0; i < 4; i++)
                _parts[i] = (ushort)(version >> (48 - 16 * i));
        }

        public int CompareTo(FileVersion other)
        {
            if (other == null)
                return 1;

            for (int i = 0; i < 4; i++)
            {
                int result = _parts[i].CompareTo(other._parts[i]);
                if (result != 0)
                    return result;
            }
            return 0;
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj as FileVersion) == 0;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Join(".", _parts);
        }

        public static bool operator <(FileVersion x, FileVersion y)
        {
            return PolicyElement.Compare(x, y) < 0;
        }

        public static bool operator >(FileVersion x, FileVersion y)
        {
            return PolicyElement.Compare(x, y) > 0;
        }
    }
}
