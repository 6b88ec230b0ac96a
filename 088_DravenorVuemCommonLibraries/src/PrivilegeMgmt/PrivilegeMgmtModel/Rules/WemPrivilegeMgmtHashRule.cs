using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules
{
    // ReSharper disable CompareNonConstrainedGenericWithNull
    [DataContract]
    public class WemPrivilegeMgmtHashRule : WemPrivilegeMgmtRule
    {
        /// <summary>
        /// Starts empty so a freshly constructed rule can take conditions at once, but the public
        /// setter can replace it with null, which would break IsValid, AddCondition and
        /// GetConditions.
        /// </summary>
        private List<HashCondition> _hashConditions = new List<HashCondition>();

        /// <summary>
        /// Parameterless constructor for the serializers; it skips the RuleType assignment, so
        /// RuleType then holds only what the serialized data supplies.
        /// </summary>
        private WemPrivilegeMgmtHashRule()
        {
        }

        /// <summary>
        /// Provide all parameters but IdRule (assigned by the database)
        /// </summary>
        /// <param name="site"></param>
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
        public WemPrivilegeMgmtHashRule(long site, Guid ruleGuid, string name, string description,
            RuleCollectionType type, int applytoChildProcesses, int granCtrlForChildProcesses, string startTime, string endTime, bool useRegex,
            string cliParams, long revisionId, string reserved01 ) : this( 0, site, ruleGuid, name, description, type, applytoChildProcesses,
            granCtrlForChildProcesses, startTime, endTime, useRegex, cliParams, revisionId, reserved01)
        {
        }

        /// <summary>
        /// Provide the IdRule with the rest of the parameters assigned by database
        /// </summary>
        /// <param name="idRule"></param>
        /// <param name="site"></param>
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
        public WemPrivilegeMgmtHashRule(long idRule, long site, Guid ruleGuid, string name,
            string description, RuleCollectionType type, int applytoChildProcesses,
             int granCtrlForChildProcesses, 
            string startTime, string endTime, bool useRegex, string cliParams, long revisionId,string reserved01)
            : base(idRule, site, ruleGuid, name, description, type, applytoChildProcesses, 
                  granCtrlForChildProcesses, startTime, endTime, useRegex, cliParams, revisionId,reserved01)
        {
            // Fixed here so the subtype and its RuleType agree; deserialization can still
            // overwrite it because the property is a data member with a setter.
            RuleType = RuleType.Hash;
        }

        [DataMember]
        public sealed override RuleType RuleType { get; set; }

        [DataMember]
        public List<HashCondition> HashConditions
        {
            get { return _hashConditions; }
            set { _hashConditions = value; }
        }

        public override WemPrivilegeMgmtRule Clone()
        {
            // Shallow copy: the clone shares the same HashConditions list and AssignedUsers list,
            // so adding a condition or user to one shows in the other.
            return (WemPrivilegeMgmtRule)MemberwiseClone();
        }

        public override bool IsValid
        {
            get
            {
                // A hash rule may hold several conditions, unlike path and publisher rules, but
                // needs at least one and every one of them valid; an empty list is invalid.
                return _hashConditions.IsSome() && _hashConditions.All(hs => hs.IsValid) ;
            }
        }

        public override void AddCondition(HashCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            _hashConditions.Add(condition);
        }

        public override List<ConditionBase> GetConditions()
        {
            var retList = new List<ConditionBase>();
            // Copies into a new list of the base type, so callers can add or remove entries
            // without touching the rule's own list; the condition objects themselves are shared.
            _hashConditions.ForEach(retList.Add);
            return retList;
        }

        /// <summary>
        /// Compare conditions for sorting purposes
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool CompareConditions(WemPrivilegeMgmtHashRule other)
        {

            // Different counts mean unequal; this also makes two empty lists compare as equal.
            if (_hashConditions.Count != other.HashConditions.Count)
            {
                return false;
            }

            var ret = true;
            _hashConditions.ForEach(hc =>
            {
                // Each own condition must equal at least one condition of the other rule by
                // value.
                if (other.HashConditions.Exists(hc.IsEqualByValue))
                {
                    return;
                }

                ret = false;
            });

            return ret;
        }
    }
}
