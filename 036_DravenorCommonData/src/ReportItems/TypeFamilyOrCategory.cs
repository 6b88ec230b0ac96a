namespace Dravenor.Common.Data.ReportItems
{
	/// <summary>
	/// Specifies the kind of value that we want for Legends item.
	/// </summary>
	public enum TypeFamilyOrCategory
	{
		/// <summary>
		/// Nothing is zero, so it is the default when no family applies.
		/// </summary>
		Nothing,
		CpuUsageFamily,
		FreeMemoryFamily,
		DiskQueueLengthFamily,
		GlobalExecutionFamily,
		LoginCategory,
		BootCategory,
		LoginTimeFamily,
        DeviceFamily,
	}
}
