/*
 * Checks that a WMI event object's __CLASS is Win32_ProcessStartTrace and keeps it. Each property
 * getter then reads the value by name from that object on every access, with nothing cached, so
 * the wrapper shows whatever the object holds.
 */
using System;
using System.Management;

namespace Dravenor.Utilities.Microsoft.Processes_Monitoring
{
    /// <summary>
    /// Typed wrapper over the WMI Win32_ProcessStartTrace event (root\cimv2), built from an
    /// event payload such as e.NewEvent.
    /// </summary>
    public class Win32_ProcessStartTrace
    {
        static string m_ClassName = "Win32_ProcessStartTrace";

        private readonly ManagementBaseObject m_theBaseObj;

        public Win32_ProcessStartTrace(ManagementBaseObject theObject)
        {
            // A null object throws ArgumentException, as does any other class name. The compare
            // ignores case, and no derived class is accepted because __DERIVATION is not looked
            // at.
            if (theObject == null || string.Compare((string)theObject["__CLASS"], m_ClassName, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
                throw new ArgumentException("Class name does not match.");

            m_theBaseObj = theObject;
        }

        public ManagementBaseObject LateBoundObject
        {
            get { return m_theBaseObj; }
        }

        public string ProcessName
        {
            get { return (string)m_theBaseObj["ProcessName"]; }
        }

        public uint ProcessID
        {
            // The cast unboxes, so the value must be boxed as uint. A null value reads as 0, which
            // means a process ID of 0 cannot be told apart from a missing one.
            get { return m_theBaseObj["ProcessID"] == null ? 0 : (uint)m_theBaseObj["ProcessID"]; }
        }

        public uint ParentProcessID
        {
            get { return m_theBaseObj["ParentProcessID"] == null ? 0 : (uint)m_theBaseObj["ParentProcessID"]; }
        }

        public uint SessionID
        {
            get { return m_theBaseObj["SessionID"] == null ? 0 : (uint)m_theBaseObj["SessionID"]; }
        }

        public byte[] Sid
        {
            // A null Sid property gives null, not an empty array, unlike the numeric getters.
            get { return (byte[])m_theBaseObj["Sid"]; }
        }
    }
}
