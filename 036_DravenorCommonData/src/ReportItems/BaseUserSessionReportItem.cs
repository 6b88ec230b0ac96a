/*
 * Describes one user session for reporting, naming the user and device and carrying the logon time
 * and a session GUID. It does not derive from BaseReportItem, so it has no user, agent or process
 * IDs and no TypeFamilyOrCategory.
 */
namespace Dravenor.Common.Data.ReportItems
{
    using System;

    public class BaseUserSessionReportItem
    {
        #region Fields
        /// <summary>
        /// UserName
        /// </summary>
        private string userName;

        /// <summary>
        /// DeviceName
        /// </summary>
        private string deviceName;

        /// <summary>
        /// LogonTime
        /// </summary>
        private DateTime logonTime;

        /// <summary>
        /// Session Guid
        /// </summary>
        private Guid sessionGuid;
        #endregion

        #region Properties

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }

        public DateTime LogonTime
        {
            get { return logonTime; }
            set { logonTime = value; }
        }

        /// <summary>
        /// A Guid session key, as in BaseApplicationUsageReportItem, but without the integer
        /// SessionId that class also carries.
        /// </summary>
        public Guid SessionGuid
        {
            get { return sessionGuid; }
            set { sessionGuid = value; }
        }
        #endregion
    }
}
