using System;
using System.Threading;

using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Microsoft.RDS;

namespace Dravenor.Utilities.Microsoft.Performances_Management
{
    /// <summary>
    /// Represents the important infos about currently active processes.
    /// </summary>
    public class ProcessData : ICloneable
    {
        private readonly uint _id;
        private readonly string _name;
        private long _oldUserTime;
        private long _oldKernelTime;
        private DateTime _oldTimeStamp;
        private DateTime _newTimeStamp;
        /// <summary>
        /// Last computed usage as a percentage of the whole machine, already divided by the
        /// processor count.
        /// </summary>
        private int _cpu;

        /// <summary>
        /// Concurrency index according to the current proccesses.
        /// </summary>
        private int _idx;

        /// <summary>
        /// Indicates if the process priority has been lowered.
        /// </summary>
        private bool _changeDone;

        /// <summary>
        /// timespap for priority change
        /// </summary>
        private DateTime _timeStapForPriorityChange;

        private readonly Microsoft.ProcessMgmt.ProcessInfo _processInfo;

        /// <summary>
        /// Initializes an instance of ProcessData class.
        /// </summary>
        /// <param name="id">the process ID</param>
        /// <param name="name">the process name</param>
        /// <param name="oldUserTime">the previous user time</param>
        /// <param name="oldKernelTime">the previous kernel time</param>
        public ProcessData(uint id, string name, long oldUserTime, long oldKernelTime) 
        {
            this._id = id;
            this._name = name;
            this._oldUserTime = oldUserTime;
            this._oldKernelTime = oldKernelTime;
            // The first interval of the parameterless-timestamp overload starts at construction,
            // so its first result covers the time since this object was created.
            this._oldTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Initializes an instance of ProcessData class for a process known only by id and name.
        /// </summary>
        /// <param name="id">the process ID</param>
        /// <param name="name">the process name</param>
        public ProcessData(uint id, string name)
            : this(id, name, 0, 0)
        {
        }

        public ProcessData(Microsoft.ProcessMgmt.ProcessInfo processInfo)
            : this((uint)processInfo.ProcessId, processInfo.ProcessName, processInfo.UserTime, processInfo.KernelTime)
        {
            this._processInfo = processInfo;
        }

        public ProcessData(Microsoft.ProcessMgmt.ProcessInfo processInfo, DateTime timeStap)
            : this((uint)processInfo.ProcessId, processInfo.ProcessName, processInfo.UserTime, processInfo.KernelTime)
        {
            this._processInfo = processInfo;
            // The timestamp overload of UpdateCpuUsage measures intervals from _newTimeStamp,
            // which only this constructor and that overload set.
            this._newTimeStamp = timeStap;
        }

        /// <summary>
        /// Gets the process id.
        /// </summary>
        public uint Id
        {
            get { return this._id; }
        }

        /// <summary>
        /// Gets the process name.
        /// </summary>
        public string Name
        {
            get { return this._name; }
        }

        /// <summary>
        /// Gets or sets the cpu usage.
        /// </summary>
        public int CpuUsage
        {
            get { return this._cpu; }
            set { this._cpu = value; }
        }

        /// <summary>
        /// Gets or sets the concurrency index.
        /// </summary>
        public int Index
        {
            get { return this._idx; }
            set { this._idx = value; }
        }

        /// <summary>
        /// Gets or sets the bool flag indicating if the process priority has been changed.
        /// </summary>
        public bool PriorityChangedToIdleOrBelowNormal
        {
            get { return this._changeDone; }
            set { this._changeDone = value; }
        }

        /// <summary>
        /// Gets or sets the timestap when the process priority should be changed back
        /// </summary>
        public DateTime TimeStampToChangePriority
        {
            get { return this._timeStapForPriorityChange; }
            set { this._timeStapForPriorityChange = value; }
        }

        private ProcessInfo GetProcessInfo()
        {
            return _processInfo;
        }

        #region ICloneable implementation

        /// <summary>
        /// Shallow copy: the clone shares the same ProcessInfo reference.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        /// <summary>
        /// Gets the process username.
        /// </summary>
        public string ProcessUserName
        {
            get
            {
                try
                {
                    // An empty string covers both a missing ProcessInfo and any exception from the
                    // session lookup.
                    return GetProcessInfo() == null ? string.Empty : RdsHelper.GetUsernameBySessionId(GetProcessInfo().SessionId, true);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Updates the CPU usage based on previous and new process times.
        /// </summary>
        /// <param name="newUserTime">the new user time</param>
        /// <param name="newKernelTime">the new kernel time</param>
        /// <returns>the formatted cpu usage</returns>
        public int UpdateCpuUsage(long newUserTime, long newKernelTime)
        {
            // Calculate the processor time for this process
            long user = newUserTime - this._oldUserTime;
            long kernel = newKernelTime - this._oldKernelTime;
            // Sleeping 1 ms when the clock has not moved keeps the elapsed tick count from being
            // zero.
            this.TicksAssurance();
            long total = DateTime.Now.Ticks - this._oldTimeStamp.Ticks;
            // Process times must be in the same unit as DateTime ticks for this to be a percentage
            // of one core. Dividing by ProcessorCount gives the machine share. Example: 4,000,000
            // CPU ticks over 10,000,000 elapsed is 40; on 4 cores that gives 10. Integer division
            // truncates.
            int cpu = (int)((user + kernel) * 100 / total);
            cpu /= Environment.ProcessorCount;

            // Update formatted cpu usage
            this.CpuUsage = cpu;

            // Replace previous process times
            this._oldUserTime = newUserTime;
            this._oldKernelTime = newKernelTime;
            this._oldTimeStamp = DateTime.Now;

            return cpu;
        }

        public int UpdateCpuUsage(long newUserTime, long newKernelTime, DateTime newTimeStap)
        {
            // Calculate the processor time for this process
            long user = newUserTime - this._oldUserTime;
            long kernel = newKernelTime - this._oldKernelTime;

            // Equal timestamps mean no time has passed. It returns 0 without storing anything, so
            // the next call still measures from the previous sample.
            if (newTimeStap.Ticks == this._newTimeStamp.Ticks)
                return 0;

            long total = newTimeStap.Ticks - this._newTimeStamp.Ticks;
            int cpu = (int)((user + kernel) * 100 / total);
            cpu /= Environment.ProcessorCount;

            // Update formatted cpu usage
            this.CpuUsage = cpu;

            // Replace previous process times
            this._oldUserTime = newUserTime;
            this._oldKernelTime = newKernelTime;
            // Both timestamps advance, so either overload measures from this sample on its next
            // call.
            this._oldTimeStamp = DateTime.Now;
            this._newTimeStamp = newTimeStap;

            return cpu;
        }

        private void TicksAssurance()
        {
            if (DateTime.Now.Ticks == this._oldTimeStamp.Ticks) Thread.Sleep(1);
        }
    }
}
