/*
 * Links an IdPrinter value to an item id for a site, keyed by IdAssignedPrinter through [Key].
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMAssignedPrinterDbItem
     {
       

        [Key]
        public long IdAssignedPrinter { get; set; }

        public long IdSite { get; set; }

        public long IdPrinter { get; set; }

        public long IdItem { get; set; }

        /// <summary>
        /// isDefault is an int, so the type allows values beyond zero and one, and nothing here
        /// stops several assignments from setting it.
        /// </summary>
        public int isDefault { get; set; }

        public long IdFilterRule { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
