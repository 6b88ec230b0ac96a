using Obrotro.Cds.CdsUtilities.EventLogManagement;
using System;
using System.Runtime.CompilerServices;

namespace Obrotro.UpdateServices.EventLogManagement
{
    /// <summary>
    /// Used to access methods of manager supporting <see cref="TimedEventLogWorkItem"/> objects
    /// </summary>
    public interface ITimedEventLogWorkItemManager : IDisposable
    {
        /// <summary>
        /// Adds or updates a timed work item for timer-based processing (e.g. reporting of aggregate or non-aggregate events).
        /// </summary>
        void AddOrUpdateTimedWorkItem(TimedEventLogWorkItem workItem);
    }
}
