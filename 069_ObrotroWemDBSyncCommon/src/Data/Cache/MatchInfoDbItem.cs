/*
 * Carries one record with no behavior: a long key marked [Key], a site id, an int condition code,
 * a revision number and a JData text payload that nothing here parses.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class MatchInfoDbItem
    {
        [Key]
        public long IdMatchInfo { get; set; }

        public long IdSite { get; set; }

        public int ConditionType { get; set; }

        public string JData { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
