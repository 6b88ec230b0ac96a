/*
 * Holds one template entry keyed by Id through [Key]; it ties an action group id to an action id
 * with an int ActionType and a Properties string that nothing here parses.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class VUEMActionGroupsTemplateDbItem
     {
       

        [Key]
        public long Id { get; set; }

        public long IdActionGroup { get; set; }

        public int ActionType { get; set; }

        public long IdAction { get; set; }

        public string Properties { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
