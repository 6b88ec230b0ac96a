/*
 * Entity for one timestamped string value tagged with a Guid and an integer Type, keyed by Id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;
public class LocalUserStatisticItem
{
    [Key]
    public long Id { get; set; }
    public DateTime TimeStamp { get; set; }
    public Guid Guid { get; set; }
    public int Type { get; set; }
    public string Value { get; set; }
}
