/*
 * Holds one cached user DSN record: its site, name and state, the target driver, server and
 * database, optional external login fields, and a revision number.
 */
namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    using System.ComponentModel.DataAnnotations;

    public class VUEMUserDSNDbItem
    {
        /// <summary>
        /// The Key attribute marks IdUserDSN as the primary key for frameworks that read data
        /// annotations.
        /// </summary>
        [Key]
        public long IdUserDSN { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int ActionType { get; set; }

        public string TargetName { get; set; }

        public string TargetDriverName { get; set; }

        public string TargetServerName { get; set; }

        public string TargetDatabaseName { get; set; }

        public int UseExtCredentials { get; set; }

        public string ExtLogin { get; set; }

        public string ExtPassword { get; set; }

        public int RunOnce { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
