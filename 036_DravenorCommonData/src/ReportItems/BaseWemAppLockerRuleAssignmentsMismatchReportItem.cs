namespace Dravenor.Common.Data.ReportItems
{
    /// <summary>
    /// Datacontract holds the data belonging to the AppLocker rule Assignment MismatchReportItem
    /// </summary>
    public class BaseWemAppLockerRuleAssignmentsMismatchReportItem : BaseWemAppLockerRuleReportItem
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
            // Adds the account name to the inherited rule fields. Null until assigned and not
            // checked against anything.
            get { return mismatchedAccount; }
            set { mismatchedAccount = value; }
        }
    }
}
