/*
 * Entity recording, at EntryTimeStamp, an AdjustmentCount for one IdUser and IdProcess pair, keyed
 * by Id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;
public class LocalProcessOptimizationHistoryItem
{
    [Key]
    public long Id { get; set; }
    public DateTime EntryTimeStamp { get; set; }
    public long IdUser { get; set; }
    public long IdProcess { get; set; }
    public long AdjustmentCount { get; set; }
}
