using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Obrotro.Cds.CdsUtilities.EventLogManagement
{
    /// <summary>
    /// Delegate called to create an <see cref="EventLogGroup" /> on demand to handle a specific detected event Id.
    /// </summary>
    /// <param name="manager">The EventLogManager to which the <see cref="EventLogGroup" /> will be a attached.</param>
    /// <param name="eventId">An actual event Id that may be detected for the <see cref="EventLogGroup" /> context.</param>
    /// <returns>The <see cref="EventLogGroup" /> to be attached, or <code>null</code> if one can't be created.</returns>
    public delegate EventLogGroup CreateEventLogGroupHandler(EventLogManager manager, System.Enum eventId);

    /// <summary>
    /// Used to manage the following types of interaction:
    /// - reporting of detected events (that may or may not correspond to logged events)
    /// - logging of event log events
    /// - initiating event timers and handling timer expiry (on supported platforms)
    /// </summary>
    public interface IEventLogManager : IDisposable
    {
        #region Event Group management

        /// <summary>
        /// Adds an event group with associated throttling behaviours for control of logging frequency of such events.
        /// </summary>
        /// <param name="groupId">The event group identifier</param>
        /// <param name="throttlingBehaviours">Throttling behaviour objects</param>
        void AddEventGroup(string groupId, params IThrottlingBehaviour[] throttlingBehaviours);

        /// <summary>
        /// Gets a value indicating if an event group has been added
        /// </summary>
        bool HasEventGroup(string groupId);

        /// <summary>
        /// Removes an event group
        /// </summary>
        bool RemoveEventGroup(string groupId);

        /// <summary>
        /// Adds a dynamic event group that will be created on demand for a specific event Id, when requested at the time the event is detected.
        /// </summary>
        void AddDynamicEventGroup(string groupPrefix, CreateEventLogGroupHandler createEventLogGroupHandler);

        /// <summary>
        /// Gets a value indicating if a dynamic event group has been registered
        /// </summary>
        /// <param name="groupPrefix">The event group identifier prefix</param>
        bool HasDynamicEventGroup(string groupPrefix);

        #endregion

        #region Reporting of detected events

        /// <summary>
        /// Reports a detected Info event
        /// </summary>
        /// <param name="groupId">The event log group id</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedInfo(string groupId, Enum eventId, params Object[] args);
        
        /// <summary>
        /// Reports a detected Info event (with an additional context-dependent identifier)
        /// </summary>
        /// <param name="groupId1">The event log group id</param>
        /// <param name="groupId2">Additional context-dependent identifier</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedInfo(string groupId1, string groupId2, Enum eventId, params Object[] args);

        /// <summary>
        /// Reports a detected Info event (with 2 additional context-dependent identifiers)
        /// </summary>
        /// <param name="groupId1">The event log group id</param>
        /// <param name="groupId2">Additional context-dependent identifier</param>
        /// <param name="groupId3">Additional context-dependent identifier</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedInfo(string groupId1, string groupId2, string groupId3, Enum eventId, params Object[] args);

        /// <summary>
        /// Reports a detected Info event (with 3 additional context-dependent identifiers)
        /// </summary>
        /// <param name="groupId1">The event log group id</param>
        /// <param name="groupId2">Additional context-dependent identifier</param>
        /// <param name="groupId3">Additional context-dependent identifier</param>
        /// <param name="groupId4">Additional context-dependent identifier</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedInfo(string groupId1, string groupId2, string groupId3, string groupId4, Enum eventId, params Object[] args);

        /// <summary>
        /// Reports a detected warning event
        /// </summary>
        /// <param name="groupId">The event log group id</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedWarning(string groupId, Enum eventId, params Object[] args);

        /// <summary>
        /// Reports a detected warning event (with an additional context-dependent identifier)
        /// </summary>
        /// <param name="groupId1">The event log group id</param>
        /// <param name="groupId2">Additional context-dependent identifier</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedWarning(string groupId1, string groupId2, Enum eventId, params Object[] args);

        /// <summary>
        /// Reports a detected warning event (with 2 additional context-dependent identifiers)
        /// </summary>
        /// <param name="groupId1">The event log group id</param>
        /// <param name="groupId2">Additional context-dependent identifier</param>
        /// <param name="groupId3">Additional context-dependent identifier</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedWarning(string groupId1, string groupId2, string groupId3, Enum eventId, params Object[] args);

        /// <summary>
        /// Reports a detected error event
        /// </summary>
        /// <param name="groupId">The event log group id</param> 
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedError(string groupId, Enum eventId, params Object[] args);
        
        /// <summary>
        /// Reports a detected error event (with an additional context-dependent identifier)
        /// </summary>
        /// <param name="groupId1">The event log group id</param>
        /// <param name="groupId2">Additional context-dependent identifier</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedError(string groupId1, string groupId2, Enum eventId, params Object[] args);

        /// <summary>
        /// Reports a detected error event (with 2 additional context-dependent identifiers)
        /// </summary>
        /// <param name="groupId1">The event log group id</param>
        /// <param name="groupId2">Additional context-dependent identifier</param>
        /// <param name="groupId3">Additional context-dependent identifier</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values</param>
        void DetectedError(string groupId1, string groupId2, string groupId3, Enum eventId, params Object[] args);

        #endregion
        
        /// <summary>
        /// Adds or updates a timed work item for timer-based processing (e.g. reporting of aggregate or non-aggregate events).
        /// </summary>
        void AddOrUpdateTimedWorkItem(TimedEventLogWorkItem workItem);

        /// <summary>
        /// Logs an event to the Event Log.
        /// </summary>
        /// <param name="type">Event type</param>
        /// <param name="eventId">The event Id</param>
        /// <param name="args">Positional replacement values (optional)</param>
        void LogEvent(EventLogEntryType type, Int64 eventId, params Object[] args);
    }
    /// <summary>
    /// Writes detected events to the NT event log of one event source. An event reported for a group
    /// is written only when every throttling behaviour of the group lets it through; an event of a
    /// group that was never added is always written.
    /// </summary>
    public class EventLogManager : IEventLogManager
    {
        private readonly INtEventLog m_EventLog;
        private readonly Dictionary<string, EventLogGroup> m_EventGroups = new Dictionary<string, EventLogGroup>();
        private readonly Dictionary<string, CreateEventLogGroupHandler> m_DynamicEventGroups = new Dictionary<string, CreateEventLogGroupHandler>();
        private readonly object m_LockObject = new object();

        public EventLogManager(string eventSource)
            : this(new NTEventLog(eventSource))
        {
        }

        public EventLogManager(INtEventLog eventLog)
        {
            if (eventLog == null) throw new ArgumentNullException("eventLog");
            m_EventLog = eventLog;
        }

        public void AddEventGroup(string groupId, params IThrottlingBehaviour[] throttlingBehaviours)
        {
            lock (m_LockObject)
            {
                m_EventGroups[groupId] = new EventLogGroup(groupId, throttlingBehaviours ?? new IThrottlingBehaviour[0]);
            }
        }

        public bool HasEventGroup(string groupId)
        {
            lock (m_LockObject)
            {
                return m_EventGroups.ContainsKey(groupId);
            }
        }

        public bool RemoveEventGroup(string groupId)
        {
            lock (m_LockObject)
            {
                return m_EventGroups.Remove(groupId);
            }
        }

        public void AddDynamicEventGroup(string groupPrefix, CreateEventLogGroupHandler createEventLogGroupHandler)
        {
            if (createEventLogGroupHandler == null) throw new ArgumentNullException("createEventLogGroupHandler");
            lock (m_LockObject)
            {
                m_DynamicEventGroups[groupPrefix] = createEventLogGroupHandler;
            }
        }

        public bool HasDynamicEventGroup(string groupPrefix)
        {
            lock (m_LockObject)
            {
                return m_DynamicEventGroups.ContainsKey(groupPrefix);
            }
        }

        public void DetectedInfo(string groupId, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId }, eventId, EventLogEntryType.Information, args);
        }

        public void DetectedInfo(string groupId1, string groupId2, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId1, groupId2 }, eventId, EventLogEntryType.Information, args);
        }

        public void DetectedInfo(string groupId1, string groupId2, string groupId3, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId1, groupId2, groupId3 }, eventId, EventLogEntryType.Information, args);
        }

        public void DetectedInfo(string groupId1, string groupId2, string groupId3, string groupId4, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId1, groupId2, groupId3, groupId4 }, eventId, EventLogEntryType.Information, args);
        }

        public void DetectedWarning(string groupId, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId }, eventId, EventLogEntryType.Warning, args);
        }

        public void DetectedWarning(string groupId1, string groupId2, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId1, groupId2 }, eventId, EventLogEntryType.Warning, args);
        }

        public void DetectedWarning(string groupId1, string groupId2, string groupId3, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId1, groupId2, groupId3 }, eventId, EventLogEntryType.Warning, args);
        }

        public void DetectedError(string groupId, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId }, eventId, EventLogEntryType.Error, args);
        }

        public void DetectedError(string groupId1, string groupId2, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId1, groupId2 }, eventId, EventLogEntryType.Error, args);
        }

        public void DetectedError(string groupId1, string groupId2, string groupId3, Enum eventId, params Object[] args)
        {
            Detected(new[] { groupId1, groupId2, groupId3 }, eventId, EventLogEntryType.Error, args);
        }

        /// <summary>
        /// The group of an event is the first identifier followed by the context identifiers. A group
        /// not yet added is created by the dynamic group handler registered for the first identifier.
        /// </summary>
        private void Detected(string[] groupIds, Enum eventId, EventLogEntryType type, object[] args)
        {
            var details = new EventDetails(eventId, type, args);
            var groupId = string.Join("\\", groupIds.Where(id => !string.IsNullOrEmpty(id)));
            EventLogGroup group;
            lock (m_LockObject)
            {
                CreateEventLogGroupHandler createGroup;
                if (!m_EventGroups.TryGetValue(groupId, out group) && groupIds[0] != null &&
                    m_DynamicEventGroups.TryGetValue(groupIds[0], out createGroup))
                {
                    group = createGroup(this, eventId);
                    if (group != null)
                    {
                        group.IsDynamic = true;
                        m_EventGroups[groupId] = group;
                    }
                }
                if (group != null)
                {
                    group.LastLogUsage = DateTime.UtcNow;
                }
            }

            if (group == null || group.ThrottlingBehaviours.All(behaviour => behaviour.ShouldLogDetectedEvent(this, groupId, details)))
            {
                LogEvent(type, details.Id, details.Args);
            }
        }

        /// <summary>
        /// Timed work items are not supported on this platform.
        /// </summary>
        public void AddOrUpdateTimedWorkItem(TimedEventLogWorkItem workItem)
        {
            throw new NotSupportedException("Timed event log work items are not supported");
        }

        public void LogEvent(EventLogEntryType type, Int64 eventId, params Object[] args)
        {
            m_EventLog.LogEvent(type, eventId, args);
        }

        public void Dispose()
        {
            lock (m_LockObject)
            {
                m_EventGroups.Clear();
                m_DynamicEventGroups.Clear();
            }
            (m_EventLog as IDisposable)?.Dispose();
        }
    }
}
