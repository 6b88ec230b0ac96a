/*
 * Entity assigning a group policy object (IdObject) to an item within a site, with a filter rule
 * id, an integer Priority and an IdInternal Guid besides the IdAssignment key.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class GroupPolicyAssignmentDbItem
    {
		[Key]
        public long IdAssignment { get; set; }
        public long IdSite { get; set; }
        public long IdObject { get; set; }
        public long IdItem { get; set; }
        public long IdFilterRule { get; set; }
        public int Priority { get; set; }
        public Guid IdInternal { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }
    }
}
