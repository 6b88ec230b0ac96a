using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
/// <summary>
/// Flat record of one configuration for a site, keyed by IdTemplate through [Key].
/// </summary>
public class VUEMObrotroOptimizerConfigurationsDbItem
     {

        [Key]
        public long IdTemplate { get; set; }

        public long IdSite { get; set; }

        public int IsDefaultTemplate { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Targets is a long and the two group lists are strings; nothing here parses them or
        /// checks that a group is not in both lists.
        /// </summary>
        public long Targets { get; set; }

        public string UnselectedGroups { get; set; }

        public string SelectedGroups { get; set; }

        public int State { get; set; }

        /// <summary>
        /// IdContent is a plain long with the same name as the key of
        /// VUEMObrotroOptimizerTemplatesHashDbItem, but this class enforces no link between them.
        /// </summary>
        public long IdContent { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
