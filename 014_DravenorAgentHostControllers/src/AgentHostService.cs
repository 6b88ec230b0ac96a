/*
 * Hosts the agent's background workers and sets their start and stop order. Start launches a
 * long-running task that checks the encryption key, reads registry configuration and prepares the
 * local SQLite database. That task then reads central configuration from the broker or cache, sets
 * ConfigurationLoadedEvent, and constructs and starts each worker in a fixed sequence. Stop sets
 * serviceStoppingEvent and stops the workers largely in reverse, though the profile container
 * controller stops first and the singleton optimizer and executable task controllers stop last.
 * Configuration-change events from the configuration monitor go to handlers that restart only the
 * affected workers, and the public methods pass on-demand requests to the worker instances or
 * singletons that startup created.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Dravenor.Agent.Host.Controllers.Workers;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Tasks.Special;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Agent.Monitoring.Controllers;
using Dravenor.Vuem.Agent.Optimization.Controllers;
using Dravenor.Vuem.Agent.Sens.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Obrotro.Wem.Agent.UniversalClaims.Controller;
using Obrotro.Wem.Common.Data.Agent.Sqlite;
using Elevation.Engine.Controller;
using Dravenor.Common.Data.Agent.Proxy.GroupPolicy;
using Dravenor.Agents.Configuration;
using System.Linq;
using Dravenor.Common.Data.Agent.Proxy;
using Profile.Container.Controllers;

namespace Dravenor.Agent.Host.Controllers
{
    /// <summary>
    ///     The Dravenor Agent Host Service.
    ///     This service is in charge of monitoring system, user & application level statistics, enforcing
    ///     settings and applying policies regarding application culling, system cleanup, user/system optimizations and
    ///     session optimization.
    /// </summary>
    public class AgentHostService : IAgentHostService
    {
        /// <summary>
        ///     Define the agent host configuration, agent mapped accounts and explorer settings cache synchronization controller
        ///     instance.
        /// </summary>
        private readonly IAgentLocalCacheSync localCacheSync;

        /// <summary>
        ///     Define the sens monitoring controller instance.
        /// </summary>
        private IBaseWorker sensMonitoring;

        /// <summary>
        ///     Define the process activity monitor controller instance.
        /// </summary>
        private IBaseWorker processActivityMonitor;

        /// <summary>
        ///     Define the process activity monitoring consumer controller instance.
        /// </summary>
        private IBaseWorker processActivityMonitoringConsumer;

        /// <summary>
        ///     Define the process CPU monitor controller instance.
        /// </summary>
        private IBaseWorker processCpuMonitor;

        /// <summary>
        ///     Define the process CPU usage history monitor controller instance.
        /// </summary>
        private IBaseWorker processCpuUsageHistoryMonitor;

        /// <summary>
        ///     Define the CPU optimization controller instance.
        /// </summary>
        private IBaseWorker cpuOptimizationController;

        /// <summary>
        ///     Define the memory optimization controller instance.
        /// </summary>
        private IBaseWorker memoryOptimizationController;

        /// <summary>
        ///     Define the process creation monitor controller instance.
        /// </summary>
        private IBaseWorker processCreationMonitor;

        /// <summary>
        ///     Define the registry configuration controller instance.
        /// </summary>
        private IBaseWorker registryConfigurationMonitor;

        /// <summary>
        ///     Define the configuration monitoring controller instance.
        /// </summary>
        private readonly IConfigurationMonitor configurationMonitor;

        /// <summary>
        ///     Define the obrotro upm configuration controller instance.
        /// </summary>
        private IObrotroUpmConfigurationController obrotroUpmConfigurationController;

        /// <summary>
        ///     Define the upm configuration status check controller instance.
        /// </summary>
        private IUPMConfigurationStatusCheckController upmConfigurationStatusCheckController;

        /// <summary>
        ///     Define the vmware persona configuration controller instance.
        /// </summary>
        private IVmwarePersonaConfigurationController vmwarePersonaConfigurationController;

        /// <summary>
        ///     Define the usv and autologon automation controller instance.
        /// </summary>
        private IUsvAndAutologonController usvAndAutologonController;

        /// <summary>
        ///     Define the local data uploader controller instance.
        /// </summary>
        private ILocalDataUploader localDataUploader;

        /// <summary>
        ///     Define the CPU behavior history controller instance.
        /// </summary>
        private IBaseWorker cpuBehaviorHistoryController;

        /// <summary>
        ///     Define the statistics updater controller instance.
        /// </summary>
        private IBaseWorker statisticsUpdater;

        /// <summary>
        ///     Define the system monitoring controller instance.
        /// </summary>
        private IBaseWorker systemMonitoringController;

        /// <summary>
        ///     Define the system monitoring consumer controller instance.
        /// </summary>
        private IBaseWorker systemMonitoringConsumer;

        /// <summary>
        ///     Define the local database writer controller instance.
        /// </summary>
        private IBaseWorker localDatabaseWriter;

        /// <summary>
        ///     Define the local database cleanser controller instance.
        /// </summary>
        private IBaseWorker localDatabaseCleanser;

        /// <summary>
        /// Created and started last in RunAgentHostServiceTask and stopped second in Stop; it stays
        /// null until startup reaches it, which the null-conditional call in its stop helper allows
        /// for.
        /// </summary>
        private IBaseWorker elevationEngineController;
        /// <summary>
        /// Created first during startup because StartSensMonitoring passes it to SensMonitoring;
        /// GetProfileContainerMonitoringStatus casts it back to ProfileContainerController to reach
        /// UpdateUserProfileContainerDat.
        /// </summary>
        private IBaseWorker profileContainerController;

        /// <summary>
        ///     Define the logger instance.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        ///     Define the agent service settings instance.
        /// </summary>
        private readonly IAgentServiceSettings agentServiceSettings;

        /// <summary>
        /// Used here to check broker reachability in RetrieveBrokerAndCacheData, and passed on to
        /// AgentServiceHelper and LocalDatabaseCleanser, the only worker that receives it.
        /// </summary>
        private readonly ConfigurationDataSourcesHelper configurationDataSourcesHelper;
        /// <summary>
        /// Reads registry and central configuration into the shared settings object, reports it,
        /// checks data-source integrity and produces the agent instance statistic that startup
        /// enqueues.
        /// </summary>
        private readonly VuemAgentServiceConfigurationHelper agentServiceConfigurationHelper;

        /// <summary>
        ///     Define the agent service helper instance
        /// </summary>
        private readonly AgentServiceHelper agentServiceHelper;

        /// <summary>
        /// Its history is loaded once during startup, after the process monitors start and before
        /// the CPU and memory optimization controllers are created.
        /// </summary>
        private readonly OptimizationHistoryController optimizationHistoryController;

        /// <summary>
        ///     Define the service stopping event.
        /// </summary>
        private readonly ManualResetEvent serviceStoppingEvent = new ManualResetEvent(false);

        /// <summary>
        ///     Initializes a new instance of the <see cref="AgentHostService" /> class.
        /// </summary>
        /// <param name="logger">Instance of the specialized log4net wrapper.</param>
        /// <param name="agentServiceSettings">Agent service settings.</param>
        /// <param name="configurationDataSourcesHelper">The helper providing access to configuration crontrollers.</param>
        /// <param name="localCacheSync">The local cache syncronization controller.</param>
        /// <param name="configurationMonitor">The configuration monitoring controller.</param>
        public AgentHostService(ILogger logger, IAgentServiceSettings agentServiceSettings,
            ConfigurationDataSourcesHelper configurationDataSourcesHelper, IAgentLocalCacheSync localCacheSync,
            IConfigurationMonitor configurationMonitor)
        {
            // Only the five injected dependencies are stored here; no worker is created until
            // RunAgentHostServiceTask runs, so every worker field except the injected ones is null
            // until then.
            this.logger = logger;
            this.agentServiceSettings = agentServiceSettings;
            this.configurationDataSourcesHelper = configurationDataSourcesHelper;
            this.localCacheSync = localCacheSync;
            this.configurationMonitor = configurationMonitor;

            // The three helpers are built here rather than injected, from the same logger and
            // settings instance that every worker later receives, so they all read and write one
            // shared settings object.
            this.agentServiceConfigurationHelper = new VuemAgentServiceConfigurationHelper(this.logger, this.agentServiceSettings);
            this.agentServiceHelper = new AgentServiceHelper(logger, this.agentServiceSettings, this.configurationDataSourcesHelper);
            this.optimizationHistoryController = new OptimizationHistoryController(this.logger, this.agentServiceSettings);
        }

        /// <summary>
        /// Subscribed in StartConfigurationMonitor. It restarts the process creation monitor when
        /// the CPU clamping configuration changes, unless the service is stopping.
        /// </summary>
        private void OnCpuClampingConfigurationChanged()
        {
            this.logger.AddWarning(MiscUtils.GetCodePath(),
                "Cpu clamping configuration changed event, waiting for configuration load event...");

            // WaitOne(0) polls the stopping event without blocking; once Stop has set it, the
            // handler returns instead of restarting a worker that is being shut down or is already
            // stopped.
            if (this.serviceStoppingEvent.WaitOne(0))
                return;

            // StartProcessCreationMonitor runs before StartConfigurationMonitor attaches this
            // handler, so the field is assigned before the handler is subscribed.
            this.processCreationMonitor.Restart();
        }

        /// <summary>
        /// Restarts the injected local cache sync controller when the cache refresh delay changes,
        /// using the same stopping check as the other handlers.
        /// </summary>
        private void OnAgentCacheRefreshDelayChanged()
        {
            this.logger.AddWarning(MiscUtils.GetCodePath(),
                "Cache refresh delay changed event, waiting for configuration load event...");

            // Returns without restarting once Stop has set the stopping event, so a change event
            // raised during shutdown cannot bring the cache sync back up.
            if (this.serviceStoppingEvent.WaitOne(0))
                return;

            //Restart the agent cache synchronization controller
            this.localCacheSync.Restart();
        }

        /// <summary>
        /// Restarts the system monitoring producer and its consumer when the sampling delay
        /// changes; both are created in StartSystemMonitoringControllers before this handler is
        /// subscribed.
        /// </summary>
        private void OnSystemMonitoringSamplingDelayChanged()
        {
            this.logger.AddWarning(MiscUtils.GetCodePath(),
                "System monitoring sampling delay changed event, waiting for configuration load event...");

            // The same non-blocking stopping check guards both restarts below.
            if (this.serviceStoppingEvent.WaitOne(0))
                return;

            //Restart the system monitoring and the system monitoring consumer controllers
            this.systemMonitoringController.Restart();
            // The consumer is restarted after the controller, the same order in which
            // StartSystemMonitoringControllers starts them.
            this.systemMonitoringConsumer.Restart();
        }

        /// <summary>
        /// Restarts the three workers that depend on the agent SQL settings refresh delay: the UPM
        /// configuration controller, the USV and autologon controller, and the configuration
        /// monitor itself.
        /// </summary>
        private void OnAgentSqlSettingsRefreshDelayChanged()
        {
            this.logger.AddWarning(MiscUtils.GetCodePath(),
                "Agent SQL settings refresh delay changed event, waiting for configuration load event...");

            // Skips every restart if the service is stopping.
            if (this.serviceStoppingEvent.WaitOne(0))
                return;

            //Restart controllers depending on the agent sql settings
            this.obrotroUpmConfigurationController.Restart();
            // The configuration monitor is restarted through an IBaseWorker cast, the same cast
            // StartConfigurationMonitor and StopConfigurationMonitor use for its lifecycle.
            this.usvAndAutologonController.Restart();
            ((IBaseWorker)this.configurationMonitor).Restart();
        }

        /// <summary>
        /// Raised when configuration has been refreshed.
        /// </summary>
        private void OnConfigurationRefreshed()
        {
            //Do nothing
        }

        /// <summary>
        /// Raised when configuration has been loaded or refreshed.
        /// </summary>
        public ManualResetEventSlim ConfigurationLoadedEvent => this.agentServiceSettings.ConfigurationLoadedEvent;

        /// <summary>
        ///     Start the service.
        /// </summary>
        public void Start()
        {
            // Only failures that occur while scheduling the startup task or waiting for SENS
            // registration are caught by this block.
            try
            {
                // LongRunning asks the default scheduler for a dedicated thread, so startup runs
                // off the caller's thread; exceptions inside RunAgentHostServiceTask are handled
                // there and never reach this try.
                Task.Factory.StartNew(this.RunAgentHostServiceTask, TaskCreationOptions.LongRunning);
                // This class never sets the SENS event itself. Start waits up to 20000 ms (20
                // seconds) for it, then only logs if it is still unset, and startup continues in
                // the background either way.
                this.agentServiceSettings.SensRegistrationCompletedEvt.Wait(20000);
                // IsSet is checked after the wait, so a registration that completes right at the
                // timeout still counts as a success.
                if (!this.agentServiceSettings.SensRegistrationCompletedEvt.IsSet)
                    this.logger.AddException(MiscUtils.GetCodePath(), "UPM Sens Provider registration failed!");
            }
            catch (Exception ex)
            {
                // Logs only the exception message; Start returns normally, so the host never sees
                // a startup exception.
                this.logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        ///     Stop the service.
        /// </summary>
        public void Stop()
        {
            // Becomes true only if every stop step returns without throwing; the finally block
            // uses it to choose between the success event and the error entry.
            var execCompleted = false;
            try
            {
                // Set before any worker stops, so configuration-change handlers that fire during
                // shutdown skip their restarts.
                this.serviceStoppingEvent.Set();
                // The stop helpers use null-conditional calls, so workers that startup never
                // reached, because it failed or is still running, are skipped instead of throwing.
                this.StopProfileContainerController();
                this.StopElevationEngineController();
                // The consumer-side and enforcement workers stop next, ahead of the monitors that
                // feed them.
                this.StopLocalDatabaseCleanser();
                this.StopLocalDataUploader();
                this.StopStatisticsUpdater();
                this.StopUsvAndAutologonController();
                this.StopObrotroUpmConfigurationController();
                this.StopUpmConfigurationStatusCheckController();
                this.StopVmwarePersonaConfigurationController();
                this.StopMemoryOptimizationController();
                this.StopCpuOptimizationController();
                this.StopCpuBehaviorHistoryController();
                // The process monitors stop after the optimization and CPU behavior controllers
                // and before the system monitoring pair.
                this.StopProcessMonitors();
                this.StopSystemMonitoringControllers();
                this.StopProcessCreationMonitor();
                // The database writer stops immediately before the local database connection is
                // closed, so it is not writing when the connection closes.
                this.StopLocalDatabaseWriter();
                // CloseLocalDatabase logs its own failures, so a close error does not abort the
                // remaining steps.
                this.CloseLocalDatabase();
                this.StopLocalCacheSync();
                this.StopSensMonitoring();
                // StopMultiSessionOptimization also catches its own exceptions; the other helpers
                // let exceptions propagate and end the sequence at that point.
                this.StopMultiSessionOptimization();
                this.StopRegistryConfigurationMonitor();
                // The configuration monitor stops late in the sequence, but its handlers already
                // return early because the stopping event was set first.
                this.StopConfigurationMonitor();
                this.StopObrotroOptimizerController();
                this.StopExecutableTaskController();
                // Reached only when no step threw.
                execCompleted = true;
            }
            catch (Exception ex)
            {
                // An exception here skips every remaining stop step; the workers after the failing
                // one are left running.
                this.logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                // Setting ConfigurationLoadedEvent on failure releases any thread still waiting on
                // it, which covers a stop that happens before startup reached that point.
                if (!ConfigurationLoadedEvent.IsSet)
                    ConfigurationLoadedEvent.Set();
            }
            finally
            {
                // Runs on both paths, so every Stop call produces exactly one completion or
                // failure log entry.
                if (execCompleted)
                    this.logger.AddEvent(MiscUtils.GetCodePath(), "The Dravenor Agent Host Service stop command has completed successfully.");
                else
                    this.logger.AddException(MiscUtils.GetCodePath(), "The Dravenor Host Service stop command has failed or completed with errors.");
            }
        }

        /// <summary>
        ///     Reads and stores the settings present in the configuration manager database.
        /// </summary>
        /// <returns>Critical errors found reading the configuration manager database.</returns>
        public bool RefreshAgentHostConfiguration(out string message)
        {
            // Returns the configuration monitor's own result and message on success, or false with
            // a built message on exception.
            try
            {
                // Re-reads registry configuration into the shared settings before passing the
                // central refresh to the configuration monitor, the same order
                // RunAgentHostServiceTask uses.
                this.ReadRegistryConfiguration();
                // The out message is assigned by the configuration monitor on this path.
                return this.configurationMonitor.RefreshAgentHostConfiguration(out message);
            }
            catch (Exception ex)
            {
                // The catch assigns message itself, so callers get a non-null explanation even
                // when the refresh throws.
                message = "Could not refresh agent configuration - " + ex.Message;
                this.logger.AddException(MiscUtils.GetCodePath(), message);
                // Returning false keeps the caller's boolean contract instead of rethrowing.
                return false;
            }
        }

        /// <summary>
        /// The agent local cache synchronize
        /// </summary>
        /// <param name="report">
        /// The report.
        /// </param>
        public bool SynchonizeLocalCache(out string report) => this.localCacheSync.SynchonizeData(out report);

        /// <summary>
        /// Uploads local data.
        /// </summary>
        /// <param name="report">
        /// The report.
        /// </param>
        public bool UploadLocalData(out string report) => this.localDataUploader.UploadLocalData(out report);

        /// <summary>
        /// Cleanup the Dravenor related settings of the UPM policies.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public bool ResetObrotroUpmsettings(out string message) => this.obrotroUpmConfigurationController.ResetObrotroUpmsettings(out message);

        /// <summary>
        /// Processes the Obrotro Optimizer.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public bool ProcessObrotroOptimizer(out string message) =>
            ObrotroOptimizerController.Instance.ProcessObrotroOptimizer(out message);

        /// <summary>
        /// The process executable task.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="executableTask">
        /// The Executable Task.
        /// </param>
        public bool ProcessExecutableTask(out string message, ExecutableTaskTask executableTask) =>
            ExecutableTaskController.Instance.ProcessingExecutableTask(out message, executableTask);

        /// <summary>
        /// Cleanup the Dravenor related settings of the USV.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public bool ResetMachineUsvSettings(out string message) => this.usvAndAutologonController.ResetUsvSettings(out message);

        /// <summary>
        /// Cleanup the Dravenor related settings of the VMW Persona Mgmt.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public bool ResetVmwarePersonaSettings(out string message) =>
            this.vmwarePersonaConfigurationController.ResetVmwareSettings(out message);

        /// <summary>
        /// Cleanup the UPM configuration status.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public bool ResetUPMConfigurationStatus(out string message) => this.upmConfigurationStatusCheckController.ResetUPMConfigurationStatus(out message);

        /// <summary>
        /// The get profile container monitoring status.
        /// </summary>
        /// <param name="UserSID">
        /// The user sid.
        /// </param>
        /// <param name="volumeguid">
        /// The volumeguid.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        public bool GetProfileContainerMonitoringStatus(string UserSID, string volumeguid, out string message)
        {
            // Startup must already have created the profile container controller, because the
            // field is dereferenced here with no null check; the SID and volume GUID are passed
            // through unchanged.
            if ((this.profileContainerController as ProfileContainerController).UpdateUserProfileContainerDat(UserSID, volumeguid))
            {
                // The boolean from UpdateUserProfileContainerDat alone decides which fixed message
                // and result are returned.
                message = "Profile disk running";
                return true;
            }
            else
            {
                // A false result covers both a disk that is not running and a failed update of its
                // data file.
                message = "Profile Disk is not running or failed to update dat file";
                return false;
            }
        }

        /// <summary>
        /// The Agent host service process task.
        /// </summary>
        private void RunAgentHostServiceTask()
        {
            // Becomes true only if every call below returns without throwing; the finally block
            // logs success or failure from it.
            var execCompleted = false;
            try
            {
                // The profile container controller is started before SENS monitoring because
                // StartSensMonitoring passes it into the SensMonitoring constructor.
                this.StartProfileContainerController();
                // SENS monitoring starts this early; Start waits on the SENS registration event in
                // parallel with these steps.
                this.StartSensMonitoring();
                // The agent key is checked before any database work, because an inaccessible key
                // causes EnsureAgentKey to delete the agent cache and recreate the key.
                this.EnsureAgentKey();
                // Runtime values, including the RDS host flag, are filled in before configuration
                // and the database steps that follow.
                this.InitializeRuntimeValues();
                // Registry configuration is read into the shared settings before the network
                // refresh and the database steps.
                this.ReadRegistryConfiguration();
                this.RefreshNetworkInformation();

                // Filled in by CompareHardwareIdentifiers: true only when an existing local
                // database stores the same hardware identifier as this machine.
                bool isToSqliteMigrate;
                // Example: a stored identifier "ABC" and a current one "abc" compare equal
                // ignoring case, so the existing database is kept and creation is skipped.
                this.CompareHardwareIdentifiers(out isToSqliteMigrate);
                // A false flag covers three cases: no database file, a mismatched identifier after
                // the old file was removed, or a failure during the comparison. Each one leads to
                // creation.
                if (!isToSqliteMigrate)
                    this.CreateLocalServiceDatabase();

                // Runs in both branches; OpenLocalDatabase logs instead of throwing, so startup
                // continues even if the database cannot be opened.
                this.OpenLocalDatabase();

                // Broker and cache data are retrieved only when the integrity check passes;
                // otherwise the step is skipped and the ConfigurationLoadedEvent below is still
                // set.
                if (this.agentServiceConfigurationHelper.CheckDataSourcesIntegrity())
                    this.RetrieveBrokerAndCacheData();

                // Set after configuration is read and before any worker starts, so waiters are
                // released even if a later start step throws; if an earlier step throws, it is not
                // set here.
                this.agentServiceSettings.ConfigurationLoadedEvent.Set();

                // Group policies are applied once at this point; UpdateComputerGroupPolicies reads
                // the ConnectivityState that RetrieveBrokerAndCacheData may have just set.
                this.UpdateComputerGroupPolicies();
                // The injected cache sync starts first among the workers, followed by the database
                // writer and then the monitoring producers and consumers.
                this.StartLocalCacheSync();
                this.StartLocalDatabaseWriter();
                this.StartSystemMonitoringControllers();
                this.StartProcessMonitors();
                // History is loaded after the process monitors start and before the CPU and memory
                // optimization controllers are created.
                this.LoadOptimizationHistory();
                this.StartCpuOptimizationController();
                this.StartMemoryOptimizationController();
                this.StartObrotroOptimizerController();
                this.StartExecutableTaskController();
                this.StartCpuBehaviorHistoryController();
                this.StartProcessCreationMonitor();
                this.StartRegistryConfigurationMonitor();
                // The configuration monitor's handlers are attached here, after the process
                // creation monitor, the system monitoring pair and the cache sync that they
                // restart have started.
                this.StartConfigurationMonitor();
                this.StartObrotroUpmConfigurationController();
                this.StartUpmConfigurationStatusCheckController();
                this.StartVmwarePersonaConfigurationController();
                this.StartUsvAndAutologonController();
                this.StartStatisticsUpdater();
                this.StartLocalDataUploader();
                this.StartLocalDatabaseCleanser();
                // The elevation engine controller is the last worker started.
                this.StartElevationEngineController();

                // Most steps above catch and log their own errors, so reaching this line means no
                // step threw, not that every step succeeded.
                execCompleted = true;
            }
            catch (Exception ex)
            {
                // An exception ends the sequence and leaves all later workers uncreated; Stop's
                // null-conditional calls allow for that.
                this.logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            finally
            {
                // Both log entries include the executing assembly's version, read through
                // reflection at log time.
                if (execCompleted)
                    this.logger.AddEvent(MiscUtils.GetCodePath(), $"Agent Host Service - Version {Assembly.GetExecutingAssembly().GetName().Version} - started successfully.");
                else
                    this.logger.AddException(MiscUtils.GetCodePath(), $"Agent Host Service - Version {Assembly.GetExecutingAssembly().GetName().Version} - startup failed or completed with errors.");
            }
        }

        /// <summary>
        /// Each Start helper constructs a new worker from the shared logger and settings, stores it
        /// in its field and then starts it; the matching Stop helper does nothing while the field
        /// is still null.
        /// </summary>
        private void StartProfileContainerController()
        {
            #region Profile Container Controller Hosting

            // Must be assigned before StartSensMonitoring runs, which reads this field.
            this.profileContainerController = new ProfileContainerController(this.logger, this.agentServiceSettings);
            this.profileContainerController.Start();

            #endregion
        }

        /// <summary>
        /// Called first in Stop, before any other worker is stopped.
        /// </summary>
        private void StopProfileContainerController()
        {
            #region Profile Container Controller Hosting

            this.profileContainerController?.Stop();

            #endregion
        }

        /// <summary>
        /// Called last in RunAgentHostServiceTask, after every other worker has started.
        /// </summary>
        private void StartElevationEngineController()
        {
            #region Elevation Engine Controller Hosting

            this.elevationEngineController = new ElevationEngineController(this.logger, this.agentServiceSettings);
            this.elevationEngineController.Start();

            #endregion
        }

        /// <summary>
        /// Called second in Stop, right after the profile container controller.
        /// </summary>
        private void StopElevationEngineController()
        {
            #region Elevation Engine Controller Hosting

            this.elevationEngineController?.Stop();

            #endregion
        }

        /// <summary>
        /// Unlike the other workers, the cleanser also receives configurationDataSourcesHelper.
        /// </summary>
        private void StartLocalDatabaseCleanser()
        {
            #region Local Database Cleanser Controller Hosting

            // Started after the local data uploader, as the second-to-last worker.
            this.localDatabaseCleanser = new LocalDatabaseCleanser(this.logger, this.agentServiceSettings, this.configurationDataSourcesHelper);
            this.localDatabaseCleanser.Start();

            #endregion
        }

        /// <summary>
        /// Stopped third in Stop.
        /// </summary>
        private void StopLocalDatabaseCleanser()
        {
            #region Local Database Cleanser Controller Hosting

            this.localDatabaseCleanser?.Stop();

            #endregion
        }

        /// <summary>
        /// The field is typed as ILocalDataUploader so UploadLocalData can call it directly;
        /// lifecycle calls go through an IBaseWorker cast.
        /// </summary>
        private void StartLocalDataUploader()
        {
            #region Local Data Uploader Controller Hosting

            // UploadLocalData dereferences this field, so it works only after startup reaches this
            // line.
            this.localDataUploader = new LocalDataUploader(this.logger, this.agentServiceSettings);
            ((IBaseWorker)this.localDataUploader).Start();

            #endregion
        }

        /// <summary>
        /// Casting a null reference to an interface yields null, so the null-conditional Stop is
        /// skipped when startup never created the uploader.
        /// </summary>
        private void StopLocalDataUploader()
        {
            #region Local Data Uploader Controller Hosting

            ((IBaseWorker)this.localDataUploader)?.Stop();

            #endregion
        }

        /// <summary>
        /// The process activity monitoring consumer is started here, before StartProcessMonitors
        /// creates the process activity monitor.
        /// </summary>
        private void StartSystemMonitoringControllers()
        {
            #region Process Activity Monitoring Consumer Controller start-up

            this.processActivityMonitoringConsumer = new ProcessActivityMonitoringConsumer(this.logger, this.agentServiceSettings);
            this.processActivityMonitoringConsumer.Start();

            #endregion

            #region System Monitoring/System Monitoring Consumer Controllers start-up

            // The system monitoring controller starts before its consumer;
            // OnSystemMonitoringSamplingDelayChanged restarts both in the same order.
            this.systemMonitoringController = new SystemMonitoringController(this.logger, this.agentServiceSettings);
            this.systemMonitoringController.Start();

            this.systemMonitoringConsumer = new SystemMonitoringConsumer(this.logger, this.agentServiceSettings);
            this.systemMonitoringConsumer.Start();

            #endregion
        }

        /// <summary>
        /// Stops the three workers in the reverse of their start order.
        /// </summary>
        private void StopSystemMonitoringControllers()
        {
            #region System Monitoring/System Monitoring Consumer Controllers shut-down

            // The consumer stops before the controller that feeds it.
            this.systemMonitoringConsumer?.Stop();
            this.systemMonitoringController?.Stop();
            this.processActivityMonitoringConsumer?.Stop();

            #endregion
        }

        /// <summary>
        /// Started after the enforcement controllers and before the uploader and cleanser.
        /// </summary>
        private void StartStatisticsUpdater()
        {
            #region Agent Statistics Updater Controller Hosting

            this.statisticsUpdater = new StatisticsUpdater(this.logger, this.agentServiceSettings);
            this.statisticsUpdater.Start();

            #endregion
        }

        /// <summary>
        /// Stopped after the uploader and before the USV and autologon controller.
        /// </summary>
        private void StopStatisticsUpdater()
        {
            #region Agent Statistics Updater Controller Hosting

            this.statisticsUpdater?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates the USV and autologon controller near the end of startup.
        /// </summary>
        private void StartUsvAndAutologonController()
        {
            #region USV and Autologon registry settings monitor/enforcement start-up

            // This same instance handles ResetMachineUsvSettings and is restarted by
            // OnAgentSqlSettingsRefreshDelayChanged.
            this.usvAndAutologonController = new UsvAndAutologonController(this.logger, this.agentServiceSettings);
            this.usvAndAutologonController.Start();

            #endregion
        }

        /// <summary>
        /// Stopped before the UPM configuration controller.
        /// </summary>
        private void StopUsvAndAutologonController()
        {
            #region USV and Autologon registry settings monitor/enforcement shut-down

            this.usvAndAutologonController?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates the UPM configuration controller right after the configuration monitor starts.
        /// </summary>
        private void StartObrotroUpmConfigurationController()
        {
            #region Obrotro UPM configuration setting monitor/enforcement start-up

            // This instance handles ResetObrotroUpmsettings and is restarted by
            // OnAgentSqlSettingsRefreshDelayChanged.
            this.obrotroUpmConfigurationController = new ObrotroUpmConfigurationController(this.logger, this.agentServiceSettings);
            this.obrotroUpmConfigurationController.Start();

            #endregion
        }

        /// <summary>
        /// Stopped right after the USV and autologon controller.
        /// </summary>
        private void StopObrotroUpmConfigurationController()
        {
            #region Obrotro UPM configuration setting monitor/enforcement shut-down

            this.obrotroUpmConfigurationController?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates the UPM status check controller immediately after the UPM configuration
        /// controller.
        /// </summary>
        private void StartUpmConfigurationStatusCheckController()
        {
            #region Upm configuration status check setting monitor/enforcement start-up

            // This instance handles ResetUPMConfigurationStatus.
            this.upmConfigurationStatusCheckController = new UPMConfigurationStatusCheckController(this.logger, this.agentServiceSettings);
            this.upmConfigurationStatusCheckController.Start();

            #endregion
        }

        /// <summary>
        /// Stopped after the UPM configuration controller and before the persona configuration
        /// controller.
        /// </summary>
        private void StopUpmConfigurationStatusCheckController()
        {
            #region Upm configuration status check setting monitor/enforcement shut-down

            this.upmConfigurationStatusCheckController?.Stop();

            #endregion
        }

        /// <summary>
        /// The optimizer controller is a singleton reached through Instance, so
        /// ProcessObrotroOptimizer calls the same object this helper starts, with no field
        /// involved.
        /// </summary>
        private void StartObrotroOptimizerController()
        {
            #region Obrotro Optimizer Controller Hosting

            // Started between the memory optimization controller and the executable task
            // controller.
            ObrotroOptimizerController.Instance.Start();

            #endregion
        }

        /// <summary>
        /// Called second to last in Stop.
        /// </summary>
        private void StopObrotroOptimizerController()
        {
            #region Obrotro Optimizer Controller Hosting

            // The null-conditional guards only against Instance itself returning null.
            ObrotroOptimizerController.Instance?.Stop();

            #endregion
        }

        /// <summary>
        /// Starts the executable task singleton, the same instance ProcessExecutableTask uses.
        /// </summary>
        private void StartExecutableTaskController()
        {
            #region Executable Task Controller Hosting

            // Started right after the optimizer singleton.
            ExecutableTaskController.Instance.Start();

            #endregion
        }

        /// <summary>
        /// Called last in Stop.
        /// </summary>
        private void StopExecutableTaskController()
        {
            #region Executable Task Controller Hosting

            ExecutableTaskController.Instance?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates the persona configuration controller after the UPM status check controller.
        /// </summary>
        private void StartVmwarePersonaConfigurationController()
        {
            #region VMware Persona Configuration monitor/enforcement start-up

            // This instance handles ResetVmwarePersonaSettings.
            this.vmwarePersonaConfigurationController = new VmwarePersonaConfigurationController(this.logger, this.agentServiceSettings);
            this.vmwarePersonaConfigurationController.Start();

            #endregion
        }

        /// <summary>
        /// Stopped after the UPM status check controller.
        /// </summary>
        private void StopVmwarePersonaConfigurationController()
        {
            #region VMware Persona Configuration monitor/enforcement shut-down

            this.vmwarePersonaConfigurationController?.Stop();

            #endregion
        }

        /// <summary>
        /// The handlers are attached with +=; this method is called once per startup, from
        /// RunAgentHostServiceTask.
        /// </summary>
        private void StartConfigurationMonitor()
        {
            #region Configuration Monitor Hosting

            // The handlers are attached before the monitor starts, so events raised as soon as it
            // runs are already delivered.
            this.configurationMonitor.CpuClampingConfigurationChanged += this.OnCpuClampingConfigurationChanged;
            // ConfigurationRefreshed is attached to a handler with an empty body.
            this.configurationMonitor.ConfigurationRefreshed += this.OnConfigurationRefreshed;
            this.configurationMonitor.AgentSqlSettingsRefreshDelayChanged += this.OnAgentSqlSettingsRefreshDelayChanged;
            this.configurationMonitor.AgentCacheRefreshDelayChanged += this.OnAgentCacheRefreshDelayChanged;
            this.configurationMonitor.SystemMonitoringSamplingDelayChanged += this.OnSystemMonitoringSamplingDelayChanged;
            ((IBaseWorker)this.configurationMonitor).Start();

            #endregion
        }

        /// <summary>
        /// The configuration monitor is injected, so its field is set from construction; the
        /// null-conditional covers a null passed to the constructor.
        /// </summary>
        private void StopConfigurationMonitor()
        {
            #region Configuration Monitor Hosting

            ((IBaseWorker)this.configurationMonitor)?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates the registry configuration monitor just before the configuration monitor.
        /// </summary>
        private void StartRegistryConfigurationMonitor()
        {
            #region Registry Configuration Monitor Hosting

            // Built from the shared logger and settings like the other workers.
            this.registryConfigurationMonitor = new RegistryConfigurationMonitor(this.logger, this.agentServiceSettings);
            this.registryConfigurationMonitor.Start();

            #endregion
        }

        /// <summary>
        /// Stopped just before the configuration monitor.
        /// </summary>
        private void StopRegistryConfigurationMonitor()
        {
            #region Registry Configuration Monitor Hosting

            this.registryConfigurationMonitor?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates the monitor that OnCpuClampingConfigurationChanged restarts.
        /// </summary>
        private void StartProcessCreationMonitor()
        {
            // Assigned before StartConfigurationMonitor subscribes that handler.
            this.processCreationMonitor = new ProcessCreationMonitor(this.logger, this.agentServiceSettings);
            this.processCreationMonitor.Start();
        }

        /// <summary>
        /// Stopped after the system monitoring controllers and before the database writer.
        /// </summary>
        private void StopProcessCreationMonitor()
        {
            this.processCreationMonitor?.Stop();
        }

        /// <summary>
        /// Creates the memory optimization controller after the CPU optimization controller.
        /// </summary>
        private void StartMemoryOptimizationController()
        {
            #region Memory Optimization Controller Hosting

            // Started after the optimization history has been loaded.
            this.memoryOptimizationController = new MemoryOptimizationController(this.logger, this.agentServiceSettings);
            this.memoryOptimizationController.Start();

            #endregion
        }

        /// <summary>
        /// Stopped before the CPU optimization controller.
        /// </summary>
        private void StopMemoryOptimizationController()
        {
            #region Memory Optimization Controller Hosting

            this.memoryOptimizationController?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates the CPU optimization controller right after the optimization history load.
        /// </summary>
        private void StartCpuOptimizationController()
        {
            #region CPU Optimization Controller Hosting

            // Started before the memory optimization controller.
            this.cpuOptimizationController = new CpuOptimizationController(this.logger, this.agentServiceSettings);
            this.cpuOptimizationController.Start();

            #endregion
        }

        /// <summary>
        /// Stopped after the memory optimization controller.
        /// </summary>
        private void StopCpuOptimizationController()
        {
            #region CPU Optimization Controller Hosting

            this.cpuOptimizationController?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates the CPU behavior history controller after the executable task controller.
        /// </summary>
        private void StartCpuBehaviorHistoryController()
        {
            #region CPU Behavior History Controller Hosting

            // Started before the process creation monitor.
            this.cpuBehaviorHistoryController = new CpuBehaviorHistoryController(this.logger, this.agentServiceSettings);
            this.cpuBehaviorHistoryController.Start();

            #endregion
        }

        /// <summary>
        /// Stopped just before the process monitors.
        /// </summary>
        private void StopCpuBehaviorHistoryController()
        {
            #region CPU Behavior History Controller Hosting

            this.cpuBehaviorHistoryController?.Stop();

            #endregion
        }

        /// <summary>
        /// Starts three monitors in a fixed order: process activity, process CPU, then CPU usage
        /// history.
        /// </summary>
        private void StartProcessMonitors()
        {
            #region Process Activity/Cpu/Cpu History Monitor Controllers Start-up

            // Its consumer already runs, started in StartSystemMonitoringControllers.
            this.processActivityMonitor = new ProcessActivityMonitor(this.logger, this.agentServiceSettings);
            this.processActivityMonitor.Start();
            this.processCpuMonitor = new ProcessCpuMonitor(this.logger, this.agentServiceSettings);
            this.processCpuMonitor.Start();
            this.processCpuUsageHistoryMonitor = new ProcessCpuUsageHistoryMonitor(this.logger, this.agentServiceSettings);
            this.processCpuUsageHistoryMonitor.Start();

            #endregion
        }

        /// <summary>
        /// Stops the three monitors in the reverse of their start order.
        /// </summary>
        private void StopProcessMonitors()
        {
            #region Process Activity/Cpu/Cpu History Monitor Controllers Shut-down

            // The CPU usage history monitor stops first, before the CPU and activity monitors.
            this.processCpuUsageHistoryMonitor?.Stop();

            this.processCpuMonitor?.Stop();
            this.processActivityMonitor?.Stop();

            #endregion
        }

        /// <summary>
        /// localCacheSync is injected and never recreated, so Start runs on the
        /// constructor-supplied instance, the same object SynchonizeLocalCache and
        /// OnAgentCacheRefreshDelayChanged use.
        /// </summary>
        private void StartLocalCacheSync()
        {
            #region Cache Sync Controller Hosting

            // The first worker started after ConfigurationLoadedEvent is set.
            this.localCacheSync.Start();

            #endregion
        }

        /// <summary>
        /// Stops the injected cache sync controller.
        /// </summary>
        private void StopLocalCacheSync()
        {
            #region Cache Sync Controller Hosting

            // Runs after the local database has been closed.
            this.localCacheSync?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates SENS monitoring, the second worker started.
        /// </summary>
        private void StartSensMonitoring()
        {
            #region Sens Monitor Hosting

            // The as-cast passes null if the field does not hold a ProfileContainerController.
            this.sensMonitoring = new SensMonitoring(this.logger, this.agentServiceSettings, this.profileContainerController as ProfileContainerController);
            this.sensMonitoring.Start();

            #endregion
        }

        /// <summary>
        /// Stops SENS monitoring.
        /// </summary>
        private void StopSensMonitoring()
        {
            #region Sens Monitor Hosting

            // Stopped after the cache sync and before the multisession optimization shutdown.
            this.sensMonitoring?.Stop();

            #endregion
        }

        /// <summary>
        /// Creates the local database writer, started right after the cache sync.
        /// </summary>
        private void StartLocalDatabaseWriter()
        {
            #region Local Database Writer Controller Hosting

            // Started before any monitoring producer or consumer.
            this.localDatabaseWriter = new LocalDatabaseWriter(this.logger, this.agentServiceSettings);
            this.localDatabaseWriter.Start();

            #endregion
        }

        /// <summary>
        /// Called just before CloseLocalDatabase in Stop.
        /// </summary>
        private void StopLocalDatabaseWriter()
        {
            #region Local Database Writer Controller Hosting

            // Stopped after the process creation monitor.
            this.localDatabaseWriter?.Stop();

            #endregion
        }

        /// <summary>
        /// Unlike most stop helpers, this one catches and logs its own exceptions, so a failure
        /// here does not end the remaining steps in Stop.
        /// </summary>
        private void StopMultiSessionOptimization()
        {
            #region Multisession Optimization Controller Shut-down

            try
            {
                // The singleton receives the logger and settings at stop time.
                MultiSessionOptimizationController.Instance.StopMultiSessionOptimization(this.logger, this.agentServiceSettings);
            }
            catch (Exception ex)
            {
                this.logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            #endregion
        }

        /// <summary>
        /// Opens the local database and initializes the local mapped account helper.
        /// </summary>
        private void OpenLocalDatabase()
        {
            // Errors are logged and not rethrown, so startup continues even without an open local
            // database.
            try
            {
                // Opened after the create-or-keep decision has been made.
                this.agentServiceHelper.OpenSqliteLocalDatabase();
                // The mapped-account helper is initialized only if opening the database did not
                // throw first.
                AgentLocalMappedAccountHelper.Initialize(new CvadLocalMappedAccountHelper(this.logger, this.agentServiceSettings));
            }
            catch (Exception ex)
            {
                // Only the message is logged.
                this.logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Closes the local database connection.
        /// </summary>
        private void CloseLocalDatabase()
        {
            #region Sqlite local database connection shut-down

            // Errors are logged so that Stop goes on to the cache sync and later steps.
            try
            {
                // Closes LocalDataRepository, a different settings property from the
                // DataRepository closed at the end of RetrieveBrokerAndCacheData.
                this.agentServiceSettings.LocalDataRepository.CloseDataRepositoryConnection();
            }
            catch (Exception ex)
            {
                this.logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            #endregion
        }

        /// <summary>
        /// Ensures the agent key is accessible.
        /// </summary>
        private void EnsureAgentKey()
        {
            // Nothing is touched when the key is accessible; the remove-and-recreate path runs
            // only when it is not.
            try
            {
                // When the key is inaccessible, the old key is removed, then the agent cache, and
                // only then is a new key created.
                if (!RSAEncryptionHelper.IsAgentKeyAccessible)
                {
                    this.logger.AddWarning(MiscUtils.GetFuncName("InitializeAgentExecutionAsync"),
                        "Agent key is not accessible, recreating it and removing the Agent cache...");

                    #region Recreate the agent key and remove agent cache

                    // Removal comes before creation, so a new key is never created alongside the
                    // old one.
                    RSAEncryptionHelper.RemoveAgentKey();
                    AgentSqliteHelper.Instance.RemoveAgentCache();

                    // Created last, after the cache has been emptied.
                    RSAEncryptionHelper.CreateAgentKey();

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // A failure at any step, including one between removal and re-creation, is logged
                // with the full exception text and not rethrown.
                this.logger.AddException(MiscUtils.GetFuncName("InitializeAgentExecutionAsync"),
                    $"Error encountered during the ensure Agent RSA Key Cng operation \nException : {ex}");
            }
        }

        /// <summary>
        /// Sets the RDS host flag and then retrieves agent properties into the shared runtime
        /// values.
        /// </summary>
        private void InitializeRuntimeValues()
        {
            #region Runtime Values

            try
            {
                // If IsRdsHost throws, the flag keeps whatever value it already had; the property
                // retrieval below still runs.
                this.agentServiceSettings.RuntimeValues.IsRdsHost = SystemHelper.IsRdsHost();
            }
            catch (Exception ex)
            {
                this.logger.AddException(MiscUtils.GetCodePath(),
                    $"Unable to get Server MultiUser Mode! \n{ex.Message}");
            }

            // Runs whether or not the RDS host check succeeded.
            this.agentServiceConfigurationHelper.TryRetrieveAgentProperties();

            #endregion
        }

        /// <summary>
        /// Loads optimization history into the controller created in the constructor.
        /// </summary>
        private void LoadOptimizationHistory()
        {
            #region Refresh OptimizationHistory data.

            // Called once during startup, before the optimization controllers start.
            this.optimizationHistoryController.LoadHistoryData();

            #endregion
        }

        /// <summary>
        /// Reads central configuration from the broker or, failing that, from the agent cache, and
        /// enqueues the current instance statistic.
        /// </summary>
        private void RetrieveBrokerAndCacheData()
        {
            #region Retrieve broker and cache data

            // The broker client, cache provider and last sync time are handled outside the try, so
            // a throw here reaches RunAgentHostServiceTask and ends startup before
            // ConfigurationLoadedEvent is set.
            var broker = new AgentBrokerClient(this.logger);
            // The cache provider is scoped to the site identifier in the runtime values.
            var cache = AgentSqliteHelper.Instance.CreateCacheDataProvider(this.agentServiceSettings.RuntimeValues.SiteId);

            // The last sync time is read from the agent cache before any connection is opened.
            this.agentServiceSettings.RuntimeValues.LastSynchronizationTime = AgentSqliteHelper.Instance.GetAgentCacheLastSyncTime();

            try
            {
                #region Open the database connection accessors

                // Reachability only decides ConnectivityState; OpenDataConnection below is called
                // whatever the result.
                var isBrokerSvcReachable = this.configurationDataSourcesHelper.CheckBrokerSvcConnection(this.agentServiceSettings.BrokerSvcName,
                    this.agentServiceSettings.BrokerSvcPort,
                    this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode, false);
                // UpdateComputerGroupPolicies later reads this value to decide whether to try the
                // broker.
                this.agentServiceSettings.RuntimeValues.ConnectivityState = isBrokerSvcReachable
                    ? ConnectivityState.Connected
                    : ConnectivityState.Disconnected;
                // Opens the broker and the cache; either, both or neither may end up open.
                this.agentServiceHelper.OpenDataConnection(broker, cache);

                #endregion

                // Central configuration is read when either source opened, so an offline agent can
                // work from the cache; with neither open, only the statistic is enqueued.
                if (broker.IsOpened || cache.IsOpened)
                {
                    #region Update configuration set, read configuration and update the agent registration

                    // The configuration set is updated only from a live broker, never from the
                    // cache.
                    if (broker.IsOpened)
                    {
                        this.agentServiceConfigurationHelper.UpdateConfigurationSet(broker);
                    }

                    // Central configuration is read and reported whichever source is open.
                    this.agentServiceConfigurationHelper.ReadCentralConfiguration();
                    this.agentServiceConfigurationHelper.DoCentralCfgReport();

                    // The registration check also needs a live broker.
                    if (broker.IsOpened)
                    {
                        // Only the Retry state triggers work; every other registration state falls
                        // through the switch.
                        switch (this.agentServiceSettings.RuntimeValues.RegistrationState)
                        {
                            // The agent switch is processed first, then the registration update is
                            // attempted.
                            case AgentRegistrationState.Retry:
                                //Try to update agent registration
                                this.ProcessAgentSwitch(broker);

                                // Uses the same open broker client.
                                this.agentServiceConfigurationHelper.TryUpdateAgentRegistration(broker);
                                break;
                        }
                    }

                    #endregion

                    #region Retrieve assigned applications and custom tasks, update agent statistic, process agent hierarchy control

                    // ProcessAgentHierarchyControl logs its own errors, so the statistic below is
                    // still enqueued.
                    this.ProcessAgentHierarchyControl();

                    #endregion
                }

                #region Enqueue the agent instance statistic

                // Enqueued even when neither source opened; the statistic is wrapped in a
                // StrongBox before it goes on the statistics queue.
                this.agentServiceSettings.SessionsMonitoringValues.StatisticsQueue.Enqueue(
                    new StrongBox<object>(this.agentServiceConfigurationHelper.GetCurrentInstanceAgentStatistic()));

                #endregion

                #region Close the local database connections

                // If an earlier step in this try threw, this close is skipped.
                this.agentServiceSettings.DataRepository.CloseDataRepositoryConnection();

                #endregion
            }
            catch (Exception ex)
            {
                // Logs only the message; startup continues to ConfigurationLoadedEvent.
                this.logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

            #endregion
        }

        /// <summary>
        /// Called both during startup and from RefreshAgentHostConfiguration.
        /// </summary>
        private void ReadRegistryConfiguration()
        {
            // Reads the registry configuration and then reports it.
            this.agentServiceConfigurationHelper.ReadRegistryConfig();
            this.agentServiceConfigurationHelper.DoCfgReport();
        }

        /// <summary>
        /// Refreshes network information during startup, after the registry read.
        /// </summary>
        private void RefreshNetworkInformation()
        {
            this.agentServiceConfigurationHelper.TryRefreshNetworkInformation();
        }

        private void EnsureLocalCacheDatabase()
        {
            #region Create the SQLite local database instance

            if (!this.configurationDataSourcesHelper.CheckCacheExistence(this.agentServiceSettings.RuntimeValues.ComponentsPath) &&
                !this.configurationDataSourcesHelper.CreateLocalCacheDatabase(this.agentServiceSettings.RuntimeValues.ComponentsPath))
                this.logger.AddException(MiscUtils.GetCodePath(), "Unable to open local database file!");

            #endregion
        }

        /// <summary>
        /// Decides whether the existing local database can be kept for this machine.
        /// </summary>
        private void CompareHardwareIdentifiers(out bool isToSqliteMigrate)
        {
            #region Compare the hardware identifiers

            // Starts as false, so every path that does not confirm a match tells the caller to
            // create the database.
            isToSqliteMigrate = false;
            try
            {
                // The current identifier comes from the runtime values.
                var currentHardwareId = this.agentServiceSettings.RuntimeValues.HardwareId;

                // With no local database file, the flag stays false and nothing is removed.
                if (AgentSqliteHelper.Instance.AgentLocalDbExists)
                {
                    // Stays null unless the stored value is read successfully.
                    string hardwareId = null;

                    if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        this.logger.AddEvent(MiscUtils.GetCodePath(),
                            "Local database file found at " + AgentSqliteHelper.Instance.AgentLocalDbFilePath);

                    try
                    {
                        // The stored value is read from the local database's values under the
                        // "hardwareId" key, which CreateLocalServiceDatabase writes.
                        hardwareId = AgentSqliteHelper.Instance.GetAgentSqliteDbLocalValues(AgentSqliteHelper
                            .AgentSqliteDb.LocalDatabase)["hardwareId"];
                    }
                    catch (Exception ex)
                    {
                        // Any failure to read the stored value is treated as an unknown
                        // identifier.
                        this.logger.AddException(MiscUtils.GetCodePath(),
                            "Could not retrieve hardware identifier from service database - " + ex.Message);

                        // A read failure leaves the identifier null, which is then compared like
                        // any other value.
                        hardwareId = null;
                    }

                    // OrdinalIgnoreCase treats two nulls as equal; a null stored value against a
                    // non-null current identifier is a mismatch, so the database is removed.
                    if (!string.Equals(hardwareId, currentHardwareId, StringComparison.OrdinalIgnoreCase))
                    {
                        //The system has been modified and the hardware id is different from the database stored one.
                        this.logger.AddWarning(MiscUtils.GetCodePath(),
                            "Service database hardware identifier " + hardwareId +
                            " does not match this system's identifier " +
                            currentHardwareId + ", removing service database...");

                        #region Recreate the database

                        // After removal the flag stays false, so RunAgentHostServiceTask creates a
                        // fresh database.
                        AgentSqliteHelper.Instance.RemoveAgentLocalDb();

                        #endregion
                    }
                    else
                    {
                        #region Copy key

                        // A matching identifier keeps the existing database, and the caller skips
                        // creation.
                        isToSqliteMigrate = true;

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the comparison leaves the flag false, so creation follows.
                this.logger.AddException(MiscUtils.GetCodePath(),
                    $"Error while comparing service local database identifiers! \n{ex}");
            }

            #endregion
        }

        /// <summary>
        /// Creates the local database folder and database, then records this machine's hardware
        /// identifier in it.
        /// </summary>
        private void CreateLocalServiceDatabase()
        {
            #region Migrate to Sqlite

            try
            {
                // The creation event is logged only in debug mode.
                if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    this.logger.AddEvent(MiscUtils.GetCodePath(), "Creating local service database...");

                // The folder is created before the provider is built and opened.
                AgentSqliteHelper.Instance.CreateAgentLocalDatabasesFolder();

                // Stays false if the provider throws or CreateDatabase reports failure, and then
                // no hardware identifier is written.
                var databaseCreated = false;
                // The using block disposes the provider before the identifier is written through
                // the separate helper call below.
                using (var sqlite = AgentSqliteHelper.Instance.CreateLocalDatabaseProvider())
                {
                    // The argument true is passed to Open unchanged.
                    sqlite.Open(true);
                    // CreateDatabase's result decides both the debug log entry and the identifier
                    // write.
                    databaseCreated = sqlite.CreateDatabase();
                    if (databaseCreated && this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        this.logger.AddEvent(MiscUtils.GetFuncName("CreateDatabase"),
                            "Local service database created.");
                }

                // The identifier is stored only after a successful creation;
                // CompareHardwareIdentifiers reads it back on the next start.
                if (databaseCreated)
                    AgentSqliteHelper.Instance.SetAgentSqliteDbLocalValues(AgentSqliteHelper.AgentSqliteDb.LocalDatabase,
                        new Dictionary<string, string>
                        {
                            ["hardwareId"] = this.agentServiceSettings.RuntimeValues.HardwareId,
                        });
            }
            catch (Exception ex)
            {
                // Failures are logged with the full exception text and not rethrown.
                this.logger.AddException(MiscUtils.GetFuncName("CreateDatabase"),
                    string.Format(
                        "Error encountered during the local service database creation operation \nException : {0}",
                        ex));
            }

            #endregion
        }

        /// <summary>
        /// Updates the computer group policies.
        /// </summary>
        private void UpdateComputerGroupPolicies()
        {
            // Declared outside the try so the finally block can close or dispose whichever source
            // was opened.
            IAgentBrokerHostDataProvider provider = null;
            // Tries a live broker first and falls back to the agent cache, then gives the chosen
            // source to the group policy store.
            try
            {
                // With enforcement disabled this returns early, but the finally block still sets
                // ComputerPolicyProcessedEvent.
                if (!this.agentServiceSettings.GroupPolicyGlobalSettings.EnableGroupPolicyEnforcement)
                    return;
                // The broker is tried only when connected and UseCacheEvenIfOnline is off; when
                // connected with that option on, the method goes straight to the cache.
                if (this.agentServiceSettings.RuntimeValues.ConnectivityState == ConnectivityState.Connected &&
                    !this.agentServiceSettings.ServiceAdvancedOptions.UseCacheEvenIfOnline)
                    try
                    {
                        // The broker proxy creation is logged only in debug mode.
                        if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            this.logger.AddEvent(MiscUtils.GetCodePath(), "Creating a broker proxy...");

                        // The service name and port come from the shared settings.
                        var broker = new AgentBrokerClient(this.logger)
                        {
                            ServiceName = this.agentServiceSettings.BrokerSvcName,
                            ServicePort = this.agentServiceSettings.BrokerSvcPort,
                        };
                        // If Open throws, provider stays null and the cache fallback runs.
                        broker.Open();
                        // The credentials type is logged only in debug mode.
                        if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            this.logger.AddEvent(MiscUtils.GetCodePath(),
                                $"Using {broker.ServiceCredentialsType} credentials type.");

                        // provider is assigned only after Open succeeds.
                        provider = broker;
                    }
                    catch (Exception ex)
                    {
                        // A broker failure is only a warning, which leaves provider null so the
                        // cache is tried next.
                        this.logger.AddWarning(MiscUtils.GetCodePath(), "Normal connection failed: " + ex.Message);
                    }

                // Reached after a broker failure, or directly when the broker was never attempted.
                if (provider == null) // Fallback access to cache
                    try
                    {
                        // An unready cache is turned into an exception so it takes the same
                        // warning path as any other cache failure.
                        if (!AgentSqliteHelper.Instance.IsAgentCacheReady)
                            throw new InvalidOperationException("Agent cache is not initialized!");
                        // The fallback to cache is logged only in debug mode.
                        if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            this.logger.AddEvent(MiscUtils.GetCodePath(),
                                "Broker offline, using group policy data from Agent sqlite cache...");

                        // Scoped to the same site identifier that RetrieveBrokerAndCacheData uses.
                        var cache = AgentSqliteHelper.Instance.CreateCacheDataProvider(this.agentServiceSettings.RuntimeValues.SiteId);
                        // The cache is opened before it is assigned as the provider.
                        cache.Open();
                        // In debug mode this entry logs AgentCacheFilePath.
                        if (this.agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            this.logger.AddEvent(MiscUtils.GetCodePath(),
                                "Time of last synchronization: " +
                                AgentSqliteHelper.Instance.AgentCacheFilePath);

                        // provider is assigned only after the cache opened.
                        provider = cache;
                    }
                    catch (Exception ex)
                    {
                        // The cache failure is logged as a warning and leaves provider null.
                        this.logger.AddWarning(MiscUtils.GetCodePath(), "Cache not available: " + ex.Message);
                    }

                // With neither source available the method only warns and returns; the finally
                // block still runs.
                if (provider == null)
                {
                    // Logged as a warning, not an exception.
                    this.logger.AddWarning(MiscUtils.GetCodePath(),
                        "No data source available for Group Policy enforcement.");
                    // The early return still goes through finally.
                    return;
                }

                // The chosen provider, broker or cache, is handed to the group policy store.
                GroupPolicyStore.Instance.ProcessComputerGroupPolicies(provider);
            }
            catch (Exception ex)
            {
                // Errors are logged with the full exception text.
                this.logger.AddException(MiscUtils.GetCodePath(),
                    string.Format("Error encountered while updating the computer group policies instance.;\n{0}", ex));
            }
            finally
            {
                // Set on every path, including the early returns and exceptions, so anything
                // waiting on computer policy processing is released.
                GroupPolicyStore.Instance.ComputerPolicyProcessedEvent.Set();
                // Cleanup runs only when a source was actually opened.
                if (provider != null)
                {
                    // A broker is closed and then disposed if it implements IDisposable; a cache
                    // provider only gets the dispose call, and any error during cleanup is
                    // ignored.
                    try
                    {
                        (provider as AgentBrokerClient)?.Close();
                        (provider as IDisposable)?.Dispose();
                    }
                    catch
                    {
                        // ignored
                    }

                    // Clears the local reference after cleanup.
                    provider = null;
                }
            }
        }

        /// <summary>
        /// Called only from the Retry branch in RetrieveBrokerAndCacheData, with the open broker.
        /// </summary>
        private void ProcessAgentSwitch(IAgentBrokerHostDataProvider broker)
        {
            #region Process agent switch

            // Errors are logged and not rethrown, so TryUpdateAgentRegistration still runs
            // afterwards.
            try
            {
                // A cloud agent skips the switch; any other agent passes it to the singleton
                // switch helper with the open broker.
                if (VuemValues.IsCloudAgent)
                {
                    //Do not perform agent switch while the cloud agent is the permanent agent
                }
                else
                    AgentSwitchHelper.Instance.ProcessAgentSwitch(broker);
            }
            catch (Exception ex)
            {
                // Logged with the full exception text.
                this.logger.AddException(MiscUtils.GetCodePath(),
                    string.Format("Error encountered while processing the agent switching.;\n{0}", ex));
            }

            #endregion
        }

        /// <summary>
        /// Runs only when the broker or the cache opened in RetrieveBrokerAndCacheData.
        /// </summary>
        private void ProcessAgentHierarchyControl()
        {
            // Errors are logged so the caller can still enqueue the statistic.
            try
            {
                // The singleton helper does the hierarchy work.
                AgentProcessHierarchyControlHelper.Instance.ProcessAgentHierarchyControl();
            }
            catch (Exception ex)
            {
                // Logged with the full exception text.
                this.logger.AddException(MiscUtils.GetCodePath(),
                    string.Format("Error encountered while processing the agent hierarchy control.;\n{0}", ex));
            }
        }
    }
}
