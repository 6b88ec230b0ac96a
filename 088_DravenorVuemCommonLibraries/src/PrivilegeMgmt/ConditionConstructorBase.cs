/*
 * Base class for building rule conditions from two WemPrivilegeMgmtRule values. A derived class
 * assigns the Conditions delegate and implements GetConditions. The protected overload passes
 * Rule, WemRule and the negated flag on to that delegate.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;

using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt
{
    internal abstract class ConditionConstructorBase
    {
        protected WemPrivilegeMgmtRule Rule;
        protected WemPrivilegeMgmtRule WemRule;

        protected ConstructCondition<RuleCondition> Conditions;

        public abstract IEnumerable<RuleCondition> GetConditions();

        protected ConditionConstructorBase(WemPrivilegeMgmtRule rule, WemPrivilegeMgmtRule wemRule)
        {
            Rule = rule;
            WemRule = wemRule;
        }

        protected virtual IEnumerable<RuleCondition> GetConditions(bool negated)
        {
            // If no delegate is assigned, or the delegate returns null, an empty sequence comes
            // back, so callers never receive null.
            return Conditions?.Invoke(Rule, WemRule, negated) ?? Enumerable.Empty<RuleCondition>();
        }

        protected delegate IEnumerable<T> ConstructCondition<out T>(WemPrivilegeMgmtRule rule, WemPrivilegeMgmtRule wemRule, bool negated)
            where T : RuleCondition;
    }
}
