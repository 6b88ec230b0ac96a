/*
 * Two conversion helpers for AppLocker policy values: one turns a rule collection name string into
 * the policy library's RuleCollectionType, and one turns a rule action into a boolean where only
 * Allow is true.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;

namespace Dravenor.Vuem.Common.Libraries.AppLocker
{
    public static class AppLockerExtensions
    {
        /// <summary>
        /// Matching is exact and case-sensitive, and "Script" maps to Scripts. Null or any other
        /// text gives NotSpecified rather than throwing.
        /// </summary>
        public static RuleCollectionType ToWemFormat(this string ruleCollectionTypeString)
        {
            switch (ruleCollectionTypeString)
            {
                case @"Exe":
                    return RuleCollectionType.Exe;
                case @"Msi":
                    return RuleCollectionType.Msi;
                case @"Script":
                    return RuleCollectionType.Scripts;
                case @"Appx":
                    return RuleCollectionType.Appx;
                case @"Dll":
                    return RuleCollectionType.Dll;
                default:
                    return RuleCollectionType.NotSpecified;
            }
        }

        /// <summary>
        /// Deny and any value other than Allow both give false.
        /// </summary>
        public static bool ToBoolean(this AppLockerRuleActionType appLockerRuleActionType)
        {
            switch (appLockerRuleActionType)
            {
                case AppLockerRuleActionType.Allow:
                    return true;
                case AppLockerRuleActionType.Deny:
                    return false;
            }
            return false;
        }
    }
}
