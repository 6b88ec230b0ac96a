/*
 * Links an IdExtTask value to an item id for a site, keyed by IdAssignedExtTask through [Key];
 * IdFilterRule is a non-nullable long that reads zero when unset.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMAssignedExtTaskDbItem
     {
       

        [Key]
        public long IdAssignedExtTask { get; set; }

        public long IdSite { get; set; }

        public long IdExtTask { get; set; }

        public long IdItem { get; set; }

        public long IdFilterRule { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
