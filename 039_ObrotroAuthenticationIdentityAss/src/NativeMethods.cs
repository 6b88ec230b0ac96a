using System;
using System.Runtime.InteropServices;

namespace Obrotro.Authentication.IdentityAssertion
{
    internal static class NativeMethods
    {
        internal enum TOKEN_INFORMATION_CLASS
        {
            TokenSessionId = 12
        }

        [DllImport("ole32.dll")]
        internal static extern int CoImpersonateClient();

        [DllImport("ole32.dll")]
        internal static extern int CoRevertToSelf();

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool GetTokenInformation(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass,
            IntPtr tokenInformation, int tokenInformationLength, out int returnLength);
    }
}
