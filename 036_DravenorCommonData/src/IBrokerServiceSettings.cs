/*
 * Declares the broker service's settings. Licensing access, a licensing event, a control key, a
 * debug log file and an impersonation flag are read-only. Offline mode, authentication, database
 * servers, delays, retention periods, maintenance, analytics and thread minimums are read-write.
 */
using System;

namespace Dravenor.Common.Data
{
    public interface IBrokerServiceSettings
    {
        ILicensing Licensing { get; }

        /// <summary>
        /// A ManualResetEventSlim stays signaled once set until it is reset, so any number of
        /// waiters can block on it until it is set.
        /// </summary>
        System.Threading.ManualResetEventSlim LicensingWorkerStartedEvent { get; }

        String BrokerControlKey { get; }

        String BrokerSvcDebugLogFile { get; }

        bool UseImpersonation { get; }

        /// <summary>
        /// IsOffline has a setter, unlike the five members above it, so holders of the interface
        /// can change it.
        /// </summary>
        bool IsOffline { get; set; }

        String ComponentsPath { get; set; }

        bool BrokerServiceDebugMode { get; set; }

        bool BrokerUseCacheEvenIfOnline {
            get;
            set;
        }

        bool BrokerServiceUseWindowsAuthentication { get; set; }

        String BrokerServiceWindowsAuthenticationLogin { get; set; }

        String BrokerServiceWindowsAuthenticationPassword { get; set; }

        String DatabaseServerName { get; set; }

        String DatabaseFailoverServerName { get; set; }

        String DatabaseName { get; set; }

        int DatabaseChangeNotificationOutdateIntervalInMinutes { get; set; }

	    int BrokerServiceSqlStateMonitorDelay { get; set; }

        int BrokerServiceCacheRefreshDelay { get; set; }

        bool SqlUserUseSpecificPassword { get; set; }

        String SqlUserSpecificPassword { get; set; }

        bool EnableScheduledMaintenance { get; set; }

        bool EnablePerformanceSettings { get; set; }

        int StatisticsRetentionPeriod { get; set; }

        int SystemMonitoringRetentionPeriod { get; set; }

        int AgentRegistrationsRetentionPeriod { get; set; }

        String MaintenanceExecutionTime { get; set; }

        bool AnalyticCollectingEnabled { get; set; }

        bool AnalyticFeatureAccessible { get; set; }

        String AnalyticStartTime { get; set; }

        int AnalyticTimerPeriod { get; set; }

        int BrokerServiceSqlConnectionTimeout { get; set; }

        bool EnableQueryNotification { get; set; }


        int BrokerMinimumWorkerThreads { get; set; }

        int BrokerMinimumCompletetionPortThreads { get; set; }
        /// <summary>
        /// The port is held as a String, as is BrokerSvcPort on IAgentDataProvider.
        /// </summary>
        String CachedDataSyncPort { get; set; }

    }
}
