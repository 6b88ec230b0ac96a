namespace Dravenor.Common.Data.ReportItems
{
    using System.Collections.Generic;

    /// <summary>
    /// Class holds the data belonging to BaseDailyLoginBootReportItem
    /// </summary>
    public class BaseDailyLoginBootReportItem
    {
        /// <summary>
        /// Gets or sets the daily statistics.
        /// </summary>
        /// <value>The report statistics.</value>
        public IList<BaseLoginBootReportItem> DailyReportStatistics;

        /// <summary>
        /// Gets or sets the daily records.
        /// </summary>
        /// <value>The report items.</value>
        public IList<BaseDailyReportItem> DailyReportItems;
    }
}
