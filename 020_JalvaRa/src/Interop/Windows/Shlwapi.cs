/*
 * Declares the shell functions that give a folder path the system-folder attribute or remove it,
 * returning true on success.
 */
using System.Runtime.InteropServices;

namespace JalvaRa.Interop.Windows
{
    public static class Shlwapi
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern bool PathMakeSystemFolder(string pszPath);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern bool PathUnmakeSystemFolder(string pszPath);
    }
}
