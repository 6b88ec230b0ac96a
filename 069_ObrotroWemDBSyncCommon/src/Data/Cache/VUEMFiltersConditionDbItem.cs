using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
   /// <summary>
   /// Flat record of one filter condition for a site, keyed by IdFilterCondition through [Key].
   /// </summary>
   public class VUEMFiltersConditionDbItem
     {
        

        [Key]
        public long IdFilterCondition { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int Type { get; set; }

        /// <summary>
        /// TestValue and TestResult are plain strings; this class performs no evaluation, and Type
        /// is an int with no enforced range.
        /// </summary>
        public string TestValue { get; set; }

        public string TestResult { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
