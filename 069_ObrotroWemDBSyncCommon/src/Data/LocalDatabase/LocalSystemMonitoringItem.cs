/*
 * Entity for one system-wide sample keyed by SampleId, with a timestamp and an instance Guid.
 * Every metric, from processor time and queue length through memory, context switch, file and disk
 * figures to process totals and the session count, is a float, so TotalSessions is stored as a
 * floating value too and large counters are rounded to about seven significant digits.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;
public class LocalSystemMonitoringItem
{
    [Key]
    public long SampleId { get; set; }
    public DateTime SampleTimeStamp { get; set; }
    public Guid InstanceGuid { get; set; }
    public float PercentProcessorTime { get; set; }
    public float ProcessorQueueLength { get; set; }
    public float AvailableMBytes { get; set; }
    public float PercentCommittedBytesInUse { get; set; }
    public float ContextSwitchesPerSecond { get; set; }
    public float FileReadOperationsPerSecond { get; set; }
    public float FileWriteOperationsPerSecond { get; set; }
    public float DiskQueueLength { get; set; }
    public float PageFileUsage { get; set; }
    public float ProcessTotalPercentProcessorTime { get; set; }
    public float ProcessTotalWorkingSetPrivate { get; set; }
    public float ProcessTotalWorkingSet { get; set; }
    public float TotalSessions { get; set; }
}
