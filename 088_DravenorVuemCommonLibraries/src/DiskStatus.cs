/*
 * Holds the state of one disk as a value type: its path, type, current capacity, used space and
 * container type, plus a list of AttachActivity entries. Each property is a plain getter and
 * setter over a private field. Because the list is a reference inside a struct, copies and clones
 * of one DiskStatus all share the same list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries

{
    public struct DiskStatus : ICloneable
    {
        private string _diskPath;
        private int _vhdType;
        private UInt64 _vhdCap;
        private UInt64 _usedSpace;
        private int _containerType;

        /// <summary>
        /// This is a public field rather than a property. Assigning a DiskStatus to a new variable
        /// copies only the reference, so both copies add to one list.
        /// </summary>
        [DataMember]
        public List<AttachActivity> AttachActivities;

        public DiskStatus(int vtype, UInt64 vhdcap, UInt64 currentusedspace, int containertype, string diskpath)
            : this()
        {
            VHDType = vtype;
            CurrentCapacity = vhdcap;
            CurrentUsedSpace = currentusedspace;
            ContainerType = containertype;
            DiskPath = diskpath;
            // Only this constructor creates the list. Both new DiskStatus() and
            // default(DiskStatus) leave AttachActivities null.
            AttachActivities = new List<AttachActivity>();
        }

        [DataMember]
        public string DiskPath
        {
            get
            {
                return _diskPath;
            }
            set
            {
                _diskPath = value;
            }
        }

        [DataMember]
        public int VHDType
        {
            get
            {
                return _vhdType;
            }
            set
            {
                _vhdType = value;
            }
        }

        [DataMember]
        public UInt64 CurrentCapacity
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
        public UInt64 CurrentUsedSpace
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
        public int ContainerType
        {
            get
            {
                return _containerType;
            }
            set
            {
                _containerType = value;
            }
        }
        /// <summary>
        /// MemberwiseClone copies the list reference, so adding an activity through the clone also
        /// changes the original's list.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
