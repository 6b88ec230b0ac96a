/*
 * Verifies a file's Authenticode signature with WinVerifyTrust. IsTrustedFile marshals a
 * WINTRUST_FILE_INFO into unmanaged memory, points a WINTRUST_DATA at it, and asks the trust
 * provider with no UI. Only a zero result counts as trusted; any error code gives false.
 */
using System;
using System.Runtime.InteropServices;

namespace Wem.PrivElevationEngine
{
    /// <summary>
    /// Checks the Authenticode signature of a file with the Windows trust provider.
    /// </summary>
    public static class SignatureVerifier
    {
        /// <summary>
        /// The action id of the generic verify policy, as its name says, which selects the policy
        /// provider that WinVerifyTrust runs.
        /// </summary>
        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// True when the file is signed and its signature is trusted.
        /// </summary>
        public static bool IsTrustedFile(string path)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
            fileInfo.cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            fileInfo.pcwszFilePath = path;

            // WINTRUST_DATA holds only a pointer to the file info, so the struct is copied into
            // memory allocated here and freed in the finally block.
            IntPtr pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            try
            {
                // The false argument is correct here: the block is fresh from AllocHGlobal and
                // holds no earlier structure to free.
                Marshal.StructureToPtr(fileInfo, pFile, false);

                WINTRUST_DATA data = new WINTRUST_DATA();
                data.cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));
                data.dwUIChoice = 2;        // WTD_UI_NONE
                data.dwUnionChoice = 1;     // WTD_CHOICE_FILE
                data.pFile = pFile;

                // A window handle of -1 (INVALID_HANDLE_VALUE) tells WinVerifyTrust that there is
                // no interactive user.
                return WinVerifyTrust(new IntPtr(-1), WintrustActionGenericVerifyV2, ref data) == 0;
            }
            finally
            {
                // Frees the unmanaged copy of the path string that StructureToPtr made, before the
                // block itself is freed.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
