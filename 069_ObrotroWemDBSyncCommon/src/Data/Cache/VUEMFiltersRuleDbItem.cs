using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    /// <summary>
    /// Cache row for a filter rule. Conditions is kept as an unparsed string.
    /// </summary>
    public class VUEMFiltersRuleDbItem
    {
        [Key]
        public long IdFilterRule { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public string Conditions { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
