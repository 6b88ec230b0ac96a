using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    /// <summary>
    /// Cache row for a system utilities setting of a site.
    /// </summary>
    public class VUEMSystemUtilityDbItem
    {
        [Key]
        public long IdItem { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public int Type { get; set; }

        public string Value { get; set; }

        public int State { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
