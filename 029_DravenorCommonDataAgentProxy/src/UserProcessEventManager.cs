/*
 * Turns process start and stop notifications into callbacks for connected workspace agents.
 * OnProcessStarted records each start event by process ID. It queues a logon trigger when the
 * session's agent lists the file name in its start list. OnProcessStopped pairs a stop event with
 * its recorded start and queues a logoff trigger when the agent's stop list matches; stop events
 * with no recorded start are parked and retried by a background task for up to 30 seconds. A
 * second long-running task drains the trigger queue, serializes each trigger to JSON and passes it
 * to the agent's callback channel. Start must run before events are handled, and Stop tears down
 * in reverse order.
 */
using Obrotro.Wem.JsonUtilities;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Contracts;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Dravenor.Common.Data.Agent.Proxy
{
    /// <summary>
    /// A single shared instance is created by Initialize; the subscribers, queues and tasks exist
    /// only between Start and Stop and are rebuilt on every Start.
    /// </summary>
    public class UserProcessEventManager
    {
        private readonly ILogger logger;
        private readonly IAgentServiceSettings agentServiceSettings;
        /// <summary>
        /// Filled by both event handlers and the retry task, drained by ProcessTriggerQueue; it is
        /// null before Start and after Stop.
        /// </summary>
        private BlockingCollection<StrongBox<object>> triggerQueue;
        private Task triggerTask;

        private ProcessStartEventSubscriber processStartSubscriber;
        private ProcessStopEventSubscriber processStopSubscriber;
        /// <summary>
        /// The key is the process ID, the value a process start event.
        /// </summary>
        private readonly ConcurrentDictionary<uint, IDictionary<string, object>> startedProcesses =
            new ConcurrentDictionary<uint, IDictionary<string, object>>();

        /// <summary>
        /// Stop events that had no start record yet, each stamped with the UTC time it was queued;
        /// created by StartProcessStopMonitor and set to null by StopProcessStopMonitor.
        /// </summary>
        private ConcurrentQueue<Tuple<DateTime, IDictionary<string, object>>> pendingStopEvents;

        private Task pendingStopTask;
        /// <summary>
        /// Set by StopProcessStopMonitor to end MonitorPendingStopEvents, and disposed only after
        /// that task has finished.
        /// </summary>
        private ManualResetEventSlim pendingStopSignal;

        public UserProcessEventManager(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            this.logger = logger;
            this.agentServiceSettings = agentServiceSettings;
        }

        /// <summary>
        /// volatile so the unlocked null checks in Instance and Initialize see a fully published
        /// instance from other threads.
        /// </summary>
        private static volatile UserProcessEventManager instance = null;
        private static readonly object instanceLock = new object();
        /// <summary>
        /// Throws until Initialize has run once, so callers must initialize before using it.
        /// </summary>
        public static UserProcessEventManager Instance
        {
            get
            {
                if (instance == null)
                {
                    throw new ArgumentNullException(Resources.ERROR_AGENT_PROCESS_TRACKER_NOT_INITIALIZED);
                }

                return instance;
            }
        }

        /// <summary>
        /// Double-checked locking creates the instance once; later calls return without using their
        /// arguments, so the first logger and settings stay in effect.
        /// </summary>
        public static void Initialize(ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            if (instance == null)
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new UserProcessEventManager(logger, agentServiceSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on its own task and retries parked stop events until the signal is set. Each pass
        /// drains the queue, applies the same checks as OnProcessStopped, and puts events still
        /// lacking a start record back only after draining.
        /// </summary>
        private void MonitorPendingStopEvents(ManualResetEventSlim stopSignal)
        {
            try
            {
                // Wait returns false on each 5-second timeout, which starts a pass, and true once
                // the signal is set, which ends the loop.
                while (!stopSignal.Wait(5000))
                {
                    string startFilePath;
                    IDictionary<string, object> stopEvent;
                    uint processId;
                    IDictionary<string, object> startEvent;
                    uint parentId;
                    // Re-enqueued only after the drain ends; enqueuing them straight away would
                    // let TryDequeue return them again and the inner loop would not finish.
                    List<Tuple<DateTime, IDictionary<string, object>>> retryEvents =
                        new List<Tuple<DateTime, IDictionary<string, object>>>();
                    while (true)
                    {
                        // Lets a shutdown interrupt a long drain instead of waiting for the queue
                        // to empty.
                        if (stopSignal.IsSet)
                        {
                            return;
                        }

                        Tuple<DateTime, IDictionary<string, object>> pending;
                        if (!pendingStopEvents.TryDequeue(out pending))
                        {
                            break;
                        }

                        try
                        {
                            DateTime queuedAt = pending.Item1;
                            // Drops events older than 30 seconds or stamped later than now.
                            // Example: an event queued at t=0 is retried on passes about 5, 10, 15
                            // seconds later, and the first pass after t=30 discards it.
                            if (queuedAt > DateTime.UtcNow || (DateTime.UtcNow - queuedAt) > TimeSpan.FromSeconds(30))
                            {
                                continue;
                            }

                            stopEvent = pending.Item2;
                            processId = (uint)stopEvent[@"ProcessID"];
                            string stopFilePath = (string)stopEvent[@"ProcessName"];
                            // The start record is removed on a match, so each start event yields
                            // at most one logoff trigger; with no record yet the event is kept for
                            // the next pass.
                            if (!startedProcesses.TryRemove(processId, out startEvent))
                            {
                                retryEvents.Add(pending);
                                continue;
                            }

                            startFilePath = (string)startEvent[@"ProcessName"];
                            // Prefix match ignoring case: a stop name "C:\Tools\App" matches a
                            // start name "c:\tools\app.exe", while an empty start name never
                            // matches.
                            if (string.IsNullOrEmpty(startFilePath) || !startFilePath.StartsWith(stopFilePath, StringComparison.OrdinalIgnoreCase))
                            {
                                if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                                {
                                    logger.AddWarning(MiscUtils.GetCodePath(), string.Format(@"The ProcessID {0} was found by the CBT, but their file paths do not match (CBT '{1}' vs Monitor '{2}').", processId, startFilePath, stopFilePath));
                                }
                                continue;
                            }

                            // Session ID zero is skipped; otherwise it is the key for the
                            // connected agent lookup.
                            parentId = (uint)startEvent[@"SessionID"];
                            if (parentId == 0)
                            {
                                continue;
                            }

                            WorkspaceAgentRegistration registration;
                            if (!agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(parentId, out registration))
                            {
                                continue;
                            }

                            // FileName was added to the start event by OnProcessStarted, so
                            // stop-list matching uses the start event, not the stop event.
                            if (!registration.ProcessStopListContains((string)startEvent[@"FileName"]))
                            {
                                continue;
                            }

                            if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                logger.AddEvent(MiscUtils.GetCodePath(), string.Format(@"There's an event trigger for an existing process, '{0}' (PID '{1}'), parent PID '{2}'.", startFilePath, processId, parentId));
                            }

                            // StartMessage holds the stop event and StopMessage the recorded start
                            // event; ProcessTriggerQueue reads SessionID and ProcessName from
                            // StopMessage for logoff triggers, so the two must stay in these
                            // slots.
                            dynamic trigger = new ExpandoObject();
                            trigger.CallbackName = @"TriggerManagedLogoff";
                            trigger.StartMessage = stopEvent;
                            trigger.StopMessage = startEvent;
                            triggerQueue.Add(new StrongBox<object>(trigger));
                        }
                        catch (Exception e)
                        {
                            // A bad entry, such as a missing key or a value that is not a uint, is
                            // skipped and logged only in debug mode; the drain moves on to the
                            // next event.
                            if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            {
                                logger.AddWarning(MiscUtils.GetCodePath(), @"Got an exception while approving new process monitor start callbacks: " + e.Message);
                            }
                        }
                    }
                    // Events whose start record is still missing are tried again on the next pass.
                    retryEvents.ForEach(pendingStopEvents.Enqueue);
                }
            }
            catch (Exception e)
            {
                // Any failure outside a single event ends the task, and parked events are no
                // longer retried until the next Start.
                logger.AddWarning(MiscUtils.GetCodePath(), string.Format(@"The new process monitor task has failed unexpectedly with exception: '{0}'.", e));
            }
        }

        /// <summary>
        /// When a start record exists it is checked and turned into a logoff trigger at once;
        /// otherwise the stop event is parked with a UTC timestamp so MonitorPendingStopEvents can
        /// pair it if the start record appears within 30 seconds.
        /// </summary>
        private void OnProcessStopped(IDictionary<string, object> stopEvent)
        {
            // With triggers disabled the event is ignored and no start record is removed.
            if (!agentServiceSettings.EventTriggerSettings.UserProcessEventTriggerEnabled)
            {
                return;
            }

            try
            {
                string startFilePath;
                IDictionary<string, object> trigger;
                uint processId = (uint)stopEvent[@"ProcessID"];
                IDictionary<string, object> startEvent;
                uint parentId;
                string stopFilePath = (string)stopEvent[@"ProcessName"];
                if (startedProcesses.TryRemove(processId, out startEvent))
                {
                    startFilePath = (string)startEvent[@"ProcessName"];
                    if (string.IsNullOrEmpty(startFilePath) || !startFilePath.StartsWith(stopFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            logger.AddWarning(MiscUtils.GetCodePath(), string.Format(@"The ProcessID {0} was found by the CBT, but their file paths do not match (CBT '{1}' vs Monitor '{2}').", processId, startFilePath, stopFilePath));
                        }

                        return;
                    }

                    parentId = (uint)startEvent[@"SessionID"];
                    if (parentId == 0)
                    {
                        return;
                    }

                    WorkspaceAgentRegistration registration;
                    if (!agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(parentId, out registration))
                    {
                        return;
                    }

                    if (!registration.ProcessStopListContains((string)startEvent[@"FileName"]))
                    {
                        return;
                    }

                    if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    {
                        logger.AddEvent(MiscUtils.GetCodePath(), string.Format(@"There's an event trigger for an existing process, '{0}' (PID '{1}'), parent PID '{2}'.", startFilePath, processId, parentId));
                    }

                    // Same trigger layout as in MonitorPendingStopEvents, built through the
                    // dictionary interface of ExpandoObject instead of dynamic members.
                    trigger = new ExpandoObject();
                    trigger[@"CallbackName"] = @"TriggerManagedLogoff";
                    trigger[@"StartMessage"] = stopEvent;
                    trigger[@"StopMessage"] = startEvent;
                    triggerQueue.Add(new StrongBox<object>(trigger));
                }
                else
                {
                    pendingStopEvents.Enqueue(new Tuple<DateTime, IDictionary<string, object>>(DateTime.UtcNow, stopEvent));
                }
            }
            catch (Exception e)
            {
                if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    logger.AddWarning(MiscUtils.GetCodePath(), @"Got a callback exception while approving new process monitor start callbacks: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so no new stop events reach the queue, then signals the retry task
        /// and waits for it before disposing the signal; the queue is dropped last, along with any
        /// parked events.
        /// </summary>
        private void StopProcessStopMonitor()
        {
            if (processStopSubscriber != null)
            {
                processStopSubscriber.Unsubscribe();
                processStopSubscriber.ProcessStopped -= OnProcessStopped;
                processStopSubscriber = null;
            }

            if (pendingStopTask != null)
            {
                pendingStopSignal.Set();
                pendingStopTask.Wait();
                pendingStopTask = null;
                pendingStopSignal.Dispose();
                pendingStopSignal = null;
            }

            pendingStopEvents = null;
        }

        /// <summary>
        /// Creates the queue and retry task before subscribing, so OnProcessStopped has a queue as
        /// soon as events flow.
        /// </summary>
        private void StartProcessStopMonitor()
        {
            StopProcessStopMonitor();

            pendingStopEvents = new ConcurrentQueue<Tuple<DateTime, IDictionary<string, object>>>();
            ManualResetEventSlim stopSignal = new ManualResetEventSlim();
            // The signal goes in as a parameter, so the task keeps its own reference after the
            // field is cleared.
            pendingStopTask = Task.Factory.StartNew(() => MonitorPendingStopEvents(stopSignal), TaskCreationOptions.LongRunning);
            pendingStopSignal = stopSignal;

            processStopSubscriber = new ProcessStopEventSubscriber();
            processStopSubscriber.ProcessStopped += OnProcessStopped;
            processStopSubscriber.Subscribe();
        }

        /// <summary>
        /// Stops everything first, then starts the trigger consumer before either subscriber
        /// because both handlers add to triggerQueue; start monitoring precedes stop monitoring so
        /// start records exist to be paired.
        /// </summary>
        public void Start()
        {
            Stop();
            StartTriggerExecuter();
            StartProcessStartMonitor();
            StartProcessStopMonitor();
        }

        /// <summary>
        /// Reverse of Start: subscribers first so no handler adds to a completed queue, then the
        /// consumer, then start records are cleared so a later Start begins empty.
        /// </summary>
        public void Stop()
        {
            StopProcessStopMonitor();
            StopProcessStartMonitor();
            StopTriggerExecuter();
            startedProcesses.Clear();
        }

        /// <summary>
        /// The collection comes in as a parameter, so this loop is unaffected when
        /// StopTriggerExecuter nulls the field, and it is disposed here when the loop ends.
        /// </summary>
        private void ProcessTriggerQueue(BlockingCollection<StrongBox<object>> queue)
        {
            try
            {
                foreach (StrongBox<object> box in queue.GetConsumingEnumerable())
                {
                    // After CompleteAdding the loop stops at the next item it takes, so triggers
                    // still queued at that point are not sent.
                    if (queue.IsAddingCompleted)
                    {
                        return;
                    }

                    try
                    {
                        dynamic trigger;
                        trigger = box.Value;
                        box.Value = null;
                        string callbackName = trigger.CallbackName;
                        uint processId = trigger.StartMessage.ProcessID;
                        // Logoff triggers carry the start event in StopMessage, so session and
                        // path come from there; logon triggers have only StartMessage.
                        uint parentId = callbackName == @"TriggerManagedLogoff" ? trigger.StopMessage.SessionID : trigger.StartMessage.SessionID;
                        string filePath = callbackName == @"TriggerManagedLogoff" ? trigger.StopMessage.ProcessName : trigger.StartMessage.ProcessName;
                        if (string.IsNullOrEmpty(callbackName) || parentId == 0)
                        {
                            continue;
                        }

                        WorkspaceAgentRegistration registration;
                        // The agent is looked up again at send time, so a trigger whose session
                        // has no connected agent by then is dropped.
                        if (!agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(parentId, out registration))
                        {
                            continue;
                        }

                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            logger.AddEvent(MiscUtils.GetCodePath(), string.Format(@"There's an event trigger for process: '{0}' (PID '{1}'), on parent process: '{2}' (PID '{3}').", new object[] { callbackName, parentId, filePath, processId }));
                        }

                        IAgentCommands channel = registration.CallbackChannel;
                        if (channel != null)
                        {
                            // The whole trigger, nested event dictionaries included, is serialized
                            // to JSON and passed to the agent's callback channel.
                            channel.TryInvokeCallbackAsync((string)JsonHelper.Serialize(trigger, false));
                        }
                    }
                    catch (Exception e)
                    {
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        {
                            logger.AddWarning(MiscUtils.GetCodePath(), @"Got an exception while triggering individual process watcher callbacks: " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only a failure of the enumeration itself reaches here; per-trigger errors are
                // caught inside the loop.
                logger.AddException(MiscUtils.GetCodePath(), string.Format(@"The process monitor task has failed unexpectedly with exception: '{0}'.", e));
            }
            finally
            {
                queue.Dispose();
            }
        }

        /// <summary>
        /// A previous consumer is stopped first, so only one task drains triggers, each with a
        /// fresh collection.
        /// </summary>
        private void StartTriggerExecuter()
        {
            StopTriggerExecuter();
            BlockingCollection<StrongBox<object>> queue = new BlockingCollection<StrongBox<object>>();
            triggerTask = Task.Factory.StartNew(() => ProcessTriggerQueue(queue), TaskCreationOptions.LongRunning);
            triggerQueue = queue;
        }

        private void StopTriggerExecuter()
        {
            if (triggerTask == null)
            {
                return;
            }

            // CompleteAdding wakes the consumer, which disposes the collection itself; Wait blocks
            // until it has ended.
            triggerQueue.CompleteAdding();
            triggerTask.Wait();
            triggerTask = null;
            triggerQueue = null;
        }

        /// <summary>
        /// Replaces any existing subscriber so the handler is never attached twice.
        /// </summary>
        private void StartProcessStartMonitor()
        {
            StopProcessStartMonitor();
            processStartSubscriber = new ProcessStartEventSubscriber();
            processStartSubscriber.ProcessStarted += OnProcessStarted;
            processStartSubscriber.Subscribe();
        }

        /// <summary>
        /// Records each start event while triggers are enabled so stop events can be paired, and
        /// queues a logon trigger when the session's agent lists the file name in its start list.
        /// </summary>
        private void OnProcessStarted(IDictionary<string, object> startEvent)
        {
            if (!agentServiceSettings.EventTriggerSettings.UserProcessEventTriggerEnabled)
            {
                return;
            }

            try
            {
                uint parentId = (uint)startEvent[@"SessionID"];
                dynamic trigger;
                uint processId = (uint)startEvent[@"ProcessID"];
                string filePath;
                filePath = (string)startEvent[@"ProcessName"];
                // Added before any filter so the stored start event has it for later stop-list
                // checks; for example "C:\Tools\app.exe" gives "app".
                startEvent[@"FileName"] = Path.GetFileNameWithoutExtension(filePath);
                if (parentId == 0)
                {
                    return;
                }

                WorkspaceAgentRegistration registration;
                if (!agentServiceSettings.WorkspaceAgents.ConnectedListeningAgents.TryGetValue(parentId, out registration))
                {
                    return;
                }

                if (!registration.ProcessStartListContains((string)startEvent[@"FileName"]))
                {
                    return;
                }

                if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    logger.AddEvent(MiscUtils.GetCodePath(), string.Format(@"There's an event trigger for process: '{0}' (PID '{1}'), on parent process: '{2}'.", filePath, processId, parentId));
                }

                trigger = new ExpandoObject();
                trigger.CallbackName = @"TriggerManagedLogon";
                trigger.StartMessage = startEvent;
                triggerQueue.Add(new StrongBox<object>(trigger));
            }
            catch (Exception e)
            {
                if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                {
                    logger.AddWarning(MiscUtils.GetCodePath(), @"Got a callback exception while approving new process monitor start callbacks: " + e.Message);
                }
            }
            finally
            {
                // Runs after early returns and failures alike, so the start event is kept by
                // process ID; a later start with the same ID replaces it, and a failure here is
                // swallowed.
                try
                {
                    startedProcesses[(uint)startEvent[@"ProcessID"]] = startEvent;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Does nothing when no subscriber is active.
        /// </summary>
        private void StopProcessStartMonitor()
        {
            if (processStartSubscriber == null)
            {
                return;
            }

            processStartSubscriber.Unsubscribe();
            processStartSubscriber.ProcessStarted -= OnProcessStarted;
            processStartSubscriber = null;
        }
    }
}
