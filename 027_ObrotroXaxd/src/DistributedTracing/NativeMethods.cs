/*
 * Imports the kernel32 call that writes the current UTC time as a high-precision FILETIME count.
 */
using System.Runtime.InteropServices;

namespace Obrotro.Xaxd.DistributedTracing
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern void GetSystemTimePreciseAsFileTime(out long fileTime);
    }
}
