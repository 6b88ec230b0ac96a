/*
 * Converts publisher rules between the WEM model and the native AppLocker policy model, carrying
 * the publisher conditions plus the publisher, path and hash exceptions. ConvertToNative builds a
 * FilePublisherRule from the WEM rule's identity, SID and action, then fills the four native
 * lists, each through the matching converter held by the base class. ConvertToWem reverses this,
 * using the site ID and collection type fixed at construction. It also looks up the native SID in
 * the stored item list to fill AssignedUsers. Apart from the three exception lists, the mapping
 * matches the hash rule converter.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Conditions;
using Dravenor.Vuem.Common.Libraries.AppLocker.Exceptions;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using System.Linq;
using System.Collections.Generic;
namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Rules
{
    public class AppLockerPublisherRuleConverter : AppLockerRuleConverterBase,
        IAppLockerRuleConverter<WemAppLockerPublisherRule, FilePublisherRule>
    {
        private readonly long _siteId;
        private readonly RuleCollectionType _ruleCollectionType;
        private readonly List<VUEMItem> _vuemItems;

        /// <summary>
        /// Leaves _vuemItems null, so an instance built this way can run ConvertToNative, or
        /// ConvertToWem only on rules without a SID.
        /// </summary>
        public AppLockerPublisherRuleConverter()
        {

        }

        public AppLockerPublisherRuleConverter(long siteId, RuleCollectionType ruleCollectionType, List<VUEMItem> vuemItems)
        {
            _siteId = siteId;
            _ruleCollectionType = ruleCollectionType;
            _vuemItems = vuemItems;
        }

        public Libraries.AppLocker.RuleType RuleType => Libraries.AppLocker.RuleType.Publisher;

        public FilePublisherRule ConvertToNative(WemAppLockerPublisherRule wemRule)
        {
            // An invalid UserSid string makes SecurityIdentifier throw before any condition is
            // copied; non-Allow actions become Deny.
            FilePublisherRule nativePublisherRule = new FilePublisherRule(new Id(wemRule.RuleGuid),
                                                                          wemRule.RuleName,
                                                                          wemRule.Description,
                                                                          new System.Security.Principal.SecurityIdentifier(wemRule.UserSid),
                                                                          (RuleActionType)wemRule.Action == RuleActionType.Allow
                                                                              ? AppLockerRuleActionType.Allow
                                                                              : AppLockerRuleActionType.Deny);
            foreach (var publisherCondition in wemRule.PublisherConditions)
            {
                nativePublisherRule.PublisherConditions.Add(PublisherConditionConverter.ConvertToNative(publisherCondition));
            }

            // Publisher exceptions reuse the publisher condition converter, so conditions and
            // exceptions share one conversion and differ only in the list they land in.
            foreach (var publisherException in wemRule.PublisherExceptions)
            {
                nativePublisherRule.PublisherExceptions.Add(PublisherConditionConverter.ConvertToNative(publisherException));
            }

            foreach (var pathException in wemRule.FilePathExceptions)
            {
                nativePublisherRule.PathExceptions.Add(PathConditionConverter.ConvertToNative(pathException));
            }

            foreach (var hashException in wemRule.HashExceptions)
            {
                nativePublisherRule.HashExceptions.Add(HashConditionConverter.ConvertToNative(hashException));
            }

            return nativePublisherRule;
        }

        public WemAppLockerPublisherRule ConvertToWem(FilePublisherRule nativeRule)
        {
            // Action Allow becomes value 0 and anything else value 1; the site ID and collection
            // type come from the constructor, not from the native rule.
            var wemAppLockerRule = new WemAppLockerPublisherRule(_siteId,
                                                                 nativeRule.Id.Value,
                                                                 nativeRule.Name,
                                                                 nativeRule.Description,
                                                                 _ruleCollectionType,
                                                                 (RuleActionType)((nativeRule.Action == AppLockerRuleActionType.Allow) ? 0 : 1));

            foreach (var condition in nativeRule.PublisherConditions)
            {
                // Conditions pass false as the last converter argument, while every exception list
                // below passes true; -1 is passed in all cases.
                wemAppLockerRule.PublisherConditions.Add(PublisherConditionConverter.ConvertToWem(condition, -1, false));
            }


            foreach (var exception in nativeRule.PublisherExceptions)
            {
                wemAppLockerRule.PublisherExceptions.Add(PublisherConditionConverter.ConvertToWem(exception, -1, true));
            }

            foreach (var exception in nativeRule.PathExceptions)
            {
                wemAppLockerRule.FilePathExceptions.Add(PathConditionConverter.ConvertToWem(exception, -1, true));
            }

            foreach (var exception in nativeRule.HashExceptions)
            {
                wemAppLockerRule.HashExceptions.Add(HashConditionConverter.ConvertToWem(exception, -1, true));
            }
            
            if (nativeRule.UserOrGroupSid != null)
            {
                // Matches only SID items that are not domain aware and whose name equals the SID
                // string; two or more matches make SingleOrDefault throw.
                var item = _vuemItems.SingleOrDefault(x => x.Type == VUEMItemType.Sid && x.Name.Equals(nativeRule.UserOrGroupSid.Value) && x.IsDomainAware == false);
                // A result equal to a default-constructed VUEMItem is treated as not found and
                // skipped.
                if (!item.Equals(new VUEMItem()))
                {
                    wemAppLockerRule.AssignedUsers.Add(item);
                }
            }
            return wemAppLockerRule;
        }
    }
}
