/*
 * Common serialized payload for the fault contracts, giving each fault an issue text and a details
 * text.
 */
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Faults
{
	[DataContract]
	public abstract class BaseFaultInformation
	{
		protected BaseFaultInformation()
		{ }

		[DataMember]
		public string Issue { get; set; }

		[DataMember]
		public string Details { get; set; }
	}
}
