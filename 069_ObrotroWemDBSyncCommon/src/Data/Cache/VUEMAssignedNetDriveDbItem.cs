/*
 * Links an IdNetDrive value to an item id for a site, keyed by IdAssignedNetDrive through [Key].
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMAssignedNetDriveDbItem
     {
        

        [Key]
        public long IdAssignedNetDrive { get; set; }

        public long IdSite { get; set; }

        public long IdNetDrive { get; set; }

        public long IdItem { get; set; }

        /// <summary>
        /// DriveLetter is stored on each assignment as a free string, so one IdNetDrive can carry
        /// different letters, and no format is checked.
        /// </summary>
        public string DriveLetter { get; set; }

        public long IdFilterRule { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
