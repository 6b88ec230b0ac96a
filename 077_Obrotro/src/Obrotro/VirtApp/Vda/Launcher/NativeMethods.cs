using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Obrotro.VirtApp.Studio.PowerShellManager;

namespace Obrotro.VirtApp.Vda.Launcher
{
    /// <summary>
    /// The launcher's Windows calls: the error task dialog, the owner of a process and the shell
    /// folder paths used to turn App-V path tokens into real paths.
    /// </summary>
    internal static class NativeMethods
    {
        private const uint ProcessQueryLimitedInformation = 0x1000;

        private const uint TokenQuery = 0x0008;

        [DllImport("comctl32.dll", CharSet = CharSet.Unicode)]
        private static extern int TaskDialog(IntPtr hwndParent, IntPtr hInstance, string windowTitle, string mainInstruction, string content,
            TaskDialogCommonButtonFlags commonButtons, IntPtr icon, out int button);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, StringBuilder pszPath);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, int processId);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Shows a modal error task dialog with an OK button: the product name as title, then the
        /// main instruction and the content text.
        /// </summary>
        internal static void ShowErrorDialog(string title, string mainInstruction, string content)
        {
            TaskDialog(IntPtr.Zero, IntPtr.Zero, title, mainInstruction, content,
                TaskDialogCommonButtonFlags.Ok, new IntPtr((int)TaskDialogIcon.Error), out _);
        }

        /// <summary>
        /// Gets the SID of the user that owns the process; false (and a null SID) when the process
        /// or its token cannot be opened.
        /// </summary>
        internal static bool ExGetProcessInfoByProcessId(int processId, out string userSid)
        {
            userSid = null;
            var process = OpenProcess(ProcessQueryLimitedInformation, false, processId);
            if (process == IntPtr.Zero)
            {
                return false;
            }

            try
            {
                if (!OpenProcessToken(process, TokenQuery, out IntPtr token))
                {
                    return false;
                }

                try
                {
                    using (var identity = new WindowsIdentity(token))
                    {
                        userSid = identity.User?.Value;
                    }
                }
                finally
                {
                    CloseHandle(token);
                }
            }
            finally
            {
                CloseHandle(process);
            }

            return userSid != null;
        }

        /// <summary>
        /// The path of a shell folder, given by its CSIDL number.
        /// </summary>
        internal static string GetSystemPath(int csidl)
        {
            var path = new StringBuilder(260);
            SHGetFolderPath(IntPtr.Zero, csidl, IntPtr.Zero, 0, path);
            return path.ToString();
        }
    }
}
