using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions
{
    /// <summary>
    ///     Abstract representation of a Privilege Management condition.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PathCondition))]
    [KnownType(typeof(HashCondition))]
    [KnownType(typeof(PublisherCondition))]
    [XmlInclude(typeof(PathCondition))]
    [XmlInclude(typeof(HashCondition))]
    [XmlInclude(typeof(PublisherCondition))]
    public abstract class ConditionBase : IComparable<ConditionBase>
    {
        /// <summary>
        ///     Valid flag indicating whether the condition data is valid or not.
        /// </summary>
        public abstract bool IsValid { get; }

        /// <summary>
        ///     Name/value of the condition data.
        /// </summary>
        public abstract string ConditionName { get; }

        /// <summary>
        ///     Textual type representatative name of the condition.
        /// </summary>
        public abstract string ConditionTypeName { get; }

        /// <summary>
        ///     Enumerated value of the type of condition.
        /// </summary>
        public abstract RuleType ConditionType { get; }

        /// <summary>
        /// Gets or sets the condition identifier.
        /// </summary>
        /// <value>
        /// The condition identifier.
        /// </value>
        [DataMember]
        public long IdCondition { get; set; }

        /// <summary>
        /// Gets or sets the rule identifier.
        /// </summary>
        /// <value>
        /// The rule identifier.
        /// </value>
        [DataMember]
        public long IdRule { get; set; }

        /// <summary>
        /// Gets or sets the revision identifier.
        /// </summary>
        /// <value>
        /// The revision identifier.
        /// </value>
        [DataMember]
        public long RevisionId { get; set; }

        /// <summary>
        /// Gets or sets the reserved01.
        /// </summary>
        /// <value>
        /// The reserved01.
        /// </value>
        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// Only the three ids are hashed, so conditions with equal ids hash alike whatever their
        /// data. Equals is not overridden here, so equality is still by reference.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = HashCode.Start;

            hash = hash.Hash(IdCondition);
            hash = hash.Hash(IdRule);
            hash = hash.Hash(RevisionId);

            return (int)hash;
        }

        public abstract int CompareTo(ConditionBase other);

        /// <summary>
        /// Returns 0 on a match and non-zero otherwise, following the comparer convention rather
        /// than a boolean.
        /// </summary>
        public abstract int MatchFile(FileMatchInfo fi);
    }
}
