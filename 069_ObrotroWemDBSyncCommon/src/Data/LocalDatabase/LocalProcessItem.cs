/*
 * Entity describing one process by name, file name and version-info strings such as product,
 * company and versions, keyed by IdProcess; other local entities also carry an IdProcess field.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;

public class LocalProcessItem
{
    [Key]
    public long IdProcess { get; set; }
    public string Name { get; set; }
    public string FileName { get; set; }
    public string ProductName { get; set; }
    public string Company { get; set; }
    public string Description { get; set; }
    public string ProductVersion { get; set; }
    public string FileVersion { get; set; }
}
