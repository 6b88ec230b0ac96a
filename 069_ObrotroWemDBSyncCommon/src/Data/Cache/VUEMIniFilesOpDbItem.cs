using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
/// <summary>
/// Flat record for a site keyed by IdIniFileOp through [Key]; it names a target file path, section,
/// value name and value as separate strings.
/// </summary>
public class VUEMIniFilesOpDbItem
     {
      

        [Key]
        public long IdIniFileOp { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int ActionType { get; set; }

        public string TargetPath { get; set; }

        public string TargetSectionName { get; set; }

        public string TargetValueName { get; set; }

        public string TargetValue { get; set; }

        /// <summary>
        /// RunOnce and State are ints, and ActionType is an int code, and none of them is
        /// range-checked here.
        /// </summary>
        public int RunOnce { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
