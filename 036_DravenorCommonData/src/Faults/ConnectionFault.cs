/*
 * Fault contract for connection failures; StandardFaultsAttribute adds it to every operation.
 */
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Faults
{
	[DataContract]
	public sealed class ConnectionFault : BaseFaultInformation
	{
		public ConnectionFault()
		{
		}
	}
}
