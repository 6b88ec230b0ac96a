/*
 * Links an IdPort value to an item id for a site, keyed by IdAssignedPort through [Key];
 * IdFilterRule is a non-nullable long that reads zero when unset.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMAssignedPortDbItem
     {

        [Key]
        public long IdAssignedPort { get; set; }

        public long IdSite { get; set; }

        public long IdPort { get; set; }

        public long IdItem { get; set; }

        public long IdFilterRule { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
