/*
 * Entity for one Setting/Value string pair keyed by IdItem, with a revision number and no IdSite
 * field.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class GlobalParameterDbItem
    {
        [Key]
        public long IdItem { get; set; }
        public string Setting { get; set; }
        public string Value { get; set; }
        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
