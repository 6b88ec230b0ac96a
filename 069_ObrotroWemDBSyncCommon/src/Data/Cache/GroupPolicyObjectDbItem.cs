/*
 * Entity for a group policy object per site, keyed by IdObject and also identified by a Guid, with
 * name, description, created and modified DateTime values and an integer State.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class GroupPolicyObjectDbItem
    {
		[Key]
        public long IdObject { get; set; }
        public long IdSite { get; set; }
        public Guid GUID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public int State { get; set; }
        public long RevisionId { get; set; }
        public string Reserved01 { get; set; }
    }
}
