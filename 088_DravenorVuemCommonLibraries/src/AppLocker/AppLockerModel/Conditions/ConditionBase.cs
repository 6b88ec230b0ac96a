/*
 * Abstract base for the path, hash and publisher conditions of an AppLocker rule, carrying the
 * shared identifiers and the exception flag. The XmlInclude and KnownType attributes let the XML
 * and data-contract serializers handle a member typed as this base that holds any of the three
 * subclasses. Subclasses supply validity, display names, the rule type and ordering.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    [XmlInclude(typeof(PathCondition))]
    [XmlInclude(typeof(HashCondition))]
    [XmlInclude(typeof(PublisherCondition))]
    [KnownType(typeof(HashCondition))]
    [KnownType(typeof(PathCondition))]
    [KnownType(typeof(PublisherCondition))]
    [DataContract]
    public abstract class ConditionBase : IComparable<ConditionBase>
    {
        protected ConditionBase()
        {

        }

        protected ConditionBase(bool exception)
        {
            IsException = exception;
        }

        #region Properties

        [DataMember]
        public long IdCondition { get; set; }

        [DataMember]
        public long IdRule { get; set; }

        [DataMember]
        public bool IsException { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        public abstract bool IsValid { get; }

        public abstract string ConditionName { get; }

        public abstract string ConditionTypeName { get; }

        public abstract RuleType ConditionType { get; }

        #endregion

        #region Methods

        public abstract int CompareTo(ConditionBase other);

        /// <summary>
        /// Combines only the three ids, so conditions of different kinds or contents that share
        /// those ids get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            var result = HashCode.Start;
            result = result.Hash(IdCondition);
            result = result.Hash(IdRule);
            result = result.Hash(RevisionId);
            return (int)result;
        }

        #endregion
    }
}
