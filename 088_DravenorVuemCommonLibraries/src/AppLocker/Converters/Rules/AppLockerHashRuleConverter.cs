/*
 * Translates hash rules in both directions between the WEM model and the native AppLocker policy
 * model. ConvertToNative builds a FileHashRule from the WEM rule's GUID, name, description, user
 * SID and action, then converts each hash condition through the condition converter inherited from
 * the base class. ConvertToWem goes the other way. It stamps the site ID and collection type given
 * at construction, and attaches a matching SID item from the supplied list as an assigned user.
 */
using System.Linq;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Conditions;
using Dravenor.Vuem.Common.Libraries.AppLocker.Exceptions;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using System.Collections.Generic;
namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Rules
{
    public class AppLockerHashRuleConverter : AppLockerRuleConverterBase, IAppLockerRuleConverter<WemAppLockerHashRule, FileHashRule>
    {
        private readonly long _siteId;
        private readonly RuleCollectionType _ruleCollectionType;
        private readonly List<VUEMItem> _vuemItems;

        /// <summary>
        /// Leaves the site ID at 0, the collection type at its default and the item list null, so
        /// ConvertToWem throws from SingleOrDefault whenever the native rule carries a SID.
        /// </summary>
        public AppLockerHashRuleConverter()
        {

        }

        public AppLockerHashRuleConverter(long siteId, RuleCollectionType ruleCollectionType, List<VUEMItem> vuemItems)
        {
            _siteId = siteId;
            _ruleCollectionType = ruleCollectionType;
            _vuemItems = vuemItems;
        }

        public Libraries.AppLocker.RuleType RuleType => Libraries.AppLocker.RuleType.Hash;

        public FileHashRule ConvertToNative(WemAppLockerHashRule wemRule)
        {
            // SecurityIdentifier throws when UserSid is not a valid SID string; any action other
            // than Allow becomes Deny.
            var nativeHashRule = new FileHashRule(new Id(wemRule.RuleGuid),
                wemRule.RuleName,
                wemRule.Description,
                new System.Security.Principal.SecurityIdentifier(wemRule.UserSid),
                (RuleActionType)wemRule.Action == RuleActionType.Allow
                    ? AppLockerRuleActionType.Allow
                    : AppLockerRuleActionType.Deny);

            foreach (var hashConditions in wemRule.HashConditions)
            {
                nativeHashRule.HashConditions.Add(HashConditionConverter.ConvertToNative(hashConditions));
            }
            return nativeHashRule;
        }

        public WemAppLockerHashRule ConvertToWem(FileHashRule nativeRule)
        {
            // Allow maps to action value 0 and every other native action to 1.
            var wemAppLockerRule = new WemAppLockerHashRule(_siteId,
                                                            nativeRule.Id.Value,
                                                            nativeRule.Name,
                                                            nativeRule.Description,
                                                            _ruleCollectionType,
                                                            (RuleActionType)((nativeRule.Action == AppLockerRuleActionType.Allow) ? 0 : 1));
            foreach (var condition in nativeRule.HashConditions)
            {
                // Hash conditions pass -1 and false to the converter, while the exception lists in
                // the publisher converter pass true.
                wemAppLockerRule.HashConditions.Add(HashConditionConverter.ConvertToWem(condition, -1, false));
            }

            // Add assigned users
            if (nativeRule.UserOrGroupSid != null)
            {
                // Only SID items that are not domain aware and whose name equals the SID string
                // match; more than one match makes SingleOrDefault throw.
                var item = _vuemItems.SingleOrDefault(x => x.Type == VUEMItemType.Sid && x.Name.Equals(nativeRule.UserOrGroupSid.Value) && x.IsDomainAware == false);
                // A result equal to a newly constructed VUEMItem counts as no match, so nothing is
                // assigned.
                if (!item.Equals(new VUEMItem()))
                {
                    wemAppLockerRule.AssignedUsers.Add(item);
                }
            }
            return wemAppLockerRule;
        }
    }
}
