/*
 * Managed copies of Win32 structures and flag sets for data protection, process creation, token
 * duplication and security attributes. Field order and integer widths follow the Win32
 * declarations of the same names, so reordering or resizing a field would misalign any native call
 * that uses these types.
 */
using System;
using System.Security.Cryptography;
using System.Security;

namespace JalvaRa.Interop.Windows
{
    /// <summary>
    /// cbData gives the byte count of the buffer that pbData points to.
    /// </summary>
    public struct DATA_BLOB
    {
        public uint cbData;
        public IntPtr pbData;
    }

    [Flags]
    public enum CryptProtectPromptFlags : int
    {
        CRYPTPROTECT_PROMPT_DO_NOT_PROMPT = 0,
        CRYPTPROTECT_PROMPT_ON_UNPROTECT = 0x1,
        CRYPTPROTECT_PROMPT_ON_PROTECT = 0x2
    }

    public struct CRYPTPROTECT_PROMPTSTRUCT
    {
        public uint cdSize;
        public CryptProtectPromptFlags dwPromptFlags;
        public IntPtr hwndApp;
        public string szPrompt;
    }

    /// <summary>
    /// These values are bits meant to be combined; for example, UI_FORBIDDEN | LOCAL_MACHINE gives
    /// 0x5.
    /// </summary>
    [Flags]
    public enum CryptProtectFlags : int
    {
        CRYPTPROTECT_DO_NOTHING = 0x0,
        CRYPTPROTECT_UI_FORBIDDEN = 0x1,
        CRYPTPROTECT_LOCAL_MACHINE = 0x4,
        CRYPTPROTECT_AUDIT = 0x10,
        CRYPTPROTECT_VERIFY_PROTECTION = 0x40
    }

    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }

    public enum TOKEN_TYPE
    {
        TokenPrimary = 1,
        /// <summary>
        /// TokenImpersonation takes the value 2 because TokenPrimary starts the sequence at 1.
        /// </summary>
        TokenImpersonation
    }

    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecirutyImpersonation,
        SecurityDelegation
    }

    public struct SECURITY_ATTRIBUTES
    {
        public uint nLength;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// An int stands in for the Win32 BOOL, where nonzero means the handle is inherited.
        /// </summary>
        public int bInheritHandle;
    }
}
