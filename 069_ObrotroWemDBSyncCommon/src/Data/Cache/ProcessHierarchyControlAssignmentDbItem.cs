/*
 * Ties a rule id to an item id for a site, keyed by IdAssignment through [Key]; the ids are plain
 * longs, and nothing here checks that they match rows.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class ProcessHierarchyControlAssignmentDbItem
    {

        [Key]
        public long IdAssignment { get; set; }

        public long IdSite { get; set; }

        public long IdChildProcessControlRule { get; set; }

        public long IdItem { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }


    }
}
