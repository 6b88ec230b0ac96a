/*
 * Local entity for one report event keyed by ReportId, with type, severity, time, message and user
 * fields; EventResult, AssociatedTaskId and AggregationGuid are nullable so a row can leave them
 * unset, while OverwriteLastReport is a plain bool that defaults to false.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;
public class LocalAgentReportItem
{
    [Key]
    public long ReportId { get; set; }
    public int EventType { get; set; }
    public int EventSeverity { get; set; }
    public DateTime EventTime { get; set; }
    public int? EventResult { get; set; }
    public string EventMessage { get; set; }
    public string UserName { get; set; }
    public string UserSid { get; set; }
    public long? AssociatedTaskId { get; set; }
    public Guid? AggregationGuid { get; set; }
    public bool OverwriteLastReport { get; set; }
    public string ExtendableData { get; set; }
    public string ReservedData1 { get; set; }
}
