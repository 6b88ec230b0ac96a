/*
 * Entity for one AppLocker rule row per site, keyed by IdRule and also carrying a Guid, with name
 * and description text plus integer codes for collection type, rule type, action and state.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class AppLockerRuleDbItem
    {
		[Key]
        public long IdRule { get; set; }
        public long IdSite { get; set; }
        public Guid RuleGuid { get; set; }
        public int CollectionType { get; set; }
        public int RuleType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Action { get; set; }
        public int State { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }
    }
}
