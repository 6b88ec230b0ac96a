/*
 * Reacts to process-start events by applying configured and heuristic CPU priority, I/O priority,
 * affinity, clamping and working-set settings to each new process, and records session logon
 * milestones when specific processes start. InternalRun attaches eight handlers to one
 * ProcessStartEventSubscriber and starts the CPU limiter when clamping is enabled. It then makes a
 * single pass over the processes already running and blocks on the cancellation token before
 * detaching everything. Each handler normalizes the process name through OptimizationHelpers and
 * applies its own checks. Actual changes are handed to controller objects on long-running tasks,
 * so handlers return without waiting for them. Session timings go into the shared
 * SessionsMonitoringValues and are queued as statistics and removed at a milestone chosen by
 * process name, OS version and launch settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dravenor.Agents.Configuration;
using Dravenor.Native_APIs_Helpers.ProcessMgmt;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Utils;
using Dravenor.Common.Data.Agent;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Optimization.Controllers {

    /// <summary>
    /// Worker whose run loop is driven through BaseWorker with a cancellation token. All helpers
    /// are protected so subclasses can reuse them, and SetProcessWorkingSet is virtual so a
    /// subclass can replace how working-set changes are applied.
    /// </summary>
    public class ProcessCreationMonitor : BaseWorker {

        /// <summary>
        /// Owned by this worker. It is started and stopped in InternalRun only when clamping is
        /// enabled and disposed in Dispose. Both the startup pass and ClampingMonitor add
        /// ProcessWatcher entries to it.
        /// </summary>
        private readonly CpuLimiter _cpuLimiter;
        /// <summary>
        /// Single event source for all eight handlers. Every start event reaches every handler, and
        /// each handler applies its own filters.
        /// </summary>
        private readonly ProcessStartEventSubscriber _processStartEventSubscriber;
        /// <summary>
        /// Read on each event rather than cached, so each handler sees the flags and lists as they
        /// are at that moment. The exception is SessionsMonitoringValues, which is captured once in
        /// the constructor.
        /// </summary>
        private readonly IAgentServiceSettings _dravenorAgentServiceSettings;
        /// <summary>
        /// Per-session timing records. The TryRecord methods write them, and
        /// CommitSessionInformations queues and then removes them.
        /// </summary>
        private readonly SessionsMonitoringValues _sessionsMonitoringValues;
        private readonly OptimizationHelpers _optimizationHelpers;
        /// <summary>
        /// Makes Dispose release the owned components at most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Builds the helpers and owned components but starts nothing. Event subscription and the
        /// limiter start only in InternalRun.
        /// </summary>
        public ProcessCreationMonitor(
            ILogger logger,
            IAgentServiceSettings agentServiceSettings) : base(logger) {

            this._dravenorAgentServiceSettings = agentServiceSettings;
            this._sessionsMonitoringValues = _dravenorAgentServiceSettings.SessionsMonitoringValues;
            // Built from the same settings object, so its lookups agree with the flag checks made
            // in this class.
            this._optimizationHelpers = new OptimizationHelpers(Logger, _dravenorAgentServiceSettings);

            this._processStartEventSubscriber = new ProcessStartEventSubscriber();
            this._cpuLimiter = new CpuLimiter(Logger);


        }

        /// <summary>
        /// Blocks the calling thread until the token is cancelled. Exceptions other than
        /// ThreadAbortException are logged by message only, and execution then continues to the
        /// cleanup after the try. That cleanup calls Unsubscribe and stops the limiter even when
        /// setup failed partway.
        /// </summary>
        protected override void InternalRun(CancellationToken token) {

            try {

                //Events Subscription
                _processStartEventSubscriber.ProcessStarted += ClampingMonitor;
                _processStartEventSubscriber.ProcessStarted += IntelligentOptimizationMonitor;
                _processStartEventSubscriber.ProcessStarted += AffinityMonitor;
                _processStartEventSubscriber.ProcessStarted += CpuPriorityMonitor;
                _processStartEventSubscriber.ProcessStarted += IoPriorityMonitor;
                _processStartEventSubscriber.ProcessStarted += SessionMetricsMonitor;
                _processStartEventSubscriber.ProcessStarted += WorkingSetOptimizationMonitor;
                _processStartEventSubscriber.ProcessStarted += DisableChildProcessCPUPriorityInheritance;

                // Called only after all eight handlers are attached, so every delivered event
                // reaches each of them.
                _processStartEventSubscriber.Subscribe();

                //Cpu Limiter
                if (_dravenorAgentServiceSettings.Clamping.ProcessClampingEnabled) {
                    // The clamping flag is read again before Stop after the wait, so the limiter
                    // is stopped on the same condition it was started on.
                    _cpuLimiter.Start();
                }

                // Runs after subscription, so a process starting during this pass can be handled
                // both here and by the event handlers.
                ProcessOptimizationsStartup();

                // Parks this thread until cancellation. Meanwhile all work happens in the event
                // handlers, and detaching them follows only after the wait returns.
                token.WaitHandle.WaitOne();

                //Unsubscribe Events
                _processStartEventSubscriber.ProcessStarted -= ClampingMonitor;
                _processStartEventSubscriber.ProcessStarted -= IntelligentOptimizationMonitor;
                _processStartEventSubscriber.ProcessStarted -= AffinityMonitor;
                _processStartEventSubscriber.ProcessStarted -= CpuPriorityMonitor;
                _processStartEventSubscriber.ProcessStarted -= IoPriorityMonitor;
                _processStartEventSubscriber.ProcessStarted -= SessionMetricsMonitor;
                _processStartEventSubscriber.ProcessStarted -= WorkingSetOptimizationMonitor;
                _processStartEventSubscriber.ProcessStarted -= DisableChildProcessCPUPriorityInheritance;

            }
            catch (ThreadAbortException) {}
            catch (Exception exception) {
                // Only the exception message is logged; the stack trace is not kept.
                Logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }

            //Unsubscribe events (just in case)
            _processStartEventSubscriber.Unsubscribe();

            //Stop Cpu Limiter
            if (_dravenorAgentServiceSettings.Clamping.ProcessClampingEnabled) {
                _cpuLimiter.Stop();
            }

        }

        /// <summary>
        /// On the managed path, disposes the owned subscriber and limiter on the first call only.
        /// Base disposal runs on every call, including repeated ones.
        /// </summary>
        protected override void Dispose(bool disposing) {

            if (!_disposed) {

                if (disposing) {
                    _processStartEventSubscriber.Dispose();
                    _cpuLimiter.Dispose();
                }

                _disposed = true;

            }

            base.Dispose(disposing);

        }

        /// <summary>
        /// Skips the whole pass when none of the five feature flags is on. Otherwise it visits
        /// every process from Process.GetProcesses and runs the five configured-setting checks on
        /// each. Every check filters by short name, so unconfigured processes are left untouched.
        /// Intelligent optimization is not part of this pass.
        /// </summary>
        protected void ProcessOptimizationsStartup() {
            var doOptimization = _dravenorAgentServiceSettings.Clamping.ProcessClampingEnabled ||
                    _dravenorAgentServiceSettings.Affinity.ProcessAffinityEnabled ||
                    _dravenorAgentServiceSettings.IoPriority.ProcessIoPriorityEnabled ||
                    _dravenorAgentServiceSettings.CpuPriority.ProcessCpuPriorityEnabled ||
                    _dravenorAgentServiceSettings.MemoryManagement.MemoryLimitPerApplicationEnabled;
            if (!doOptimization) return;
            Logger.AddWarning(MiscUtils.GetCodePath(), "Doing optimization after service startup");
            foreach (var process in Process.GetProcesses()) {
                ProcessCpuClampingStartup(process);
                ProcessCpuAffinityStartup(process);
                ProcessIoPriorityStartup(process);
                ProcessCpuPriorityStartup(process);
                processWorkingSetStartup(process);
            }
        }

        /// <summary>
        /// Reapplies the configured CPU priority to a process that is already running. It skips
        /// processes missing from the priority configuration and those already at the configured
        /// class, so only mismatches are logged and changed.
        /// </summary>
        protected void ProcessCpuPriorityStartup(Process p) {
            var shortName = _optimizationHelpers.GetProcessShortName(p.ProcessName);
            if (!_optimizationHelpers.IsProcessActivelyPrioritized(shortName)) return;
            var processPriorityClass = _optimizationHelpers.GetConfiguredPriority(shortName);
            if (_optimizationHelpers.IsProcessPrioritySet(p, processPriorityClass)) return;
            Logger.AddWarning(MiscUtils.GetCodePath(), $"Adjusting * {shortName} ({p.Id}) * cpu priority according to configuration");
            SetProcessPriority(shortName, (uint)p.Id, processPriorityClass);
        }

        /// <summary>
        /// Same pattern as the CPU priority check: configured processes whose current I/O priority
        /// differs from the configured class are logged and set.
        /// </summary>
        protected void ProcessIoPriorityStartup(Process p) {
            var shortName = _optimizationHelpers.GetProcessShortName(p.ProcessName);
            if (!_optimizationHelpers.IsProcessIoActivelyPrioritized(shortName)) return;
            var ioPriorityClass = _optimizationHelpers.GetConfiguredIoPriority(shortName);
            if (_optimizationHelpers.IsProcessIoPrioritySet(p, ioPriorityClass)) return;
            Logger.AddWarning(MiscUtils.GetCodePath(), $"Adjusting * {shortName} ({p.Id}) * io priority according to configuration");
            SetProcessIoPriority(shortName, (uint)p.Id, ioPriorityClass);
        }

        /// <summary>
        /// Same pattern for affinity. The configured value is compared with the process's current
        /// affinity first, so only mismatches are changed.
        /// </summary>
        protected void ProcessCpuAffinityStartup(Process p) {
            var shortName = _optimizationHelpers.GetProcessShortName(p.ProcessName);
            if (!_optimizationHelpers.IsProcessAffinityActivelyConfigured(shortName)) return;
            var processAffinity = _optimizationHelpers.GetConfiguredAffinity(shortName);
            if (_optimizationHelpers.IsProcessAffinitySet(p, processAffinity)) return;
            Logger.AddWarning(MiscUtils.GetCodePath(), $"Adjusting * {shortName} ({p.Id}) * affinity according to configuration");
            SetProcessAffinity(shortName, (uint)p.Id, processAffinity);
        }

        /// <summary>
        /// Unlike the other startup checks, this one does not compare current state. Every running
        /// process whose short name is in the clamping list, with clamping enabled, is added to the
        /// limiter's watch list with its configured entry.
        /// </summary>
        protected void ProcessCpuClampingStartup(Process p) {
            var shortName = _optimizationHelpers.GetProcessShortName(p.ProcessName);
            if (!IsProcessActivelyClamped(shortName)) return;
            _cpuLimiter.AddProcessToWatchList(
                new ProcessWatcher(
                    new ProcessExtended(p.Id),
                    _dravenorAgentServiceSettings.Clamping.ProcessClampingList[shortName]));
            Logger.AddWarning(MiscUtils.GetCodePath(), $"Adding * {shortName} ({p.Id}) * to be clamped again");
        }

        /// <summary>
        /// Passes monitoring false, so the working-set routine enforces the configured limits
        /// without first asking whether they differ from the current ones.
        /// </summary>
        protected void processWorkingSetStartup(Process p) {
            var shortName = _optimizationHelpers.GetProcessShortName(p.ProcessName);
            if (!_optimizationHelpers.IsProcessWorkingSetActivelyConfigured(shortName)) return;
            processWorkingSetOptimizations(shortName, (uint)p.Id, false);
        }

        /// <summary>
        /// Gives a newly started process the same watch-list entry as ProcessCpuClampingStartup,
        /// but first skips internal processes. The trace's ProcessId is cast to int for
        /// ProcessExtended, while the other handlers cast it to uint.
        /// </summary>
        protected void ClampingMonitor(dynamic processStartTrace) {
            var normalizedName = _optimizationHelpers.GetProcessShortName(processStartTrace.ProcessName);
            if (_optimizationHelpers.IsInternalProcess(normalizedName)) return;
            if (!_dravenorAgentServiceSettings.Clamping.ProcessClampingEnabled) return;
            if (!_dravenorAgentServiceSettings.Clamping.ProcessClampingList.ContainsKey(normalizedName)) return;
            Logger.AddWarning(MiscUtils.GetCodePath(),
                $"Adding * {normalizedName} ({processStartTrace.ProcessId}) * to be clamped again");
            _cpuLimiter.AddProcessToWatchList(
                new ProcessWatcher(
                    new ProcessExtended((int)processStartTrace.ProcessId),
                    _dravenorAgentServiceSettings.Clamping.ProcessClampingList[normalizedName]));
        }

        /// <summary>
        /// Receives the trace as a dictionary keyed by field name rather than as a dynamic object.
        /// Excluded processes are only logged in debug mode, through the default branch of
        /// LogExclusionFromIntelligentOptimization; nothing is changed for them.
        /// </summary>
        protected void IntelligentOptimizationMonitor(IDictionary<string, dynamic> processStartTrace) {
            var processName = _optimizationHelpers.GetProcessShortName(processStartTrace["ProcessName"]);
            var processId = (uint)processStartTrace["ProcessId"];
            // With user-centric optimization on, the SID comes from the trace's byte array, so the
            // reputation lookups are per user. Otherwise every process shares the universal SID.
            var userSid = _dravenorAgentServiceSettings.EnableUserCentricIntelligentOptimization
                ? UserSidHelper.GetStringSidFromByteArray(processStartTrace["UserSid"])
                : Constants.UniversalUserSid;

            if (!_dravenorAgentServiceSettings.CpuManagement.CpuOptimizationEnabled) return;
            if (_optimizationHelpers.IsInternalProcess(processName)) return;
            if (IsExcludedFromIntelligentOptimization(processId, processName)) {
                LogExclusionFromIntelligentOptimization(processName, processId);
                return;
            }

            // The three passes are independent. Each checks its own enable flag and explicit
            // configuration, so one can act while another returns early.
            ProcessIntelligentCpuOptimization(processId, userSid, processName);
            ProcessIntelligentAffinityOptimization(processId, userSid, processName);
            ProcessIntelligentIoOptimization(processId, userSid, processName);
        }

        /// <summary>
        /// Applies the configured value from ProcessAffinityList on every start of a configured
        /// process. Unlike ProcessCpuAffinityStartup, it does not compare with the current
        /// affinity.
        /// </summary>
        protected void AffinityMonitor(dynamic processStartTrace) {
            var normalizedName = _optimizationHelpers.GetProcessShortName(processStartTrace.ProcessName);
            if (_optimizationHelpers.IsInternalProcess(normalizedName)) return;
            if (!_optimizationHelpers.IsProcessAffinityActivelyConfigured(normalizedName)) return;

            var affinityMask = _dravenorAgentServiceSettings.Affinity.ProcessAffinityList[normalizedName];
            SetProcessAffinity(normalizedName, (uint)processStartTrace.ProcessId, affinityMask);
        }

        /// <summary>
        /// Maps the configured priority name through ProcessUtilities.CpuPriorityValue to a
        /// PriorityClass and applies it, without comparing it to the process's current class.
        /// </summary>
        protected void CpuPriorityMonitor(dynamic processStartTrace) {

            var normalizedName = _optimizationHelpers.GetProcessShortName(
                processStartTrace.ProcessName);
            if (_optimizationHelpers.IsInternalProcess(normalizedName)) return;
            if (!_optimizationHelpers.IsProcessActivelyPrioritized(normalizedName)) return;

            //Does not take in account configured dynamic compensation for clamped Services
            var priorityClass = ProcessUtilities.CpuPriorityValue[
                _dravenorAgentServiceSettings.CpuPriority.ProcessCpuPriorityList[normalizedName]];

            SetProcessPriority(normalizedName, (uint)processStartTrace.ProcessId,
                priorityClass);

        }

        /// <summary>
        /// Parses the configured string with the two-argument Enum.Parse, which is case-sensitive.
        /// It accepts a member name or a number and throws ArgumentException for anything else.
        /// </summary>
        protected void IoPriorityMonitor(dynamic processStartTrace) {

            var normalizedName = _optimizationHelpers.GetProcessShortName(
                processStartTrace.ProcessName);
            if (_optimizationHelpers.IsInternalProcess(normalizedName)) return;
            if (!_optimizationHelpers.IsProcessIoActivelyPrioritized(normalizedName)) return;

            //Does not take in account configured dynamic compensation for clamped Services
            var ioPriorityClass = (ProcessIoPriority)Enum.Parse(typeof(ProcessIoPriority),
                _dravenorAgentServiceSettings.IoPriority.ProcessIoPriorityList[normalizedName]);

            SetProcessIoPriority(normalizedName, (uint)processStartTrace.ProcessId,
                ioPriorityClass);
        }

        /// <summary>
        /// Compares the name against four groups in a fixed order and acts on the first match only.
        /// Agent: record its time, and commit only in a published-resource session without
        /// launch-on-logon. DesktopInitMessenger: commit only in a desktop session on Windows 8 or
        /// later without launch-on-logon. explorer: commit only before Windows 8 without
        /// launch-on-logon. userinit or normalexp: always record and commit. Example: Windows 10,
        /// desktop session, launch-on-logon off gives a commit for DesktopInitMessenger, while
        /// explorer only records.
        /// </summary>
        protected void SessionMetricsMonitor(dynamic processStartTrace) {

            var norm = _optimizationHelpers.GetProcessShortName(processStartTrace.ProcessName);
            var sessionId = processStartTrace.SessionId;
            // Uses the trace's start time, or the current UTC time if that cannot be read.
            var startTime = GetProcessStartTime(processStartTrace);
            var isPublishedResourceSession = IsPublishedResource(sessionId);
            var launchAgentOnLogon = _dravenorAgentServiceSettings.AgentServiceActions.LaunchAgentOnLogon;

            if (IsProcessVuemAgent(norm)) {
                TryRecordVuemAgentStartTime(sessionId, startTime);
                if (isPublishedResourceSession && !launchAgentOnLogon) {
                    // Committing queues the session record and removes it from the shared session
                    // values.
                    CommitSessionInformations(sessionId);
                }
                return;
            }

            if (IsProcessDesktopInitMessenger(norm)) {
                TryRecordDesktopInitMessengerStartup(sessionId, startTime);
                if (!isPublishedResourceSession && IsWindows8OrLater() && !launchAgentOnLogon) {
                    CommitSessionInformations(sessionId);
                }
                return;
            }

            if (IsProcessMicrosoftExplorer(norm)) {
                TryRecordMicrosoftExplorerStartup(sessionId, startTime);
                if (!launchAgentOnLogon && !IsWindows8OrLater()) {
                    CommitSessionInformations(sessionId);
                }
                return;
            }

            if (IsProcessVirtualShell(norm)) {
                TryRecordVirtualShellStartup(sessionId, startTime);
                CommitSessionInformations(sessionId);
            }

        }

        /// <summary>
        /// Skips internal processes and passes monitoring true. The limits are therefore applied
        /// only when IsProcessWorkingSetChanged reports a difference.
        /// </summary>
        protected void WorkingSetOptimizationMonitor(dynamic processStartTrace) {

            var normalizedName = _optimizationHelpers.GetProcessShortName(
                processStartTrace.ProcessName);
            if (_optimizationHelpers.IsInternalProcess(normalizedName)) return;

            processWorkingSetOptimizations(normalizedName, (uint)processStartTrace.ProcessId);
        }

        /// <summary>
        /// Updates the tracked ProcessData for processId in CpuOptimizationValues by copying and
        /// then conditionally replacing it. An unknown id returns with no change. Passing false
        /// clears the flag and keeps the existing timestamp, while true also stamps the current UTC
        /// time.
        /// </summary>
        protected void UpdateProcessPriorirtyFlag(
            uint processId,
            bool optimizedToLowPriority = true) {

            var processes = _dravenorAgentServiceSettings.CpuOptimizationValues;
            ProcessData processItem;

            if (!processes.Processes.TryGetValue(processId, out processItem)) return;

            // The stored instance is never modified; the change is made on a copy.
            var record = (ProcessData)processItem.Clone();

            record.PriorityChangedToIdleOrBelowNormal = optimizedToLowPriority;

            if (optimizedToLowPriority) {
                record.TimeStampToChangePriority = DateTime.UtcNow;
            }

            // Replaces the entry only if the stored value still equals the one read above. If
            // another writer changed it in between, this update is dropped without a retry.
            processes.Processes.TryUpdate(processId, record, processItem);

        }

        /// <summary>
        /// Acts only when both inheritance settings are on, the child is still running, and its
        /// parent is tracked in CpuOptimizationValues under a name listed in
        /// ParentProcessesToDisablePriorityInheritance (ignoring case). If the parent was lowered
        /// to idle or below normal before this handler ran, the child's own tracked flag is
        /// cleared.
        /// </summary>
        protected void DisableChildProcessCPUPriorityInheritance(dynamic processStartTrace) {

            if (!_dravenorAgentServiceSettings.CpuManagement
                    .DisableProcessPriorityInheritanceToggle ||
                !_dravenorAgentServiceSettings.CpuManagement
                    .DisableProcessPriorityInheritance) return;

            ProcessData parentProcessItem;

            // This is the handler's current time, not the trace's start time. Example: a parent
            // lowered at 10:00:00 with the event handled at 10:00:05 passes the comparison below.
            var startTime = DateTime.UtcNow;

            var processId = (uint)processStartTrace.ProcessId;

            string processName = _optimizationHelpers.GetProcessShortName(
                processStartTrace.ProcessName);

            // Returns when the child has already exited by the time the event is handled.
            if (!_optimizationHelpers.IsProcessRunning(processId)) return;

            var parentProcessId = (uint)processStartTrace.ParentProcessId;

            var procs = _dravenorAgentServiceSettings.CpuOptimizationValues;

            if (!procs.Processes.TryGetValue(parentProcessId, out parentProcessItem)) return;

            var parentProcessTimestampToChange = parentProcessItem.TimeStampToChangePriority;

            if (!_dravenorAgentServiceSettings.CpuManagement
                    .ParentProcessesToDisablePriorityInheritance
                    .Contains(parentProcessItem.Name, StringComparer.OrdinalIgnoreCase))
                return;

            if (_dravenorAgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) {
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $"Disabling child CPU Priority inheritance for * {parentProcessItem.Name} -> ({processId}) *");
            }

            if (parentProcessItem.PriorityChangedToIdleOrBelowNormal &&
                parentProcessTimestampToChange < startTime) {

                // Runs on its own long-running task. The handler does not wait for it, and a child
                // that is not tracked is left unchanged there.
                Task.Factory.StartNew(
                    () => UpdateProcessPriorirtyFlag(processId, false),
                    TaskCreationOptions.LongRunning);

            }

        }

        /// <summary>
        /// Skips processes with an explicit priority or clamping configuration. Otherwise the
        /// reputation lookups are tried in order. Not known as bad gives Normal, Bad gives
        /// BelowNormal, ReallyBad gives a debug log only, and ReallyReallyBad gives Idle. When
        /// IsKnownAsBadGuy is true but no level matches, nothing happens.
        /// </summary>
        protected void ProcessIntelligentCpuOptimization(uint processId, string userSid, string processName) {

            //Check if Intelligent Cpu Optimization is enabled & process is not actively prioritized.
            if (!_dravenorAgentServiceSettings.CpuManagement.IntelligentCpuOptimizationEnabled) return;
            if (_optimizationHelpers.IsProcessActivelyPrioritized(processName)) return;
            //If process is configured to be clamped -> Exclusion from Intelligent optimization.
            if (IsProcessActivelyClamped(processName)) return;

            //Intelligent optimization priority class lookup
            if (!_optimizationHelpers.IsKnownAsBadGuy(userSid, processName)) {
                SetProcessPriority(processName, processId, PriorityClass.Normal);
            }
            else if (_optimizationHelpers.IsKnownAsBad(userSid, processName)) {
                SetProcessPriority(processName, processId, PriorityClass.BelowNormal);
            }
            else if (_optimizationHelpers.IsKnownAsReallyBad(userSid, processName)) {
                LogExclusionFromIntelligentOptimization(processName, processId, true);
            }
            else if (_optimizationHelpers.IsKnownAsReallyReallyBad(userSid, processName)) {
                SetProcessPriority(processName, processId, PriorityClass.Idle);
            }

        }

        /// <summary>
        /// Skips processes with explicit affinity or clamping configuration. Any process for which
        /// IsKnownAsBadGuy is true only gets a debug log. Other processes receive
        /// Environment.ProcessorCount as the affinity argument unless IsProcessAffinitySet already
        /// reports that value, for example 8 on a machine with eight logical processors.
        /// </summary>
        protected void ProcessIntelligentAffinityOptimization(uint processId, string userSid, string processName) {

            //Check if Intelligent Cpu Optimization is enabled & process is not actively set.
            if (!_dravenorAgentServiceSettings.CpuManagement.IntelligentCpuOptimizationEnabled) return;
            if (_optimizationHelpers.IsProcessAffinityActivelyConfigured(processName)) return;

            //If process is configured to be clamped -> Exclusion from Intelligent optimization.
            if (IsProcessActivelyClamped(processName)) return;

            if (_optimizationHelpers.IsKnownAsBadGuy(userSid, processName)) {
                LogExclusionFromIntelligentOptimization(processName, processId, true);
                return;
            }

            var processorCount = Environment.ProcessorCount;

            if (_optimizationHelpers.IsProcessAffinitySet(processId, processorCount)) {
                return;
            }

            SetProcessAffinity(processName, processId, processorCount);

        }

        /// <summary>
        /// Not known as bad gives Normal, Bad gives a debug log only, and ReallyBad or
        /// ReallyReallyBad give VeryLow. Unlike the CPU and affinity passes, clamped processes are
        /// not excluded here.
        /// </summary>
        protected void ProcessIntelligentIoOptimization(uint processId, string userSid, string processName) {

            //Check if Intelligent I/o Optimization is enabled & process is not actively prioritized.
            if (!_dravenorAgentServiceSettings.CpuManagement.IntelligentIoOptimizationEnabled) return;
            if (_optimizationHelpers.IsProcessIoActivelyPrioritized(processName)) return;

            if (!_optimizationHelpers.IsKnownAsBadGuy(userSid, processName)) {
                SetProcessIoPriority(processName, processId, ProcessIoPriority.Normal);
            }
            else if (_optimizationHelpers.IsKnownAsBad(userSid, processName)) {
                LogExclusionFromIntelligentOptimization(processName, processId, true);
            }
            else if (_optimizationHelpers.IsKnownAsReallyBad(userSid, processName) ||
                     _optimizationHelpers.IsKnownAsReallyReallyBad(userSid, processName)) {
                SetProcessIoPriority(processName, processId, ProcessIoPriority.VeryLow);
            }

        }

        /// <summary>
        /// True only when clamping is enabled and the name is a key of the clamping list. Matching
        /// follows that dictionary's key comparison.
        /// </summary>
        protected bool IsProcessActivelyClamped(string processName) {
            return _dravenorAgentServiceSettings.Clamping.ProcessClampingEnabled &&
                   _dravenorAgentServiceSettings.Clamping.ProcessClampingList.ContainsKey(
                       processName);
        }

        /// <summary>
        /// A controller is built for this call and run on a long-running task. The returned task is
        /// discarded, so callers neither wait for nor see the bool result.
        /// </summary>
        protected void SetProcessPriority(
            string processName,
            uint processId,
            PriorityClass priority) {

            var controller = new ProcessCpuPriorityController(
                new ProcessData(processId, processName), Logger,
                _dravenorAgentServiceSettings);

            Task<bool>.Factory.StartNew(
                () => controller.SetPriority(priority).SetProcessPriority(),
                TaskCreationOptions.LongRunning);

        }

        /// <summary>
        /// Same fire-and-forget pattern as SetProcessPriority, using the affinity controller.
        /// </summary>
        protected void SetProcessAffinity(
            string processName,
            uint processId,
            int processAffinity) {

            var controller = new ProcessAffinityController(
                new ProcessData(processId, processName), Logger,
                _dravenorAgentServiceSettings);

            Task<bool>.Factory.StartNew(
                () => controller.SetAffinity(processAffinity).SetProcessAffinity(),
                TaskCreationOptions.LongRunning);

        }

        /// <summary>
        /// Same fire-and-forget pattern, using the I/O priority controller.
        /// </summary>
        protected void SetProcessIoPriority(
            string processName,
            uint processId,
            ProcessIoPriority priority) {

            var controller = new ProcessIoPriorityController(
                new ProcessData(processId, processName), Logger,
                _dravenorAgentServiceSettings);

            Task<bool>.Factory.StartNew(
                () => controller.SetPriority(priority).SetProcessIoPriority(),
                TaskCreationOptions.LongRunning);

        }

        /// <summary>
        /// Converts the trace's ProcessStartTime through MiscUtils. If the member is missing,
        /// cannot be cast to Int64, or the conversion throws, the current UTC time is returned
        /// instead.
        /// </summary>
        protected static DateTime GetProcessStartTime(dynamic processStartTrace) {
            try {
                return MiscUtils.ConvertTimePreciseFromInt64(
                    (Int64)processStartTrace.ProcessStartTime);

            }
            catch { }

            return DateTime.UtcNow;

        }

        /// <summary>
        /// Fetches the session record and requires a non-empty user name. In debug mode it logs the
        /// display name, replaces UserName with the mapped identifier, and enqueues the record
        /// wrapped in StrongBox&lt;object&gt;. It then removes the session record. A missing record
        /// or empty name logs a warning and leaves the record in place. Any exception is logged by
        /// message only.
        /// </summary>
        protected void CommitSessionInformations(uint sessionId) {

            try {

                UserStatistic sessionStats;

                if (!_sessionsMonitoringValues.GetSessionInformations(sessionId, out sessionStats)) {
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        $"Can't get session informations for * {sessionId} * to commit to LoginVSI database.");
                    return;
                }

                if (string.IsNullOrEmpty(sessionStats.UserName)) {
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        $"Invalid user name recorded in current session informations for * {sessionId} ({sessionStats.SessionGuid}) * to commit to LoginVSI database.");
                    return;
                }

                if (_dravenorAgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) {
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Session * {sessionId} ({sessionStats.SessionGuid}) * informations successfully captured: username * " +
                        $"{_dravenorAgentServiceSettings.RuntimeValues.GetNameFromItemsNamesDictionary(sessionStats.UserName)} *");
                }


                // The debug log above shows the name from before this replacement.
                sessionStats.UserName = AgentLocalMappedAccountHelper.Instance
                    .TryGetUniversalClaimOidOfLocalAccount(sessionStats.UserName);

                _sessionsMonitoringValues.StatisticsQueue.Enqueue(
                    new StrongBox<object>(sessionStats));

                // Removal comes after the enqueue, so an exception while enqueuing leaves the
                // record in the session values.
                _sessionsMonitoringValues.TryRemoveSessionInformations(sessionId);

            }
            catch (Exception ex) {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }

        }

        /// <summary>
        /// Stores the agent's start time in the session record. The debug log formats it to
        /// milliseconds.
        /// </summary>
        protected void TryRecordVuemAgentStartTime(uint sessionId, DateTime startTime) {

            if (_dravenorAgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    $"Session * {sessionId} * Vuem Agent start time " +
                    $"worth * {startTime.ToString("yyyy-MM-dd HH:mm:ss.fff")} *");
            }

            _sessionsMonitoringValues.TryUpdateSessionInformation(sessionId,
                UserStatisticInfoType.VuemAgentStartTime, startTime);
        }

        protected void TryRecordDesktopInitMessengerStartup(uint sessionId, DateTime startTime) {

            if (_dravenorAgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    $"Session * {sessionId} * DesktopInitMessenger initialization start time " +
                    $"worth * {startTime.ToString("yyyy-MM-dd HH:mm:ss.fff")} *");
            }

            _sessionsMonitoringValues.TryUpdateSessionInformation(sessionId,
                UserStatisticInfoType.DesktopInitMessengerInitializationStartTime, startTime);

        }

        /// <summary>
        /// On non-RDS hosts, explorer's start is written both as the shell start time and as the
        /// shell initialization start time. On RDS hosts only the initialization time is written.
        /// The second debug log prints startTime with default, culture-dependent formatting.
        /// </summary>
        protected void TryRecordMicrosoftExplorerStartup(uint sessionId, DateTime startTime) {

            if (!_dravenorAgentServiceSettings.RuntimeValues.IsRdsHost) {

                if (_dravenorAgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) {
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        $"Session * {sessionId} * Microsoft Explorer shell start time " +
                        $"worth * {startTime.ToString("yyyy-MM-dd HH:mm:ss.fff")} *");
                }

                _sessionsMonitoringValues.TryUpdateSessionInformation(sessionId,
                    UserStatisticInfoType.MicrosoftExplorerShellStartTime, startTime);
            }

            if (_dravenorAgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    $"Session * {sessionId} * Microsoft Explorer start time " +
                    $"worth * {startTime} *");
            }

            _sessionsMonitoringValues.TryUpdateSessionInformation(sessionId,
                UserStatisticInfoType.ShellInitializationStartTime, startTime);


        }

        /// <summary>
        /// Writes MicrosoftExplorerShellStartTime, the same field that
        /// TryRecordMicrosoftExplorerStartup writes on non-RDS hosts.
        /// </summary>
        protected void TryRecordVirtualShellStartup(uint sessionId, DateTime startTime) {

            if (_dravenorAgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) {
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    $"Session * {sessionId} * Microsoft Explorer shell start time " +
                    $"worth * {startTime.ToString("yyyy-MM-dd HH:mm:ss.fff")} *");
            }

            _sessionsMonitoringValues.TryUpdateSessionInformation(sessionId,
                UserStatisticInfoType.MicrosoftExplorerShellStartTime, startTime);

        }

        /// <summary>
        /// Expects the short name from GetProcessShortName. Like the other name checks below, the
        /// comparison ignores case.
        /// </summary>
        protected static bool IsProcessVuemAgent(string processName) {
            return processName.Equals("Vuem.Service.Agent",
                StringComparison.InvariantCultureIgnoreCase) ||
                   processName.Equals("Dravenor.NXTLogonMgr",
                       StringComparison.InvariantCultureIgnoreCase);
        }

        protected static bool IsProcessDesktopInitMessenger(string processName) {
            return processName.Equals("DesktopInitMessenger",
                StringComparison.InvariantCultureIgnoreCase);
        }


        protected static bool IsProcessMicrosoftExplorer(string processName) {
            return processName.Equals("explorer",
                StringComparison.InvariantCultureIgnoreCase);
        }

        protected static bool IsProcessVirtualShell(string processName) {
            return processName.Equals("userinit", StringComparison.InvariantCultureIgnoreCase) ||
                   processName.Equals("normalexp", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Session 0 never counts as published. Any other session counts when RDS reports a
        /// non-empty initial program for it. A failed lookup yields false, so SessionMetricsMonitor
        /// then treats the session as a desktop session.
        /// </summary>
        protected static bool IsPublishedResource(uint sessionId) {
            try {

                return sessionId != 0 &&
                       !string.IsNullOrEmpty(RdsHelper.GetRdsInitialProgram((int)sessionId));
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Reads the configured entry, whose Key is the maximum size in MB and whose Value is the
        /// mode string. Does nothing for unconfigured names.
        /// </summary>
        private void processWorkingSetOptimizations(
            string normalizedName,
            uint processId,
            bool monitoring = true) {

            if (!_optimizationHelpers.IsProcessWorkingSetActivelyConfigured(normalizedName)) return;

            // Starts at 0 and is overwritten either by IsProcessWorkingSetChanged through ref or
            // by GetProcessWorkingSet.
            var minWorkingSetSize = 0;
            var maxWorkingSetSizeInMb =
                _dravenorAgentServiceSettings.MemoryManagement
                    .ProcessWorkingSetList[normalizedName].Key; //MB
            // A configured size of 0 is passed through unchanged; any other value is converted
            // from MB to bytes, e.g. 512 MB gives 512 * 1024 * 1024 = 536870912. The product is
            // computed as long and capped at int.MaxValue, the largest value the int setter takes.
            var maxWorkingSetSize = maxWorkingSetSizeInMb == 0
                ? maxWorkingSetSizeInMb
                : (int)Math.Min((long)maxWorkingSetSizeInMb * 1024 * 1024, int.MaxValue);
            var flags = 0;
            // "soft" (compared ignoring case) selects mode 8 (QUOTA_LIMITS_HARDWS_MAX_DISABLE); any
            // other configured value, including an unknown one, selects mode 4 (MAX_ENABLE, hard).
            var mode =
                string.Equals(_dravenorAgentServiceSettings.MemoryManagement
                        .ProcessWorkingSetList[normalizedName].Value, "soft",
                    StringComparison.OrdinalIgnoreCase)
                    ? 8U
                    : 4U;
            var priority = 0U;

            // With monitoring, the helper decides whether to act and supplies the current minimum
            // and priority bits. The final flags are those bits ORed with the mode.
            if (monitoring) {

                if (
                    _optimizationHelpers.IsProcessWorkingSetChanged(normalizedName, processId,
                        ref minWorkingSetSize, maxWorkingSetSize, mode, out priority)
                ) {

                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        $"Modifying working set of * {normalizedName} ({processId}) * to [ {maxWorkingSetSizeInMb} Mb, {_dravenorAgentServiceSettings.MemoryManagement.ProcessWorkingSetList[normalizedName].Value} ]");

                    SetProcessWorkingSet(normalizedName, processId, minWorkingSetSize,
                        maxWorkingSetSize, priority | mode);
                }
            }
            else {

                // Without monitoring, the current minimum and flags are read directly from the
                // process and applied unconditionally.
                ProcessUtilities.GetProcessWorkingSet(
                    (int)processId, out minWorkingSetSize, out flags,
                    out priority);

                // Keeps only the low two bits of the current value and adds the mode. Example:
                // priority 0xD with mode 4 gives (0xD & 0x3) | 4 = 1 | 4 = 5.
                var newPriority = priority & 0x3 | mode;

                Logger.AddEvent(MiscUtils.GetCodePath(),
                    $"Enforcing working set of * {normalizedName} ({processId}) * to [ {maxWorkingSetSizeInMb} Mb, {_dravenorAgentServiceSettings.MemoryManagement.ProcessWorkingSetList[normalizedName].Value} ]");

                SetProcessWorkingSet(normalizedName, processId, minWorkingSetSize,
                    maxWorkingSetSize, newPriority);

            }
        }

        /// <summary>
        /// Fire-and-forget like the other setters. The combined flag value arrives here as mode.
        /// </summary>
        protected virtual void SetProcessWorkingSet(
            string processName,
            uint processId,
            int minWorkingSetSize,
            int maxWorkingSetSize,
            uint mode) {

            var controller = new ProcessMemoryWorkingSetOptimizer(
                new ProcessData(processId, processName), Logger,
                _dravenorAgentServiceSettings);

            Task.Factory.StartNew(
                () => controller.SetWorkingSets(minWorkingSetSize, maxWorkingSetSize,
                    mode).SetProcessWorkingSet(),
                TaskCreationOptions.LongRunning);

        }

        protected bool IsWindows8OrLater() {
            return VersionInfo.IsWindows8OrGreater();
        }

        /// <summary>
        /// Only logs, and only in debug mode. The flag picks one of two fixed messages, and
        /// GetCodePath(1) is passed here, while the other calls in this class use the default.
        /// </summary>
        protected void LogExclusionFromIntelligentOptimization(
            string processName,
            uint processId,
            bool isKnownAsBad = false) {
            if (!_dravenorAgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode) return;
            if (isKnownAsBad) {
                Logger.AddWarning(MiscUtils.GetCodePath(1),
                    $"Prevent the use of module or file that is likely to slow down logon times if it loads too many functionalities for all users * ( {processName} ) ( {processId} ) *");
                return;
            }

            Logger.AddWarning(MiscUtils.GetCodePath(1),
                $"Severe interference detected, terminating process * ( {processName} ) ( {processId} ) * and placing user in lockdown state to avoid resource starvation or quota consumption");
        }

        /// <summary>
        /// True if any of the three helper checks holds. The two name-based checks are evaluated
        /// before the process-id check.
        /// </summary>
        protected bool IsExcludedFromIntelligentOptimization(uint processId, string processName) {
            return _optimizationHelpers.IsExcluded(processName) ||
                   _optimizationHelpers.IsWellKnown(processName) ||
                   _optimizationHelpers.IsSystemProcess(processId);
        }
    }
}
