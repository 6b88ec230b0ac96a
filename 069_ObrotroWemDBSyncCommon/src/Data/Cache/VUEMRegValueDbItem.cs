using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    /// <summary>
    /// Flat record for a site keyed by IdRegValue through [Key]; it splits a target into root,
    /// path, name, type and value strings.
    /// </summary>
    public class VUEMRegValueDbItem
     {
        

        [Key]
        public long IdRegValue { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int ActionType { get; set; }

        public string TargetRoot { get; set; }

        public string TargetName { get; set; }

        public string TargetPath { get; set; }

        /// <summary>
        /// TargetType and TargetValue are both strings, so nothing here checks that the value fits
        /// the type.
        /// </summary>
        public string TargetType { get; set; }

        public string TargetValue { get; set; }

        /// <summary>
        /// RunOnce is an int flag, so the type allows values other than zero and one.
        /// </summary>
        public int RunOnce { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
