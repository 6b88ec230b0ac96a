namespace Dravenor.Common.Data.ReportItems
{
    /// <summary>
    /// Class holds the data belonging to BaseDailyReportItem
    /// </summary>
    public class BaseDailyReportItem
    {
        #region Fields

        /// <summary>
        /// Null until assigned; no default name is supplied.
        /// </summary>
        private string familyName;

        /// <summary>
        /// Stored as given. No range is enforced, so negative values, values above a hundred or NaN
        /// pass through.
        /// </summary>
        private double familyPercent;
        #endregion

        #region Properties

        /// <summary>
        ///  Gets or sets the Family name.
        /// </summary>
        /// <value>The Family name</value>
        public string FamilyName
        {
            get { return familyName; }
            set { familyName = value; }
        }

        /// <summary>
        /// Gets or sets the Family percent.
        /// </summary>
        /// <value>The Family percent</value>
        public double FamilyPercent
        {
            get { return familyPercent; }
            set { familyPercent = value; }
        }
        #endregion
    }
}
