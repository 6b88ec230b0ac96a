using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions
{
    /// <summary>
    ///     Represents a Privilege Management publisher condition. It is used to match signed executables and provides
    ///     information about the certificate publisher
    ///     and file attributes signed by the certificate subject.
    /// </summary>
    [DataContract]
    public partial class PublisherCondition : ConditionBase, ICloneable, IBulkDataProviderBase<PublisherCondition>
    {
        public PublisherCondition()
        {
        }

        #region Properties

        /// <summary>
        ///     Gets or sets the file path.
        /// </summary>
        /// <value>
        ///     The file path.
        /// </value>
        [DataMember]
        public string FilePath { get; set; }

        /// <summary>
        ///     Gets or sets the low section.
        /// </summary>
        /// <value>
        ///     The low section.
        /// </value>
        [DataMember]
        public string LowSection { get; set; }

        /// <summary>
        ///     Gets or sets the high section.
        /// </summary>
        /// <value>
        ///     The high section.
        /// </value>
        [DataMember]
        public string HighSection { get; set; }

        /// <summary>
        ///     Gets or sets the name of the file.
        /// </summary>
        /// <value>
        ///     The name of the file.
        /// </value>
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        ///     Gets or sets the product.
        /// </summary>
        /// <value>
        ///     The product.
        /// </value>
        [DataMember]
        public string Product { get; set; }

        /// <summary>
        ///     Gets or sets the publisher.
        /// </summary>
        /// <value>
        ///     The publisher.
        /// </value>
        [DataMember]
        public string Publisher { get; set; }

        #endregion Properties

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
                // Only FilePath and Publisher are required; the other fields can be empty.
                return !string.IsNullOrEmpty(FilePath) && !string.IsNullOrEmpty(Publisher);
            }
        }

        /// <summary>
        ///     Name/value of the condition data.
        /// </summary>
        public override string ConditionName
        {
            get
            {
                return Publisher;
            }
        }

        /// <summary>
        ///     Textual representative of the condition type.
        /// </summary>
        public override string ConditionTypeName
        {
            get
            {
                return "Publisher";
            }
        }

        /// <summary>
        ///     Enumerated type indicator for the condition type. In this case, it's a Publisher condition.
        /// </summary>
        public override RuleType ConditionType
        {
            get
            {
                return RuleType.Publisher;
            }
        }

        #endregion Overridden Members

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

            int result;

            // Fields are compared in a fixed order: FilePath, LowSection, HighSection, FileName,
            // Product, then Publisher. The first difference decides.
            result = string.Compare(FilePath, otherPublisher.FilePath, StringComparison.Ordinal);

            if (result == 0)
            {
                result = string.Compare(LowSection, otherPublisher.LowSection, StringComparison.Ordinal);
            }

            if (result == 0)
            {
                result = string.Compare(HighSection, otherPublisher.HighSection, StringComparison.Ordinal);
            }

            if (result == 0)
            {
                result = string.Compare(FileName, otherPublisher.FileName, StringComparison.Ordinal);
            }

            if (result == 0)
            {
                result = string.Compare(Product, otherPublisher.Product, StringComparison.Ordinal);
            }

            if (result == 0)
            {
                result = string.Compare(
                    Publisher,
                    otherPublisher.Publisher,
                    StringComparison.Ordinal);
            }

            return result;          
        }

        public override int MatchFile(FileMatchInfo fi)
        {
            // "<ANY>" matches any file with a publisher. It returns immediately, so product, name
            // and version are never checked.
            if (Publisher == "<ANY>")
            {
                if (!string.IsNullOrEmpty(fi.Publisher))
                {
                    return 0;
                }

                return 1;
            }

            // Compare the 'Publisher' information with the publisher details. Since this does not support matching scripts, script 
            // blocks will not content to cert-details attribution and will in turn be auto-blocked on execution.
            if (string.Compare(this.Publisher, fi.Publisher, StringComparison.Ordinal) != 0)
            {
                return 1;
            }

            // Product
            if (this.Product == "<ANY>")
            {
                if (fi.Product != null)
                {
                    return 0;
                }

                return 1;
            }

            if (string.Compare(this.Product, fi.Product, StringComparison.Ordinal) != 0)
            {
                return 1;
            }

            // FileName
            if (this.FileName == "<ANY>")
            {
                if (fi.Name != null)
                {
                    return 0;
                }

                return 1;
            }

            if (string.Compare(this.FileName, fi.Name, StringComparison.Ordinal) != 0)
            {
                return 1;
            }

            // Low Section
            if (!string.IsNullOrEmpty(this.LowSection) && this.LowSection != "<ANY>")
            {
                var pmConditionVersion = new FileVersion(this.LowSection);
                // Parsing fi.Version is left to FileVersion; how it handles null or bad text is
                // decided there.
                var fileVersion = new FileVersion(fi.Version);

                if (fileVersion < pmConditionVersion)
                {
                    return 1;
                }
            }

            // High Section
            if (!string.IsNullOrEmpty(this.HighSection) && this.HighSection != "<ANY>")
            {
                var pmConditionVersion = new FileVersion(this.HighSection);
                var fileVersion = new FileVersion(fi.Version);

                if (fileVersion > pmConditionVersion)
                {
                    return 1;
                }
            }

            return 0;
        }

        public BulkDataProviderBase<PublisherCondition> GetDataTable()
        {
            return new PublisherConditionBulkDataProvider(this);
        }
    }
}
