using System;
using System.Collections.Generic;

namespace Obrotro.Cds.CdsUtilities.EventLogManagement
{
    /// <summary>
    /// Contains throttling data or structures to support efficient throttling in the EventLogStatisticsManager.
    /// </summary>
    public class EventLogGroup
    {
        private readonly string m_Id;
        private readonly IThrottlingBehaviour[] m_ThrottlingBehaviours;

        /// <summary>
        /// An id to store with the EventLogData. Does not need to be unique.
        /// </summary>
        public string Id
        {
            get { return m_Id; }
        }

        /// <summary>
        /// A list of behaviours to execute once a threshold is hit for this throttling group.
        /// </summary>
        internal IList<IThrottlingBehaviour> ThrottlingBehaviours
        {
            // Exposes the array itself behind IList. Callers can replace elements but cannot add
            // or remove them, since the array's size is fixed.
            get { return m_ThrottlingBehaviours; }
        }

        public EventLogGroup(string id, IThrottlingBehaviour[] throttlingBehaviours)
        {
            m_Id = id;
            m_ThrottlingBehaviours = throttlingBehaviours;
            // Stamped at creation, so a new dynamic group gets a full inactivity period before it
            // can be removed.
            LastLogUsage = DateTime.UtcNow;
        }

        /// <summary>
        /// The time at which a log in this group was last reported.
        /// </summary>
        internal DateTime LastLogUsage { get; set; }

        /// <summary>
        /// Determines whether or not to remove this group if it hasn't been used in ThrottlingGroupInactivityTimeout.
        /// </summary>
        internal bool IsDynamic { get; set; }
    }
}
