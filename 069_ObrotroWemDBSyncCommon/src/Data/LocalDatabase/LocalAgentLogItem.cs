/*
 * Local entity for one agent log entry keyed by IdAgentLogItem: Type and Action held as long
 * codes, site and agent ids, user name, message, details and a DateTime Timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;

public class LocalAgentLogItem
{
    [Key]
    public long IdAgentLogItem { get; set; }
    public long Type { get; set; }
    public long IdSite { get; set; }
    public long Action { get; set; }
    public long IdAgent { get; set; }
    public string UserName { get; set; }
    public string Message { get; set; }
    public string Details { get; set; }
    public DateTime Timestamp { get; set; }
    public string Reserved01 { get; set; }
}
