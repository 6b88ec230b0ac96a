using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions
{
    /// <summary>
    ///     Represents a single Privilege Management rule containing a hash condition by which a process or file may be matched
    ///     against.
    /// </summary>
    [DataContract]
    public partial class HashCondition : ConditionBase, ICloneable, IBulkDataProviderBase<HashCondition>
    {
        public HashCondition()
        {
            Hashes = new List<FileHash>();
        }

        /// <summary>
        ///     Gets or sets the hashes for the rule to match.
        /// </summary>
        /// <value>
        ///     The hashes.
        /// </value>
        [DataMember]
        public List<FileHash> Hashes { get; set; }

        /// <summary>
        /// Shallow copy: the clone shares the same Hashes list and FileHash objects.
        /// </summary>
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

        /// <summary>
        ///     At generation time, indicates whether the contained data object is valid for persisting.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Valid only when at least one hash is present.
                return Hashes.HasItems();
            }
        }

        /// <summary>
        ///     Name/value of the condition data.
        /// </summary>
        public override string ConditionName
        {
            get
            {
                // A name is given only for a single hash; otherwise it is empty and never null.
                if (Hashes.Count == 1)
                {
                    return Hashes[0].SourceFileName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        ///     Textual representative of the condition type.
        /// </summary>
        public override string ConditionTypeName
        {
            get
            {
                return "Hash";
            }
        }

        /// <summary>
        ///     Enumerated type indicator for the condition type. In this case, it's a Hash condition.
        /// </summary>
        public override RuleType ConditionType
        {
            get
            {
                return RuleType.Hash;
            }
        }

        #endregion Overridden Members

        /// <summary>
        ///     Performs a comparison of one HashCondition to another.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>
        ///     A value that indicates the relative order of the objects being compared.  The return value has these meanings:
        ///     Value
        ///     Meaning
        ///     Less than zero
        ///     This instance is less than <paramref name="other" />.
        ///     Zero
        ///     This instance is equal to <paramref name="other" />.
        ///     Greater than zero
        ///     This instance is greater than <paramref name="other" />.
        /// </returns>
        public override int CompareTo(ConditionBase other)
        {
            int result;
            var otherHashCondition = other as HashCondition;
            if (otherHashCondition == null)
            {
                result = 1;
            }
            else if (this == otherHashCondition)
            {
                result = 0;
            }
            else
            {
                result = 0;

                // Differing counts give 1, but the loop below cannot undo that because it runs
                // only while the result is 0.
                if (Hashes.Count != otherHashCondition.Hashes.Count)
                {
                    result = 1;
                }

                // Set containment: every hash here must exist in the other. Duplicates count once,
                // and the result is never negative, so this serves equality only, not ordering.
                Hashes.ForEach(c =>
                {
                    if (result == 0)
                    {
                        result = otherHashCondition.Hashes.Exists(h => c.CompareTo(h) == 0) ? 0 : 1;
                    }
                });
            }

            return result;
        }

        /// <summary>
        /// Matches when any listed hash equals the file's. A null fi.Hash never matches; an empty
        /// list returns 1.
        /// </summary>
        public override int MatchFile(FileMatchInfo fi)
        {           
            foreach (var hashSetCondition in this.Hashes)
            {
                if (hashSetCondition.CompareTo(fi.Hash) == 0)
                {
                    return 0;
                }                
            }

            return 1;
        }

        public BulkDataProviderBase<HashCondition> GetDataTable()
        {
            return new HashConditionBulkDataProvider(this);
        }
    }
}
