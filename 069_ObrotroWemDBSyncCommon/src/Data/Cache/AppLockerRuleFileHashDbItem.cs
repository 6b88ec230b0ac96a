/*
 * Entity for one file hash tied to a hash condition through IdCondition, holding the raw hash
 * bytes, an integer algorithm code and the file length, keyed by IdHash, alongside a revision
 * number.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class AppLockerRuleFileHashDbItem
    {
		[Key]
        public long IdHash { get; set; }
        public long IdCondition { get; set; }
        public int HashAlgorithm { get; set; }	//	AppLockerRuleFileHashAlgorithm
        public byte[] Hash { get; set; }
        public long FileLength { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }
		#region Ignored properties
		/// <summary>
		/// Ignored - not used by the agent(s).
		/// </summary>
		public string FileName { get; set; }
		#endregion
	}
}
