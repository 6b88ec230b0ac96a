/*
 * Defines a process hierarchy control rule, which pairs target-process conditions with
 * child-process conditions for a site and carries assigned users. It also defines plain
 * data-contract types for assignments, a string-based wrapper and settings. Rules are built empty,
 * from field values or by copying another rule, then filled through the list properties and
 * AssignUser. IsValid requires both condition lists to hold valid entries. CompareTo orders rules
 * by identity and text fields, then uses HasSameProcess and the user list to report whether their
 * contents differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public class ProcessHierarchyControlRule : ICloneable
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ProcessHierarchyControlRule()
        {
            // Lists start empty rather than null so IsValid, CompareTo and HasSameProcess can read
            // them at once; the field-value constructor chains here for the same reason.
            TargetProcessConditions = new List<GeneralConditionBase>();
            ChildProcessConditions = new List<GeneralConditionBase>();
            AssignedUsers = new List<VUEMItem>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessHierarchyControlRule(long idRule, long site, Guid ruleGuid, string name,
            string description, PolicyType policyType, long priority,
            long revisionId, string reserved01)
            : this()
        {
            IdRule = idRule;
            IdSite = site;
            RuleGuid = ruleGuid;
            RuleName = name;
            Description = description;
            PolicyType = policyType;
            Priority = priority;
            RevisionId = revisionId;
            Reserved01 = reserved01;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public ProcessHierarchyControlRule(ProcessHierarchyControlRule rule)
        {
            // Scalars are copied one by one, and the three lists below are new lists, so the copy
            // can add or remove entries on its own; the condition and user objects inside are the
            // same instances as in rule.
            IdRule = rule.IdRule;
            IdSite = rule.IdSite;
            RuleGuid = rule.RuleGuid;
            RuleName = rule.RuleName;
            Description = rule.Description;
            PolicyType = rule.PolicyType;
            Priority = rule.Priority;
            RevisionId = rule.RevisionId;
            Reserved01 = rule.Reserved01;

            TargetProcessConditions = new List<GeneralConditionBase>();

            // A null list in the source becomes an empty list in the copy rather than null.
            if (rule.TargetProcessConditions != null)
            {
                foreach (var condition in rule.TargetProcessConditions)
                {
                    TargetProcessConditions.Add(condition);
                }
            }

            ChildProcessConditions = new List<GeneralConditionBase>();

            if (rule.ChildProcessConditions != null)
            {
                foreach (var condition in rule.ChildProcessConditions)
                {
                    ChildProcessConditions.Add(condition);
                }
            }

            AssignedUsers = new List<VUEMItem>();

            if (rule.AssignedUsers != null)
            {
                foreach (var user in rule.AssignedUsers)
                {
                    AssignedUsers.Add(user);
                }
            }
        }

        /// <summary>
        /// Sets only UserSid, which CompareTo uses as its third key; AssignedUsers is left as it
        /// is. A null or empty SID throws ArgumentException before anything changes.
        /// </summary>
        public void AssignUser(string userSid)
        {
            if (string.IsNullOrEmpty(userSid))
            {
                throw new ArgumentException("The SID is neither null or empty", "userSid");
            }

            UserSid = userSid;
        }


        /// <summary>
        /// Rule properties
        /// </summary>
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
        public PolicyType PolicyType { get; set; }

        [DataMember]
        public long Priority { get; set; }

        [DataMember]
        public List<GeneralConditionBase> TargetProcessConditions { get; set; }

        [DataMember]
        public List<GeneralConditionBase> ChildProcessConditions { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        [DataMember]
        public string UserSid { get; set; }

        [DataMember]
        public List<VUEMItem> AssignedUsers { get; set; }


        public bool IsValid
        {
            // When IsNotNullOrEmpty reports false for either list the rule is invalid, and a
            // single invalid condition in either list also makes it invalid.
            get
            {
                // At least 1 target conditions and 1 child conditions needed
                if (TargetProcessConditions.IsNotNullOrEmpty() &&
                    TargetProcessConditions.All(c => c.IsValid) &&
                    ChildProcessConditions.IsNotNullOrEmpty() &&
                    ChildProcessConditions.All(c => c.IsValid))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Compare 2 Process Hierarchy Control rules
        /// </summary>
        public int CompareTo(ProcessHierarchyControlRule other)
        {
            // == is reference equality here, so the same instance returns 0 before any field is
            // read.
            if (this == other)
            {
                return 0;
            }

            if (other == null)
            {
                return 1;
            }

            // Keys are compared in a fixed order (RuleGuid, IdSite, UserSid, RuleName,
            // Description) and the first non-zero result is returned, so a differing RuleGuid
            // decides whatever else differs. Strings compare ordinally, so case counts.
            var result = RuleGuid.CompareTo(other.RuleGuid);
            if (result != 0)
            {
                return result;
            }

            result = IdSite.CompareTo(other.IdSite);
            if (result != 0)
            {
                return result;
            }

            result = string.Compare(UserSid, other.UserSid, StringComparison.Ordinal);
            if (result != 0)
            {
                return result;
            }

            result = string.Compare(RuleName, other.RuleName, StringComparison.Ordinal);
            if (result != 0)
            {
                return result;
            }

            result = string.Compare(Description, other.Description, StringComparison.Ordinal);
            if (result != 0)
            {
                return result;
            }

            // From here a difference returns 1 whichever rule is larger, so these steps mark the
            // rules as different without ordering them.
            if (Priority != other.Priority)
            {
                return 1;
            }

            // HasSameProcess ignores list order, so the same conditions in another order still
            // match.
            if (!HasSameProcess(TargetProcessConditions, other.TargetProcessConditions))
            {
                return 1;
            }

            if (!HasSameProcess(ChildProcessConditions, other.ChildProcessConditions))
            {
                return 1;
            }

            // Counts must be equal and each user here must be found by List.Contains in other's
            // list, which relies on how VUEMItem defines equality.
            if ((AssignedUsers.Count != other.AssignedUsers.Count) ||
                !AssignedUsers.All(other.AssignedUsers.Contains))
            {
                return 1;
            }

            // PolicyType decides only when everything above matches.
            return PolicyType.CompareTo(other.PolicyType);
        }

        /// <summary>
        /// Compare props of 2 targetProcess
        /// </summary>
        public bool HasSameProcess(List<GeneralConditionBase> targetProcessConditions,
           List<GeneralConditionBase> otherProcessConditions)
        {
            // Each side's conditions are sorted into path, publisher and hash buckets; a condition
            // of any other kind lands in none and takes no part in the comparison.
            var assignedPath = new List<GeneralPathCondition>();
            var assignedPublisher = new List<GeneralPublisherCondition>();
            var assignedHash = new List<GeneralHashCondition>();

            var targetPath = new List<GeneralPathCondition>();
            var targetPublisher = new List<GeneralPublisherCondition>();
            var targetHash = new List<GeneralHashCondition>();

            foreach (var processCondtion in targetProcessConditions)
            {
                if (processCondtion is GeneralPathCondition)
                {
                    assignedPath.Add((GeneralPathCondition)processCondtion);
                }
                if (processCondtion is GeneralPublisherCondition)
                {

                    assignedPublisher.Add((GeneralPublisherCondition)processCondtion);
                }
                if (processCondtion is GeneralHashCondition)
                {

                    assignedHash.Add((GeneralHashCondition)processCondtion);
                }
            }
            foreach (var otherTargetProcessConditions in otherProcessConditions)
            {
                if (otherTargetProcessConditions is GeneralPathCondition)
                {
                    targetPath.Add((GeneralPathCondition)otherTargetProcessConditions);
                }
                if (otherTargetProcessConditions is GeneralPublisherCondition)
                {

                    targetPublisher.Add((GeneralPublisherCondition)otherTargetProcessConditions);
                }
                if (otherTargetProcessConditions is GeneralHashCondition)
                {

                    targetHash.Add((GeneralHashCondition)otherTargetProcessConditions);
                }
            }

            // Per-kind counts are checked before matching; for example, two paths and no hash here
            // against one path and one hash there fail at this step.
            if (assignedPath.Count != targetPath.Count ||
                assignedPublisher.Count != targetPublisher.Count ||
                assignedHash.Count != targetHash.Count)
            {
                return false;
            }

            // Each condition here must find a partner there: paths by Path, publishers by
            // Publisher, hashes by CompareTo returning 0. For example, [path a, hash h] against
            // [hash h2, path a], where h2.CompareTo(h) is 0, returns true.
            if (assignedPath.All(path => targetPath.Any(p => p.Path == path.Path)) &&
                assignedPublisher.All(publisher => targetPublisher.Any(p => p.Publisher == publisher.Publisher)) &&
                    assignedHash.All(hash => targetHash.Any(p => p.CompareTo(hash) == 0)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Comapre 2 policies
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public int CompareTo(object obj)
        {
            // Null sorts below this rule, the same instance gives 0, and an object that is not a
            // ProcessHierarchyControlRule throws ArgumentException; otherwise the typed overload
            // decides.
            if (obj == null)
            {
                return 1;
            }

            if (this == obj)
            {
                return 0;
            }

            if (!(obj is ProcessHierarchyControlRule))
            {
                throw new ArgumentException("Object is not a VuemProcessHierarchyControlRule");
            }


            return CompareTo((ProcessHierarchyControlRule)obj);
        }

        public object Clone()
        {
            // MemberwiseClone is shallow: unlike the copy constructor, the clone shares all three
            // lists with this rule, so a change to a list shows in both.
            return MemberwiseClone();
        }
    }

    #region Wrapping classes
    /// <summary>
    /// Plain record pairing a process hierarchy rule id with an item id, with its own site,
    /// priority and revision fields.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ProcessHierarchyControlRuleAssignment
    {
        [DataMember]
        public long IdAssignment { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public long IdProcessHierarchyRule { get; set; }

        [DataMember]
        public long IdItem { get; set; }

        [DataMember]
        public long Priority { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
    }

    /// <summary>
    /// Carries target and child conditions as two strings next to the inherited lists; the
    /// constructor stores the strings as given without parsing them, so the inherited condition
    /// lists stay empty.
    /// </summary>
    public class ProcessHierarchyControlRuleWrapper : ProcessHierarchyControlRule
    {
        public ProcessHierarchyControlRuleWrapper(long idRule, long site, Guid ruleGuid, string name,
            string description, PolicyType type, long priority, string targetConditions, string childConditions,
            long revisionId, string reserved01)
            : base(idRule, site, ruleGuid, name, description, type, priority, revisionId, reserved01)
        {
            TargetConditions = targetConditions;
            ChildConditions = childConditions;
        }

        [DataMember]
        public string TargetConditions { get; set; }

        [DataMember]
        public string ChildConditions { get; set; }
    }
    #endregion

    /// <summary>
    /// A named string value per site; IsEnabled reads Value through MiscUtils.StringToBool on each
    /// access rather than storing a result.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ProcessHierarchyControlSetting : ICloneable
    {
        [DataMember]
        public long IdSetting { get; set; }

        [DataMember]
        public long IdSite { get; set; }

        [DataMember]
        public string Setting { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// The setting's value reads as on.
        /// </summary>
        public bool IsEnabled => Dravenor.Utilities.Utils.MiscUtils.StringToBool(Value);

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
