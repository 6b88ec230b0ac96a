using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
/// <summary>
/// Assigns an application id to an item id for a site, keyed by IdAssignedApplication through
/// [Key], with a filter rule id and placement flags.
/// </summary>
public class VUEMAssignedAppDbItem
     {
        

        [Key]
        public long IdAssignedApplication { get; set; }

        public long IdSite { get; set; }

        public long IdApplication { get; set; }

        public long IdItem { get; set; }

        /// <summary>
        /// The six placement flags are ints rather than bools, so the type allows values beyond
        /// zero and one; each is set independently, and nothing checks them against each other.
        /// </summary>
        public int isAutoStart { get; set; }

        public int isDesktop { get; set; }

        public int isQuickLaunch { get; set; }

        public int isStartMenu { get; set; }

        public int isPinToTaskBar { get; set; }

        public int isPinToStartMenu { get; set; }

        public long IdFilterRule { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
