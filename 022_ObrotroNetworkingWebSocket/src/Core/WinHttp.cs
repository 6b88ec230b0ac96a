/*
 * Reads the machine-wide WinHTTP default proxy through P/Invoke and turns it into a WebProxy. That
 * WebProxy uses the first listed proxy and bypasses local addresses plus the configured bypass
 * entries.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace Obrotro.Networking.WebSocket.Core
{
    /// <summary>The proxy of the WinHTTP (machine-wide) configuration.</summary>
    public static class WinHttp
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_PROXY_INFO
        {
            public int dwAccessType;
            public IntPtr lpszProxy;
            public IntPtr lpszProxyBypass;
        }

        [DllImport("winhttp.dll", SetLastError = true)]
        private static extern bool WinHttpGetDefaultProxyConfiguration(ref WINHTTP_PROXY_INFO proxyInfo);

        /// <summary>A WebProxy of the configured proxy and bypass list; an empty WebProxy when there is none.</summary>
        public static IWebProxy GetWebProxy()
        {
            var info = new WINHTTP_PROXY_INFO();
            // If the native call fails, or no proxy is set, an empty WebProxy with no address is
            // returned.
            if (!WinHttpGetDefaultProxyConfiguration(ref info)) return new WebProxy();
            try
            {
                var proxy = Marshal.PtrToStringUni(info.lpszProxy);
                var bypass = Marshal.PtrToStringUni(info.lpszProxyBypass);
                if (String.IsNullOrEmpty(proxy)) return new WebProxy();
                // Only the first entry of a semicolon-separated proxy list is used. Bypass entries
                // are split on semicolons and spaces, with empty entries dropped. The true
                // argument bypasses local addresses.
                return new WebProxy(proxy.Split(';')[0], true, String.IsNullOrEmpty(bypass) ? null : bypass.Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            finally
            {
                // Freed in finally, so the native strings are released on every return path after
                // a successful call; FreeHGlobal ignores zero pointers.
                Marshal.FreeHGlobal(info.lpszProxy);
                Marshal.FreeHGlobal(info.lpszProxyBypass);
            }
        }
    }
}
