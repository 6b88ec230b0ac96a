/*
 * Entity for a path condition on a rule: keyed by IdCondition, linked through IdRule, holding the
 * path text and an exception flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class AppLockerRulePathConditionDbItem
    {
		[Key]
        public long IdCondition { get; set; }
        public long IdRule { get; set; }
        public string Path { get; set; }
		public bool IsException { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }
    }
}
