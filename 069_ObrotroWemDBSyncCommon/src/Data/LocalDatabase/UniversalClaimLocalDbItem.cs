/*
 * Entity keyed by ItemId holding an Oid, Name, integer Type, DirectoryContext and a ResponseData
 * string stamped with a DateTime.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;
public class UniversalClaimLocalDbItem
{
    [Key]
    public long ItemId { get; set; }
    public string Oid { get; set; }
    public string Name { get; set; }
    public int Type { get; set; }
    public string DirectoryContext { get; set; }
    public DateTime Timestamp { get; set; }
    public string ResponseData { get; set; }
    public string Reserved01 { get; set; }
}
