/*
 * Queues process start and stop notifications, then runs the VUEM external tasks that enabled
 * event triggers link to those processes. RefreshEventTriggers builds one TriggerMatch per
 * trigger, association and assigned external task, then swaps the new lists in under listsLock and
 * pushes the process-name filters to the messages listener. ProcessTriggeredEventAsync stamps each
 * incoming event with the UTC time and adds it to a bounded queue. A long-running task drains the
 * queue, matches the event's file name against each match's process set and runs the selected
 * external tasks. Start must run before events are queued, and Stop ends the consumer loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Libraries.Tasks.Controllers;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;


namespace Dravenor.Vuem.Agent.Controllers
{
    public class EventTriggerController : IAgentEventTriggerController
    {

        #region -  Fields  -

        /// <summary>
        /// Shared by every handler; each exception path writes here instead of rethrowing.
        /// </summary>
        private readonly ILogger log;
        private readonly IAgentSettings settings;
        private readonly IAgentMessagesListener messagesListener;

        /// <summary>
        /// Bounded queue of boxed (enqueue time in UTC, event) pairs; null before Start and after
        /// Stop, and replaced with a new queue on each Start.
        /// </summary>
        private BlockingCollection<StrongBox<Tuple<DateTime, object>>> eventQueue;
        private Task processingTask;

        /// <summary>
        /// These three lists are only replaced whole under the write lock, never changed in place;
        /// readers copy them under the read lock and work on the copy.
        /// </summary>
        private List<TriggerMatch> triggerMatches = new List<TriggerMatch>();
        private List<string> monitoredStartProcesses = new List<string>();
        private List<string> monitoredStopProcesses = new List<string>();

        /// <summary>
        /// Guards swapping and reading the three lists; it is taken inside processingLock where
        /// both are held.
        /// </summary>
        private readonly ReaderWriterLockSlim listsLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Serializes event handling with ClearEventTriggers, so clearing cannot happen while a
        /// handler is running.
        /// </summary>
        private readonly object processingLock = new object();

        #endregion -  Fields  -

        #region -  Singleton

        /// <summary>
        /// Set once by Initialize; volatile so a thread reading Instance sees the fully built
        /// object.
        /// </summary>
        private static volatile EventTriggerController instance;

        private static readonly object instanceLock = new object();

        public static EventTriggerController Instance
        {
            // Throws until Initialize has run.
            get { return instance ?? throw new ArgumentNullException("Not initialized"); }
        }

        public static void Initialize(ILogger logger, IAgentSettings agentSettings, IAgentMessagesListener agentMessagesListener)
        {
            lock (instanceLock)
            {
                // Later calls are ignored, so the first set of dependencies passed in is kept.
                if (instance == null)
                {
                    instance = new EventTriggerController(logger, agentSettings, agentMessagesListener);
                }
            }
        }

        public static bool Enabled
        {
            get
            {
                // True once Initialize has created the instance, whether or not Start has been
                // called.
                return instance != null;
            }
        }

        #endregion -  Singleton

        #region -  Constructors  -

        /// <summary>
        /// Only stores the dependencies; no queue or task exists until Start.
        /// </summary>
        public EventTriggerController(ILogger logger, IAgentSettings agentSettings, IAgentMessagesListener agentMessagesListener)
        {
            log = logger;
            settings = agentSettings;
            messagesListener = agentMessagesListener;
        }

        #endregion -  Constructors  -

        #region -  Services  -

        /// <summary>
        /// Runs on the task created by Start and owns the queue it is given, disposing it in the
        /// finally block once the loop ends.
        /// </summary>
        private void ProcessEventQueue(BlockingCollection<StrongBox<Tuple<DateTime, object>>> queue)
        {
            try
            {
                // Blocks until an item arrives or adding is completed; with adding completed and
                // the queue empty the loop ends.
                foreach (var box in queue.GetConsumingEnumerable())
                {
                    // After Stop, events still waiting in the queue are dropped instead of being
                    // processed.
                    if (queue.IsAddingCompleted)
                    {
                        return;
                    }

                    try
                    {
                        // retrieve event arguments from the input message
                        //
                        var message = box.Value; box.Value = null;

                        // For example, an event queued at 10:00:00 and taken at 10:05:01 is 301
                        // seconds old and is skipped; a timestamp later than now is skipped too.
                        if (message.Item1 > DateTime.UtcNow || DateTime.UtcNow - message.Item1 > TimeSpan.FromSeconds(300))
                        {
                            // skip and log if message timestamp is out of range
                            
                            log.AddWarning(MiscUtils.GetCodePath(),
                                "Processing skipped for obsolete trigger event.");

                            continue;
                        }

                        // The event is read through dynamic binding, so a missing CallbackName or
                        // member throws here and is caught below.
                        dynamic eventArgs = message.Item2;
                        var propertyName = (string)eventArgs.CallbackName;
                        
                        log.AddEvent(MiscUtils.GetCodePath(),
                            $"Processing started for {propertyName} event.");

                        lock (processingLock)
                        {
                            // Callback names other than the two hives fall through with only the
                            // start and end log lines.
                            switch (propertyName)
                            {
                                case VuemValues.Registry.OnStartedHive:
                                    HandleUserProcessStartEvent(eventArgs);
                                    break;

                                case VuemValues.Registry.OnStoppedHive:
                                    HandleUserProcessStopEvent(eventArgs);
                                    break;
                            }
                        }

                        log.AddEvent(MiscUtils.GetCodePath(),
                            $"Processing ended for {propertyName} event.");
                    }
                    catch (Exception processingException)
                    {
                        // Per-event failures are logged only in debug mode, and the loop goes on
                        // to the next event.
                        if (settings.AgentLogs.AgentDebugMode)
                        {
                            log.AddException(MiscUtils.GetCodePath(),
                            "Error in processing event notification, Exception " + processingException.Message);
                        }
                    }
                }
            }
            catch (Exception loopException)
            {
                log.AddException(MiscUtils.GetCodePath(),
                    $"Exception encountered in event trigger message handling loop, Exception: {loopException}");
            }
            finally
            {
                // Each Start creates a new queue, so this disposes only the queue this run was
                // given.
                queue.Dispose();
            }
        }

        
        /// <summary>
        /// Never blocks: TryAdd without a timeout returns false at once when 100 events are
        /// waiting.
        /// </summary>
        public void ProcessTriggeredEventAsync(object triggeredEvent)
        {
            try
            {
                // Before Start or after Stop eventQueue is null, and after CompleteAdding TryAdd
                // throws; both end up logged by the catch below.
                if (!eventQueue.TryAdd(new StrongBox<Tuple<DateTime, object>>(new Tuple<DateTime, object>(DateTime.UtcNow, triggeredEvent))))
                {
                    throw new InvalidOperationException("Could not TryAdd to trigger event processing message queue.");
                }
            }
            catch (Exception queueException)
            {
                log.AddException(MiscUtils.GetCodePath(),
                    "Cannot queue Trigger event to Data Processing Headquarters! Exception: " + queueException.Message);
            }
        }

        public void Start()
        {
            // Stopping first completes any earlier queue and removes the handler, so a restart
            // does not subscribe ApplyMonitoredProcesses twice.
            Stop();

            // Capacity 100 caps how many unprocessed events can wait.
            var queue = new BlockingCollection<StrongBox<Tuple<DateTime, object>>>(100);
            // The task captures the local queue, not the field, so it keeps draining this queue
            // even after Stop sets the field to null.
            processingTask = Task.Factory.StartNew(() => ProcessEventQueue(queue), TaskCreationOptions.LongRunning);
            eventQueue = queue;

            // Re-applies the process filters each time the listener starts listening for commands.
            messagesListener.StartedListeningForCommands += ApplyMonitoredProcesses;
        }

        public void Stop()
        {
            // Repeated Stop calls do nothing after the first.
            if (eventQueue == null) return;

            messagesListener.StartedListeningForCommands -= ApplyMonitoredProcesses;
            // Lets the consumer loop end; Stop does not wait for the task to finish.
            eventQueue.CompleteAdding();
            eventQueue = null;
            processingTask = null;
        }


        #endregion  -  Services  -

        #region   -  Event Triggers and Associations Actions Processing  -

        /// <summary>
        /// Clears all event triggers loaded with an Agent Delta Refresh.
        /// Called to clean up the state, when the Agent does a Full Refresh.
        /// </summary>
        public void ClearEventTriggers()
        {
            try
            {
                // Takes processingLock before the write lock, the same order the handlers use, so
                // an event in progress finishes with the old lists.
                lock (processingLock)
                {
                    using (listsLock.GetWriteLock())
                    {
                        // New empty lists are assigned; the listener's process filters are not
                        // updated here.
                        triggerMatches = new List<TriggerMatch>();
                        monitoredStartProcesses = new List<string>();
                        monitoredStopProcesses = new List<string>();
                    }
                }
            }
            catch (Exception clearException)
            {
                log.AddException(MiscUtils.GetCodePath(),
                    "Exception: " + clearException.Message);
            }
        }


        /// <summary>
        /// Populate Event triggers with associations. This function is called when the Agent 
        /// Delta refresh happens.
        /// </summary>
        public void RefreshEventTriggers()
        {
            try
            {
                // Only entries whose State is On take part; the others are ignored.
                var triggers = settings.DataRepository.EventTriggers.Where(x => (VuemValues.EntityStatus)x.State == VuemValues.EntityStatus.On).ToList();
                var associations = settings.DataRepository.EventTriggerAssociations.Where(x => (VuemValues.EntityStatus)x.State == VuemValues.EntityStatus.On).ToList();
                var externalTasks = settings.DataRepository.AssignedExternalTaskList;

                // Case-insensitive sets, so names that differ only in case count once; these
                // unions become the listener filters.
                var startMonitoredUserProcesses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var stopMonitoredUserProcesses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var triggeredTasks = new List<TriggerMatch>();

                foreach (var association in associations)
                {
                    // With duplicate TriggerIds, the first enabled trigger is used; associations
                    // whose trigger is not enabled are skipped.
                    var evTrigger = triggers.FirstOrDefault(d => d.TriggerId == association.TriggerId);

                    // Only ExternalTask associations produce matches; an ActionType string that
                    // fails to parse is skipped.
                    if (evTrigger != null && Enum.TryParse(association.ActionType, out VuemValues.ActionType actionType) && actionType == VuemValues.ActionType.ExternalTask)
                    {

                        // Adds one match per assigned task with this ActionId; for example, two
                        // assigned entries with IdExtTask 7 give two matches for an association
                        // with ActionId 7.
                        foreach (var externalTask in externalTasks.Where(t => t.Item1.IdExtTask == association.ActionId))
                        {
                            
                            if (settings.AgentLogs.AgentDebugMode)
                            {
                                log.AddEvent(MiscUtils.GetCodePath(),
                                    string.Format("Processing Trigger {0}-{1} ExternalTask {2}-{3}",
                                    evTrigger.TriggerId, evTrigger.Name, externalTask.Item1.IdExtTask, externalTask.Item1.Name));
                            }

                            // An ExpandoObject, so the second loop can add the OnStart and OnStop
                            // members that the handlers read later.
                            dynamic triggerTaskObj = new ExpandoObject();

                            triggerTaskObj.ActionType = actionType;

                            var triggeredTask = new TriggerMatch();

                            triggeredTask.SetTrigger(evTrigger);
                            triggeredTask.SetAssociation(association);
                            triggeredTask.SetPayload(externalTask.Item1);
                            triggeredTask.SetItem(externalTask.Item2);
                            triggeredTask.SetActionData((object)triggerTaskObj);

                            triggeredTasks.Add(triggeredTask);
                        }
                    }
                }

                // Second pass: works out which process names each match watches and records them
                // both on the match and in the global sets.
                foreach (var triggeredTask in triggeredTasks)
                {
                    var eventData = triggeredTask.GetTrigger().GetEventTriggerData();


                    var toBeMonitoredCmds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    var toBeNotMonitoredCmds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);


                    if (eventData?.Events != null)
                    {



                        foreach (var evt in eventData.Events)
                        {
                            if (evt != null)
                            {
                                switch (evt.EventType)
                                {
                                    case EventTriggerType.UserProcessStart:

                                        if (evt is UserProcessStartEvent startEvent && startEvent.UserProcesses != null)
                                        {
                                            // Names that are empty or whitespace only are dropped;
                                            // the kept names are stored as given, not trimmed.
                                            var tobeWatchedForStarting = startEvent.UserProcesses.Where(x => x.Trim().Length > 0).ToList();
                                            tobeWatchedForStarting.ForEach(x => toBeMonitoredCmds.Add(x));
                                        }

                                        break;

                                    case EventTriggerType.UserProcessStop:

                                        if (evt is UserProcessExitEvent exitEvent && exitEvent.UserProcesses != null)
                                        {
                                            var tobeWatchedForExiting = exitEvent.UserProcesses.Where(x => x.Trim().Length > 0).ToList();
                                            tobeWatchedForExiting.ForEach(x => toBeNotMonitoredCmds.Add(x));
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    // This is the ExpandoObject stored on the match in the first pass, changed in
                    // place.
                    dynamic actionData = triggeredTask.GetActionData();

                    if (toBeMonitoredCmds.Any())
                    {
                        foreach (var processName in toBeMonitoredCmds)
                        {
                            startMonitoredUserProcesses.Add(processName);
                        }
                        // Each match keeps its own set, so a process starting only fires the
                        // triggers that list it.
                        actionData.OnStartActive = true;
                        actionData.OnStartProcesses = toBeMonitoredCmds;
                    }
                    else
                    {
                        // The Active flag is always set, because the handlers cast it to bool on
                        // every match and a missing member would throw.
                        actionData.OnStartActive = false;
                    }

                    if (toBeNotMonitoredCmds.Any())
                    {
                        foreach (var processName in toBeNotMonitoredCmds)
                        {
                            stopMonitoredUserProcesses.Add(processName);
                        }
                        actionData.OnStopActive = true;
                        actionData.OnStopProcesses = toBeNotMonitoredCmds;
                    }
                    else
                    {
                        actionData.OnStopActive = false;
                    }
                }

                if (settings.AgentLogs.AgentDebugMode)
                {
                    log.AddEvent(
                        MiscUtils.GetCodePath(),
                        $"Identified {triggeredTasks.Count} event triggers.");
                    log.AddEvent(MiscUtils.GetCodePath(),
                        "Start-monitored-cmds : " + string.Join(",", startMonitoredUserProcesses));
                    log.AddEvent(MiscUtils.GetCodePath(),
                        "Stop-monitored-cmds : " + string.Join(",", stopMonitoredUserProcesses));
                }
                // The swap happens last, so an exception earlier in the method leaves the previous
                // lists and filters in place.
                using (listsLock.GetWriteLock())
                {
                    triggerMatches = triggeredTasks;
                    monitoredStartProcesses = startMonitoredUserProcesses.ToList();
                    monitoredStopProcesses = stopMonitoredUserProcesses.ToList();
                }
                // Pushes the new filters straight away; the subscription from Start repeats this
                // when the listener restarts.
                ApplyMonitoredProcesses();
            }
            catch (Exception refreshException)
            {
                log.AddException(
                    MiscUtils.GetCodePath(),
                    $"Exception encountered in RefreshEventTriggers, Exception: {refreshException}");
            }
        }

        /// <summary>
        /// Applies the monitored started and stopped user process lists to the wmi filters.
        /// Thread safe.
        /// </summary>
        private void ApplyMonitoredProcesses()
        {
            // Copies are taken under the read lock so the listener calls run without holding it.
            List<string> monitoringStartUserProcessList;
            List<string> monitoringExitUserProcessList;
            using (listsLock.GetReadLock())
            {
                monitoringStartUserProcessList = monitoredStartProcesses.ToList();
                monitoringExitUserProcessList = monitoredStopProcesses.ToList();
            }

            // The OR short-circuits: if the start filter fails, the stop filter is not set in this
            // call.
            if (!messagesListener.SetMonitoredUserProcesses(VuemValues.Registry.OnStartedHive, monitoringStartUserProcessList) ||
                !messagesListener.SetMonitoredUserProcesses(VuemValues.Registry.OnStoppedHive, monitoringExitUserProcessList))
            {
                log.AddException(MiscUtils.GetCodePath(), "Error setting wmi filters for event triggers.");
            }
        }

        protected void HandleUserProcessStartEvent(dynamic startEvent)
        {

            try
            {
                // ProcessID is converted through its string form, so any value whose text parses
                // as an unsigned integer is accepted.
                uint pid = Convert.ToUInt32(startEvent.StartMessage.ProcessID.ToString());
                string processName = startEvent.StartMessage.ProcessName;
                // The file name, not the process name, is what gets matched against the trigger
                // sets.
                string imageName = startEvent.StartMessage.FileName;

                if (settings.AgentLogs.AgentDebugMode)
                {
                    log.AddEvent(MiscUtils.GetCodePath(),
                        string.Format("User process {0}-{1} is started.", pid, processName));
                }

                List<TriggerMatch> matches;
                using (listsLock.GetReadLock())
                {
                    // A snapshot, so a refresh that swaps the lists during matching does not
                    // affect this event.
                    matches = triggerMatches.ToList();
                }

                if (!matches.AnyOrEmpty()) return;

                //
                // Locate the triggers associated with the process
                //
                var selected = new List<TriggerMatch>();
                foreach (var triggerDetail in matches)
                {
                    dynamic actionData = triggerDetail.GetActionData();
                    // The nested check reads OnStartProcesses only when the flag is true, because
                    // that member exists only then.
                    if ((bool)actionData.OnStartActive)
                        if (((HashSet<string>)actionData.OnStartProcesses).Contains(imageName))
                        {
                            selected.Add(triggerDetail);
                        }
                }

                if (!selected.AnyOrEmpty()) return;

                // Runs on the queue consumer thread while processingLock is held, so the next
                // event waits until this returns.
                ProcessTriggerMatches(selected);
            }
            catch (Exception handlerException)
            {
                log.AddException(MiscUtils.GetCodePath(),
                    "Exception encountered in HandleUserProcessStartEvent , Exception: " + handlerException.Message);
            }
        }

        protected void HandleUserProcessStopEvent(dynamic stopEvent)
        {
            try
            {
                // Same flow as the start handler, reading StopMessage and the OnStop members.
                uint pid = Convert.ToUInt32(stopEvent.StopMessage.ProcessID.ToString());
                string processName = stopEvent.StopMessage.ProcessName;
                string imageName = stopEvent.StopMessage.FileName;

                if (settings.AgentLogs.AgentDebugMode)
                {
                    log.AddEvent(MiscUtils.GetCodePath(),
                        string.Format("User process {0}-{1} is started.", pid, processName));
                }

                List<TriggerMatch> matches;
                using (listsLock.GetReadLock())
                {
                    matches = triggerMatches.ToList();
                }

                if (!matches.AnyOrEmpty()) return;

                var selected = new List<TriggerMatch>();
                foreach (var triggerDetail in matches)
                {
                    dynamic actionData = triggerDetail.GetActionData();
                    // OnStopProcesses exists only when OnStopActive is true, hence the nested
                    // check.
                    if ((bool)actionData.OnStopActive)
                        if (((HashSet<string>)actionData.OnStopProcesses).Contains(imageName))
                        {
                            selected.Add(triggerDetail);
                        }
                }

                if (!selected.AnyOrEmpty()) return;

                ProcessTriggerMatches(selected);
            }
            catch (Exception handlerException)
            {
                log.AddException(MiscUtils.GetCodePath(),
                    "Exception encountered in HandleUserProcessStopEvent , Exception: " + handlerException.Message);
            }
        }

        /// <summary>
        /// Runs the ExternalTask matches on a separate long-running task and waits up to 30 seconds
        /// for it.
        /// </summary>
        private void ProcessTriggerMatches(List<TriggerMatch> matches)
        {
            try
            {
                if (settings.AgentLogs.AgentDebugMode)
                {
                    log.AddEvent(MiscUtils.GetCodePath(),
                        $"Number of tasks to be applied is {matches.Count}");
                }

                Task externalTasksTask = null;

                // Start processing external actions of the Event Triggers in a Task
                //
                if (settings.AgentActions.ProcessVuemExtTasks)
                {
                    // Filters again by parsed action type, so only ExternalTask associations reach
                    // ProcessExternalTasks.
                    var externalTaskMatches = matches.Where(a => Enum.TryParse(a.GetAssociation().ActionType, out VuemValues.ActionType type) && type == VuemValues.ActionType.ExternalTask).ToList();

                    if (externalTaskMatches.AnyOrEmpty())
                    {
                        log.AddEvent(MiscUtils.GetCodePath(),
                            $"Starting processing of {externalTaskMatches.Count} event triggers with VUEM External Tasks.");

                        externalTasksTask = Task.Factory.StartNew(() => ProcessExternalTasks(externalTaskMatches), TaskCreationOptions.LongRunning);

                        // Wait on task if ASync processing is disabled
                        if (!settings.ASyncProcessing.ASyncVuemExtTasksProcessing)
                        {
                            WaitForTask(externalTasksTask);
                            externalTasksTask = null;
                            log.AddEvent(MiscUtils.GetCodePath(), "Completed processing of external tasks");
                        }
                    }
                }



                // Wait for tasks to complete
                if (externalTasksTask != null)
                {
                    // With asynchronous processing on, the task left unwaited above is waited for
                    // here, with the same 30-second limit.
                    WaitForTask(externalTasksTask);
                    log.AddEvent(MiscUtils.GetCodePath(),
                        "Completed processing of external tasks");
                }

            }
            catch (Exception processingException)
            {
                log.AddEvent(MiscUtils.GetCodePath(), "Exception encountered, Exception: " + processingException.Message);
            }
        }

        private void ProcessExternalTasks(List<TriggerMatch> matches)
        {
            try
            {
                // Each tuple pairs the match's payload, cast to an assigned external task, with
                // its item; a payload of another type throws and is logged below.
                var tasks =
                    matches.Select(match => new Tuple<VUEMUserAssignedExtTask, VUEMItem>((VUEMUserAssignedExtTask)match.GetPayload(),
                        match.GetItem())).ToList();

                // The payload is the assigned external task that RefreshEventTriggers set.
                new EventTriggeredExternalTaskController(log, settings, settings.WorkingSet, tasks).ProcessEntityActions();
            }
            catch (Exception taskException)
            {
                // Exceptions are caught inside the task body, so they are logged here instead of
                // reaching WaitForTask.
                log.AddException(MiscUtils.GetCodePath(),
                    $"Exception encountered in background task thread wait, Exception: {taskException}");
            }
        }

        private void WaitForTask(Task task)
        {
            try
            {
                // A null task is allowed and simply returns.
                if (task == null)
                {
                    return;
                }

                // On timeout only a warning is logged; the task keeps running in the background.
                if (!task.Wait(TimeSpan.FromSeconds(30)))
                {
                    log.AddWarning(MiscUtils.GetCodePath(),
                        "One or more background tasks did not complete within expected time.");
                }
            }
            catch (AggregateException aggregateException)
            {
                // Flattens nested aggregates so each inner exception is logged on its own.
                aggregateException.Flatten().Handle(LogInnerException);
            }
            catch (Exception waitException)
            {
                log.AddException(MiscUtils.GetCodePath(),
                    "Exception encountered in background task thread wait, Exception: " + waitException.Message);
            }
        }

        private bool LogInnerException(Exception exception)
        {
            log.AddException(MiscUtils.GetCodePath(), exception.ToString());
            // Returning true marks every inner exception as handled, so Handle does not rethrow.
            return true;
        }

        #endregion   -  Event Triggers and Associations Actions Processing  -

        #region   -  Nested Types  -

        /// <summary>
        /// Holds everything one firing needs: the trigger, its association, the assigned external
        /// task as payload, its item and the ExpandoObject action data filled in by
        /// RefreshEventTriggers.
        /// </summary>
        private sealed class TriggerMatch
        {
            private EventTriggerAssociation association;
            private EventTrigger trigger;
            /// <summary>
            /// Stored as object; ProcessExternalTasks casts it back to VUEMUserAssignedExtTask.
            /// </summary>
            private object payload;
            private VUEMItem item;
            /// <summary>
            /// Holds ActionType plus the OnStartActive, OnStartProcesses, OnStopActive and
            /// OnStopProcesses members read by the handlers through dynamic binding.
            /// </summary>
            private object actionData;

            public EventTriggerAssociation GetAssociation()
            {
                return association;
            }

            public void SetAssociation(EventTriggerAssociation value)
            {
                association = value;
            }

            public EventTrigger GetTrigger()
            {
                return trigger;
            }

            public void SetTrigger(EventTrigger value)
            {
                trigger = value;
            }

            public object GetPayload()
            {
                return payload;
            }

            public void SetPayload(object value)
            {
                payload = value;
            }

            public VUEMItem GetItem()
            {
                return item;
            }

            public void SetItem(VUEMItem value)
            {
                item = value;
            }

            public object GetActionData()
            {
                return actionData;
            }

            public void SetActionData(object value)
            {
                actionData = value;
            }
        }

        #endregion   -  Nested Types  -
    }
}
