namespace Dravenor.Common.Data.ReportItems
{
    using System.Collections.Generic;

    using Dravenor.Common.Data.Monitoring;

    /// <summary>
    /// Class holds the data belonging to base  ressource float report items.
    /// </summary>
    public class BaseFloatRessourceReportItem
    {
        #region Fields
        /// <summary>
        /// Both fields stay null until set, so callers must check before reading the counter or
        /// iterating Data.
        /// </summary>
        private ReportingDelayCounter reportingDelayCounter;
        private IList<BaseFloatReportItem> data;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the reporting delay counter.
        /// </summary>
        /// <value>The report statistics.</value>
        public ReportingDelayCounter ReportingDelayCounter
        {
            get { return reportingDelayCounter; }
            set { reportingDelayCounter = value; }
        }

        /// <summary>
        /// Gets or sets the data for serie
        /// </summary>
        /// <value>The report items.</value>
        public IList<BaseFloatReportItem> Data
        {
            // Returns the stored list itself, so changes the caller makes show in this item.
            get { return data; }
            set { data = value; }
        }
        #endregion
    }
}
