namespace Dravenor.Common.Data.ReportItems
{
    /// <summary>
    /// Datacontract holds the data belonging to the Privilege Assignment MismatchReportItem
    /// </summary>
    public class BaseWemPrivilegeAssignmentsMismatchReportItem : BaseWemPrivilegeMgmtRuleReportItem
    {
        #region Fields
        /// <summary>
        /// MismatchedAccount name field
        /// </summary>
        private string mismatchedAccount;
        #endregion

        /// <summary>
        /// Gets or sets the mismatched account name item.
        /// </summary>
        /// <value>The MismatchedAccount.</value>
        public string MismatchedAccount
        {
            // Adds the account name to the inherited privilege rule fields. Null until assigned
            // and stored unchecked.
            get { return mismatchedAccount; }
            set { mismatchedAccount = value; }
        }
    }
}
