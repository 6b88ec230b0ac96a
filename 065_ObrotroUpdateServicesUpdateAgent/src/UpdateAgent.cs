/*
 * Runs a background agent that reports installed component versions and applies scheduled
 * upgrades, using two thread-pool timers started from the constructor. The reporter timer first
 * fires at a random minute within the first day and then daily. On each tick it reads every
 * configured component's version from MSI product data or the registry and posts it. The updater
 * timer fires at once and then every 15 minutes: it resends cached status reports, asks the
 * controller for a scheduled upgrade, validates its certificate and package metadata, and drives
 * an InstallManager. Progress is kept as a state string in the registry, so it outlasts process
 * restarts, while the upgrade details and unsent statuses live only in instance fields.
 */
using Obrotro.UpdateServices.UpdateAgent.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace Obrotro.UpdateServices.UpdateAgent
{
    [ExcludeFromCodeCoverage]
    internal class UpdateAgent : IDisposable
    {
        /// <summary>
        /// Names of the values stored as strings under the State registry setting. RunUpdater moves
        /// Idle to UpdateAvailable after validation, then to UpdateInProgress while installing, and
        /// ResetAgentConfigs returns it to Idle.
        /// </summary>
        public enum UpdateAgentState
        {
            Idle,
            UpdateAvailable,
            UpdateInProgress
        }

        /// <summary>
        /// Created lazily by whichever timer callback runs first, and shared by both.
        /// FetchAndSetMachineId, ReportStatus and PublishCachedStatus dereference it, so they must
        /// run only after it is set.
        /// </summary>
        private UpdateControllerClient m_UpdateController;
        private Timer m_timerReporter;
        private Timer m_timerUpdater;
        /// <summary>
        /// Upgrade details fetched on this or an earlier tick. It is cleared by ResetAgentConfigs
        /// and starts out null in a new instance, even when the registry state says an update is
        /// underway.
        /// </summary>
        private UpgradeInfo upgradeInfo;
        /// <summary>
        /// Filled from Utility.GetMachineSid on each FetchAndSetMachineId call and sent to the
        /// controller to look up MachineId.
        /// </summary>
        private string m_MachineSid = string.Empty;
        /// <summary>
        /// Each timer has its own lock, so ticks of one timer run one at a time while reporting and
        /// updating can run side by side. RunUpdater also takes the reporter lock for its one-off
        /// report.
        /// </summary>
        private readonly object m_timerLockReporter = new object();
        private readonly object m_timerLockUpdater = new object();

        public static class Constants
        {
            //Reg
            public const string ConfigRegistry = @"SOFTWARE\Obrotro\UpdateServices\UpdateAgent";
            public const string State = "State";
            public const string NetworkSharePath = "NetworkSharePath";
            public const string MachineId = "MachineId";
        }

        /// <summary>
        /// Reads or writes the registry on every access and returns Idle when no value is stored.
        /// RunUpdater compares it with enum names, so any other stored string matches neither
        /// branch and the tick does nothing beyond reporting.
        /// </summary>
        public static string State
        {
            get
            {
                return RegistryConfiguration.GetSetting<string>(Constants.ConfigRegistry, Constants.State, UpdateAgentState.Idle.ToString());
            }
            set
            {
                RegistryConfiguration.SetSetting<string>(Constants.ConfigRegistry, Constants.State, value);
            }
        }

        /// <summary>
        /// Stays empty until FetchAndSetMachineId gets an OK or NoContent reply. The stored value
        /// is sent with every version post and every status update.
        /// </summary>
        public static string MachineId
        {
            get
            {
                return RegistryConfiguration.GetSetting<string>(Constants.ConfigRegistry, Constants.MachineId, string.Empty);
            }
            set
            {
                RegistryConfiguration.SetSetting<string>(Constants.ConfigRegistry, Constants.MachineId, value);
            }
        }

        /// <summary>
        /// Falls back to the built-in share path when the registry holds no value.
        /// </summary>
        public static string NetworkSharePath
        {
            get
            {
                return RegistryConfiguration.GetSetting<string>(Constants.ConfigRegistry, Constants.NetworkSharePath, @"\\packagehost.example\Packages\C1FF9F3B-6CBA-4990-B029-108F463FB3BD");
            }
            set
            {
                RegistryConfiguration.SetSetting<string>(Constants.ConfigRegistry, Constants.NetworkSharePath, value);
            }
        }

        /// <summary>
        /// Status updates the controller did not accept. ReportStatus appends to it and
        /// PublishCachedStatus drains it at the start of each updater tick. It is held only in
        /// memory, so entries are lost if the process exits.
        /// </summary>
        List<StatusCacheModel> unreportedStatusCache = new List<StatusCacheModel>();

        public UpdateAgent()
        {
            CustomLogger.TraceVerb("Entry");

            // Starting the timers here means callbacks may run on thread-pool threads before the
            // constructor returns, since the updater's first tick is due immediately.
            Start();

            CustomLogger.TraceVerb("Exit");
        }

        private void Start()
        {
            CustomLogger.TraceVerb("Entry");
            try
            {
                if (m_timerReporter == null)
                {
                    CustomLogger.TraceInfo("Initializing timer: Reporter");

                    Random random = new Random();

                    // random.Next(0, 1439) gives 0 to 1438 minutes, so the first report falls
                    // somewhere within the first day and then repeats every 24 hours. For example,
                    // 600 gives a first report ten hours after start, and machines started
                    // together report at different minutes.
                    m_timerReporter = new Timer(this.OnTimerTickReporter, null, TimeSpan.FromMinutes(random.Next(0, 1440 - 1)), TimeSpan.FromDays(1));
                }
                if (m_timerUpdater == null)
                {
                    CustomLogger.TraceInfo("Initializing timer: Updater");

                    // A due time of zero runs the first update check at once; after that it
                    // repeats every 15 minutes.
                    m_timerUpdater = new Timer(this.OnTimerTickUpdater, null, TimeSpan.Zero, TimeSpan.FromMinutes(15));
                }
            }
            catch (Exception ex)
            {
                // A failure here is only traced, and the agent keeps whichever timers were already
                // created.
                CustomLogger.TraceError(ex.ToString());
            }
            CustomLogger.TraceVerb("Exit");
        }

        private bool disposed = false;

        public void Dispose()
        {
            CustomLogger.TraceVerb("Entry");

            Dispose(true);
            GC.SuppressFinalize(this);

            CustomLogger.TraceVerb("Exit");
        }

        protected virtual void Dispose(bool disposing)
        {
            CustomLogger.TraceVerb("Entry");

            // Calls after the first one do nothing.
            if (disposed)
                return;

            if (disposing)
            {
                if (m_timerReporter != null)
                {
                    // Change(-1, 0) uses Timeout.Infinite to stop further callbacks before the
                    // timer is released.
                    m_timerReporter.Change(-1, 0);
                    m_timerReporter.Dispose();
                    m_timerReporter = null;
                }

                if (m_timerUpdater != null)
                {
                    m_timerUpdater.Change(-1, 0);
                    m_timerUpdater.Dispose();
                    m_timerUpdater = null;
                }
            }

            disposed = true;

            CustomLogger.TraceVerb("Exit");
        }

        private void OnTimerTickReporter(object state)
        {
            CustomLogger.TraceVerb("OnTimerTickReporter Entry");

            // The same lock is taken by RunUpdater for its one-off report, so the two reports
            // never overlap.
            lock (m_timerLockReporter)
            {
                CustomLogger.TraceVerb("OnTimerTickReporter Reporting Version");

                ReportVersions();
            }
        }

        private void OnTimerTickUpdater(object state)
        {
            CustomLogger.TraceVerb("OnTimerTickUpdater Entry");

            // Keeps the next 15-minute tick from entering while a slow install or network call
            // from the previous tick is still running.
            lock (m_timerLockUpdater)
            {
                CustomLogger.TraceVerb("OnTimerTickUpdater Checking for Updates");
                RunUpdater();
            }
        }

        #region Timer 1

        private void ReportVersions()
        {
            CustomLogger.TraceVerb("Entry");
            try
            {
                // Either timer may create the controller. If this tick comes first, RunUpdater
                // later skips its one-off report.
                if (this.m_UpdateController == null)
                    this.m_UpdateController = UpdateControllerClient.GetInstance();

                // Refreshes MachineId before posting, because every post is keyed by it.
                FetchAndSetMachineId();

                ComponentConfiguration config;
                foreach (var componentConfig in ComponentConfiguration.GetAll())
                {
                    string versionNumber = string.Empty;

                    config = componentConfig;
                    switch (config.CheckType)
                    {
                        case CheckType.Msi:
                            List<Obrotro.Install.Product> relatedProducts = Obrotro.Install.MsiSupport.EnumRelatedProducts(config.UpgradeCode);

                            // With several related products, the last one whose ProductName
                            // contains config.Name wins. For example, products 'X Core' 1.0 and 'X
                            // Agent' 2.0 with Name 'X' give 2.0. If none match, the version stays
                            // empty and the component is skipped below.
                            if (relatedProducts.Count > 1)
                            {
                                CustomLogger.TraceWarn("EnumRelatedProducts did not return exactly one product, UpgradeCode: " + config.UpgradeCode);
                                foreach (Obrotro.Install.Product product in relatedProducts)
                                {
                                    if (product.ProductName.Contains(config.Name))
                                    {
                                        versionNumber = product.ProductVersion;
                                    }
                                }
                            }
                            else if (relatedProducts.Count == 1)
                            {
                                // With exactly one product, its version is used without checking
                                // its name. With zero products the version stays empty.
                                versionNumber = relatedProducts.First().ProductVersion;
                            }
                            break;
                        case CheckType.Registry:
                            versionNumber = VersionHelper.GetStringRegistryKeyValue(config.RegKey, config.ValueName);
                            break;
                        default:
                            CustomLogger.TraceError("Unrecognized CheckType in ComponentConfiguration, config: " + JsonConvert.SerializeObject(config));
                            // Skips posting for this component and moves on to the next one.
                            continue;
                    }

                    // An empty version is logged with the config and not posted.
                    if (string.IsNullOrEmpty(versionNumber))
                    {
                        CustomLogger.TraceWarn("Version number is null or empty, config: " + JsonConvert.SerializeObject(config));
                        continue;
                    }

                    // Blocks the timer thread on the async post. An exception here ends the whole
                    // loop, so later components wait until the next tick.
                    m_UpdateController.PostComponentVersions(MachineId, config.ComponentType, versionNumber)
                        .GetAwaiter().GetResult();

                    CustomLogger.TraceInfo("\t* VersionType: " + config.VersionType + ", ComponentId: "
                        + config.ComponentType.ToString() + ", Name: " + config.Name + ", Version: "
                        + versionNumber);

                    CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service", EventIds.DetectionRuleMatched,
                        JsonConvert.SerializeObject(config));
                }

            }
            catch (Exception ex)
            {
                // Errors go both to the trace and to the event log, tagged with the full member
                // name built by Utility.GetMemberName.
                CustomLogger.TraceError(ex.ToString());
                CustomLogger.EventLogManager.DetectedError("Obrotro VDA Upgrade Agent Service",
                    EventIds.UpdateAgentException, Utility.GetMemberName(this, nameof(ReportVersions)), ex.ToString());
            }
            CustomLogger.TraceVerb("Exit");
        }
        #endregion Timer 1

        #region Timer 2

        void RunUpdater()
        {
            CustomLogger.TraceVerb("Entry");
            try
            {
                // The first updater tick that finds no controller also sends a version report,
                // under the reporter lock so it cannot overlap a reporter tick. Versions are then
                // sent on the first update check instead of waiting for the reporter's random
                // delay.
                if (this.m_UpdateController == null)
                {
                    this.m_UpdateController = UpdateControllerClient.GetInstance();
                    CustomLogger.TraceInfo("Reporting Versions once from RunUpdater");

                    lock (m_timerLockReporter)
                    {
                        CustomLogger.TraceInfo("Acquired lock: Invoking ReportVersions");
                        ReportVersions();
                    }
                }

                FetchAndSetMachineId();

                // Resends earlier rejected statuses before anything new is reported on this tick.
                PublishCachedStatus();

                #region Query Upgrade schedule
                // Only an Idle agent asks for a new schedule. UpdateAvailable or UpdateInProgress
                // go straight to the install block, so a pending upgrade is not replaced.
                if (State == UpdateAgentState.Idle.ToString())
                {
                    // When Item1 is null, nothing is scheduled, State stays Idle and the install
                    // block below is skipped.
                    upgradeInfo = this.m_UpdateController.GetScheduledUpdatesByMachineId(MachineId).GetAwaiter().GetResult().Item1;

                    if (upgradeInfo != null)
                    {
                        CustomLogger.TraceInfo("Machine is scheduled for update:" + "\n\t" + upgradeInfo.ReleaseVersion);
                        // The certificate arrives base64-encoded. Bad base64 or certificate data
                        // throws, and the tick ends in the catch below with State still Idle.
                        var publicCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(upgradeInfo.PublicKeyCert));

                        // The certificate is checked first and then used as the key to check the
                        // package metadata. Only when both pass does State become UpdateAvailable.
                        bool isValidCert = MetadataValidation.VerifyCertificate(publicCert);
                        CustomLogger.TraceInfo(string.Format("Public Key Certificate Validation Response: {0}", isValidCert));
                        if (isValidCert)
                        {
                            var upgradePkgMetadata = upgradeInfo.VDAPackageInfo;
                            // With no package metadata, State stays Idle and nothing is reported,
                            // so the schedule is fetched again on the next tick.
                            if (upgradePkgMetadata != null)
                            {
                                bool isMetadataValidated = MetadataValidation.ValidateResponse(upgradePkgMetadata, publicCert);
                                CustomLogger.TraceInfo(string.Format("Package metadata valid: {0}", isMetadataValidated));

                                if (isMetadataValidated)
                                {
                                    State = UpdateAgentState.UpdateAvailable.ToString();
                                    CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service",
                                       EventIds.AcceptedUpgradeJob, upgradeInfo.ReleaseVersion);
                                }
                                else
                                {
                                    CustomLogger.TraceError("Metadata validation failed, packageReleaseName: " + upgradeInfo.ReleaseVersion);
                                    CustomLogger.EventLogManager.DetectedWarning("Obrotro VDA Upgrade Agent Service",
                                        EventIds.MetadataInvalid, Utility.GetMemberName(this, nameof(RunUpdater)), "Metadata validation failed, packageReleaseName: " + upgradeInfo.ReleaseVersion);

                                    // On failure, State returns to Idle and the controller is told
                                    // UpgradeValidationFailed. The return skips installing on this
                                    // tick.
                                    State = UpdateAgentState.Idle.ToString();
                                    ReportStatus(upgradeInfo.UpgradeId, MachineScheduleState.UpgradeValidationFailed, "Metadata validation failed");
                                    return;
                                }
                            }
                        }
                        else
                        {
                            CustomLogger.TraceInfo("Public Key Certificate Validation has failed");
                            State = UpdateAgentState.Idle.ToString();
                            CustomLogger.EventLogManager.DetectedWarning("Obrotro VDA Upgrade Agent Service",
                                EventIds.CertInvalid, Utility.GetMemberName(this, nameof(RunUpdater)), "Public Key Certificate Validation has failed");
                            ReportStatus(upgradeInfo.UpgradeId, MachineScheduleState.UpgradeValidationFailed, "Public Key Certificate Validation has failed");
                            return;
                        }
                    }
                }
                #endregion Query Upgrade schedule

                // Entered right after validation on this tick, or on any later tick, while the
                // registry state is UpdateAvailable or UpdateInProgress.
                if (State == UpdateAgentState.UpdateAvailable.ToString() ||
                    State == UpdateAgentState.UpdateInProgress.ToString())
                {
                    using (InstallManager installMgr = new InstallManager())
                    {
                        // Set before installing, so a later tick that finds an unfinished install
                        // resumes it here instead of fetching a new schedule.
                        State = UpdateAgentState.UpdateInProgress.ToString();

                        //Copy to installer
                        if (installMgr.UpgradeInfo == null)
                        {
                            // The install manager takes this tick's upgrade when it holds none.
                            // Otherwise, when the field is null, the field adopts the manager's
                            // copy, so the status reports below have an UpgradeId.
                            installMgr.UpgradeInfo = upgradeInfo;
                        }
                        else if (upgradeInfo == null)
                        {
                            upgradeInfo = installMgr.UpgradeInfo;
                        }

                        // The outcome is read from installMgr.State afterwards. Done and each pair
                        // of failure states report, reset the manager and return the agent to
                        // Idle. Any other state leaves State as UpdateInProgress, so the next tick
                        // runs this block again.
                        installMgr.Start();

                        if (installMgr.State == InstallManager.InstallManagerState.Done)
                        {
                            ReportStatus(upgradeInfo.UpgradeId, MachineScheduleState.UpgradeSuccess,
                                "Upgrade completed successfully or is already up to date");

                            // Only the VDA and VUS component types get a success event; other
                            // types only report the status.
                            if (installMgr.UpgradeInfo.ComponentType == ComponentType.VDA)
                            {
                                CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service",
                                    EventIds.SuccessfulVDAUpgrade, installMgr.UpgradeInfo.ReleaseVersion);
                            }
                            else if (installMgr.UpgradeInfo.ComponentType == ComponentType.VUS)
                            {
                                CustomLogger.EventLogManager.DetectedInfo("Obrotro VDA Upgrade Agent Service",
                                    EventIds.SuccessfulPrereqUpgrade, installMgr.UpgradeInfo.ReleaseVersion);
                            }
                            installMgr.Reset();
                            ResetAgentConfigs();
                        }

                        // For VDA the error text comes from parsed installer logs; for VUS it is
                        // just the state name. Other component types leave errorLog null, which
                        // the string concatenations show as empty text.
                        if (installMgr.State == InstallManager.InstallManagerState.CriticalError ||
                            installMgr.State == InstallManager.InstallManagerState.Failure)
                        {
                            string errorLog = null;

                            if (installMgr.UpgradeInfo.ComponentType == ComponentType.VDA)
                            {
                                errorLog = LogParser.GetInstallationErrorLogs();
                                CustomLogger.EventLogManager.DetectedError("Obrotro VDA Upgrade Agent Service",
                                EventIds.FailedVDAUpgrade, Utility.GetMemberName(this, nameof(RunUpdater)), "Machine ID: " + MachineId
                                    + " Upgrade ID: " + upgradeInfo.UpgradeId + " Error Log: " + errorLog);
                            }
                            else if (installMgr.UpgradeInfo.ComponentType == ComponentType.VUS)
                            {
                                errorLog = installMgr.State.ToString();
                                CustomLogger.EventLogManager.DetectedError("Obrotro VDA Upgrade Agent Service",
                                EventIds.FailedPrereqUpgrade, Utility.GetMemberName(this, nameof(RunUpdater)), "Machine ID: " + MachineId
                                    + " Upgrade ID: " + upgradeInfo.UpgradeId + " Error Log: " + errorLog);
                            }


                            CustomLogger.TraceInfo("Machine ID: " + MachineId + " Upgrade ID: " + upgradeInfo.UpgradeId + " Error Log: " + errorLog);

                            ReportStatus(upgradeInfo.UpgradeId, MachineScheduleState.UpgradeFailed, "Upgrade failed: " + errorLog);
                            installMgr.Reset();
                            ResetAgentConfigs();
                        }

                        if (installMgr.State == InstallManager.InstallManagerState.DownloadFailure ||
                            installMgr.State == InstallManager.InstallManagerState.ValidationFailure)
                        {
                            // Prefers the manager's own error message and falls back to the state
                            // name, for example "DownloadFailure".
                            string errorLog = installMgr.Error ?? installMgr.State.ToString();
                            CustomLogger.TraceInfo("Machine ID: " + MachineId + " Upgrade ID: " + upgradeInfo.UpgradeId + " Error Log: " + errorLog);

                            if (installMgr.UpgradeInfo.ComponentType == ComponentType.VDA)
                            {
                                CustomLogger.EventLogManager.DetectedWarning("Obrotro VDA Upgrade Agent Service",
                                    EventIds.MsiPkgValidationFail, Utility.GetMemberName(this, nameof(RunUpdater)), "Machine ID: " + MachineId
                                    + " Upgrade ID: " + upgradeInfo.UpgradeId + " Error Log: " + errorLog);
                            }
                            else if (installMgr.UpgradeInfo.ComponentType == ComponentType.VUS)
                            {
                                CustomLogger.EventLogManager.DetectedWarning("Obrotro VDA Upgrade Agent Service",
                                    EventIds.PrereqPkgValidationFail, Utility.GetMemberName(this, nameof(RunUpdater)), "Machine ID: " + MachineId
                                    + " Upgrade ID: " + upgradeInfo.UpgradeId + " Error Log: " + errorLog);
                            }

                            ReportStatus(upgradeInfo.UpgradeId, MachineScheduleState.UpgradeFailed, "Upgrade failed: " + errorLog);
                            installMgr.Reset();
                            ResetAgentConfigs();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.TraceError(ex.ToString());
            }
            CustomLogger.TraceVerb("Exit");
        }

        /// <summary>
        /// Clears the in-memory upgrade and writes Idle to the registry, so the next tick asks for
        /// a new schedule.
        /// </summary>
        private void ResetAgentConfigs()
        {
            upgradeInfo = null;
            State = UpdateAgentState.Idle.ToString();
        }

        #endregion Timer 2

        #region Core methods
        /// <summary>
        /// Needs m_UpdateController to be set. It looks up the server-side machine ID by SID and,
        /// on OK or NoContent, stores it in the registry and on the controller. Any other status
        /// keeps the previous MachineId.
        /// </summary>
        public void FetchAndSetMachineId()
        {
            this.m_MachineSid = Utility.GetMachineSid();
            CustomLogger.TraceInfo("Machine SID: " + m_MachineSid);
            Tuple<Guid, System.Net.HttpStatusCode> result =
                this.m_UpdateController.GetMachineId(m_MachineSid).GetAwaiter().GetResult();

            if (result.Item2 == (System.Net.HttpStatusCode.OK) || result.Item2 == (System.Net.HttpStatusCode.NoContent))
            {
                MachineId = result.Item1.ToString();
                this.m_UpdateController._machineId = MachineId;
                CustomLogger.TraceInfo("Machine ID: " + MachineId);
            }
        }

        /// <summary>
        /// Sends the status synchronously and caches the record for PublishCachedStatus to resend
        /// when the reply is anything other than OK or NoContent. An exception from the call
        /// propagates instead of being cached.
        /// </summary>
        public void ReportStatus(string upgradeId, MachineScheduleState machineScheduleState, string statusMessage)
        {
            Tuple<string, System.Net.HttpStatusCode> result =
                this.m_UpdateController.PutScheduledUpdatesState(MachineId, upgradeId, machineScheduleState, statusMessage)
                .GetAwaiter().GetResult();

            //If the response status code is an error, we cache the record
            if (result.Item2 != System.Net.HttpStatusCode.OK && result.Item2 != System.Net.HttpStatusCode.NoContent)
            {
                unreportedStatusCache.Add(new StatusCacheModel { UpgradeId = upgradeId, MachineScheduleState = machineScheduleState, StatusMessage = statusMessage });
            }

        }

        /// <summary>
        /// Resends cached records in list order and removes only those the controller accepts;
        /// rejected ones stay for the next tick.
        /// </summary>
        public void PublishCachedStatus()
        {
            List<StatusCacheModel> processedRecords = new List<StatusCacheModel>();

            foreach (StatusCacheModel record in unreportedStatusCache)
            {
                Tuple<string, System.Net.HttpStatusCode> result =
                this.m_UpdateController.PutScheduledUpdatesState(MachineId, record.UpgradeId, record.MachineScheduleState, record.StatusMessage)
                .GetAwaiter().GetResult();

                //We are not removing the record in this loop to avoid "Collection changed" exception This is the cleanest way to avoid that.
                if (result.Item2 == System.Net.HttpStatusCode.OK || result.Item2 == System.Net.HttpStatusCode.NoContent)
                {
                    processedRecords.Add(record);
                }

            }

            //Cleanup records processed in this iteration
            foreach (StatusCacheModel record in processedRecords)
            {
                // This removal runs only if the loop finished. When a call throws, records already
                // accepted in this pass stay cached and are sent again next time.
                unreportedStatusCache.Remove(record);
            }
        }
        #endregion Core methods
    }
}
