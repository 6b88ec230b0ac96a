/*
 * Tells the Windows shell through the shell32 SHChangeNotify call that something changed. It
 * passes fixed event and flag values and no item pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    public static class ShellNotification
    {
        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        public static void NotifyOfChange()
        {
            SHChangeNotify(0x08000000, 0x2000, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
