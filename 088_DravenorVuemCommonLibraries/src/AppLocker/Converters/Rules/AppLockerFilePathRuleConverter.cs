/*
 * Converts file path rules between the WEM model and native AppLocker rules. ConvertToNative takes
 * everything from the WEM rule, while ConvertToWem takes the site id and collection type from the
 * constructor and looks up the rule's user or group SID in the item list. Conditions and the path,
 * publisher and hash exception lists are copied one by one through the condition converters
 * inherited from AppLockerRuleConverterBase.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Rules
{
    public class AppLockerFilePathRuleConverter : AppLockerRuleConverterBase, IAppLockerRuleConverter<WemAppLockerPathRule, FilePathRule>
    {
        private readonly long _siteId;
        private readonly RuleCollectionType _ruleCollectionType;
        private readonly List<VUEMItem> _vuemItems;


        /// <summary>
        /// Leaves the site id, collection type and item list at their defaults; ConvertToNative
        /// reads none of them.
        /// </summary>
        public AppLockerFilePathRuleConverter()
        {
        }

        public AppLockerFilePathRuleConverter(long siteId, RuleCollectionType ruleCollectionType,
            List<VUEMItem> vuemItems)
        {
            _siteId = siteId;
            _ruleCollectionType = ruleCollectionType;
            _vuemItems = vuemItems;
        }

        public RuleType RuleType => RuleType.File;

        public FilePathRule ConvertToNative(WemAppLockerPathRule wemRule)
        {
            // The SecurityIdentifier constructor parses the SID string and throws if it is not a
            // valid SID. Any action other than Allow becomes Deny.
            FilePathRule filePathRule = new FilePathRule(
                new Id(wemRule.RuleGuid),
                wemRule.RuleName,
                wemRule.Description,
                new SecurityIdentifier(wemRule.UserSid),
                wemRule.Action == RuleActionType.Allow ? AppLockerRuleActionType.Allow : AppLockerRuleActionType.Deny
            );

            // Path conditions and path exceptions use the same converter; only the target list
            // tells them apart.
            foreach (PathCondition pathCondition in wemRule.PathConditions)
            {
                filePathRule.PathConditions.Add(PathConditionConverter.ConvertToNative(pathCondition));
            }

            foreach (PathCondition filePathException in wemRule.FilePathExceptions)
            {
                filePathRule.PathExceptions.Add(PathConditionConverter.ConvertToNative(filePathException));
            }

            foreach (PublisherCondition publisherException in wemRule.PublisherExceptions)
            {
                filePathRule.PublisherExceptions.Add(PublisherConditionConverter.ConvertToNative(publisherException));
            }

            foreach (HashCondition hashException in wemRule.HashExceptions)
            {
                filePathRule.HashExceptions.Add(HashConditionConverter.ConvertToNative(hashException));
            }

            return filePathRule;
        }

        public WemAppLockerPathRule ConvertToWem(FilePathRule nativeRule)
        {
            // The site id and collection type come from this converter, not from the native rule.
            // The native id value is passed through, and any action other than Allow becomes Deny.
            WemAppLockerPathRule wemAppLockerPathRule = new WemAppLockerPathRule(_siteId, nativeRule.Id.Value, nativeRule.Name,
                nativeRule.Description, _ruleCollectionType, nativeRule.Action == AppLockerRuleActionType.Allow ? RuleActionType.Allow : RuleActionType.Deny);

            foreach (FilePathCondition condition in nativeRule.PathConditions)
            {
                // Every condition built here gets rule id -1. Main conditions are flagged false
                // and every exception list is flagged true.
                wemAppLockerPathRule.PathConditions.Add(PathConditionConverter.ConvertToWem(condition, -1, false));
            }

            foreach (FilePathCondition condition in nativeRule.PathExceptions)
            {
                wemAppLockerPathRule.FilePathExceptions.Add(PathConditionConverter.ConvertToWem(condition, -1, true));
            }

            foreach (FilePublisherCondition condition in nativeRule.PublisherExceptions)
            {
                wemAppLockerPathRule.PublisherExceptions.Add(PublisherConditionConverter.ConvertToWem(condition, -1, true));
            }

            foreach (FileHashCondition condition in nativeRule.HashExceptions)
            {
                wemAppLockerPathRule.HashExceptions.Add(HashConditionConverter.ConvertToWem(condition, -1, true));
            }

            // A rule with no SID gets no assigned user.
            if (nativeRule.UserOrGroupSid != null)
            {
                // SingleOrDefault throws if two or more items share the SID.
                VUEMItem vuemItem = _vuemItems.SingleOrDefault(x => x.SID.Equals(nativeRule.UserOrGroupSid));

                // Only an item that differs from the default value is added to AssignedUsers.
                if (!vuemItem.Equals(default(VUEMItem)))
                {
                    wemAppLockerPathRule.AssignedUsers.Add(vuemItem);
                }
            }

            return wemAppLockerPathRule;
        }
    }
}
