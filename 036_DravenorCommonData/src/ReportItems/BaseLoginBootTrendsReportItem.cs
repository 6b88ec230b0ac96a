namespace Dravenor.Common.Data.ReportItems
{
    using System.Collections.Generic;

    /// <summary>
    /// Class holds the data belonging to BaseLoginBootTrendsReportItem
    /// </summary>
    public class BaseLoginBootTrendsReportItem
    {
        #region Properties

        /// <summary>
        /// Gets or sets the trend records.
        /// </summary>
        /// <value>The report statistics.</value>
        public IList<BaseLoginBootReportItem> TrendStatistics;

        /// <summary>
        /// Gets or sets the good families records.
        /// </summary>
        /// <value>The report items.</value>
        public IList<BaseGoodFamiliesReportItem> GoodFamiliesReportItems;
        #endregion
    }
}
