using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    /// <summary>Whether a user belongs to the local Administrators group.</summary>
    public static class UserRightsHelper
    {
        private const int TokenElevationType = 18;
        private const int TokenLinkedToken = 19;
        private const int TokenElevationTypeLimited = 3;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int informationClass, out int information, int length, out int returnLength);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int informationClass, out IntPtr information, int length, out int returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public static bool IsLocalAdmin(WindowsIdentity identity)
        {
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Token check for Vista and later: under UAC an administrator's token is filtered (the
        /// Administrators group is deny-only), so the check is made on its linked full token.
        /// </summary>
        public static bool IsLocalAdmin(IntPtr token)
        {
            IntPtr value;
            int elevationType, length;
            if (GetTokenInformation(token, TokenElevationType, out elevationType, sizeof(int), out length)
                && elevationType == TokenElevationTypeLimited
                && GetTokenInformation(token, TokenLinkedToken, out value, IntPtr.Size, out length))
            {
                try
                {
                    using (var linked = new WindowsIdentity(value)) return IsLocalAdmin(linked);
                }
                finally
                {
                    CloseHandle(value);
                }
            }
            using (var identity = new WindowsIdentity(token)) return IsLocalAdmin(identity);
        }
    }
}
