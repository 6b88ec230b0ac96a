/*
 * Fault contract with only the inherited Issue and Details fields; StandardFaultsAttribute does
 * not add it automatically.
 */
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Faults
{
	[DataContract]
	public sealed class AgentSiteBindingFault : BaseFaultInformation
	{
		public AgentSiteBindingFault()
		{ }
	}
}
