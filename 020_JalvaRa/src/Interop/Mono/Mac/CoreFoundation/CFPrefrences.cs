using System;
using System.Runtime.InteropServices;

namespace JalvaRa.Interop.Mono.Mac.CoreFoundation
{
    /// <summary>
    /// Provides CFPreferences access to the Mono environment. At the present time,
    /// this only provides Mono access (no AA) to certain CFPreferences key/values
    /// that allow Mac OS X to use its own proxies.
    /// </summary>
    /// <remarks>
    /// When running inside of Mono, we lose some access to the native proxy solutions
    /// that are available to applications running in Mac OS X.
    /// </remarks>
    class CFPrefrences {
        // Sparsely documented native entry point; returns a CFTypeRef for the given
        // key and application id, or null when no value exists.
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint="CFPreferencesCopyAppValue")]
        private static extern IntPtr CFPreferencesCopyAppValue(IntPtr key, IntPtr applicationID);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern IntPtr CFGetTypeID(IntPtr cf);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern IntPtr CFStringGetTypeID();

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern void CFRelease(IntPtr cf);

        // This public prototype for CFPreferencesCopyAppValues takes managed strings and
        // returns the value as a managed string.
        public static string CFPreferencesCopyAppValue(string key, string applicationID) {
            // A null or empty key or application id returns null without calling into
            // CoreFoundation, the same result as a missing value.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(applicationID)) {
                return null;
            }

            CFString cfKey = CFString.Create(key);
            CFString cfApp = CFString.Create(applicationID);
            // The key and application strings only need to live for the duration of this call, so
            // they are disposed straight after it.
            IntPtr anyRef = CFPreferencesCopyAppValue(cfKey.Handle, cfApp.Handle);
            cfKey.Dispose();
            cfApp.Dispose();

            // A zero handle means the preference is not set.
            if (anyRef == IntPtr.Zero) {
                return null;
            }

            // Only string values can be returned as a managed string; other types are
            // released and treated as not set.
            if (CFGetTypeID(anyRef) != CFStringGetTypeID()) {
                CFRelease(anyRef);
                return null;
            }

            string value = null;
            // The native function follows the Copy rule, so the caller owns the returned
            // reference; the true flag makes CFString take that ownership and release it on
            // dispose.
            using (CFString cfValue = new CFString(anyRef, true)) {
                value = cfValue.ToString();
            }

            return value;
        }
    }
}
