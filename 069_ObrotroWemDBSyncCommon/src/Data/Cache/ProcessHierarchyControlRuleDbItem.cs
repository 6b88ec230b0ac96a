/*
 * Describes one rule as flat values keyed by IdRule through [Key], with a long Priority and an int
 * PolicyType; the class has no behavior.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class ProcessHierarchyControlRuleDbItem
    {
       

        [Key]
        public long IdRule { get; set; }

        public long IdSite { get; set; }

        public Guid RuleGuid { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int PolicyType { get; set; }

        public long Priority { get; set; }

        /// <summary>
        /// Both match-info fields are plain strings, and this class does not parse them or link
        /// them to any other record.
        /// </summary>
        public string TargetProcessMatchInfo { get; set; }

        public string ChildProcessMatchInfo { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
