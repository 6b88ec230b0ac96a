#pragma warning disable 1572, 1587

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Resources;
    using System.Data;
    using System.Data.SqlClient;
    using Utilities.Misc;
    using Security.Helpers;

    using PolicyModel;

    /// <summary>
    /// class for HashCondition
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public partial class HashCondition : ConditionBase, ICloneable, IBulkDataProviderBase<HashCondition>
    {
        /// <summary>
        /// see if any of the file type properties are specified
        /// </summary>
        /// <returns>false if not</returns>
        public override bool IsValid()
        {
            // Whitespace-only tokens count as empty, so a condition holding only spaces is
            // reported as not filled in.
            return (!string.IsNullOrWhiteSpace(PrivilegeMgmtPolicyIndependentToken));
        }

        /// <summary>
        /// make the type specific settings to the application identity
        /// </summary>
        /// <param name="appidentity"></param>
        /// <param name="esettings"></param>
        public override void SettingsToAppIdentity(ApplicationIdentity appidentity, ErrorFunctions.EvalMatchLoggingProperties esettings)
		{
            // Type and version are written before the validity check, so even an empty condition
            // stamps the identity with its type.
            appidentity.PolicyModelIdentity.Type = PolicyModelTypeString;

            appidentity.PolicyModelIdentity.Version = "1.0";

			// With no usable token the "hash.token" value is not set at all; whatever the identity
			// already held under that key is left unchanged.
			if (IsValid())
                appidentity.PolicyModelIdentity.SetConditionValue("hash.token", PrivilegeMgmtPolicyIndependentToken);

            // this condition can work with other parts of the application identity...
            Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Administration.Identity.SettingsToAppIdentity(appidentity, esettings);
		}

        #region IBulkDataProviderBase

        /// <summary>
        /// return a DataTable whose structure matches one that can
        ///  be passed to a SqlBulkCopy object
        /// 
        /// works for DALs using SQL (SQL,Azure,SQLite etc) and is ignored
        /// by the XML dal.        
        /// </summary>
        /// <returns>an empty datatable to bo a bulkcopy source that matches this object</returns>
        static public DataTable GetBulkCopySourceDataTableSchema()
        {
            DataTable table = new DataTable();

            // Column names must match the names in GetBulkCopyColumnMapping exactly, since the
            // mapping looks up source columns by name.
            table.Columns.Add("ConditionPk", typeof(int));
            // The token is stored as text; the column is added with no length limit, so any cap
            // comes from the destination table.
            table.Columns.Add("PrivilegeMgmtPolicyIndependentToken", typeof(string));
            table.Columns.Add("UINumber", typeof(int));

            return table;
        }

        /// <summary>
        /// return a SqlBulkCopyColumnMapping object set to bulk copy
        ///  the GetBulkCopySourceDataTableSchema datatable into the
        ///  database table to which we are bulkcopying
        ///  
        /// works for DALs using SQL (SQL,Azure,SQLite etc) and is ignored
        /// by the XML dal.       
        /// </summary>
        /// <returns>SqlBulkCopyColumnMapping</returns>
        static public IEnumerable<SqlBulkCopyColumnMapping> GetBulkCopyColumnMapping()
        {
            // Each source column is mapped to a destination column of the same name; renaming one
            // side without the other makes the bulk copy fail.
            yield return new SqlBulkCopyColumnMapping("ConditionPk", "ConditionPk");
            yield return new SqlBulkCopyColumnMapping("PrivilegeMgmtPolicyIndependentToken", "PrivilegeMgmtPolicyIndependentToken");
            yield return new SqlBulkCopyColumnMapping("UINumber", "UINumber");
        }

        #endregion

        #region not implement other than to stop exceptions

        /// <summary>
        /// return n empty datatatble for the column names etc
        /// </summary>
        /// <returns>datatatble</returns>
        public override DataTable GetBulkCopySourceDataTableSchemaLocal() {
			// Instance entry point to the static schema, so callers holding only the base type can
			// get the column layout.
			return GetBulkCopySourceDataTableSchema();
		}

        #endregion
    }
}
