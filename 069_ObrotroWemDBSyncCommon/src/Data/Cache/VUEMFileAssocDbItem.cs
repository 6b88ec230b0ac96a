using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
/// <summary>
/// Flat record for a site keyed by IdFileAssoc through [Key]; it holds an extension, a ProgId, an
/// action and a target command as strings, plus int flags.
/// </summary>
public class VUEMFileAssocDbItem
     {
        

        [Key]
        public long IdFileAssoc { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int ActionType { get; set; }

        /// <summary>
        /// FileExt is stored as given, so nothing here adds or strips a leading dot or changes its
        /// case.
        /// </summary>
        public string FileExt { get; set; }

        public string ProgId { get; set; }

        public string Action { get; set; }

        /// <summary>
        /// isDefault, TargetOverWrite and RunOnce are ints, so the type allows values other than
        /// zero and one.
        /// </summary>
        public int isDefault { get; set; }

        public string TargetPath { get; set; }

        public string TargetCommand { get; set; }

        public int TargetOverWrite { get; set; }

        public int RunOnce { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
