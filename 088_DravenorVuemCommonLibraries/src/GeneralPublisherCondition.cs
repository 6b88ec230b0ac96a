/*
 * Matches files by signing publisher, product, file name and a version range, and orders
 * conditions field by field. MatchFile tests publisher, product and file name in that order, each
 * as an exact ordinal comparison or the ANY_PUBLISHER token. It then checks the file's version
 * against the optional LowSection and HighSection bounds.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    ///   General publisher condition
    /// </summary>
    [Serializable]
    [DataContract]
    public class GeneralPublisherCondition : GeneralConditionBase
    {
        #region Constructor
        public GeneralPublisherCondition()
            : base()
        {
        }
        #endregion
        #region Properties
        [DataMember]
        public string FilePath { get; set; }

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

        public override bool IsValid
        {
            get
            {
                // FilePath and Publisher are required; the other fields may be empty.
                return !string.IsNullOrEmpty(FilePath) && !string.IsNullOrEmpty(Publisher);
            }
        }
        #region Overridden Methods
        public override string ConditionName
        {
            get
            {
                return Publisher;
            }
        }

        public override string ConditionTypeName
        {
            get
            {
                return Constants.PublisherConditionTypeName;
            }
        }

        public override GeneralConditionType ConditionType
        {
            get
            {
                return GeneralConditionType.Publisher;
            }
        }

        public override int CompareTo(GeneralConditionBase other)
        {
            GeneralPublisherCondition lcPub = other as GeneralPublisherCondition;
            if (lcPub == null)
                return 1;

            if (this == lcPub)
                return 0;

            // Order is lexicographic over FilePath, LowSection, HighSection, FileName, Product and
            // Publisher, and the first field that differs decides. A condition of another type
            // compares as 1.
            int result = String.Compare(FilePath, lcPub.FilePath, StringComparison.Ordinal);
            if (result != 0)
                return result;
            result = String.Compare(LowSection, lcPub.LowSection, StringComparison.Ordinal);
            if (result != 0)
                return result;
            result = String.Compare(HighSection, lcPub.HighSection, StringComparison.Ordinal);
            if (result != 0)
                return result;
            result = String.Compare(FileName, lcPub.FileName, StringComparison.Ordinal);
            if (result != 0)
                return result;
            result = String.Compare(Product, lcPub.Product, StringComparison.Ordinal);
            if (result != 0)
                return result;

            return String.Compare(Publisher, lcPub.Publisher, StringComparison.Ordinal);
        }
        #endregion

        public override int MatchFile(GeneralFileMatchInfo fi)
        {
            // The ANY_PUBLISHER token returns 0 as soon as the file's field is non-empty, so the
            // remaining fields and the version range are not checked. Example: Publisher
            // ANY_PUBLISHER against a file with any publisher matches whatever its product, name
            // or version.
            if (Publisher == "ANY_PUBLISHER")
            {
                if (!string.IsNullOrEmpty(fi.Publisher))
                {
                    return 0;
                }
                return 1;
            }
            // Ordinal and case-sensitive; a null on both sides compares equal and passes.
            if (String.Compare(Publisher, fi.Publisher, StringComparison.Ordinal) != 0)
                return 1;

            // The same token is used for the product and the file name, with the same early
            // return.
            if (Product == "ANY_PUBLISHER")
            {
                if (!string.IsNullOrEmpty(fi.Product))
                {
                    return 0;
                }
                return 1;
            }
            if (String.Compare(Product, fi.Product, StringComparison.Ordinal) != 0)
            {
                return 1;
            }

            if (FileName == "ANY_PUBLISHER")
            {
                if (!string.IsNullOrEmpty(fi.Name))
                {
                    return 0;
                }
                return 1;
            }
            if (String.Compare(FileName, fi.Name, StringComparison.Ordinal) != 0)
            {
                return 1;
            }

            // Bounds are inclusive: a version equal to LowSection passes, and only a lower one
            // fails. Empty or ANY_PUBLISHER bounds are skipped.
            if(!string.IsNullOrEmpty(LowSection) && LowSection != "ANY_PUBLISHER")
            {
                FileVersion lf = new FileVersion(LowSection);
                FileVersion vf = new FileVersion(fi.Version);
                if (vf < lf)
                {
                    return 1;
                }
            }

            if (!string.IsNullOrEmpty(HighSection) && HighSection != "ANY_PUBLISHER")
            {
                FileVersion hf = new FileVersion(HighSection);
                FileVersion vf = new FileVersion(fi.Version);
                // A version above HighSection fails; one equal to it passes.
                if (vf > hf)
                {
                    return 1;
                }
            }


            return 0;
        }
    }
}
