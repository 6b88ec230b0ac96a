/*
 * Serializable base for stored entities that carry an id, a revision id and a name. Equality and
 * hashing both use those three fields.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Entities
{
	[DataContract]
	public abstract class Entity : IEntity
	{
		/// <summary>
		/// -1 for both ids and an empty name mark an entity not yet loaded from storage.
		/// </summary>
		protected Entity()
		{
			Id = -1;
			RevisionId = -1;
			Name = string.Empty;
		}

		protected Entity(long id, long revisionId, string name)
		{
			Id = id;
			RevisionId = revisionId;
			Name = name;
		}

		[DataMember]
		public long Id { get; protected set; }

		[DataMember]
		public long RevisionId { get; protected set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Reserved01 { get; set; }

		/// <summary>
		/// Compares ids exactly and names with the case-sensitive invariant-culture comparison.
		/// </summary>
		public bool Equals(IEntity other)
		{
			if (other == null)
			{
				return false;
			}

			return Id == other.Id && RevisionId == other.RevisionId && Name.Equals(other.Name, StringComparison.InvariantCulture);
		}

		public override bool Equals(object obj)
		{
			// An object that is not an IEntity becomes null through the as-cast, so the result is
			// false.
			return obj != null && Equals(obj as IEntity);
		}


		/// <summary>
		/// XOR of the same three fields that Equals compares.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode()
				^ RevisionId.GetHashCode()
				^ Name.GetHashCode();
		}
	}
}
