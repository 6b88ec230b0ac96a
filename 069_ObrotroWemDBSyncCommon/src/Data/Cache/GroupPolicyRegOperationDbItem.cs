/*
 * Entity for one registry operation belonging to a group policy object through IdObject, with
 * integer RegAction and Scope codes, a key path and value, and JData and PolicyDefinition strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class GroupPolicyRegOperationDbItem
    {
		[Key]
        public long IdOperation { get; set; }
        public long IdObject { get; set; }
        public int RegAction { get; set; }
        public int Scope { get; set; }
        public string KeyPath { get; set; }
        public string Value { get; set; }
        public string JData { get; set; }
        public string PolicyDefinition { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }
    }
}
