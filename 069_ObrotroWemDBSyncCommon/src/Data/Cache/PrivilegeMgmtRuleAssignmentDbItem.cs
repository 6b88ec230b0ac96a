/*
 * Ties a rule id to an item id for a site in one record keyed by IdAssignedPrivilegeMgmtRule
 * through [Key]; the ids are plain longs, and nothing here checks that they match existing rows.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class PrivilegeMgmtRuleAssignmentDbItem
    {
        [Key]
        public long IdAssignedPrivilegeMgmtRule { get; set; }

        public long IdSite { get; set; }

        public long IdPriElevationRule { get; set; }

        public long IdItem { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
