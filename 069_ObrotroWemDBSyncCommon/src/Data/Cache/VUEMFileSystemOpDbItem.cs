using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
   /// <summary>
   /// Flat record for a site keyed by IdFileSystemOp through [Key]; it pairs a source path and a
   /// target path with an int ActionType and int flags.
   /// </summary>
   public class VUEMFileSystemOpDbItem
     {
        

        [Key]
        public long IdFileSystemOp { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int ActionType { get; set; }

        /// <summary>
        /// SourcePath and TargetPath are plain strings, and this class checks neither their format
        /// nor whether they exist.
        /// </summary>
        public string SourcePath { get; set; }

        public string TargetPath { get; set; }

        public int TargetOverwrite { get; set; }

        public int RunOnce { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
