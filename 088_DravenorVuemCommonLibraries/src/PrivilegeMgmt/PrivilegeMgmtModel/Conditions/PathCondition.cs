using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions
{
    /// <summary>
    ///     Represents a path condition for a Privilege Management rule. The condition is used to match files and folders and
    ///     their paths.
    /// </summary>
    [DataContract]
    public partial class PathCondition : ConditionBase, ICloneable, IBulkDataProviderBase<PathCondition>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PathCondition" /> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public PathCondition(string path)
        {
            // Only the parameterised constructor enforces a non-empty path; the parameterless one
            // used by serialization leaves it null.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Invalid argument", "path");
            }

            Path = path;
        }

        public PathCondition()
        {
        }

        /// <summary>
        ///     Gets or sets the path.
        /// </summary>
        /// <value>
        ///     The path.
        /// </value>
        [DataMember]
        public string Path { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Gets an enumerable of mappings of WemPrivilegeMgmtRule properties to the appropriate data table column name order.
        /// </summary>
        public static IEnumerable<SqlBulkCopyColumnMapping> TableMappings
        {
            get
            {
                return new List<SqlBulkCopyColumnMapping> { };
            }
        }

        #region Overridden Members

        public override bool IsValid
        {
            get
            {
                // Whitespace-only paths count as valid.
                return !string.IsNullOrEmpty(Path);
            }
        }

        /// <summary>
        ///     Name/value of the condition data.
        /// </summary>
        public override string ConditionName
        {
            get
            {
                return Path;
            }
        }

        /// <summary>
        ///     Textual representative of the condition type.
        /// </summary>
        public override string ConditionTypeName
        {
            get
            {
                return "Path";
            }
        }

        /// <summary>
        ///     Enumerated type indicator for the condition type. In this case, it's a File condition.
        /// </summary>
        public override RuleType ConditionType
        {
            get
            {
                return RuleType.File;
            }
        }

        #endregion Overridden Members

        public override int CompareTo(ConditionBase other)
        {
            var path = other as PathCondition;
            // Reference check first, so a null this-side comparison never reaches the string
            // compare.
            if (this == path)
            {
                return 0;
            }

            if (path == null)
            {
                return 1;
            }

            var result = 0;
            // Ordinal and case-sensitive, unlike MatchFile, which ignores case.
            result = string.Compare(Path, path.Path, StringComparison.Ordinal);
            return result;
        }

        /// <summary>
        /// Returns 0 on a match. The condition path is resolved on this machine at match time, so a
        /// path that does not exist here never matches.
        /// </summary>
        public override int MatchFile(FileMatchInfo fi)
        {
            // Trim off the trailing backslash for folder name paths
            var path = System.IO.Path.GetFullPath(Environment.ExpandEnvironmentVariables(Path)).TrimEnd('\\');

            // Compare the file details against the path condition information
            if (Directory.Exists(path) || File.Exists(path))
            {
                // If the file is a directory, then compare the file details to the directory rule
                FileAttributes attributes = File.GetAttributes(path);
                if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    // We have a directory - so what do we compare to?
                    var processDirectory = new DirectoryInfo(System.IO.Path.GetDirectoryName(fi.Path));

                    while (processDirectory != null)
                    {
                        // A drive-root rule such as "C:\" is trimmed to "C:", while DirectoryInfo
                        // reports "C:\", so the two never compare equal.
                        if (String.Equals(path, processDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                        {
                            return 0;
                        }

                        processDirectory = processDirectory.Parent;
                    }

                    return 1;
                }

                // Otherwise do a silver bullet path comparison
                var fp = System.IO.Path.GetFullPath(fi.Path);
                if (String.Equals(path, fp, StringComparison.OrdinalIgnoreCase))
                {
                    return 0;
                }

                return 1;
            }

            return 1;
        }

        public BulkDataProviderBase<PathCondition> GetDataTable()
        {
            return new PathConditionBulkDataProvider(this);
        }
    }
}
