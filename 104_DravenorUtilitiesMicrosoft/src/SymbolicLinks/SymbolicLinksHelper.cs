/*
 * Creates file or directory symbolic links through the kernel32 CreateSymbolicLink call. Both
 * public methods pass a flag to one private wrapper. The wrapper returns the native result and
 * turns any thrown exception into false, so callers only ever see true or false.
 */
using System;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.SymbolicLinks
{
    /// <summary>Creates file and directory symbolic links (CreateSymbolicLink).</summary>
    public static class SymbolicLinksHelper
    {
        private const int SYMBOLIC_LINK_FLAG_FILE = 0x0;
        /// <summary>
        /// This flag makes a directory link; the value 0 makes a file link.
        /// </summary>
        private const int SYMBOLIC_LINK_FLAG_DIRECTORY = 0x1;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateSymbolicLink(string symlinkFileName, string targetFileName, int flags);

        /// <summary>Creates link pointing at the existing file target.</summary>
        public static bool CreateSymbolicFileLink(string link, string target)
        {
            return CreateLink(link, target, SYMBOLIC_LINK_FLAG_FILE);
        }

        /// <summary>Creates link pointing at the existing directory target.</summary>
        public static bool CreateSymbolicDirectoryLink(string link, string target)
        {
            return CreateLink(link, target, SYMBOLIC_LINK_FLAG_DIRECTORY);
        }

        private static bool CreateLink(string link, string target, int flags)
        {
            try
            {
                // On false, the import's SetLastError lets the caller read the reason with
                // Marshal.GetLastWin32Error.
                return CreateSymbolicLink(link, target, flags);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
