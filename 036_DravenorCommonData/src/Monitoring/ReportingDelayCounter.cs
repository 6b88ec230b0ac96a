#region


#endregion

namespace Dravenor.Common.Data.Monitoring
{
	/// <summary>
	/// Consolidation interval.
	/// </summary>
	public enum ReportingDelayCounter
	{
		/// <summary>
		/// Ordered from the shortest interval to the longest; Hour is the default.
		/// </summary>
		Hour,
		Day,
		Month
	}	
}
