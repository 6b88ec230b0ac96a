using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
/// <summary>
/// Matches VUEMActionGroupsTemplateDbItem but has IdAssignedActionGroup in place of IdActionGroup:
/// a record keyed by Id through [Key], with an action id, an int ActionType and an unparsed
/// Properties string.
/// </summary>
public class VUEMAssignedActionGroupsPropertyDbItem
     {
       

        [Key]
        public long Id { get; set; }

        public long IdAssignedActionGroup { get; set; }

        public int ActionType { get; set; }

        public long IdAction { get; set; }

        public string Properties { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
