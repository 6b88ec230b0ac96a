using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    /// <summary>
    /// Cache row for a site. JProperties holds the site's free-form properties as a JSON string.
    /// </summary>
    public class VUEMSiteDbItem
    {
        [Key]
        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public string JProperties { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
