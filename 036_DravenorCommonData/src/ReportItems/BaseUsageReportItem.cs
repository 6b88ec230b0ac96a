namespace Dravenor.Common.Data.ReportItems
{
    /// <summary>
    /// Has no base class and no identifiers; the two wordings and the value are all it carries.
    /// </summary>
    public class BaseUsageReportItem
    {
        #region Fields
        private string wording1;

        private string wording2;

        private float usageValue;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Name Item 
        /// </summary>
        /// <value>Wording</value>
        public string Wording1
        {
            get { return wording1; }
            set { wording1 = value; }
        }

        /// <summary>
        /// Gets or sets the Family Item 
        /// </summary>
        /// <value>Wording</value>
        public string Wording2
        {
            get { return wording2; }
            set { wording2 = value; }
        }

        /// <summary>
        /// Gets or sets the Value Item 
        /// </summary>
        /// <value>Value</value>
        public float Value
        {
            // A float, unlike the double usage values of the application usage items.
            get { return usageValue; }
            set { usageValue = value; }
        }
        #endregion
    }
}
