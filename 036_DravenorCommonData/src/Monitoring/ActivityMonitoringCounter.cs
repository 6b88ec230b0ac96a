/*
 * Selects which per-application or per-session measure the IReportDataProvider resource-average
 * queries compute.
 */
namespace Dravenor.Common.Data.Monitoring
{
    public enum ActivityMonitoringCounter
    {
        /// <summary>
        /// Values are implicit, 0 upward; inserting members shifts later ones.
        /// </summary>
        CpuUsage,
        PoolPagedBytes,
        PoolNonpagedBytes,
        VirtualBytes,
        WorkingSet,
        WorkingSetPrivate,
        PrivateBytes,
        ReadOperationCount,
        WriteOperationCount,
        ReadTransferCount,
        WriteTransferCount,
        IoOperationTotal,
        IoTransferTotal
    }
}
