using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    /// <summary>
    /// Cache row for a virtual drive mapped to a target path.
    /// </summary>
    public class VUEMVirtualDriveDbItem
    {
        [Key]
        public long IdVirtualDrive { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int ActionType { get; set; }

        public string TargetPath { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
