/*
 * Entity for a hash condition keyed by IdCondition and tied to a rule by IdRule; IsException marks
 * it as an exception.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class AppLockerRuleHashConditionDbItem
    {
		[Key]
        public long IdCondition { get; set; }
        public long IdRule { get; set; }
		public bool IsException { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }

	}
}
