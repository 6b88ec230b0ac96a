/*
 * Entity linking an AppLocker rule to an item within a site; DataAnnotations' [Key] makes
 * IdAssignedAppLockerRule its primary key.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class AppLockerRuleAssignmentDbItem
    {
        [Key]
        public long IdAssignedAppLockerRule { get; set; }
        public long IdSite { get; set; }
        public long IdAppLockerRule { get; set; }
        public long IdItem { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }
    }
}
