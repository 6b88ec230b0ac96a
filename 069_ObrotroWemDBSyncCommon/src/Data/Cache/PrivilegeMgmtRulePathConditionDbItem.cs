/*
 * Holds one path condition for a rule, keyed by IdCondition through [Key]; Path is stored as
 * given, with no normalization or validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class PrivilegeMgmtRulePathConditionDbItem
    {
        

        [Key]
        public long IdCondition { get; set; }

        public long IdRule { get; set; }

        public string Path { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
