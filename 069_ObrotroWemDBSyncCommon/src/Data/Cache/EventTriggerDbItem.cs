/*
 * Entity for a trigger per site, keyed by TriggerId and also carrying a Guid; TriggerData and
 * ExtendableData are stored as opaque strings next to name, description and integer State.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class EventTriggerDbItem
    {
		[Key]
		public long TriggerId {get;set;}

		public Guid  TriggerGuid { get; set;}

		public long IdSite {get; set;}

		public string Name { get; set;}

		public string Description { get; set;}

		public string TriggerData {get;set;}

		public int State { get; set;}

		public long RevisionId { get;set;}

		public string ExtendableData { get; set;}

		public string Reserved01 { get;set;}

    }
}
