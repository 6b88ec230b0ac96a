/*
 * Reports how many whole seconds have passed since the last user input, using the Windows tick
 * count of that input and the current tick count.
 */
using System;
using System.Runtime.InteropServices;

using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Controllers
{
    public static class IdleTimerHelper
    {
        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref Lastinputinfo plii);

        private static uint StructCbSize = 0;

        private static uint GetStructCbSize()
        {
            if (StructCbSize == 0)
            {
                StructCbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(Lastinputinfo)));
            }
            return StructCbSize;
        }

        public static long GetIdleTimeinSeconds()
        {
            var structLastnputInfo = new Lastinputinfo
            {
                CbSize = GetStructCbSize()
            };
            GetLastInputInfo(ref structLastnputInfo);
            long machineUptime = Environment.TickCount;
            long dwTime = structLastnputInfo.DwTime;
            // The uint cast keeps the difference right after the 32-bit tick count wraps: now
            // -2,147,483,000 minus input 2,147,483,000 gives 1,296 ms, so 1 second.
            long idletime = unchecked((uint)(machineUptime - dwTime)) / 1000;
            return idletime;
        }
    }
}
