using System;
using System.Linq;
using System.Threading;
using Dravenor.Common.Data.Contracts;
using System.Collections.Generic;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Represents a workspace middle tier agent instance registration.
    /// This class doesn't maintain any WCF client instance.
    /// </summary>
    public class WorkspaceAgentRegistration
    {
        /// <summary>
        /// List of process names to start on startup.
        /// </summary>
        private readonly HashSet<string> _processStartList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// This one guards the access to ProcessStartList.
        /// Use it instead of ProcessStartList directly.
        /// </summary>
        private readonly ReaderWriterLockSlim _processStartListLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Memorize the list of session events that this session is listened to.
        /// </summary>
        private long _sessionEvents;

        /// <summary>
        /// This one guards the access to SessionEvents.
        /// Use it instead of SessionEvents directly.
        /// </summary>
        private readonly ReaderWriterLockSlim _sessionEventsLock = new ReaderWriterLockSlim();

        /// <summary>
        /// List of process names to stop on shutdown.
        /// </summary>
        private readonly HashSet<string> _processStopList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// This one guards the access to ProcessStopList.
        /// Use it instead of ProcessStopList directly.
        /// </summary>
        private readonly ReaderWriterLockSlim _processStopListLock = new ReaderWriterLockSlim();

        #region Constructor
        /// <summary>
        /// Constructorss.
        /// </summary>
        public WorkspaceAgentRegistration() { }
        #endregion Constructor



        #region IMPORTANT:Interfaces
        /// <summary>
        /// Memorize the back-channel of this WorkspaceAgent instance.
        /// This way, the server will be able to callback the specific client instance
        /// whenever there is a need.
        /// </summary>
        private volatile IAgentCommands _callbackChannel;

        /// <summary>
        /// Gets or sets the back-channel.
        /// </summary>
        public IAgentCommands CallbackChannel
        {
            // The field is volatile, so a channel set by one thread is seen by readers on other
            // threads without taking a lock; the getter and setter add no locking of their own.
            get { return _callbackChannel; }
            // Assigning null drops the back-channel; readers must check for null before calling
            // through it, since Clear sets it this way.
            set { _callbackChannel = value; }
        }

        /// <summary>
        /// Resets the registration to its empty state: no back-channel and both process lists
        /// emptied. Session events are left as they were.
        /// </summary>
        public void Clear()
        {
            CallbackChannel = null;
            // Passing null takes the write lock, clears the list and returns early, leaving it
            // empty.
            SetProcessStartList(null);
            SetProcessStopList(null);
        }
        #endregion Interfaces



        #region Methods
        /// <summary>
        /// Checks whether a process name is on the list in thread-safe way.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public bool ProcessStartListContains(string processName)
        {
            // Several readers may check membership at once; a writer replacing the list waits
            // until they leave.
            _processStartListLock.EnterReadLock();
            try
            {
                // Matching ignores case, so "Notepad.exe" and "notepad.exe" are the same entry.
                return _processStartList.Contains(processName);
            }
            finally
            {
                _processStartListLock.ExitReadLock();
            }
        }


        /// <summary>
        /// Updates the process name list in thread-safe way.
        /// </summary>
        /// <param name="processList"></param>
        public void SetProcessStartList(IEnumerable<string> processList)
        {
            // The write lock keeps readers from seeing the list half rebuilt between Clear and the
            // last Add.
            _processStartListLock.EnterWriteLock();
            try
            {
                // Replaces rather than merges: the old names are always dropped first, so an empty
                // or null input leaves an empty list.
                _processStartList.Clear();
                if (processList == null)
                    return;

                // Duplicates that differ only in case collapse into one entry because of the
                // case-insensitive comparer. A null name throws an exception, leaving the names
                // added so far in place, and the lock is still released by the finally block.
                foreach (var processName in processList)
                {
                    _processStartList.Add(processName);
                }

            }
            finally
            {
                _processStartListLock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Checks whether a process name is on the list in thread-safe way.
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public bool ProcessStopListContains(string processName)
        {
            // Same read locking as the start list, but under its own lock, so start and stop
            // lookups never block each other.
            _processStopListLock.EnterReadLock();
            try
            {
                return _processStopList.Contains(processName);
            }
            finally
            {
                _processStopListLock.ExitReadLock();
            }
        }


        /// <summary>
        /// Updates the process name list in thread-safe way.
        /// </summary>
        /// <param name="processList"></param>
        public void SetProcessStopList(IEnumerable<string> processList)
        {
            // Same replace-under-write-lock rules as SetProcessStartList: the old names are
            // cleared first, null leaves the list empty, and case is ignored.
            _processStopListLock.EnterWriteLock();
            try
            {
                _processStopList.Clear();
                if (processList == null)
                    return;

                foreach (var processName in processList)
                {
                    _processStopList.Add(processName);
                }

            }
            finally
            {
                _processStopListLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Update the property in thread-safe way.
        /// </summary>
        /// <param name="eventsFlag"></param>
        public void SetSessionEvents(long eventsFlag)
        {
            // A long is 64 bits, so on a 32-bit process a plain read or write could tear; the lock
            // keeps the whole value consistent.
            _sessionEventsLock.EnterWriteLock();
            try
            {
                // The flags are stored as given with no validation, and 0 is accepted as a value.
                this._sessionEvents = eventsFlag;
            }
            finally
            {
                _sessionEventsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Get the property in thread-safe way.
        /// </summary>
        /// <returns></returns>
        public long GetSessionEvents()
        {
            // Returns a snapshot of the flags; they may change as soon as the lock is released.
            _sessionEventsLock.EnterReadLock();
            try
            {
                return _sessionEvents;
            }
            finally
            {
                _sessionEventsLock.ExitReadLock();
            }
        }
        #endregion Methods

    }
}
