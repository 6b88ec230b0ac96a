using System;
using System.Collections.Generic;
using Dravenor.Common.Data.ReportItems;
using Dravenor.Common.Data.Monitoring;

namespace Dravenor.Common.Data
{
	/// <summary>
	/// Wraps all access to santa claus 3.0 archive database and report tables.
	/// </summary>
	public interface IReportDataProvider
	{
		/// <summary>
		/// Check if connection to Data Provider is valid.
		/// </summary>
		bool IsConnectionOk { get; }

		/// <summary>
		/// Put client ApiKey in DataBase connection to messure usage
		/// </summary>
		/// <param name="appkey">Client ApiKey as string.</param>
		void SetAuthorizationKey(string appkey);

		#region Overview Report SPs
		/// <summary>
		/// Calls API to execute stored procedure "Report.GetAverageUsage"
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>BaseFloatReportItem.</returns>
		BaseFloatReportItem GetAverageCpuUsage(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetAverageUserExperience".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>BaseFloatReportItem.</returns>
		BaseFloatReportItem GetAverageUserExperience(long siteId, long userId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetAverageFreeMemory".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>BaseFloatReportItem.</returns>
		BaseFloatReportItem GetAverageFreeMemory(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetAverageDiskQueue".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>BaseFloatReportItem.</returns>
		BaseFloatReportItem GetAverageDiskQueue(long siteId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to get the top ten used applications by hours.
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseApplicationUsageReportItem.</returns>
		IList<BaseApplicationUsageReportItem> GetTopTenUsedApplicationsHours(long siteId, long userId, long agentId, long processId,
																			 int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetTopTenMostCPUOptimizedApplications".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseFloatReportItem.</returns>
		IList<BaseFloatReportItem> GetTopTenMostCpuOptimizedApplications(long siteId, long userId, long agentId, long processId,
																		 int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetDailyCpuAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
        /// <param name="sessionGuid">SessionGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseFloatReportItem.</returns>
        IList<BaseFloatReportItem> GetDailyCpuAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetDailyMemoryAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
        /// <param name="sessionGuid">SessionGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseFloatReportItem.</returns>
        IList<BaseFloatReportItem> GetDailyMemoryAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetDailyDiskQueueAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
        /// <param name="sessionGuid">SessionGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseFloatReportItem.</returns>
        IList<BaseFloatReportItem> GetDailyDiskQueueAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetDailyContextSwitchesAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
        /// <param name="sessionGuid">SessionGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseFloatReportItem.</returns>
        IList<BaseFloatReportItem> GetDailyContextSwitchesAverages(long siteId, long agentId, Guid sessionGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetDailySessionCpuAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
        /// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseApplicationUsageReportItem.</returns>
		IList<BaseApplicationUsageReportItem> GetDailySessionCpuAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetDailySessionMemoryAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
        /// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseApplicationUsageReportItem.</returns>
		IList<BaseApplicationUsageReportItem> GetDailySessionMemoryAverages(long siteId, long userId,long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetDailyLoginTimeAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseLoginBootReportItem.</returns>
		IList<BaseLoginBootReportItem> GetDailyLoginTimeAverages(long siteId, long userId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetDailyUXGlobalExecutionAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
        /// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseLongReportItem.</returns>
        IList<BaseLongReportItem> GetDailyUxGlobalExecutionAverages(long siteId, long userId, long agentId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);
		#endregion

		#region Resource Report SPs
		/// <summary>
		/// Calls API to execute stored procedure "Report.GetTopTenUsedApplicationsUsers".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseApplicationUsageReportItem.</returns>
		IList<BaseApplicationUsageReportItem> GetTopTenUsedApplicationsUsers(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetTopTenApplicationsCpu".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseApplicationUsageReportItem.</returns>
		IList<BaseApplicationUsageReportItem> GetTopTenApplicationsCpu(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetTopTenApplicationsMemory".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseApplicationUsageReportItem.</returns>
		IList<BaseApplicationUsageReportItem> GetTopTenApplicationsMemory(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetTopTenApplicationsIOTotal".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseApplicationUsageReportItem.</returns>
		IList<BaseApplicationUsageReportItem> GetTopTenApplicationsIoTotal(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetDailyApplicationsReadTransferCountAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseApplicationUsageReportItem.</returns>
		IList<BaseApplicationUsageReportItem> GetDailyApplicationsReadTransferCountAverages(long siteId, long userId, long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetDailyApplicationsWriteTransferCountAverages".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="agentId">AgentId as Long.</param>
		/// <param name="processId">ProcessId as Long.</param>
		/// <param name="sessionId">SessionId as Int.</param>
		/// <param name="instanceGuid">InstanceGuid as Guid.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseApplicationUsageReportItem.</returns>
		IList<BaseApplicationUsageReportItem> GetDailyApplicationsWriteTransferCountAverages(long siteId, long userId,long agentId, long processId, int sessionId, Guid instanceGuid, DateTime dateFrom, DateTime dateTo);
		#endregion

		#region Login Report SPs
		/// <summary>
		/// Get daily login long points counter from DB. Call stored procedure Report.GetDailyLoginForReport
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>A BaseDailyLoginBootReportItem</returns>
		BaseDailyLoginBootReportItem GetDailyLoginForReport(long siteId, DateTime dateFrom, DateTime dateTo);

		/// <summary>
		/// Get daily boot long points counter from DB. Call stored procedure Report.GetDailyBOOTForReport
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>A BaseDailyLoginBootReportItem</returns>
		BaseDailyLoginBootReportItem GetDailyBootForReport(long siteId, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetUserLoginDurationForReport".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseLoginBootReportItem</returns>
		IList<BaseLoginBootReportItem> GetUserLoginDurationForReport(long siteId, long userId, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetDeviceBootDurationForReport".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="deviceId">DeviceId as Long. If you would like to have records for all devices, please pass -1 for this param.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>IList of BaseLoginBootReportItem</returns>
		IList<BaseLoginBootReportItem> GetDeviceBootDurationForReport(long siteId, long deviceId, DateTime dateFrom, DateTime dateTo);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetLoginTrendsForReport".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>BaseLoginBootTrendsReportItem</returns>
		BaseLoginBootTrendsReportItem GetLoginTrendsForReport(long siteId, DateTime dateFrom, DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);

		/// <summary>
        /// Calls API to execute stored procedure "Report.GetBootTrendsForReport". 
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>BaseLoginBootTrendsReportItem</returns>
		BaseLoginBootTrendsReportItem GetBootTrendsForReport(long siteId, DateTime dateFrom, DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);

		/// <summary>
		/// Calls API to execute stored procedure "Report.GetDevicesTypeForReport".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>BaseDevicesTypeReportItem</returns>
		BaseDevicesTypeReportItem GetDevicesTypeForReport(long siteId, DateTime dateFrom, DateTime dateTo, bool hasGlobalFullAccessOrGlobalReadOnly);
		#endregion

		#region Session report
		/// <summary>
        /// Calls API to execute stored procedure "Report.GetUserSession".
		/// </summary>
		/// <param name="siteId">SiteId as Long.</param>
		/// <param name="userId">UserId as Long.</param>
		/// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
		/// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
		/// <returns>Returns IList of BaseUserSessionReportItem.</returns>
		IList<BaseUserSessionReportItem> GetUserSession(long siteId, long userId, DateTime dateFrom, DateTime dateTo);
		#endregion

        #region resource detail report
        /// <summary>
        /// Get average resource from DB. Call stored procedure Report.GetDetailedResourceAverage group by Sessionguid, app
        /// </summary>
        /// <param name="activityMonitoringCounter">Activity monitoring counter.</param>
        /// <param name="sessionGuid">SessionGuid as Guid.</param>
        /// <param name="appName">Application name.</param>
        /// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
        /// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
        BaseFloatRessourceReportItem GetResourceOverallAverageByUserSession(ActivityMonitoringCounter activityMonitoringCounter, Guid sessionGuid, string appName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Get average resource from DB. Call stored procedure Report.GetDetailedResourceAverage group by device, app
        /// </summary>
        /// <param name="systemMonitoringCounter">System monitoring counter.</param>
        /// <param name="deviceName">Device name.</param>
        /// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
        /// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
        BaseFloatRessourceReportItem GetResourceOverallAverageByDevice(SystemMonitoringCounter systemMonitoringCounter, string deviceName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Get average resource from DB. Call stored procedure Report.GetDetailedResourceAverage group by app
        /// </summary>
        /// <param name="activityMonitoringCounter">Activity monitoring counter.</param>
        /// <param name="appName">Application name.</param>
        /// <param name="deviceName">Device name.</param>
        /// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
        /// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
        BaseFloatRessourceReportItem GetResourceOverallAverageByApp(ActivityMonitoringCounter activityMonitoringCounter, string appName, string deviceName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Get average resource from DB. Call stored procedure Report.GetDetailedResourceAverage
        /// </summary>
        /// <param name="activityMonitoringCounter">Activity monitoring counter.</param>
        /// <param name="sessionGuid">SessionGuid as Guid.</param>
        /// <param name="appName">Application name.</param>
        /// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
        /// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
        BaseFloatRessourceReportItem GetDetailedResourceAverageByUserSession(ActivityMonitoringCounter activityMonitoringCounter, Guid sessionGuid, string appName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Get average resource from DB. Call stored procedure Report.GetDetailedResourceAverage
        /// </summary>
        /// <param name="activityMonitoringCounter">Activity monitoring counter.</param>
        /// <param name="sid">User SID.</param>
        /// <param name="appName">Application name.</param>
        /// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
        /// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
        BaseFloatRessourceReportItem GetDetailedResourceAverageByUserSession(ActivityMonitoringCounter activityMonitoringCounter, string sid, string appName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Get average resource from DB. Call stored procedure Report.GetDetailedResourceAverage
        /// </summary>
        /// <param name="systemMonitoringCounter">System monitoring counter.</param>
        /// <param name="deviceName">Device name.</param>
        /// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
        /// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
        BaseFloatRessourceReportItem GetDetailedResourceAverageByDevice(SystemMonitoringCounter systemMonitoringCounter, string deviceName, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// Get average resource from DB. Call stored procedure Report.GetDetailedResourceAverage
        /// </summary>
        /// <param name="activityMonitoringCounter">Activity monitoring counter.</param>
        /// <param name="appName">Application name.</param>
        /// <param name="deviceName">Device name.</param>
        /// <param name="dateFrom">DateTime start. Please Pass Date only, time will be set to 12:00 AM automatically.</param>
        /// <param name="dateTo">DateTime end, should be greater or equal to DateTime start.</param>
        BaseFloatRessourceReportItem GetDetailedResourceAverageByApp(ActivityMonitoringCounter activityMonitoringCounter, string appName, string deviceName, DateTime dateFrom, DateTime dateTo);
        #endregion
    }
}
