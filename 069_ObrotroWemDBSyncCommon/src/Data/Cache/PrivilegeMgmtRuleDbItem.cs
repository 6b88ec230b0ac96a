/*
 * Describes one rule as flat values with no behavior, keyed by IdRule through [Key].
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class PrivilegeMgmtRuleDbItem
    {
        

        [Key]
        public long IdRule { get; set; }

        public long IdSite { get; set; }

        public Guid RuleGuid { get; set; }

        public int CollectionType { get; set; }

        public int RuleType { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int ApplytoChildProcesses { get; set; }

        public int GranCtrlForChildProcesses { get; set; }

        /// <summary>
        /// StartTime and EndTime are free strings, so this class enforces no time format and no
        /// ordering between them.
        /// </summary>
        public string StartTime { get; set; }

        public string EndTime { get; set; }

        /// <summary>
        /// UseRegex is a bool, but the two child-process fields above are ints, so the type does
        /// not limit them to zero and one.
        /// </summary>
        public bool UseRegex { get; set; }

        public string CliParameters { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
