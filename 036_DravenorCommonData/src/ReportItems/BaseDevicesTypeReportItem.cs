namespace Dravenor.Common.Data.ReportItems
{
    using System.Collections.Generic;

    /// <summary>
    /// Class holds the data belonging to BaseDevicesTypeReportItem
    /// </summary>
    public class BaseDevicesTypeReportItem
    {
        /// <summary>
        /// Gets or sets the agent type statistics.
        /// </summary>
        /// <value>The report statistics.</value>
        public IList<BaseLongReportItem> AgentTypeStatistics;

        /// <summary>
        /// Gets or sets the agent type records.
        /// </summary>
        /// <value>The report items.</value>
        public IList<BaseDeviceTypeReportItem> DeviceTypeReportItems;
    }
}
