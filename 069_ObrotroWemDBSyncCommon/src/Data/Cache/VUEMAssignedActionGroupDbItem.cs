using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
/// <summary>
/// Assigns an action group id to an item id for a site, keyed by IdAssignedActionGroup through
/// [Key]; IdFilterRule is a non-nullable long, so it reads zero when never set.
/// </summary>
public class VUEMAssignedActionGroupDbItem
     {
       

        [Key]
        public long IdAssignedActionGroup { get; set; }

        public long IdActionGroup { get; set; }

        public long IdSite { get; set; }

        public long IdItem { get; set; }

        public long IdFilterRule { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
