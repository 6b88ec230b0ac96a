using System;

namespace Dravenor.Common.Data.Entities
{
	/// <summary>
	/// Defines the basic properties for a service entity.
	/// </summary>
	public interface IEntity : IEquatable<IEntity>
	{
		/// <summary>
		/// Unique identifier
		/// </summary>
		long Id { get; }

		/// <summary>
		/// Unique identifier for revision
		/// </summary>
		long RevisionId { get; }

		/// <summary>
		/// Name
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Reserved property used to save custom information
		/// </summary>
		string Reserved01 { get; set; }
	}
}
