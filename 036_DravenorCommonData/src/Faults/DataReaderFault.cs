/*
 * Fault contract for data reader failures; StandardFaultsAttribute adds it to every operation.
 */
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Faults
{
	[DataContract]
	public sealed class DataReaderFault : BaseFaultInformation
	{
		public DataReaderFault()
		{
		}
	}
}
