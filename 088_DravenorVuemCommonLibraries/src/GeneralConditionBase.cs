/*
 * Abstract base for path, publisher and hash conditions. It holds the shared identity and revision
 * fields and registers the three subclasses so data-contract and XML serializers can handle them
 * through a base-typed reference. Validity, naming, ordering and file matching are left to each
 * subclass.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    ///   General category conditions base class
    /// </summary>
    [DataContract]
    [KnownType(typeof(GeneralPathCondition))]
    [KnownType(typeof(GeneralPublisherCondition))]
    [KnownType(typeof(GeneralHashCondition))]
    [XmlInclude(typeof(GeneralPathCondition))]
    [XmlInclude(typeof(GeneralPublisherCondition))]
    [XmlInclude(typeof(GeneralHashCondition))]
    public abstract class GeneralConditionBase : IComparable<GeneralConditionBase>
    {
        #region properties
        [DataMember]
        public long IdCondition { get; set; }

        [DataMember]
        public long IdMatchInfo { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        [DataMember]
        public bool IsChanged { get; set; }
        #endregion

        /// <summary>
        /// Combines only IdCondition, IdMatchInfo and RevisionId, so Reserved01, IsChanged and any
        /// subclass field do not affect the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hc = HashCode.Start;
            hc = hc.Hash(IdCondition);
            hc = hc.Hash(IdMatchInfo);
            hc = hc.Hash(RevisionId);
            return (int)hc;
        }

        public abstract bool IsValid { get; }
        public abstract string ConditionName { get; }
        public abstract string ConditionTypeName { get; }
        public abstract GeneralConditionType ConditionType { get; }

        public abstract int CompareTo(GeneralConditionBase other);
        /// <summary>
        /// Subclasses return 0 when the file matches the condition and 1 when it does not.
        /// </summary>
        public abstract int MatchFile(GeneralFileMatchInfo fi);
    }
}
