/*
 * A hash-type rule that owns a list of HashCondition entries. It is valid only when that list
 * passes ValidateList and every condition in it is valid. AddCondition appends to the list after
 * rejecting null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules
{
    [DataContract]
    public class WemAppLockerHashRule : WemAppLockerRule
    {
        /// <summary>
        /// Initialized at declaration, so every constructor, including the private parameterless
        /// one, starts with an empty list.
        /// </summary>
        private List<HashCondition> _hashConditions = new List<HashCondition>();

        private WemAppLockerHashRule()
        {

        }

        #region Constructors

        /// <summary>
        /// Passes 0 as the rule id to the base constructor.
        /// </summary>
        public WemAppLockerHashRule(long site, Guid ruleGuid, string name, string description, RuleCollectionType type, RuleActionType action, int state, long revisionId, string reserved01)
            : base(0L, site, ruleGuid, name, description, type, action, state, revisionId, reserved01)
        {

        }

        public WemAppLockerHashRule(long idRule, long site, Guid ruleGuid, string name, string description, RuleCollectionType type, RuleActionType action, int state, long revisionId, string reserved01)
            : base(idRule, site, ruleGuid, name, description, type, action, state, revisionId, reserved01)
        {
            RuleType = RuleType.Hash;
        }

        #endregion

        #region Properties

        [DataMember]
        public sealed override RuleType RuleType { get; set; }

        [DataMember]
        public List<HashCondition> HashConditions
        {
            get { return _hashConditions; }
            set { _hashConditions = value; }
        }

        public override bool IsValid
        {
            get
            {
                if (_hashConditions.ValidateList())
                {
                    // Each condition's IsValid is checked only after ValidateList passes. All
                    // returns true for an empty list, so an empty list's result depends on
                    // ValidateList alone.
                    return _hashConditions.All(condition => condition.IsValid);
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Duplicates are not checked, so adding the same condition twice appends it twice.
        /// </summary>
        public override void AddCondition(HashCondition condition)
        {
            if (condition == null)
                throw new ArgumentNullException("condition");

            _hashConditions.Add(condition);
        }
    }
}
