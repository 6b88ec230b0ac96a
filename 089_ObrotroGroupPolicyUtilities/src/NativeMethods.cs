/*
 * Declares the advapi32 calls that translate between account names and SIDs and between SID bytes
 * and their string form, plus the account-kind enum and the error code the lookups report when a
 * buffer is too small.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Kind of account a SID names, as the account APIs report it.
    /// </summary>
    internal enum SidNameUse
    {
        /// <summary>
        /// Starting at 1 gives Group 2 through Label 10, the numbers the API writes to peUse.
        /// </summary>
        User = 1,
        Group,
        Domain,
        Alias,
        WellKnownGroup,
        DeletedAccount,
        Invalid,
        Unknown,
        Computer,
        Label
    }

    /// <summary>
    /// advapi32 account and SID functions used by NonUiProxies.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// A lookup failing with this code has set its ref size arguments to the sizes it needs, so
        /// the caller can resize the buffers and call again.
        /// </summary>
        internal const int ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool LookupAccountSid(string lpSystemName, byte[] sid, StringBuilder lpName, ref int cchName, StringBuilder referencedDomainName, ref int cchReferencedDomainName, out SidNameUse peUse);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool LookupAccountName(string lpSystemName, string lpAccountName, byte[] sid, ref int cbSid, StringBuilder referencedDomainName, ref int cchReferencedDomainName, out SidNameUse peUse);

        /// <summary>
        /// The system allocates the SID returned in sid, and it is freed with LocalFree.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ConvertStringSidToSid(string stringSid, out IntPtr sid);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ConvertSidToStringSid(byte[] sid, out IntPtr stringSid);

        [DllImport("advapi32.dll")]
        internal static extern int GetLengthSid(IntPtr sid);
    }
}
