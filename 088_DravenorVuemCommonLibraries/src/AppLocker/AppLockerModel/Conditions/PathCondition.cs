/*
 * A rule condition matched by a single file path string. It is valid when the path is non-empty
 * and uses the path as its display name. It orders by ordinal path comparison and exposes
 * bulk-copy mappings and a DataRow provider.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    [DataContract]
    public partial class PathCondition : ConditionBase, ICloneable, IBulkDataProviderBase<PathCondition>
    {

        /// <summary>
        /// Leaves Path null, which IsValid reports as invalid.
        /// </summary>
        private PathCondition()
        {

        }

        public PathCondition(bool exception)
            : base(exception)
        {
            IsException = exception;
        }

        /// <summary>
        /// Rejects a null or empty path; the bool-only overload above leaves Path unset instead.
        /// </summary>
        public PathCondition(string path, bool exception)
            : base(exception)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException(@"Invalid path parameter.", @"path");
            }

            IsException = exception;
            Path = path;
        }

        #region Properties

        [DataMember]
        public string Path { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Every field here and in ConditionBase is a string or value type, so this shallow copy
        /// shares nothing mutable with the original.
        /// </summary>
        public Object Clone()
        {
            return ( MemberwiseClone() );
        }

        #endregion

        #region Implementation of ConditionBase

        public override bool IsValid
        {
            get { return (!string.IsNullOrEmpty(Path)); }
        }

        public override string ConditionName
        {
            get { return Path; }
        }

        public override string ConditionTypeName
        {
            get { return "Path"; }
        }

        public override RuleType ConditionType
        {
            // Path conditions report RuleType.File.
            get { return RuleType.File; }
        }

        #endregion

        #region Implementation of IComparable<in ConditionBase>

        /// <summary>
        /// The same reference gives 0 before anything else. Null or another condition type makes
        /// this instance the greater. Otherwise the paths compare ordinally and case-sensitively,
        /// so "C:\Apps" sorts before "c:\apps" because 'C' (67) is less than 'c' (99).
        /// </summary>
        public override int CompareTo(ConditionBase other)
        {
            PathCondition otherPathCondition = other as PathCondition;

            if (this == otherPathCondition)
            {
                return 0;
            }

            if (otherPathCondition == null)
            {
                return 1;
            }

            return string.Compare(Path, otherPathCondition.Path, StringComparison.Ordinal);
        }

        /// <summary>
        /// Source names match the DataMember property names that BulkDataProviderBase turns into
        /// columns, and here every destination name is the same.
        /// </summary>
        public static IEnumerable<SqlBulkCopyColumnMapping> TableMappings
        {
            get
            {
                yield return new SqlBulkCopyColumnMapping("IdCondition", "IdCondition");
                yield return new SqlBulkCopyColumnMapping("Path", "Path");
                yield return new SqlBulkCopyColumnMapping("RevisionId", "RevisionId");
                yield return new SqlBulkCopyColumnMapping("IdRule", "IdRule");
                yield return new SqlBulkCopyColumnMapping("IsException", "IsException");
                yield return new SqlBulkCopyColumnMapping("Reserved01", "Reserved01");
            }
        }

        #endregion

        #region Implementation of IBulkDataProviderBase<PathCondition>

        public BulkDataProviderBase<PathCondition> GetDataTable()
        {
            return new PathConditionBulkDataProvider(this);
        }

        #endregion
    }
}
