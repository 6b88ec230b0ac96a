/*
 * Entity holding a timestamp and six long values, one per local data kind (system monitoring,
 * processes, users, process monitoring, UX monitoring, optimization actions), keyed by Id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;
public class LocalUploadHistoryItem
{
    [Key]
    public long Id { get; set; }
    public DateTime TimeStamp { get; set; }
    public long LastLocalSystemMonitoringData { get; set; }
    public long LastLocalProcessEntry { get; set; }
    public long LastLocalUserEntry { get; set; }
    public long LastLocalProcessMonitoringData { get; set; }
    public long LastLocalUxMonitoringData { get; set; }
    public long LastResourcesOptimizationAction { get; set; }
}
