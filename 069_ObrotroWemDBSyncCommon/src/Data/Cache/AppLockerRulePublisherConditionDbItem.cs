/*
 * Entity for a publisher condition on a rule, keyed by IdCondition and linked through IdRule;
 * publisher, product, file name, file path, LowSection and HighSection are all kept as strings,
 * next to an exception flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class AppLockerRulePublisherConditionDbItem
    {
		[Key]
        public long IdCondition { get; set; }
        public long IdRule { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string LowSection { get; set; }
        public string HighSection { get; set; }
        public string Product { get; set; }
        public string Publisher { get; set; }
		public bool IsException { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }
    }
}
