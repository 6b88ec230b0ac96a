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
    /// class for PublisherCondition
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public partial class PublisherCondition : ConditionBase, ICloneable, IBulkDataProviderBase<PublisherCondition>
    {
        /// <summary>
        /// External setter for AppliesToFileVersionAsExtGreaterThan
        /// </summary>
        ///
        /// <remarks>
        /// This method allows setting the property
        ///  without firing a change event
        /// </remarks>
        /// <param name="v">the new value</param>
        public void SetExtSync_bool_AppliesToFileVersionAsExtGreaterThan(bool v)
        {
            // Routes through the plain setter so no change event is raised.
            SetAppliesToFileVersionAsExtGreaterThan(v);
        }
        /// <summary>
        /// External setter for AppliesToFileVersionAsExtGreaterThan
        /// </summary>
        ///
        /// <remarks>
        /// This method allows setting the property
        ///  without firing a change event
        /// </remarks>
        /// <param name="v">the new value</param>
        public void SetExtSync_bool_AppliesToFileVersionAsExtGreaterThan(int v)
        {
            // 0 gives false, any other value true, matching the int storage of this flag in the
            // bulk table.
            SetAppliesToFileVersionAsExtGreaterThan(v == 0 ? false : true);
        }
        /// <summary>
        /// External getter for AppliesToFileVersionAsExtGreaterThan
        /// </summary>
        /// <returns>the property value as bool</returns>
        public bool GetExtSync_bool_AppliesToFileVersionAsExtGreaterThan()
        {
            // Reads the stored flag directly, bypassing change tracking.
            return GetAppliesToFileVersionAsExtGreaterThan();
        }
        /// <summary>
        /// External setter for AppliesToFileVersionAsExtLessThan
        /// </summary>
        ///
        /// <remarks>
        /// This method allows setting the property
        ///  without firing a change event
        /// </remarks>
        /// <param name="v">the new value</param>
        public void SetExtSync_bool_AppliesToFileVersionAsExtLessThan(bool v)
        {
            // Routes through the plain setter so no change event is raised.
            SetAppliesToFileVersionAsExtLessThan(v);
        }
        /// <summary>
        /// External setter for AppliesToFileVersionAsExtLessThan
        /// </summary>
        ///
        /// <remarks>
        /// This method allows setting the property
        ///  without firing a change event
        /// </remarks>
        /// <param name="v">the new value</param>
        public void SetExtSync_bool_AppliesToFileVersionAsExtLessThan(int v)
        {
            // Same int-to-bool rule: 0 is false, anything else is true.
            SetAppliesToFileVersionAsExtLessThan(v == 0 ? false : true);
        }
        /// <summary>
        /// External getter for AppliesToFileVersionAsExtLessThan
        /// </summary>
        /// <returns>the property value as bool</returns>
        public bool GetExtSync_bool_AppliesToFileVersionAsExtLessThan()
        {
            // Reads the stored flag directly, bypassing change tracking.
            return GetAppliesToFileVersionAsExtLessThan();
        }

        /// <summary>
        /// see if any of the file type properties are specified
        /// </summary>
        /// <returns>false if not</returns>
        public override bool IsValid()
        {
            // Only the token decides validity; the publisher name and version bounds are not
            // checked, so a rule with a name but no token counts as empty.
            return (!string.IsNullOrWhiteSpace(PrivilegeMgmtPolicyIndependentToken));
        }

        /// <summary>
        /// make the type specific settings to the application identity
        /// </summary>
        /// <param name="appidentity"></param>
        /// <param name="esettings"></param>
        public override void SettingsToAppIdentity(ApplicationIdentity appidentity, ErrorFunctions.EvalMatchLoggingProperties esettings)
        {
            // Type and version are set before the check, so even an empty condition stamps the
            // identity.
            appidentity.PolicyModelIdentity.Type = PolicyModelTypeString;

            appidentity.PolicyModelIdentity.Version = "1.0";

            // The signer value is the token wrapped as "token=<thumbprint>", e.g. thumbprint AB12
            // gives "token=AB12"; nothing is set when the token is blank.
            if (IsValid())
                appidentity.PolicyModelIdentity.SetConditionValue("signer", 
                    "token=" + PrivilegeMgmtPolicyIndependentToken);

            // this condition can work with other parts of the application identity...
            Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Administration.Identity.SettingsToAppIdentity(appidentity, esettings);
        }

        /// <summary>
        /// make a privilegemgmt.posh.PublisherCondition for the passed signing certificate
        /// </summary>
        /// <param name="scert">The signing certificate</param>
        /// <param name="strSubject">the subject name for the certificate</param>
        public void FromCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 scert, string strSubject)
        {
            // The certificate thumbprint becomes the token that IsValid and SettingsToAppIdentity
            // rely on; scert must not be null.
            PrivilegeMgmtPolicyIndependentToken = scert.Thumbprint;
            PublisherMatchName = strSubject;
            // The stored flags come from a certificate-only check, so they describe the
            // certificate and not any file signed with it.
            PublisherCertificateStatusFlags = Utilities.Crypto.DigitalSignatures.VerifySignature(Utilities.Crypto.DigitalSignatures.SignatureVerifyActions.JustCheckCertificate, scert);
            // Both version bounds are set to the literal text "not asserted" rather than left
            // empty; code reading these fields must treat that string as no bound.
            PublisherCertificateFileVersionGreaterThan = "not asserted";
            PublisherCertificateFileVersionLessThan = "not asserted";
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
            table.Columns.Add("PrivilegeMgmtPolicyIndependentToken", typeof(string));
            table.Columns.Add("PublisherMatchName", typeof(string));
            // Status flags are stored as int, the type of the value VerifySignature returns in
            // FromCertificate.
            table.Columns.Add("PublisherCertificateStatusFlags", typeof(int));
            // Version bounds are text, so "not asserted" and dotted version strings both fit in
            // them.
            table.Columns.Add("PublisherCertificateFileVersionGreaterThan", typeof(string));
            table.Columns.Add("PublisherCertificateFileVersionLessThan", typeof(string));
            // The boolean options are held as 0 or non-zero ints, matching the int overloads of
            // the external setters.
            table.Columns.Add("AppliesToFileVersionAsExtGreaterThan", typeof(int));
            table.Columns.Add("AppliesToFileVersionAsExtLessThan", typeof(int));
            table.Columns.Add("PublisherCertificateFileVersionToUse", typeof(int));
            table.Columns.Add("PublisherCertificateProductVersionToUse", typeof(int));
            table.Columns.Add("PublisherCertificateFileVersionToCheck", typeof(string));
            table.Columns.Add("PublisherCertificateProductVersionToCheck", typeof(string));
            table.Columns.Add("PublisherCertificateFileVersionLessThanIsExt", typeof(int));
            table.Columns.Add("PublisherCertificateVersionGreaterThanIsInc", typeof(int));
            table.Columns.Add("PublisherCertificateVersionLessThanIsInc", typeof(int));
            table.Columns.Add("PublisherCertificateProductVersionGreaterThan", typeof(string));
            table.Columns.Add("PublisherCertificateProductVersionLessThan", typeof(string));
            // UINumber ends every condition table, which keeps the layout alike across hash, path
            // and publisher rules.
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
            // Every source column must appear here under the same name as in the schema; a column
            // left out is not copied.
            yield return new SqlBulkCopyColumnMapping("ConditionPk", "ConditionPk");
            yield return new SqlBulkCopyColumnMapping("PrivilegeMgmtPolicyIndependentToken", "PrivilegeMgmtPolicyIndependentToken");
            yield return new SqlBulkCopyColumnMapping("PublisherMatchName", "PublisherMatchName");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateStatusFlags", "PublisherCertificateStatusFlags");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateFileVersionGreaterThan", "PublisherCertificateFileVersionGreaterThan");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateFileVersionLessThan", "PublisherCertificateFileVersionLessThan");
            yield return new SqlBulkCopyColumnMapping("AppliesToFileVersionAsExtGreaterThan", "AppliesToFileVersionAsExtGreaterThan");
            yield return new SqlBulkCopyColumnMapping("AppliesToFileVersionAsExtLessThan", "AppliesToFileVersionAsExtLessThan");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateFileVersionToUse", "PublisherCertificateFileVersionToUse");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateProductVersionToUse", "PublisherCertificateProductVersionToUse");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateFileVersionToCheck", "PublisherCertificateFileVersionToCheck");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateProductVersionToCheck", "PublisherCertificateProductVersionToCheck");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateFileVersionLessThanIsExt", "PublisherCertificateFileVersionLessThanIsExt");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateVersionGreaterThanIsInc", "PublisherCertificateVersionGreaterThanIsInc");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateVersionLessThanIsInc", "PublisherCertificateVersionLessThanIsInc");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateProductVersionGreaterThan", "PublisherCertificateProductVersionGreaterThan");
            yield return new SqlBulkCopyColumnMapping("PublisherCertificateProductVersionLessThan", "PublisherCertificateProductVersionLessThan");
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
