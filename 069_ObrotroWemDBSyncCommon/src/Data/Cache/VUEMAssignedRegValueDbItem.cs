/*
 * Links an IdRegValue value to an item id for a site, keyed by IdAssignedRegValue through [Key];
 * IdFilterRule is a non-nullable long that reads zero when unset.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMAssignedRegValueDbItem
     {
        

        [Key]
        public long IdAssignedRegValue { get; set; }

        public long IdSite { get; set; }

        public long IdRegValue { get; set; }

        public long IdItem { get; set; }

        public long IdFilterRule { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
