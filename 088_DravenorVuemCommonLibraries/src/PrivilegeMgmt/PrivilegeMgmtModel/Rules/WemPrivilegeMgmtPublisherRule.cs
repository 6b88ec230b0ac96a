using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules
{
    /// <summary>
    /// Sealed, unlike the hash and path rules, so no subtype can change its validity or comparison
    /// rules.
    /// </summary>
    [DataContract]
    public sealed class WemPrivilegeMgmtPublisherRule : WemPrivilegeMgmtRule
    {
        /// <summary>
        /// Public setter can set this to null, after which IsValid, AddCondition and GetConditions
        /// throw.
        /// </summary>
        private List<PublisherCondition> _publisherConditions = new List<PublisherCondition>();

        /// <summary>
        /// Serializer-only constructor; RuleType comes from the serialized data.
        /// </summary>
        private WemPrivilegeMgmtPublisherRule()
        {
        }

        /// <summary>
        /// Provide all parameters but IdRule (assigned by the database)
        /// </summary>
        /// <param name="idSite"></param>
        /// <param name="ruleGuid"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="type"></param>
        /// <param name="applytoChildProcesses"></param>
        /// <param name="cliParams">Command line parameters</param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="useRegex"></param>
        /// <param name="revisionId"></param>
        /// <param name="granCtrlForChildProcesses"></param>
        /// <param name="reserved01"></param>
        public WemPrivilegeMgmtPublisherRule(long idSite, Guid ruleGuid, string name, string description, 
            RuleCollectionType type, int applytoChildProcesses, int granCtrlForChildProcesses, string startTime, string endTime, bool useRegex,
            string cliParams, long revisionId, string reserved01) : this(0, idSite, ruleGuid, name, description, type, applytoChildProcesses,
            granCtrlForChildProcesses, startTime, endTime, useRegex, cliParams, revisionId, reserved01)
        {

        }

        /// <summary>
        /// Provide the IdRule with the rest of the parameters assigned by database
        /// </summary>
        /// <param name="idRule"></param>
        /// <param name="idSite"></param>
        /// <param name="ruleGuid"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="type"></param>
        /// <param name="applytoChildProcesses"></param>
        /// <param name="cliParams">Command line parameters</param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="useRegex"></param>
        /// <param name="revisionId"></param>
        /// <param name="granCtrlForChildProcesses"></param>
        /// <param name="reserved01"></param>
        public WemPrivilegeMgmtPublisherRule(long idRule, long idSite, Guid ruleGuid, string name,
            string description, RuleCollectionType type, int applytoChildProcesses,
             int granCtrlForChildProcesses, string startTime, string endTime, bool useRegex, string cliParams, long revisionId,
            string reserved01)
            : base(idRule, idSite, ruleGuid, name, description, type, applytoChildProcesses,
                  granCtrlForChildProcesses, startTime, endTime, useRegex, cliParams, revisionId,reserved01)
        {
            // Set after the base constructor, so it cannot be wrong for a rule built through this
            // path.
            RuleType = RuleType.Publisher;
        }

        [DataMember]
        public override RuleType RuleType { get; set; }

        [DataMember]
        public List<PublisherCondition> PublisherConditions
        {
            get { return _publisherConditions; }
            set { _publisherConditions = value; }
        }

        public override WemPrivilegeMgmtRule Clone()
        {
            // Shallow copy: the PublisherConditions and AssignedUsers lists are shared with the
            // original.
            return (WemPrivilegeMgmtRule)MemberwiseClone();
        }

        public override bool IsValid
        {
            get
            {
                if (!_publisherConditions.IsSome())
                {
                    return false;
                }

                // Exactly one valid publisher condition is required; zero or several make the rule
                // invalid.
                return (_publisherConditions.Count == 1 && _publisherConditions[0].IsValid);
            }
        }

        public override void AddCondition(PublisherCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            // Adding a second condition is allowed here but makes IsValid false.
            _publisherConditions.Add(condition);
        }

        public override List<ConditionBase> GetConditions()
        {
            var retList = new List<ConditionBase>();
            // Returns a fresh list of the base type; the condition objects are not copied.
            _publisherConditions.ForEach(retList.Add);
            return retList;
        }

        /// <summary>
        /// Compare conditions for sorting purposes
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool CompareConditions(WemPrivilegeMgmtPublisherRule other)
        {
            // Count mismatch means unequal; two empty lists are equal.
            if (_publisherConditions.Count != other.PublisherConditions.Count)
            {
                return false;
            }

            var ret = true;
            _publisherConditions.ForEach(pc =>
            {
                // Requires the other rule's every condition to equal this one by value, which
                // matches a plain comparison only when each side has one condition.
                if (other.PublisherConditions.TrueForAll(pc.IsEqualByValue))
                {
                    return;
                }
    
                ret = false;
            });

            return ret;
        }
    }
}
