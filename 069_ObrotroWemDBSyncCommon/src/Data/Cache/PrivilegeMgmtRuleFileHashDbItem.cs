/*
 * Stores one hash entry tied to a condition id, keyed by IdHash through [Key]; Hash is a raw byte
 * array, and nothing here checks its length against HashAlgorithm.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
   public class PrivilegeMgmtRuleFileHashDbItem
     {
        [Key]
        public long IdHash { get; set; }

        public long IdCondition { get; set; }

        public int HashAlgorithm { get; set; }

        public byte[] Hash { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }

        public string FileName { get; set; }
    }
}
