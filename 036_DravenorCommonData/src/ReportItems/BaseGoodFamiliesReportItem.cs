namespace Dravenor.Common.Data.ReportItems
{
    using System;

    /// <summary>
    /// Class holds the data belonging to Good family health data.
    /// </summary>
    public class BaseGoodFamiliesReportItem
    {
        #region Fields
        /// <summary>
        /// DateTime.MinValue until assigned; the DateTime Kind is kept as supplied.
        /// </summary>
        private DateTime reportTime;

        /// <summary>
        /// A double stored as given; no percentage range is enforced.
        /// </summary>
        private double familiesPercent;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the report time item.
        /// </summary>
        /// <value>The record date</value>
        public System.DateTime ReportTime
        {
            get { return reportTime; }
            set { reportTime = value; }
        }

        /// <summary>
        /// Gets or sets the Value.
        /// </summary>
        /// <value>FamilyPercent</value>
        public double FamiliesPercent
        {
            get { return familiesPercent; }
            set { familiesPercent = value; }
        }
        #endregion
    }
}
