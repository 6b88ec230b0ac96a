/*
 * A rule condition matched by file digests, holding a list of FileHash entries. It reports
 * validity through the ValidateList extension on that list. When exactly one hash is present, its
 * display name is that hash's source file name. It exposes bulk-copy mappings for its own fields
 * only, while the hashes themselves map through FileHash.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    [DataContract]
    public partial class HashCondition : ConditionBase, ICloneable, IBulkDataProviderBase<HashCondition>
    {
        private HashCondition()
        {
        }

        public HashCondition(bool exception)
            : base(exception)
        {
            IsException = exception;
            // Only this constructor creates the list; the private parameterless one leaves Hashes
            // null.
            Hashes = new List<FileHash>();
        }

        [DataMember]
        public List<FileHash> Hashes { get; set; }

        #region Methods

        /// <summary>
        /// MemberwiseClone copies field values, so the clone shares the same Hashes list object
        /// with the original.
        /// </summary>
        public Object Clone()
        {
            return ( MemberwiseClone() );
        }

        public static IEnumerable<SqlBulkCopyColumnMapping> TableMappings
        {
            get
            {
                yield return new SqlBulkCopyColumnMapping("IdCondition", "IdCondition");
                yield return new SqlBulkCopyColumnMapping("RevisionId", "RevisionId");
                yield return new SqlBulkCopyColumnMapping("IdRule", "IdRule");
                yield return new SqlBulkCopyColumnMapping("IsException", "IsException");
                yield return new SqlBulkCopyColumnMapping("Reserved01", "Reserved01");
            }
        }

        #endregion

        #region Implementation of ConditionBase

        public override bool IsValid
        {
            get { return Hashes.ValidateList(); }
        }

        public override string ConditionName
        {
            // With zero hashes or several, the name is empty.
            get { return Hashes.Count == 1 ? Hashes[0].SourceFileName : string.Empty; }
        }

        public override string ConditionTypeName
        {
            get { return "Hash"; }
        }

        public override RuleType ConditionType
        {
            get { return RuleType.Hash; }
        }

        #endregion

        #region Implementation of IComparable<in ConditionBase>

        /// <summary>
        /// Any two HashConditions compare as equal regardless of their hashes. Null or any other
        /// condition type makes this instance the greater.
        /// </summary>
        public override int CompareTo(ConditionBase other)
        {
            var actualOther = other as HashCondition;

            if (actualOther == null)
            {
                return 1;
            }

            return 0;
        }

        #endregion

        #region Implementation of IBulkDataProviderBase<HashCondition>

        public BulkDataProviderBase<HashCondition> GetDataTable()
        {
            return new HashConditionBulkDataProvider(this);
        }

        #endregion
    }
}
