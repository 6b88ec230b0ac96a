/*
 * Models a privilege-management rule whose match is described by a list of path conditions. Both
 * public constructors with rule fields pass every field to the base class and then set RuleType to
 * File; the third also seeds the list with one condition. The rule counts as valid only when it
 * holds exactly one condition and that condition is valid. When both rules are path rules, the
 * base class CompareTo calls CompareConditions after all shared fields and assigned users have
 * matched.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;
using System.Linq;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules
{
    [DataContract]
    public class WemPrivilegeMgmtPathRule : WemPrivilegeMgmtRule
    {
        /// <summary>
        /// Starts as an empty list, so AddCondition and the seeding constructor can append without
        /// creating it first; the PathConditions setter can still replace it.
        /// </summary>
        private List<PathCondition> _pathConditions = new List<PathCondition>();

        /// <summary>
        /// Implicitly runs the base parameterless constructor, so AssignedUsers is created, but
        /// RuleType keeps its default value instead of File.
        /// </summary>
        private WemPrivilegeMgmtPathRule()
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
        public WemPrivilegeMgmtPathRule(long site, Guid ruleGuid, string name, string description, 
            RuleCollectionType type, int applytoChildProcesses, int granCtrlForChildProcesses, string startTime, string endTime, bool useRegex,
            string cliParams, long revisionId, string reserved01) : this(0, site, ruleGuid, name, description, type, applytoChildProcesses,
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
        public WemPrivilegeMgmtPathRule(long idRule, long site, Guid ruleGuid, string name,
            string description, RuleCollectionType type, int applytoChildProcesses, int granCtrlForChildProcesses,
             string startTime, string endTime, bool useRegex, string cliParams, long revisionId,string reserved01)
            : base(idRule, site, ruleGuid, name, description, type, applytoChildProcesses,
                  granCtrlForChildProcesses, startTime, endTime, useRegex, cliParams, revisionId,reserved01)
        {
            RuleType = RuleType.File;
        }

        public WemPrivilegeMgmtPathRule(long idRule, long site, Guid ruleGuid, string name,
            string description, RuleCollectionType type, int applytoChildProcesses, int granCtrlForChildProcesses,
            string startTime, string endTime, bool useRegex, string cliParams, long revisionId, string reserved01, PathCondition path)
            : base(idRule, site, ruleGuid, name, description, type, applytoChildProcesses,
                  granCtrlForChildProcesses, startTime, endTime, useRegex, cliParams, revisionId, reserved01)
        {
            RuleType = RuleType.File;
            // Appends straight to the list built by the field initializer, so the rule starts with
            // the single condition that IsValid demands.
            PathConditions.Add(path);
        }

        [DataMember]
        public sealed override RuleType RuleType { get; set; }

        [DataMember]
        public List<PathCondition> PathConditions
        {
            get { return _pathConditions; }
            // Replacing the list swaps the reference that IsValid, AddCondition, GetConditions and
            // CompareConditions all read.
            set { _pathConditions = value; }
        }

        public override WemPrivilegeMgmtRule Clone()
        {
            // MemberwiseClone is a shallow copy: the clone shares this rule's condition list and
            // AssignedUsers list, so adding a condition through either object is visible in both.
            return (WemPrivilegeMgmtRule)MemberwiseClone();
        }

        public override bool IsValid
        {
            get
            {
                if (!_pathConditions.IsSome())
                {
                    return false;
                }

                // More than one condition is invalid even if each is valid: two valid conditions
                // give Count 2 and return false.
                return (_pathConditions.Count == 1 && _pathConditions[0].IsValid);
            }
        }

        public override void AddCondition(PathCondition condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            // Adding does not check for duplicates, and a second add leaves the rule invalid under
            // IsValid.
            _pathConditions.Add(condition);
        }

        public override List<ConditionBase> GetConditions()
        {
            var retList = new List<ConditionBase>();
            // Copies the references into a new list typed as the base condition class, so callers
            // can change that list without changing this rule's list, though the condition objects
            // are shared.
            _pathConditions.ForEach(retList.Add);
            return retList;
        }

        /// <summary>
        /// Compare conditions for sorting purposes
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool CompareConditions(WemPrivilegeMgmtPathRule other)
        {
            if (_pathConditions.Count != other.PathConditions.Count)
            {
                // A count mismatch ends the check early, so an empty list never matches a
                // non-empty one.
                return false;
            }

            var ret = true;
            _pathConditions.ForEach(pc =>
            {
                // TrueForAll requires each own condition to equal every condition of the other
                // rule by value; with one condition on each side, as IsValid demands, this reduces
                // to comparing the two directly. Two empty lists skip the loop and return true.
                if (other.PathConditions.TrueForAll(pc.IsEqualByValue))
                {
                    return;
                }

                ret = false;
            });

            return ret;
        }
    }
}
