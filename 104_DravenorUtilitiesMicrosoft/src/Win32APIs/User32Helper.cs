using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Windows.Win32APIs
{
    /// <summary>Tells Explorer that shortcuts it shows have changed, so it redraws them.</summary>
    public static class User32Helper
    {
        private const int SHCNE_UPDATEDIR = 0x00001000;
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_IDLIST = 0x0000;
        private const uint SHCNF_PATHW = 0x0005;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int eventId, uint flags, string item1, IntPtr item2);

        /// <summary>Makes the shell refresh the desktop and its icons.</summary>
        public static void Notify_ShellChange()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, null, IntPtr.Zero);
        }

        /// <summary>Makes the shell reread the user's Quick Launch folder.</summary>
        public static void Notify_QuickLaunchChange()
        {
            string quickLaunch = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Microsoft\Internet Explorer\Quick Launch");
            SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_PATHW, quickLaunch, IntPtr.Zero);
        }
    }
}
