/*
 * Concrete condition builder that rejects null rules and binds the Conditions delegate to Rules.
 * Its public GetConditions asks for conditions with deny set to false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;

namespace Dravenor.Vuem.Common.Libraries.AppLocker
{
    internal partial class ConditionsConstructor : ConditionConstructorBase
    {
        public ConditionsConstructor(AppLockerRule rule, WemAppLockerRule wemRule)
            : base(rule, wemRule)
        {
            // The base constructor has already stored the arguments when these checks run, but a
            // null argument still stops construction.
            if (rule == null)
                throw new ArgumentNullException("rule");

            if (wemRule == null)
                throw new ArgumentNullException("wemRule");

            Conditions = Rules;
        }

        public override IEnumerable<RuleCondition> GetConditions()
        {
            return GetConditions(false);
        }
    }
}
