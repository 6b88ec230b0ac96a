/*
 * Reads the session id stored in a Windows access token through GetTokenInformation; the
 * parameterless overload applies it to the current identity and disposes that identity afterwards.
 */
using System.Security.Principal;

namespace Obrotro.Authentication.VirtualSmartcard.Agent
{
    using System;
    using System.Runtime.InteropServices;

    public static class Utils
    {
        /// <summary>
        /// Retrieve the Session Id of the current identity.
        /// </summary>
        public static int GetSessionId()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return GetSessionId(identity);
            }
        }

        public static int GetSessionId(WindowsIdentity identity)
        {
            var pRequestDataBuffer = IntPtr.Zero;
            try
            {
                var dwReturnLength = 0;

                pRequestDataBuffer = Marshal.AllocCoTaskMem(4);

                // Class 12 is TokenSessionId, a 32-bit value filling the four-byte buffer; on
                // failure the call throws rather than return a default session.
                if (NativeMethods.GetTokenInformation(identity.Token, 12, pRequestDataBuffer, sizeof(UInt32), out dwReturnLength) == false)
                {
                    throw new VirtualSmartcardException("Access Denied: [Session: <error retrieving TokenSessionId>]");
                }
                    
                // Read back and return the Session ID
                return Marshal.ReadInt32(pRequestDataBuffer);
            }
            finally
            {
                // The buffer is freed whether the read succeeds or throws.
                if (pRequestDataBuffer != IntPtr.Zero) Marshal.FreeCoTaskMem(pRequestDataBuffer);
            }
        }
    }
}
