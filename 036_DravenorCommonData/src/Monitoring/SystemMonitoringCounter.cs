/*
 * Selects which device-level measure the by-device resource-average queries of IReportDataProvider
 * compute.
 */
namespace Dravenor.Common.Data.Monitoring
{
    public enum SystemMonitoringCounter
    {
        /// <summary>
        /// Implicitly numbered from 0 in order; reordering or inserting changes every later
        /// member's value.
        /// </summary>
        PercentProcessorTime,        
        ProcessorQueueLength,        
        AvailableMBytes,        
        PercentCommittedBytesInUse,        
        ContextSwitchesPerSecond,        
        FileReadOperationsPerSecond,        
        FileWriteOperationsPerSecond,        
        DiskQueueLength,        
        PageFileUsage,
        ProcessTotalPercentProcessorTime,
        ProcessTotalWorkingSetPrivate,
        ProcessTotalWorkingSet,
        TotalSessions
    }
}
