using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
/// <summary>
/// Flat record for a site keyed by IdNetDrive through [Key], with a target path and separate
/// credential fields.
/// </summary>
public class VUEMNetDriveDbItem
     {
        

        [Key]
        public long IdNetDrive { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string DisplayName { get; set; }

        public int State { get; set; }

        public int ActionType { get; set; }

        public string TargetPath { get; set; }

        /// <summary>
        /// UseExtCredentials is an int, and ExtLogin and ExtPassword are stored whatever its value,
        /// since this class does not tie the three together.
        /// </summary>
        public int UseExtCredentials { get; set; }

        public string ExtLogin { get; set; }

        public string ExtPassword { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
