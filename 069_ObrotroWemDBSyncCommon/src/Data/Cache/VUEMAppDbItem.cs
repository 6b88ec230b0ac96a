/*
 * Flat record of one application entry for a site, keyed by IdApplication through [Key], with no
 * behavior.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMAppDbItem
     {
       

        [Key]
        public long IdApplication { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int AppType { get; set; }

        public int ActionType { get; set; }

        public string DisplayName { get; set; }

        public string StartMenuTarget { get; set; }

        public string TargetPath { get; set; }

        public string Parameters { get; set; }

        public string WorkingDirectory { get; set; }

        /// <summary>
        /// WindowStyle and Hotkey are free strings rather than enums, so any text is accepted.
        /// </summary>
        public string WindowStyle { get; set; }

        public string IconLocation { get; set; }

        /// <summary>
        /// IconIndex is a long and IconStream is a string; nothing here checks that the index fits
        /// what IconLocation or IconStream holds.
        /// </summary>
        public long IconIndex { get; set; }

        public string Hotkey { get; set; }

        public string IconStream { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
