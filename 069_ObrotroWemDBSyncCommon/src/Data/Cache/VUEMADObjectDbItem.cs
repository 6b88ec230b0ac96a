/*
 * Flat record keyed by the numeric IdADObject through [Key], with name, description, int state and
 * type codes, and a long priority.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMADObjectDbItem{
        

        [Key]
        public long IdADObject { get; set; }

        public long IdSite { get; set; }

        /// <summary>
        /// ADObjectID is a separate string identifier; only IdADObject is the key, so this class
        /// does not make ADObjectID unique.
        /// </summary>
        public string  ADObjectID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int Type { get; set; }

        public long Priority { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
