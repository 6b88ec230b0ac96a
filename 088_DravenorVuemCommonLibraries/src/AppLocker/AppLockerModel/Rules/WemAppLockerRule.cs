/*
 * Defines the shared shape of every WEM AppLocker rule: identity (rule id, site, guid), naming,
 * action, collection type, state, revision and user assignment, all marked for data contract
 * serialization. Derived rules supply RuleType and IsValid, and they override only the Add
 * overloads for the condition kinds they accept; the rest throw NotSupportedException. Rules sort
 * by a fixed field order in CompareTo and hand themselves to a bulk data provider through
 * GetDataTable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules
{
    /// <summary>
    /// KnownType and XmlInclude list the three derived rule types so DataContractSerializer and
    /// XmlSerializer can write and read them through a WemAppLockerRule reference.
    /// </summary>
    [DataContract]
    [KnownType(typeof(WemAppLockerHashRule))]
    [KnownType(typeof(WemAppLockerPathRule))]
    [KnownType(typeof(WemAppLockerPublisherRule))]
    [XmlInclude(typeof(WemAppLockerHashRule))]
    [XmlInclude(typeof(WemAppLockerPathRule))]
    [XmlInclude(typeof(WemAppLockerPublisherRule))]
    public abstract class WemAppLockerRule : IComparable<WemAppLockerRule>, IComparable, IBulkDataProviderBase<WemAppLockerRule>
    {
        protected WemAppLockerRule()
        {
            // The parameterized constructor chains here, so AssignedUsers is a non-null empty list
            // whichever constructor built the rule.
            AssignedUsers = new List<VUEMItem>();
        }

        protected WemAppLockerRule(long idRule, long site, Guid ruleGuid, string name, string description, RuleCollectionType type, RuleActionType action, int state, long revisionId, string reserved01)
            : this()
        {
            IdRule = idRule;
            IdSite = site;
            RuleGuid = ruleGuid;
            RuleName = name;
            Description = description;
            CollectionType = type;
            Action = action;
            State = state;
            RevisionId = revisionId;
            Reserved01 = reserved01;
        }

        /// <summary>
        /// Assigns an user (sid) to the rule
        /// </summary>
        /// <param name="userSid">The user sid.</param>
        /// <exception cref="System.ArgumentException">Can not add a rule that does not have an rule guid;userSid</exception>
        public void AssignUser(string userSid)
        {
            // Null and empty SIDs are rejected. The SID replaces any previous UserSid, and
            // AssignedUsers is left unchanged.
            if (string.IsNullOrEmpty(userSid))
                throw new ArgumentException("Can not add a rule that does not have an rule guid", "userSid");

            UserSid = userSid;
        }

        [DataMember]
        public abstract RuleType RuleType { get; set; }

        [DataMember]
        public long IdRule { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public Guid RuleGuid { get; set; }

        [DataMember]
        public string RuleName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public RuleActionType Action { get; set; }

        [DataMember]
        public RuleCollectionType CollectionType { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        [DataMember]
        public string UserSid { get; set; }

        [DataMember]
        public List<VUEMItem> AssignedUsers { get; set; }

        public int CompareTo(WemAppLockerRule other)
        {
            // Reference equality short-circuits to 0, and a null other sorts before this rule.
            if (this == other)
                return 0;

            if (other == null)
                return 1;

            // Fields are compared in a fixed order and the first difference decides: guid, site,
            // user SID, name, description, action, then collection type. Example: equal guids with
            // IdSite 3 and 5 return a negative value without looking further. IdRule, State,
            // RevisionId, Reserved01 and AssignedUsers take no part, so rules differing only in
            // those compare as 0.
            int guidResult = RuleGuid.CompareTo(other.RuleGuid);
            if (guidResult != 0)
                return guidResult;

            int siteResult = IdSite.CompareTo(other.IdSite);
            if (siteResult != 0)
                return siteResult;

            // Ordinal comparison is case-sensitive and ignores culture; string.Compare puts a null
            // SID before any non-null one.
            int sidResult = string.Compare(UserSid, other.UserSid, StringComparison.Ordinal);
            if (sidResult != 0)
                return sidResult;

            int ruleResult = string.Compare(RuleName, other.RuleName, StringComparison.Ordinal);
            if (ruleResult != 0)
                return ruleResult;

            int descriptionResult = string.Compare(Description, other.Description, StringComparison.Ordinal);
            if (descriptionResult != 0)
                return descriptionResult;

            var actionResult = Action.CompareTo(other.Action);
            if (actionResult != 0)
                return actionResult;

            return CollectionType.CompareTo(other.CollectionType);
        }

        public int CompareTo(object obj)
        {
            // Null sorts first, as in the typed overload; an object of another type throws instead
            // of being compared.
            if (obj == null) return 1;
            if (this == obj) return 0;

            if (!(obj is WemAppLockerRule))
            {
                throw new ArgumentException("Type of a job is not applicable to WemAppLockerRule");
            }
            return CompareTo((WemAppLockerRule)obj);
        }

        public BulkDataProviderBase<WemAppLockerRule> GetDataTable()
        {
            // A new provider wrapping this rule is created on every call.
            return new WemAppLockerBulkDataProvider(this);
        }
        /// <summary>
        /// Each derived rule decides what makes its condition and exception lists acceptable.
        /// </summary>
        public abstract bool IsValid { get; }
        /// <summary>
        /// Adds the condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <exception cref="NotSupportedException">This type of rule does not support path conditions</exception>
        public virtual void AddCondition(PathCondition condition)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds the condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        public virtual void AddCondition(HashCondition condition)
        {
            // Neither the path rule nor the publisher rule overrides this overload, so calling it
            // on either throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds the condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        public virtual void AddCondition(PublisherCondition condition)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public virtual void AddException(PathCondition exception)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public virtual void AddException(HashCondition exception)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public virtual void AddException(PublisherCondition exception)
        {
            throw new NotSupportedException();
        }
    }
}
