/*
 * Defines the event kinds, severities, cache states and upload schedules that agent reports use.
 */
namespace Dravenor.Vuem.Common.Libraries.Report
{
    public enum AgentReportEventType
    {
        Unspecified = 0,
        ProfileContainerStatusReport = 1,
        UsageReport = 2,
        UsageReportCache = 3,
        CloudHealthCheck = 4,
        ExecutableTask = 5,

        // Names other parts use for these values.
        UserProfileContainerMonitoringStatistic = ProfileContainerStatusReport,
        /// <summary>
        /// Although it comes after the alias, Information has its own value 6, so it is a separate
        /// event kind rather than another name for one.
        /// </summary>
        Information = 6,
        ExecutableTaskNetwork = 7,
    }

    public enum AgentReportEventSeverity
    {
        Unspecified = 0,
        Verbose = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Critical = 5,
        /// <summary>
        /// The security severities start at 100, apart from the ordinary 0 to 5 scale, so comparing
        /// them by number against Critical gives no severity order.
        /// </summary>
        SecurityActivity = 100,
        SecuritySuccess = 101,
        SecurityError = 102,

        // Names other parts use for these values.
        Information = Info,
        Informational = Info,
    }
    public enum AgentReportCacheState
    {
        Unspecified = 0,
        Running = 1,
        Complete = 2,
        Failed = 3
    }

    public enum AgentReportUploadSchedule
    {
        Queued = 0,
        DelayedAsLocalData = 1,

        // Names other parts use for these values.
        Normal = Queued,
        LocalDatabase = DelayedAsLocalData,
        RealTime = Queued,
        /// <summary>
        /// Normal, RealTime and UploadSoon equal Queued (0), and Schedule and LocalDatabase equal
        /// DelayedAsLocalData (1); only NextRefresh has its own value, 3, and no member uses 2.
        /// </summary>
        NextRefresh = 3,
        Schedule = DelayedAsLocalData,
        UploadSoon = Queued,
    }
}
