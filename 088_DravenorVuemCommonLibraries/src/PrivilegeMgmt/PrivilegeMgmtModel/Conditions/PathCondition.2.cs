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
    /// class for PathCondition
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public partial class PathCondition : ConditionBase, ICloneable, IBulkDataProviderBase<PathCondition>
    {
   		/// <summary>
		/// External setter for WildcardMatchingPath
		/// </summary>
		///
        /// <remarks>
		/// This method allows setting the property
		///  without firing a change event
		/// </remarks>
		/// <param name="v">the new value</param>
        public void SetExtSync_bool_WildcardMatchingPath(bool v)
        {
            // Routes through the plain setter so no change event is raised, unlike assigning the
            // property.
            SetWildcardMatchingPath(v);
        }
		/// <summary>
		/// External setter for WildcardMatchingPath
		/// </summary>
		///
        /// <remarks>
		/// This method allows setting the property
		///  without firing a change event
		/// </remarks>
		/// <param name="v">the new value</param>
        public void SetExtSync_bool_WildcardMatchingPath(int v)
        {
            // Any non-zero value counts as true, matching the int columns in the bulk table, e.g.
            // 1 or -1 both give true, 0 gives false.
            SetWildcardMatchingPath(v == 0 ? false : true);
        }
		/// <summary>
		/// External getter for WildcardMatchingPath
		/// </summary>
		/// <returns>the property value as bool</returns>
		public bool GetExtSync_bool_WildcardMatchingPath()
        {
           // Reads the stored value without going through the property's change tracking.
           return GetWildcardMatchingPath();
        }
   		/// <summary>
		/// External setter for CaseSensitiveMatchingPath
		/// </summary>
		///
        /// <remarks>
		/// This method allows setting the property
		///  without firing a change event
		/// </remarks>
		/// <param name="v">the new value</param>
        public void SetExtSync_bool_CaseSensitiveMatchingPath(bool v)
        {
            // Routes through the plain setter so no change event is raised.
            SetCaseSensitiveMatchingPath(v);
        }
		/// <summary>
		/// External setter for CaseSensitiveMatchingPath
		/// </summary>
		///
        /// <remarks>
		/// This method allows setting the property
		///  without firing a change event
		/// </remarks>
		/// <param name="v">the new value</param>
        public void SetExtSync_bool_CaseSensitiveMatchingPath(int v)
        {
            // Same int-to-bool rule as the wildcard setter: 0 is false, anything else is true.
            SetCaseSensitiveMatchingPath(v == 0 ? false : true);
        }
		/// <summary>
		/// External getter for CaseSensitiveMatchingPath
		/// </summary>
		/// <returns>the property value as bool</returns>
		public bool GetExtSync_bool_CaseSensitiveMatchingPath()
        {
           return GetCaseSensitiveMatchingPath();
        }
        /// <summary>
        /// see if any of the file type properties are specified
        /// </summary>
        /// <returns>false if not</returns>
        public override bool IsValid()
        {
            // Either an include path or an exclude path alone is enough, so an exclude-only rule
            // counts as filled in.
            return (
                !string.IsNullOrWhiteSpace(PrivilegeMgmtPolicyIndependentPath) ||
                !string.IsNullOrWhiteSpace(PrivilegeMgmtPolicyExcludeIndependentPath));
        }

        /// <summary>
        /// make the type specific settings to the application identity
        /// </summary>
        /// <param name="appidentity"></param>
        /// <param name="esettings"></param>
        public override void SettingsToAppIdentity(ApplicationIdentity appidentity, ErrorFunctions.EvalMatchLoggingProperties esettings)
		{
            // Type and version are set whatever the validity result, so the identity always
            // carries this condition's type.
            appidentity.PolicyModelIdentity.Type = PolicyModelTypeString;

            appidentity.PolicyModelIdentity.Version = "1.0";

			if (IsValid())
			{
			    // Each path is checked on its own; a blank one is skipped rather than written as
			    // an empty value, so only the non-blank keys are set.
			    if (!string.IsNullOrWhiteSpace(PrivilegeMgmtPolicyIndependentPath))
                    appidentity.PolicyModelIdentity.SetConditionValue("path", PrivilegeMgmtPolicyIndependentPath);
			    if (!string.IsNullOrWhiteSpace(PrivilegeMgmtPolicyExcludeIndependentPath))
                    appidentity.PolicyModelIdentity.SetConditionValue("excludepath", PrivilegeMgmtPolicyExcludeIndependentPath);
			}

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

            table.Columns.Add("ConditionPk", typeof(int));
            table.Columns.Add("PrivilegeMgmtPolicyIndependentPath", typeof(string));
            // The matching options are held as int columns (0 or non-zero), which is why int
            // overloads of the external setters exist.
            table.Columns.Add("WildcardMatchingPath", typeof(int));
            // This flag has no external setter in this part of the class, but it is still carried
            // in the bulk table.
            table.Columns.Add("WildcardMultipleMatchingPath", typeof(int));
            table.Columns.Add("CaseSensitiveMatchingPath", typeof(int));
            table.Columns.Add("RegularExpressionMatchingPath", typeof(int));
            // The exclude path sits after the flags; column order here need not match the database
            // because the copy maps by name.
            table.Columns.Add("PrivilegeMgmtPolicyExcludeIndependentPath", typeof(string));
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
            // Keep this list in step with GetBulkCopySourceDataTableSchema; a column added to one
            // and not the other will not be copied.
            yield return new SqlBulkCopyColumnMapping("ConditionPk", "ConditionPk");
            yield return new SqlBulkCopyColumnMapping("PrivilegeMgmtPolicyIndependentPath", "PrivilegeMgmtPolicyIndependentPath");
            yield return new SqlBulkCopyColumnMapping("WildcardMatchingPath", "WildcardMatchingPath");
            yield return new SqlBulkCopyColumnMapping("WildcardMultipleMatchingPath", "WildcardMultipleMatchingPath");
            yield return new SqlBulkCopyColumnMapping("CaseSensitiveMatchingPath", "CaseSensitiveMatchingPath");
            yield return new SqlBulkCopyColumnMapping("RegularExpressionMatchingPath", "RegularExpressionMatchingPath");
            yield return new SqlBulkCopyColumnMapping("PrivilegeMgmtPolicyExcludeIndependentPath", "PrivilegeMgmtPolicyExcludeIndependentPath");
            yield return new SqlBulkCopyColumnMapping("UINumber", "UINumber");
        }

        #endregion

		#region not implement other than to stop exceptions

        /// <summary>
        /// return n empty datatatble for the column names etc
        /// </summary>
        /// <returns>datatatble</returns> 
		public override DataTable GetBulkCopySourceDataTableSchemaLocal()
		{
		   // Instance wrapper over the static schema so it can be reached through the base type.
		   return GetBulkCopySourceDataTableSchema();
		}


        #endregion
    }
}
