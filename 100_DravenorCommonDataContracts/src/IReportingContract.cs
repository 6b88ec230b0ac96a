/*
 * Declares the request-reply operations a WCF client calls to fetch aggregated monitoring reports.
 * Each report operation takes filter values such as site, agent, user, process or session
 * identifiers plus a date range, and returns report item objects. Because the contract requires a
 * sessionful binding, the calls one client proxy makes share a single session on the service side,
 * including the call that passes an application key. Single averages and summaries come back as
 * one item, while daily series and top-ten rankings come back as lists.
 */
using Dravenor.Common.Data.Faults;
using Dravenor.Common.Data.Monitoring;
using Dravenor.Common.Data.ReportItems;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Dravenor.Common.Data.Contracts
{
    /// <summary>
    /// WCF Service interface definition for the Reporting Service
    /// </summary>
    [StandardFaults]
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IReportingContract
    {
        /// <summary>
        /// This operation is not marked IsOneWay, so this void call still waits for the service's
        /// reply, and a fault raised while handling it reaches the caller.
        /// </summary>
        [OperationContract]
        void SetAuthorizationKey(string appkey);

        /// <summary>
        /// Operation names form the default SOAP action, so renaming any method here changes the
        /// wire contract, and existing clients stop matching until their proxies are regenerated.
        /// </summary>
        [OperationContract]
        BaseFloatReportItem GetAverageCpuUsage(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        BaseFloatReportItem GetAverageFreeMemory(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        BaseFloatReportItem GetAverageDiskQueue(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        BaseFloatReportItem GetAverageUserExperience(long siteId, long userId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Lists returned over WCF are serialized as plain collections, so a client proxy may
        /// receive them as arrays or as lists depending on how it was generated; callers should not
        /// rely on the concrete list type.
        /// </summary>
        [OperationContract]
        IList<BaseApplicationUsageReportItem> GetTopTenUsedApplicationsHours(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseFloatReportItem> GetTopTenMostCpuOptimizedApplications(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// The daily system series take a session Guid where the single averages above take an
        /// instance Guid, so a caller must pass the kind of identifier each operation names.
        /// </summary>
        [OperationContract]
        IList<BaseFloatReportItem> GetDailyCpuAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseFloatReportItem> GetDailyMemoryAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseFloatReportItem> GetDailyDiskQueueAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseFloatReportItem> GetDailyContextSwitchesAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseLongReportItem> GetDailyUxGlobalExecutionAverages(long siteId, long userId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseLoginBootReportItem> GetDailyLoginTimeAverages(long siteId, long userId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseApplicationUsageReportItem> GetDailySessionCpuAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseApplicationUsageReportItem> GetDailySessionMemoryAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseApplicationUsageReportItem> GetTopTenUsedApplicationsUsers(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseApplicationUsageReportItem> GetTopTenApplicationsCpu(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseApplicationUsageReportItem> GetTopTenApplicationsMemory(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseApplicationUsageReportItem> GetTopTenApplicationsIoTotal(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseApplicationUsageReportItem> GetDailyApplicationsReadTransferCountAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseApplicationUsageReportItem> GetDailyApplicationsWriteTransferCountAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// These two return one object for the whole site and date range rather than a list, unlike
        /// the per-user and per-device duration operations below.
        /// </summary>
        [OperationContract]
        BaseDailyLoginBootReportItem GetDailyLoginForReport(long siteId, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        BaseDailyLoginBootReportItem GetDailyBootForReport(long siteId, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseLoginBootReportItem> GetUserLoginDurationForReport(long siteId, long userId, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        IList<BaseLoginBootReportItem> GetDeviceBootDurationForReport(long siteId, long deviceId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// The access flag travels as ordinary request data chosen by the caller, like the other
        /// trend and device-type operations that take it.
        /// </summary>
        [OperationContract]
        BaseLoginBootTrendsReportItem GetLoginTrendsForReport(long siteId, DateTime dateFrom, DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);

        [OperationContract]
        BaseLoginBootTrendsReportItem GetBootTrendsForReport(long siteId, DateTime dateFrom, DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);

        [OperationContract]
        BaseDevicesTypeReportItem GetDevicesTypeForReport(long siteId, DateTime dateFrom, DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);
        
        [OperationContract]
        IList<BaseUserSessionReportItem> GetUserSession(long siteId, long userId, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// The counter argument picks which measure is averaged, while the user-session, device and
        /// app variants differ only in which identifiers narrow the data.
        /// </summary>
        [OperationContract]
        BaseFloatRessourceReportItem GetResourceOverallAverageByUserSession(ActivityMonitoringCounter activityMonitoringCounter, Guid sessionGuid, string appName, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        BaseFloatRessourceReportItem GetResourceOverallAverageByDevice(SystemMonitoringCounter systemMonitoringCounter, string deviceName, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        BaseFloatRessourceReportItem GetResourceOverallAverageByApp(ActivityMonitoringCounter activityMonitoringCounter, string appName, string deviceName, DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        BaseFloatRessourceReportItem GetDetailedResourceAverageByUserSession(ActivityMonitoringCounter activityMonitoringCounter, Guid sessionGuid, string appName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// WCF does not allow two operations with the same name in one contract, so this variant
        /// needs its own name because it takes a sid string instead of a session Guid. Any further
        /// overload would need a distinct method name or an explicit OperationContract Name.
        /// </summary>
        [OperationContract]
        BaseFloatRessourceReportItem GetDetailedResourceAverageByUserSessionWithSid(ActivityMonitoringCounter activityMonitoringCounter, string sid, string appName, DateTime dateFrom, DateTime dateTo);


        [OperationContract]
        BaseFloatRessourceReportItem GetDetailedResourceAverageByDevice(SystemMonitoringCounter systemMonitoringCounter, string deviceName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// This operation returns the same single resource item type as the overall app average, so
        /// clients read overall and detailed results through one shape.
        /// </summary>
        [OperationContract]
        BaseFloatRessourceReportItem GetDetailedResourceAverageByApp(ActivityMonitoringCounter activityMonitoringCounter, string appName, string deviceName, DateTime dateFrom, DateTime dateTo);
    }
}
