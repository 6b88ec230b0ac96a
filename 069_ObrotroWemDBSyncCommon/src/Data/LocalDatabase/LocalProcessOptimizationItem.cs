/*
 * Entity for one action keyed by ActionId, with timestamp, instance Guid, integer
 * OptimizationType, process and user ids, and a float DetectedAverage.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;
public class LocalProcessOptimizationItem
{
    [Key]
    public long ActionId { get; set; }
    public DateTime ActionTimeStamp { get; set; }
    public Guid InstanceGuid { get; set; }
    public int OptimizationType { get; set; }
    public long IdProcess { get; set; }
    public long IdUser { get; set; }
    public float DetectedAverage { get; set; }
}
