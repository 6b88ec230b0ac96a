/*
 * Holds a policy-model AppLocker rule together with its WEM rule. A subclass plugs in, through the
 * Conditions delegate, the function that turns the pair into rule conditions for an allow or deny
 * pass.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;

namespace Dravenor.Vuem.Common.Libraries.AppLocker
{
    internal abstract class ConditionConstructorBase
    {
        protected AppLockerRule Rule;
        protected WemAppLockerRule WemRule;

        /// <summary>
        /// The out type parameter makes the delegate covariant, so a builder of a narrower
        /// condition type can be stored in Conditions.
        /// </summary>
        protected delegate IEnumerable<T> ConstructCondition<out T>(AppLockerRule rule, WemAppLockerRule wemRule, bool deny) where T : RuleCondition;

        protected ConstructCondition<RuleCondition> Conditions;

        public abstract IEnumerable<RuleCondition> GetConditions();

        protected ConditionConstructorBase(AppLockerRule rule, WemAppLockerRule wemRule)
        {
            Rule = rule;
            WemRule = wemRule;
        }

        protected virtual IEnumerable<RuleCondition> GetConditions(bool deny)
        {
            // Without a delegate the result is an empty sequence rather than null.
            return Conditions == null ? Enumerable.Empty<RuleCondition>() : Conditions(Rule, WemRule, deny);
        }
    }
}
