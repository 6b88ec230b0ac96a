/*
 * Entity mapping an IdUser key to a user Name.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.LocalDatabase;

public class LocalUserItem
{
    [Key]
    public long IdUser { get; set; }
    public string Name { get; set; }
}
