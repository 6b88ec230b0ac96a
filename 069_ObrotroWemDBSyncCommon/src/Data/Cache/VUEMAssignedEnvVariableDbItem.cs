/*
 * Links an IdEnvVariable value to an item id for a site, keyed by IdAssignedEnvVariable through
 * [Key]; the ids are plain longs, and nothing enforces a link to other records.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMAssignedEnvVariableDbItem
     {
       

        [Key]
        public long IdAssignedEnvVariable { get; set; }

        public long IdSite { get; set; }

        public long IdEnvVariable { get; set; }

        public long IdItem { get; set; }

        public long IdFilterRule { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
