/*
 * Holds one cached environment-variable row as plain settable properties, with no checks or
 * defaults beyond those of their CLR types.
 */
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
    /// <summary>
    /// Cache row for an environment variable action.
    /// </summary>
    public class VUEMEnvVariableDbItem
    {
        /// <summary>
        /// The data-annotation key marks IdEnvVariable as the value that uniquely identifies a row.
        /// </summary>
        [Key]
        public long IdEnvVariable { get; set; }

        public long IdSite { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int State { get; set; }

        public int ActionType { get; set; }

        public string VariableName { get; set; }

        public string VariableValue { get; set; }

        public string VariableType { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
