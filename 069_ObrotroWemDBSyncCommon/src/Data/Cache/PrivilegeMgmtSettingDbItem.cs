/*
 * Holds one named setting for a site as a string name and string value, keyed by IdSetting through
 * [Key], with an int State whose range is not enforced.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class PrivilegeMgmtSettingDbItem
    {
        

        [Key]
        public long IdSetting { get; set; }

        public long IdSite { get; set; }

        public string Setting { get; set; }

        public string Value { get; set; }

        public int State { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
