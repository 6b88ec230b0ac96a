/*
 * Flat record of one publisher condition for a rule, keyed by IdCondition through [Key], with no
 * behavior.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class PrivilegeMgmtRulePublisherConditionDbItem
    {
       

        [Key]
        public long IdCondition { get; set; }

        public long IdRule { get; set; }

        public string FilePath { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// LowSection and HighSection are plain strings, and nothing here compares them or requires
        /// one to come before the other.
        /// </summary>
        public string LowSection { get; set; }

        public string HighSection { get; set; }

        public string Product { get; set; }

        public string Publisher { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
