#region Using Directives

using System;
using Dravenor.Utilities.Common;

#endregion

namespace Dravenor.Agents.Configuration
{
    #region Definitions
    /// <summary>
    /// Class to hold informations of a process file
    /// </summary>
    [Serializable]
    public class ProcessFileInformations : ICloneable
    {
        #region Public Constructors

        public ProcessFileInformations() { }

        #endregion

        #region Properties

        /// <summary>
        /// File full name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Product name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Company name
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Original file name
        /// </summary>
        public string OriginalFileName { get; set; }

        /// <summary>
        /// Product version
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// File version
        /// </summary>
        public string FileVersion { get; set; }

        /// <summary>
        /// Whether the file carries an Authenticode signature
        /// </summary>
        public bool IsSigned { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Clone the instance
        /// </summary>
        /// <returns>The clone of the current instance</returns>
        public object Clone()
        {
            // The clone is shallow, but every property is a string or value type, so the copy
            // shares nothing that can be changed in place.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Check for equality with another instance
        /// </summary>
        public bool Equals(ProcessFileInformations other)
        {
            if (other == null) return false;

            // Equality uses only file name and file version, ignoring case; product, company and
            // description do not count, so two entries for the same file and version are equal
            // even if those differ.
            return string.Equals(this.FileName, other.FileName, StringComparison.InvariantCultureIgnoreCase) &&
                   string.Equals(this.FileVersion, other.FileVersion, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match, so a derived instance never equals a base one even with the same
            // file name and version.
            if (obj.GetType() != this.GetType()) return false;
            return Equals(obj as ProcessFileInformations);
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares so equal instances land in the same
        /// bucket; the properties are mutable, so changing them while the instance sits in a hash
        /// set or dictionary key loses it.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyFieldInGetHashCode
            unchecked
            {
                return HashCode.Start
                    .Hash(this.FileName)
                    .Hash(this.FileVersion);
            }
        }

        #endregion
    }

    #endregion
}
