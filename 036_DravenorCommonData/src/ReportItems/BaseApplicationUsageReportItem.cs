/*
 * Holds one application usage report row: a date, a usage value and the session it belongs to,
 * given as both a GUID and an integer ID. It also inherits the user, agent, process and text
 * fields of BaseReportItem. The properties only store and return their backing fields with no
 * checks, so unset fields keep their type defaults.
 */
namespace Dravenor.Common.Data.ReportItems
{
    using System;

    public class BaseApplicationUsageReportItem : BaseReportItem
    {
        #region Fields
        /// <summary>
        /// Date
        /// </summary>
        private DateTime date;

        /// <summary>
        /// application usage
        /// </summary>
        private double usage;

        /// <summary>
        /// Session Guid
        /// </summary>
        private Guid sessionGuid;

        /// <summary>
        /// Session Id
        /// </summary>
        private int sessionId;
        #endregion

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public double Usage
        {
            get { return usage; }
            set { usage = value; }
        }

        public Guid SessionGuid
        {
            get { return sessionGuid; }
            set { sessionGuid = value; }
        }

        public int SessionId
        {
            get { return sessionId; }
            set { sessionId = value; }
        }
    }
}
