/*
 * Flat record of one task definition for a site, keyed by IdExtTask through [Key], with no
 * behavior.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMExtTaskDbItem
     {
        

        [Key]
        public long IdExtTask { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int ActionType { get; set; }

        /// <summary>
        /// TargetPath and TargetArgs are kept as separate strings, and neither is parsed or quoted
        /// here.
        /// </summary>
        public string TargetPath { get; set; }

        public string TargetArgs { get; set; }

        /// <summary>
        /// RunHidden, WaitforFinish and RunOnce are int flags, and TimeOut and ExecOrder are ints;
        /// this class enforces no unit or range for any of them.
        /// </summary>
        public int RunHidden { get; set; }

        public int WaitforFinish { get; set; }

        public int TimeOut { get; set; }

        public int ExecOrder { get; set; }

        public int RunOnce { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
