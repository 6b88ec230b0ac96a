/*
 * Wraps Windows API calls that resolve shell folder paths by CSIDL, create sequential GUIDs and
 * expand environment strings for a given user token.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Obrotro.VirtApp
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Values are the shell's CSIDL folder ids and are passed unchanged as nFolder.
        /// </summary>
        internal enum CSIDL
        {
            CSIDL_APPDATA = 0x001a,
            CSIDL_LOCAL_APPDATA = 0x001c,
            CSIDL_SYSTEM = 0x0025,
            CSIDL_PROGRAM_FILES = 0x0026,
            CSIDL_SYSTEMX86 = 0x0029,
            CSIDL_PROGRAM_FILESX86 = 0x002a,
            CSIDL_PROGRAMFILES_COMMON = 0x002b,
            CSIDL_PROGRAMFILES_COMMONX86 = 0x002c
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, StringBuilder pszPath);

        /// <summary>
        /// UuidCreateSequential builds ids from the machine's MAC address and time, so ids made in
        /// a row sort close together.
        /// </summary>
        [DllImport("rpcrt4.dll")]
        private static extern int UuidCreateSequential(out Guid guid);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the cause when this returns false;
        /// dwSize counts characters of lpDest.
        /// </summary>
        [DllImport("userenv.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ExpandEnvironmentStringsForSpecificUser(IntPtr hToken, StringBuilder lpSrc, StringBuilder lpDest, int dwSize);

        internal static string GetSystemPath(CSIDL csidl)
        {
            // 260 characters is MAX_PATH, the buffer size SHGetFolderPath expects; flags 0 asks
            // for the folder's current path.
            var path = new StringBuilder(260);
            SHGetFolderPath(IntPtr.Zero, (int)csidl, IntPtr.Zero, 0, path);
            return path.ToString();
        }

        internal static Guid NewSequentialId()
        {
            UuidCreateSequential(out Guid guid);
            return guid;
        }
    }
}
