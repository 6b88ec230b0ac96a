/*
 * Minimal record keyed by IdCondition through [Key], holding only a rule id, a revision number and
 * a reserved string.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
  public class PrivilegeMgmtRuleHashConditionDbItem
    {
        [Key]
        public long IdCondition { get; set; }

        public long IdRule { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
