/*
 * Entity for one per-process sample keyed by SampleId, tagged with a timestamp, instance and
 * session Guids, a session number, and process and user ids. Every metric, from CPU usage through
 * pool, virtual, working-set and private byte sizes to read and write operation and transfer
 * counts, is a float, so values beyond about seven significant digits are rounded.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;
public class LocalProcessMonitoringDataItem
{
    [Key]
    public long SampleId { get; set; }
    public DateTime SampleTimeStamp { get; set; }
    public Guid InstanceGuid { get; set; }
    public Guid SessionGuid { get; set; }
    public int SessionId { get; set; }
    public long IdProcess { get; set; }
    public long IdUser { get; set; }
    public float CpuUsage { get; set; }
    public float PoolPagedBytes { get; set; }
    public float PoolNonpagedBytes { get; set; }
    public float VirtualBytes { get; set; }
    public float WorkingSet { get; set; }
    public float WorkingSetPrivate { get; set; }
    public float PrivateBytes { get; set; }
    public float ReadOperationCount { get; set; }
    public float WriteOperationCount { get; set; }
    public float ReadTransferCount { get; set; }
    public float WriteTransferCount { get; set; }
}
