/*
 * Models a self-elevation privilege-management rule that keeps publisher, path and hash conditions
 * in three separate lists. Callers fill the lists through the typed AddCondition overloads or the
 * serializable list properties, and GetConditions reads them back merged. IsValid checks every
 * condition in the lists that hold entries. CompareConditions decides whether two rules carry
 * matching condition sets, checking hashes, then paths, then publishers. Clone copies only the
 * object shell, so a clone shares the same three lists with its source.
 */
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules
{
    [DataContract]
    public class WemPrivilegeMgmtSelfElevationRule : WemPrivilegeMgmtRule
    {
        /// <summary>
        /// The lists start empty so AddCondition, GetConditions and CompareConditions can use them
        /// at once; those methods read the fields without a null check, so a list assigned through
        /// a property setter must not be null.
        /// </summary>
        private List<PublisherCondition> _publisherConditions = new List<PublisherCondition>();
        private List<PathCondition> _pathConditions = new List<PathCondition>();
        private List<HashCondition> _hashConditions = new List<HashCondition>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public WemPrivilegeMgmtSelfElevationRule()
        {
        }

        /// <summary>
        /// Constructor with [IdRule] by default equal to 0
        /// </summary>
        private WemPrivilegeMgmtSelfElevationRule(long site, Guid ruleGuid, string name,
            string description, RuleCollectionType type, int applytoChildProcesses,
            int granCtrlForChildProcesses, string startTime, string endTime,
            bool useRegex, string cliParams,
            long revisionId, string reserved01)
            : this(0, site, ruleGuid, name, description, type, applytoChildProcesses,
                granCtrlForChildProcesses, startTime,
                endTime, useRegex, cliParams, revisionId, reserved01)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public WemPrivilegeMgmtSelfElevationRule(long idRule, long site, Guid ruleGuid, string name,
            string description, RuleCollectionType type, int applytoChildProcesses,
            int granCtrlForChildProcesses, string startTime, string endTime,
            bool useRegex, string cliParams, long revisionId, string reserved01)
            : base(idRule, site, ruleGuid, name, description, type, applytoChildProcesses, granCtrlForChildProcesses, startTime,
                endTime, useRegex, cliParams, revisionId, reserved01)
        {
            // The rule type is fixed here whatever collection type is passed; the parameterless
            // constructor does not set it, so such a rule keeps the enum's default until RuleType
            // is assigned or deserialized.
            RuleType = RuleType.SelfElevationAllow;
        }



        [DataMember] public sealed override RuleType RuleType { get; set; }
        [DataMember] public List<PublisherCondition> PublisherConditions { get { return _publisherConditions; } set { _publisherConditions = value; } }
        [DataMember] public List<PathCondition> PathConditions { get { return _pathConditions; } set { _pathConditions = value; } }
        [DataMember] public List<HashCondition> HashConditions { get { return _hashConditions; } set { _hashConditions = value; } }



        public override bool IsValid
        {
            get
            {
                // A list for which IsNotNullOrEmpty is false counts as valid, so a rule with no
                // conditions passes; one invalid condition in any list makes the whole rule
                // invalid.
                var validPublisherCondition = _publisherConditions.IsNotNullOrEmpty() ?_publisherConditions.All(c => c.IsValid) : true;
                var validPathCondition = _pathConditions.IsNotNullOrEmpty() ? _pathConditions.All(c => c.IsValid) : true;
                var validHashCondition = _hashConditions.IsNotNullOrEmpty() ? _hashConditions.All(c => c.IsValid) : true;

                return validPublisherCondition && validPathCondition && validHashCondition;
            }
        } 


        public override WemPrivilegeMgmtRule Clone()
        {
            // MemberwiseClone is shallow: the returned rule points at the same three condition
            // lists, so AddCondition on either object shows up in both.
            return (WemPrivilegeMgmtRule)MemberwiseClone();
        }

        public override void AddCondition(PublisherCondition condition)
        {
            // Null is rejected before it reaches the list, so no null entry enters a list through
            // these overloads.
            if (condition == null)
            {
                throw new ArgumentNullException("Null condition");
            }
            _publisherConditions.Add(condition);
        }

        public override void AddCondition(PathCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException("Null condition");
            }
            _pathConditions.Add(condition);
        }

        public override void AddCondition(HashCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException("Null condition");
            }
            _hashConditions.Add(condition);
        }

        public override List<ConditionBase> GetConditions()
        {
            // Builds a fresh list on every call in the order publishers, paths, hashes; changing
            // the result does not change the rule, though the condition objects are shared.
            List<ConditionBase> conditions = new List<ConditionBase>();
            _publisherConditions.ForEach(conditions.Add);
            _pathConditions.ForEach(conditions.Add);
            _hashConditions.ForEach(conditions.Add);

            return conditions;
        }

        /// <summary>
        /// Works kind by kind: counts must match, then every condition here must find a match in
        /// other, and the first kind that differs returns false. For example, paths A and B here
        /// against B and A in other give equal counts and two hits, so list order does not matter.
        /// other must not be null.
        /// </summary>
        public bool CompareConditions(WemPrivilegeMgmtSelfElevationRule other)
        {
            var areEquals = true;

            if (_hashConditions.Count != other.HashConditions.Count)
            {
                return false;
            }
            // ForEach cannot stop early, so every hash is still checked after a miss; the flag
            // only records that a miss happened.
            _hashConditions.ForEach(p =>
            {
                // Hash are unique thanks to their File unique Id, if the Hash condition is not there, re-create the Rule
                if (!other.HashConditions.Any(hash => p.CompareTo(hash) == 0))
                {
                    areEquals = false;
                }
            });

            // If conditions are not the same, re-create the Rule
            if (!areEquals)
            {
                return areEquals;
            }

            if (_pathConditions.Count != other.PathConditions.Count)
            {
                return false;
            }
            _pathConditions.ForEach(p =>
            {
                // Path are unique, if the Path condition is not found, re-create the Rule
                if (!other.PathConditions.Any(path => p.Path == path.Path))
                {
                    areEquals = false;
                }
            });

            // If conditions are not the same, re_create the Rule
            if (!areEquals)
            {
                return areEquals;
            }

            if (_publisherConditions.Count != other.PublisherConditions.Count)
            {
                return false;
            }
            _publisherConditions.ForEach(p =>
            {
                // Publisher are unique, if the Publisher condition is not found, re_create the Rule
                if (!other.PublisherConditions.Any(pub => p.Publisher == pub.Publisher))
                {
                    areEquals = false;
                }
            });

            return areEquals;
        }
    }
}
