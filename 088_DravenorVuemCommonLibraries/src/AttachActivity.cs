/*
 * Holds one disk attach event as a value type: session timestamp, status code, session mode,
 * device name, capacity, used space and a large folder and file scan string. Each property is a
 * plain getter and setter over a private field. Clone returns a boxed memberwise copy.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    public struct AttachActivity : ICloneable
    {
        DateTime _sessionTs;
        int _sessionstatuscode;
        int _sessionMode;
        string _deviceName;
        UInt64 _vhdCap;
        UInt64 _usedSpace;
        string _largefolderscan;
        /// <summary>
        /// The this() call zeroes every field first, which C# requires before a struct constructor
        /// can assign through properties. The scan string starts empty rather than null, but
        /// default(AttachActivity) still leaves it null.
        /// </summary>
        public AttachActivity(int sessionstatuscode, int sessionmode, UInt64 vhdcap, UInt64 usedspace, DateTime ts, string devicename)
            : this()
        {
            SessionTs = ts;
            SessionStatusCode = sessionstatuscode;
            SessionMode = sessionmode;
            Capacity = vhdcap;
            UsedSpace = usedspace;
            DeviceName = devicename;
            LargeFolderAndFileScan = string.Empty;
        }
        [DataMember]
        public DateTime SessionTs
        {
            get
            {
                return _sessionTs;
            }
            set
            {
                _sessionTs = value;
            }
        }

        [DataMember]
        public int SessionStatusCode
        {
            get
            {
                return _sessionstatuscode;
            }
            set
            {
                _sessionstatuscode = value;
            }
        }

        [DataMember]
        public int SessionMode
        {
            get
            {
                return _sessionMode;
            }
            set
            {
                _sessionMode = value;
            }
        }
        [DataMember]
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
            }
        }
        [DataMember]
        public UInt64 Capacity
        {
            get
            {
                return _vhdCap;
            }
            set
            {
                _vhdCap = value;
            }
        }

        [DataMember]
        public UInt64 UsedSpace
        {
            get
            {
                return _usedSpace;
            }
            set
            {
                _usedSpace = value;
            }
        }
        [DataMember]
        public string LargeFolderAndFileScan
        {
            get
            {
                return _largefolderscan;
            }
            set
            {
                _largefolderscan = value;
            }
        }

        /// <summary>
        /// The result is a boxed object, so callers must cast it back to AttachActivity. The copy
        /// shares the same string references as the original, which is harmless because strings are
        /// immutable.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
