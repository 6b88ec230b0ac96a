/*
 * Extends the application usage report item with a second usage value, Usage2, kept alongside the
 * inherited Usage.
 */
namespace Dravenor.Common.Data.ReportItems
{
    public class BaseApplicationIopsUsageReportItem : BaseApplicationUsageReportItem
    {
        #region Fields
        /// <summary>
        /// second application usage
        /// </summary>
        private double usage2;
        #endregion

        public double Usage2
        {
            get { return usage2; }
            set { usage2 = value; }
        }
    }
}
