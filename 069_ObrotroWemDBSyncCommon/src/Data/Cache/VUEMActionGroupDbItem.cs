using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    /// <summary>
    /// Cache row for an action group; its actions are the VUEMActionGroupsTemplates rows with the same IdActionGroup.
    /// </summary>
    public class VUEMActionGroupDbItem
    {
        [Key]
        public long IdActionGroup { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
