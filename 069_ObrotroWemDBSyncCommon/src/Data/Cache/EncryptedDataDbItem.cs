/*
 * Entity for a named string value per site, keyed by IdItem, with an integer State and a revision
 * number.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class EncryptedDataDbItem
    {
		[Key]
        public long IdItem { get; set; }
        public long IdSite { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public int State { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }
    }
}
