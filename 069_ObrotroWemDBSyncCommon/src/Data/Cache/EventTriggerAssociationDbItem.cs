/*
 * Entity linking a trigger (TriggerId) to an action identified by the ActionType string and
 * ActionId within a site, keyed by AssociationId and also carrying a Guid; Options and
 * ExtendableData are free-form strings.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    public class EventTriggerAssociationDbItem
    {
		[Key]
		public long AssociationId {get;set;}

		public Guid AssociationGuid { get; set; }

		public long IdSite {get; set;}

		public long TriggerId {get;set;}

		public string ActionType {get; set;}

		public long ActionId { get; set; }

		public string Options {get;set;}

		public int State { get;set;}

		public long RevisionId { get;set;}

		public string ExtendableData {get;set;}

		public string Reserved01 { get;set;}
	}
}
