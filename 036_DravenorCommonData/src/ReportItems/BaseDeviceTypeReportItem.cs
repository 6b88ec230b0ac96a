namespace Dravenor.Common.Data.ReportItems
{
    using System;

    /// <summary>
    /// Class holds the data belonging to BaseDeviceTypeReportItem
    /// </summary>
    public class BaseDeviceTypeReportItem
    {
        #region Fields
        private long idAgent;

        /// <summary>
        /// DateTime.MinValue until assigned; the time of day is kept, not truncated.
        /// </summary>
        private DateTime recordDate;

        /// <summary>
        /// An int code, the same type that FamilyOrCategory on BaseLongReportItem returns; no range
        /// check is made.
        /// </summary>
        private int deviceFamily;

        /// <summary>
        /// A long count; nothing here keeps it non-negative.
        /// </summary>
        private long deviceCount;
        #endregion

        #region Properties

        /// <summary>
        /// AgentID
        /// </summary>
        /// <value>The AgentID</value>
        public long IdAgent
        {
            get { return idAgent; }
            set { idAgent = value; }
        }

        /// <summary>
        /// Gets or sets the record date.
        /// </summary>
        /// <value>The record date</value>
        public DateTime RecordDate
        {
            get { return recordDate; }
            set { recordDate = value; }
        }

        /// <summary>
        /// Gets or sets the Device family.
        /// </summary>
        /// <value>The Device family</value>
        public int DeviceFamily
        {
            get { return deviceFamily; }
            set { deviceFamily = value; }
        }

        /// <summary>
        /// Gets or sets the device count.
        /// </summary>
        /// <value>The device count</value>
        public long DeviceCount
        {
            get { return deviceCount; }
            set { deviceCount = value; }
        }
        #endregion
    }
}
