/*
 * Turns a shared list of WemAppLockerRule records into AppLocker rule objects for one rule
 * collection type, which each derived generator fixes through the protected constructor.
 * GenerateRule returns an empty array when the generator is disabled or the list is empty.
 * Otherwise it keeps only the records whose CollectionType matches and converts each one through
 * CreateRule. CreateRule first builds the bare rule for the record's RuleType, then adds the
 * conditions and exceptions produced by ConditionsConstructor and RuleExceptionsConstructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.RuleGenerators
{
    /// <summary>
    /// AppLocker rule collection generator base implementation
    /// </summary>
    public abstract class AppLockerRuleCollectionGeneratorBase
    {
        /// <summary>
        /// Creates AppLockerRuleCollectionGeneratorBase instance
        /// </summary>
        protected AppLockerRuleCollectionGeneratorBase(IList<WemAppLockerRule> rules, RuleCollectionType ruleCollectionType, bool isEnabled)
        {
            // The list is kept by reference, so items the caller adds or removes later are seen by
            // the next GenerateRule call.
            Rules = rules;
            RuleCollectionType = ruleCollectionType;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Rule Collection enforcment mode
        /// </summary>
        public EnforcementMode EncorcingMode { get; protected set; }

        /// <summary>
        /// Rule Collection type
        /// </summary>
        public RuleCollectionType RuleCollectionType { get; protected set; }

        /// <summary>
        /// Flag to controll should this rule collection be enabled or just skipped
        /// </summary>
        public bool IsEnabled { get; protected set; }

        /// <summary>
        /// List of WemAppLockerRules
        /// </summary>
        protected IList<WemAppLockerRule> Rules;

        /// <summary>
        /// Generates list of AppLocker rules
        /// </summary>
        public virtual AppLockerRule[] GenerateRule()
        {
            // An empty array rather than null comes back here and below, so callers can iterate
            // the result without a null check.
            if (!IsEnabled)
            {
                return Enumerable.Empty<AppLockerRule>().ToArray();
            }

            // Enumerable.Any throws ArgumentNullException when Rules is null, so a null list fails
            // here rather than returning empty.
            if (!Rules.Any())
            {
                return Enumerable.Empty<AppLockerRule>().ToArray();
            }

            // Source order is kept. For example, with three records of which one is Scripts, the
            // scripts generator returns a one-element array. ToArray runs every conversion at
            // once, so an exception from CreateRule escapes GenerateRule and no partial array is
            // returned.
            return Rules
                .Where(t => t.CollectionType == RuleCollectionType)
                .Select(CreateRule)
                .ToArray();
        }

        /// <summary> Creates AppLocker rule.
        /// </summary>
        private AppLockerRule CreateAppLockerRule(WemAppLockerRule t)
        {
            // All three branches pass the same id, name, SID and action, with a null description
            // replaced by an empty string; only the rule class differs. Any action other than
            // Allow becomes Deny.
            switch (t.RuleType)
            {
                case RuleType.File:
                    return new FilePathRule(new Id(t.RuleGuid), t.RuleName, t.Description ?? string.Empty, new System.Security.Principal.SecurityIdentifier(t.UserSid), (t.Action == RuleAction.Allow) ? AppLockerRuleActionType.Allow : AppLockerRuleActionType.Deny);
                case RuleType.Publisher:
                    return new FilePublisherRule(new Id(t.RuleGuid), t.RuleName, t.Description ?? string.Empty, new System.Security.Principal.SecurityIdentifier(t.UserSid), (t.Action == RuleAction.Allow) ? AppLockerRuleActionType.Allow : AppLockerRuleActionType.Deny);
                case RuleType.Hash:
                    return new FileHashRule(new Id(t.RuleGuid), t.RuleName, t.Description ?? string.Empty, new System.Security.Principal.SecurityIdentifier(t.UserSid), (t.Action == RuleAction.Allow) ? AppLockerRuleActionType.Allow : AppLockerRuleActionType.Deny);
                default:
                    // A RuleType outside the three handled kinds throws, and that aborts the whole
                    // GenerateRule call for this collection.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary> Creates AppLockerRule from WemAppLockerRule
        /// </summary>
        private AppLockerRule CreateRule(WemAppLockerRule t)
        {
            // The rule must exist first because both constructors receive it along with the source
            // record.
            var rule = CreateAppLockerRule(t);

            var conditionsConstructor = new ConditionsConstructor(rule, t);
            var exceptionsConstructor = new RuleExceptionsConstructor(rule, t);

            // Conditions are added before exceptions, so anything the exceptions depend on from
            // the conditions is already in place.
            foreach (var condition in conditionsConstructor.GetConditions())
            {
                rule.AddCondition(condition);
            }

            foreach (var condition in exceptionsConstructor.GetConditions())
            {
                rule.AddException(condition);
            }

            return rule;
        }


    }
}
