using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
/// <summary>
/// Flat record of one item for a site, keyed by IdItem through [Key], with a name, int state and
/// type codes, and a long priority.
/// </summary>
public class VUEMItemDbItem
    {
        

        [Key]
        public long IdItem { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// DistinguishedName is a free string that the class neither parses nor makes unique.
        /// </summary>
        public string DistinguishedName { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int Type { get; set; }

        public long Priority { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
