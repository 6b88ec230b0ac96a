/*
 * Converts between a native AppLocker policy and a flat list of WEM AppLocker rules, in both
 * directions. Each direction groups rules by collection type and passes each group to a private
 * ConvertRuleCollection overload. That overload splits the group into path, publisher and hash
 * rules and sends each kind to its own rule converter. The site id and item list given to the
 * constructor are shared state, handed to every rule converter so that converted rules carry the
 * site and can be matched to assigned users.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.Converters.Rules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.Converters
{
    public class AppLockerConverter : IAppLockerConverter
    {
        /// <summary>
        /// Site id stamped on rules built in the native-to-WEM direction; it is handed to each rule
        /// converter created below.
        /// </summary>
        private readonly long _siteId;
        /// <summary>
        /// Items that the rule converters search by SID to fill a converted rule's assigned users.
        /// </summary>
        private readonly List<VUEMItem> _vuemItems;

        public AppLockerConverter(long siteId, List<VUEMItem> vuemItems)
        {
            _siteId = siteId;
            _vuemItems = vuemItems;
        }

        /// <summary>
        ///  Convert Microsoft AppLocker policy to WEM AppLocker rules.
        /// </summary>
        /// <param name="policy">Microsoft AppLocker policy to convert</param>
        /// <returns>IEnumerable of WemAppLockerRule</returns>
        public IEnumerable<WemAppLockerRule> Convert(AppLockerPolicy policy)
        {
            // A null policy is rejected before any rule is built, so no partial list is returned.
            if (policy == null)
            {
                throw new NullReferenceException("policy");
            }

            List<WemAppLockerRule> wemRules = new List<WemAppLockerRule>();

            // Single throws if the policy holds no collection, or more than one, for a listed
            // type, so each listed type must map to exactly one collection.
            foreach (string ruleCollectionType in policy.RuleCollectionTypes)
            {
                RuleCollection ruleCollection =
                    policy.RuleCollections.Single(x => x.RuleCollectionType == ruleCollectionType);

                // Empty collections are skipped and add nothing to the result.
                if (ruleCollection.Count != 0)
                {
                    // Within one collection the output is ordered path rules, then publisher
                    // rules, then hash rules, not the collection's own order.
                    IEnumerable<WemAppLockerRule> rules = ConvertRuleCollection(
                        ruleCollection.RuleCollectionType.ToWemFormat(),
                        ruleCollection);

                    wemRules.AddRange(rules);
                }
            }

            return wemRules;
        }

        /// <summary>
        /// Convert WEM AppLocker rules to a Microsoft AppLocker policy.
        /// </summary>
        /// <param name="wemAppLockerRules">WEM AppLocker rules to convert</param>
        /// <returns>AppLockerPolicy</returns>
        public AppLockerPolicy Convert(IEnumerable<WemAppLockerRule> wemAppLockerRules)
        {
            if (wemAppLockerRules == null)
            {
                throw new NullReferenceException("wemAppLockerRules");
            }

            AppLockerPolicy appLockerPolicy = new AppLockerPolicy();

            // Walking the enum values means collections are created in enum declaration order,
            // whatever order the input rules come in.
            IEnumerable<RuleCollectionType> ruleCollectionTypes = Enum.GetValues(typeof(RuleCollectionType)).Cast<RuleCollectionType>();

            // Groups rules by collection type, and each group is converted with that type through
            // the overload below. ToDictionary runs the conversion once, up front.
            Dictionary<RuleCollectionType, IEnumerable<AppLockerRule>> microsoftRules = wemAppLockerRules
                .GroupBy(x => x.RuleCollectionType)
                .ToDictionary(g => g.Key, g => ConvertRuleCollection(g.Key, g));

            foreach (RuleCollectionType ruleCollectionType in ruleCollectionTypes)
            {
                // Only types with at least one rule get a collection, and the input is enumerated
                // again here for each type. A type that passes this check is a key in
                // microsoftRules, so the lookup below cannot miss.
                if (wemAppLockerRules.FirstOrDefault(x => x.RuleCollectionType == ruleCollectionType) != null)
                {
                    // The collection is named by the enum member's name.
                    RuleCollection ruleCollection = appLockerPolicy.CreateRuleCollection(ruleCollectionType.ToString());

                    foreach (AppLockerRule rule in microsoftRules[ruleCollectionType])
                    {
                        ruleCollection.Add(rule);
                    }
                }
            }

            return appLockerPolicy;
        }

        /// <summary>
        /// Native-to-WEM half: filtering by rule class drops any rule that is not a path, publisher
        /// or hash rule. The capacity uses the full count as an upper bound.
        /// </summary>
        private IEnumerable<WemAppLockerRule> ConvertRuleCollection(RuleCollectionType ruleCollectionType,
            RuleCollection ruleCollection)
        {
            List<WemAppLockerRule> wemAppLockerRules = new List<WemAppLockerRule>(ruleCollection.Count);

            List<FilePathRule> filePathRules = ruleCollection.OfType<FilePathRule>().ToList();
            List<FilePublisherRule> filePublisherRules = ruleCollection.OfType<FilePublisherRule>().ToList();
            List<FileHashRule> fileHashRules = ruleCollection.OfType<FileHashRule>().ToList();

            // New converters are built per collection so each one carries this collection's type
            // into the rules it produces.
            AppLockerFilePathRuleConverter filePathRuleConverter =
             new AppLockerFilePathRuleConverter(_siteId, ruleCollectionType, _vuemItems);
            AppLockerPublisherRuleConverter publisherRuleConverter =
                new AppLockerPublisherRuleConverter(_siteId, ruleCollectionType, _vuemItems);
            AppLockerHashRuleConverter hashRuleConverter =
                new AppLockerHashRuleConverter(_siteId, ruleCollectionType, _vuemItems);

            // Appending in this order fixes the output order: path, then publisher, then hash.
            wemAppLockerRules.AddRange(filePathRules.Select(filePathRuleConverter.ConvertToWem));
            wemAppLockerRules.AddRange(filePublisherRules.Select(publisherRuleConverter.ConvertToWem));
            wemAppLockerRules.AddRange(fileHashRules.Select(hashRuleConverter.ConvertToWem));

            return wemAppLockerRules;
        }

        /// <summary>
        /// WEM-to-native half, mirroring the one above: only the three WEM rule subclasses are
        /// kept, each is turned into its native rule by ConvertToNative, and any other subclass is
        /// dropped.
        /// </summary>
        private IEnumerable<AppLockerRule> ConvertRuleCollection(RuleCollectionType ruleCollectionType,
            IEnumerable<WemAppLockerRule> wemRules)
        {
            List<AppLockerRule> appLockerRules = new List<AppLockerRule>();

            List<WemAppLockerPathRule> filePathRules = wemRules.OfType<WemAppLockerPathRule>().ToList();
            List<WemAppLockerPublisherRule> filePublisherRules = wemRules.OfType<WemAppLockerPublisherRule>().ToList();
            List<WemAppLockerHashRule> fileHashRules = wemRules.OfType<WemAppLockerHashRule>().ToList();

            AppLockerFilePathRuleConverter filePathRuleConverter =
                new AppLockerFilePathRuleConverter(_siteId, ruleCollectionType, _vuemItems);
            AppLockerPublisherRuleConverter publisherRuleConverter =
                new AppLockerPublisherRuleConverter(_siteId, ruleCollectionType, _vuemItems);
            AppLockerHashRuleConverter hashRuleConverter =
                new AppLockerHashRuleConverter(_siteId, ruleCollectionType, _vuemItems);

            appLockerRules.AddRange(filePathRules.Select(filePathRuleConverter.ConvertToNative));
            appLockerRules.AddRange(filePublisherRules.Select(publisherRuleConverter.ConvertToNative));
            appLockerRules.AddRange(fileHashRules.Select(hashRuleConverter.ConvertToNative));

            return appLockerRules;
        }
    }
}
