/*
 * Holds a date and time as eight 16-bit fields in declaration order.
 */
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Performances_Management
{
    public struct SystemTime
    {
        /// <summary>
        /// Each field is declared as short but marshaled as an unsigned 2-byte value, so the struct
        /// crosses native calls as sixteen bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)] public short Year;
        [MarshalAs(UnmanagedType.U2)] public short Month;
        [MarshalAs(UnmanagedType.U2)] public short DayOfWeek;
        [MarshalAs(UnmanagedType.U2)] public short Day;
        [MarshalAs(UnmanagedType.U2)] public short Hour;
        [MarshalAs(UnmanagedType.U2)] public short Minute;
        [MarshalAs(UnmanagedType.U2)] public short Second;
        [MarshalAs(UnmanagedType.U2)] public short Milliseconds;
    }
}
