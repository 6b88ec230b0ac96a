/*
 * A rule condition matched by publisher data: file path, publisher, product, file name and a low
 * and high version section. It is valid only when both FilePath and Publisher are non-empty, and
 * it displays the publisher. It orders field by field, comparing the version bounds as FileVersion
 * values. It also exposes bulk-copy mappings and a DataRow provider.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    [DataContract]
    public partial class PublisherCondition : ConditionBase, ICloneable, IBulkDataProviderBase<PublisherCondition>
    {
        private PublisherCondition()
        {

        }

        public PublisherCondition(bool exception)
            : base(exception)
        {
            IsException = exception;
        }

        #region Properties

        [DataMember]
        public string FilePath { get; set; }

        /// <summary>
        /// The low and high version bounds are kept as text, and CompareTo turns each into a
        /// FileVersion on every comparison.
        /// </summary>
        [DataMember]
        public string LowSection { get; set; }

        [DataMember]
        public string HighSection { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string Publisher { get; set; }
        #endregion
        #region Methods

        /// <summary>
        /// Every field is a string or value type, so this shallow copy shares nothing mutable with
        /// the original.
        /// </summary>
        public Object Clone()
        {
            return (MemberwiseClone());
        }

        public static IEnumerable<SqlBulkCopyColumnMapping> TableMappings
        {
            get
            {
                yield return new SqlBulkCopyColumnMapping("IdCondition", "IdCondition");
                yield return new SqlBulkCopyColumnMapping("FilePath", "FilePath");
                yield return new SqlBulkCopyColumnMapping("LowSection", "LowSection");
                yield return new SqlBulkCopyColumnMapping("HighSection", "HighSection");
                yield return new SqlBulkCopyColumnMapping("FileName", "FileName");
                yield return new SqlBulkCopyColumnMapping("Product", "Product");
                // Publisher is the only property renamed, to PublisherName, at the destination.
                yield return new SqlBulkCopyColumnMapping("Publisher", "PublisherName");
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
            // Only FilePath and Publisher are required; the version sections, FileName and Product
            // may be blank.
            get { return (!string.IsNullOrEmpty(FilePath) && !string.IsNullOrEmpty(Publisher)); }
        }

        public override string ConditionName
        {
            get { return Publisher; }
        }

        public override string ConditionTypeName
        {
            get { return "Publisher"; }
        }

        public override RuleType ConditionType
        {
            get { return RuleType.Publisher; }
        }

        #endregion

        #region Implementation of IComparable<in ConditionBase>

        /// <summary>
        /// Null or another condition type makes this instance the greater, and the same reference
        /// returns 0 before any field is read. After that, the first nonzero result among FilePath,
        /// LowSection, HighSection, FileName, Product and Publisher decides. The text fields
        /// compare ordinally.
        /// </summary>
        public override int CompareTo(ConditionBase other)
        {
            var otherPublisher = other as PublisherCondition;

            if (otherPublisher == null)
            {
                return 1;
            }

            if (this == otherPublisher)
            {
                return 0;
            }

            int result = string.Compare(FilePath, otherPublisher.FilePath, StringComparison.Ordinal);

            if (result != 0)
            {
                return result;
            }

            // Reached only when the file paths are ordinally equal, and the sections are compared
            // through FileVersion rather than as text.
            result = new FileVersion(LowSection).CompareTo(new FileVersion(otherPublisher.LowSection));

            if (result != 0)
            {
                return result;
            }

            result = new FileVersion(HighSection).CompareTo(new FileVersion(otherPublisher.HighSection));

            if (result != 0)
            {
                return result;
            }

            result = string.Compare(FileName, otherPublisher.FileName, StringComparison.Ordinal);

            if (result != 0)
            {
                return result;
            }

            result = string.Compare(Product, otherPublisher.Product, StringComparison.Ordinal);

            if (result != 0)
            {
                return result;
            }

            return string.Compare(Publisher, otherPublisher.Publisher, StringComparison.Ordinal);
        }

        #endregion

        #region Implementation of IBulkDataProviderBase<PublisherCondition>

        public BulkDataProviderBase<PublisherCondition> GetDataTable()
        {
            return new PublisherConditionBulkDataProvider(this);
        }

        #endregion
    }
}
