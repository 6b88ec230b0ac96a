/*
 * Holds one setting for a site as a string name and string value, keyed by IdSetting through
 * [Key]; unlike PrivilegeMgmtSettingDbItem, it has no State field.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class ProcessHierarchyControlSettingDbItem
    {
       

        [Key]
        public long IdSetting { get; set; }

        public long IdSite { get; set; }

        public string Setting { get; set; }

        public string Value { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
