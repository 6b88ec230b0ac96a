/*
 * Entity for one named setting and its string value per site, keyed by IdSetting, with an integer
 * State and a revision number.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class AppLockerSettingDbItem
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
