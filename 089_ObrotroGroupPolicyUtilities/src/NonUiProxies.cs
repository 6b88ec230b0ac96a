/*
 * Translates between Windows account names and SID strings through the Win32 account lookup calls,
 * and finds organizational units by name through an LDAP search. Both account lookups make a
 * native call that may report the buffer sizes it needs through ERROR_INSUFFICIENT_BUFFER, then
 * retry once with larger buffers. The private helpers convert SIDs between string and binary form,
 * and they free the unmanaged memory they use. Win32 errors are mapped to HRESULTs so that
 * failures surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.GroupPolicy.Utilities
{
    public class NonUiProxies : IAdProxies
    {
        /// <summary>
        /// Resolves a SID string to a name of the form domain\account. Null or empty input returns
        /// an empty string without any native call.
        /// </summary>
        public string LookupAccountName(string sid)
        {
            Log.Tracer.TraceEntry(new TC(), sid ?? "");

            if (String.IsNullOrEmpty(sid))
            {
                return String.Empty;
            }

            var identity = new StringBuilder();
            var domain = new StringBuilder();

            // An invalid SID string throws here, before any lookup is made.
            var adjustToken = ConvertSidToBytes(sid);
            // The capacities start at the StringBuilder default and are passed by reference, so a
            // failed call can overwrite them with the sizes it needs.
            var identityCapacity = identity.Capacity;
            var domainCapacity = domain.Capacity;

            SidNameUse use;

            if (NativeMethods.LookupAccountSid(null, adjustToken, identity, ref identityCapacity, domain, ref domainCapacity, out use))
            {
                Log.Tracer.TraceExit(new TC(), $@"{domain}\{identity}");
                return domain + @"\" + identity;
            }

            int win32Ex = Marshal.GetLastWin32Error();
            
            // Any error other than a too-small buffer is thrown. If the last error is 0, the
            // mapped HRESULT is also 0, so nothing is thrown and the method returns null.
            if (win32Ex != NativeMethods.ERROR_INSUFFICIENT_BUFFER)
            {
                Marshal.ThrowExceptionForHR(HResultFromWin32(win32Ex));

                Log.Tracer.TraceError(new TC(), $"{win32Ex}");

                return null;
            }

            // Grows both buffers to the sizes reported by the first call before the single retry.
            identity.EnsureCapacity(identityCapacity);
            domain.EnsureCapacity(domainCapacity);

            if (NativeMethods.LookupAccountSid(null, adjustToken, identity, ref identityCapacity, domain, ref domainCapacity, out use))
            {
                Log.Tracer.TraceExit(new TC(), $@"{domain}\{identity}");
                return domain + @"\" + identity;
            }

            win32Ex = Marshal.GetLastWin32Error();
            Marshal.ThrowExceptionForHR(HResultFromWin32(win32Ex));

            Log.Tracer.TraceError(new TC(), $"{win32Ex}");

            return null;
        }

        public string LookupAccountSid(string name)
        {
            Log.Tracer.TraceEntry(new TC(), name ?? "");

            var trimmed = name.Trim();

            if ((trimmed.IndexOfAny(new[] {'\\', '@'}) < 0) || trimmed.EndsWith(@"\", StringComparison.Ordinal) || trimmed.StartsWith("@", StringComparison.Ordinal))
            {
                Log.Tracer.TraceExit(new TC(), trimmed ?? "");
                return null;
            }

            // The empty SID array and zero size make the first call fail on purpose, so that it
            // reports the required SID byte count and domain length.
            var sid = Array.Empty<byte>();
            var domain = new StringBuilder();

            var cbSid = sid.Length;
            var cchDomain = domain.Capacity;

            int win32Ex;
            SidNameUse eUse;

            if (NativeMethods.LookupAccountName(null, name, sid, ref cbSid, domain, ref cchDomain, out eUse))
            {
                var result = ConvertSidToString(sid);

                Log.Tracer.TraceExit(new TC(), result ?? "");

                return result;
            }

            win32Ex = Marshal.GetLastWin32Error();

            if (win32Ex != NativeMethods.ERROR_INSUFFICIENT_BUFFER)
            {
                Log.Tracer.TraceError(new TC(), $"{win32Ex}");
                Marshal.ThrowExceptionForHR(HResultFromWin32(win32Ex));

                return null;
            }

            // Allocates exactly the reported SID size. The domain builder is only grown, because
            // its contents are never returned.
            sid = new byte[cbSid];
            domain.EnsureCapacity(cchDomain);

            if (NativeMethods.LookupAccountName(null, name, sid, ref cbSid, domain, ref cchDomain, out eUse))
            {
                var result = ConvertSidToString(sid);

                Log.Tracer.TraceExit(new TC(), result ?? "");

                return result;
            }

            win32Ex = Marshal.GetLastWin32Error();
            Marshal.ThrowExceptionForHR(HResultFromWin32(win32Ex));
            
            Log.Tracer.TraceError(new TC(), $"{win32Ex}");

            return null;
        }

        /// <summary>
        /// Returns the ADsPath of each organizational unit whose Name equals the given value. With
        /// no SearchRoot set, DirectorySearcher searches from the root of the current domain.
        /// </summary>
        public IList<string> LookupOrgUnit(string name)
        {
            Log.Tracer.TraceEntry(new TC(), name ?? "");

            DirectorySearcher searcher = null;

            try
            {
                // Commas and equals signs are hex-escaped on top of the standard escaping, so
                // Sales,East becomes Sales\2cEast in the filter.
                searcher = new DirectorySearcher
                {
                    Filter = "(&(Name=" + EscapeLdapFilterValue(name).Replace(",", "\\2c").Replace("=", "\\3d") + ")(objectcategory=organizationalUnit))"
                };

                // The paths are copied into a list before the result collection is disposed, and
                // the searcher itself is disposed in finally.
                using (var results = searcher.FindAll())
                {
                    return results.Cast<SearchResult>().Select(r => r.Path).ToList();
                }
            }
            finally
            {
                searcher?.Dispose();
            }
        }

        /// <summary>
        /// Escapes LDAP filter metacharacters as a backslash plus two hex digits. The backslash is
        /// replaced first; if ( were replaced before it, the \28 it produced would later become
        /// \5c28.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// Maps a Win32 error code to the equivalent failure HRESULT.
        /// </summary>
        private static int HResultFromWin32(int error)
        {
            // Non-positive values pass through unchanged. A positive code keeps its low 16 bits
            // under the Win32 facility with the failure bit set, so 5 becomes 0x80070005.
            return error <= 0 ? error : unchecked((int)(((uint)error & 0x0000FFFF) | 0x80070000));
        }

        /// <summary>
        /// The native call allocates the binary SID, and GetLengthSid gives its byte count. Those
        /// bytes are copied into a managed array before finally frees the unmanaged copy.
        /// </summary>
        private static byte[] ConvertSidToBytes(string sid)
        {
            Log.Tracer.TraceEntry(new TC(), sid ?? "");

            var result = default(byte[]);
            var pointer = IntPtr.Zero;

            try
            {
                if (!NativeMethods.ConvertStringSidToSid(sid, out pointer))
                {
                    var win32Ex = Marshal.GetLastWin32Error();
                    Log.Tracer.TraceError(new TC(), $"{win32Ex}");
                    Marshal.ThrowExceptionForHR(HResultFromWin32(win32Ex));
                }

                var length = NativeMethods.GetLengthSid(pointer);
                result = new byte[length];
                Marshal.Copy(pointer, result, 0, length);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pointer);
                }
            }

            return result;
        }

        /// <summary>
        /// The native string is copied into a managed string before finally frees it, and a failed
        /// conversion is thrown as an exception.
        /// </summary>
        private static string ConvertSidToString(byte[] sid)
        {
            Log.Tracer.TraceEntry(new TC(), "ConvertSidToString");

            var pointer = IntPtr.Zero;

            try
            {
                if (NativeMethods.ConvertSidToStringSid(sid, out pointer))
                {
                    return Marshal.PtrToStringAuto(pointer);
                }
                else
                {
                    var win32Ex = Marshal.GetLastWin32Error();
                    Log.Tracer.TraceError(new TC(), $"{win32Ex}");
                    Marshal.ThrowExceptionForHR(HResultFromWin32(win32Ex));

                    return Marshal.PtrToStringAuto(pointer);
                }
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pointer);
                }
            }
        }
    }
}
