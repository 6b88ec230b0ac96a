/*
 * Entity for one per-session sample keyed by SampleId, with timestamp, session Guid and number,
 * user id, and seven long counters: GlobalExecution plus DataCopy, DataOpen, DataRead, DataCreate,
 * DataCompute and DataWrite.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;
public class LocalUxMonitoringItem
{
    [Key]
    public long SampleId { get; set; }
    public DateTime SampleTimeStamp { get; set; }
    public Guid SessionGuid { get; set; }
    public int SessionId { get; set; }
    public long IdUser { get; set; }
    public long GlobalExecution { get; set; }
    public long DataCopy { get; set; }
    public long DataOpen { get; set; }
    public long DataRead { get; set; }
    public long DataCreate { get; set; }
    public long DataCompute { get; set; }
    public long DataWrite { get; set; }
}
