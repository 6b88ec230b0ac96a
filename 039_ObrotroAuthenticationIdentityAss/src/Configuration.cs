/*
 * Reads two machine-wide registry values for the virtual smart card feature.
 * IsVirtualSmartcardEnabled polls the policy key until its Enabled value shows up or a time limit
 * runs out. Any failure along the way, including that timeout, is logged and reported as disabled.
 * VirtualSmartcardAgentLocation reads the agent DLL path in a single attempt, with no retry and no
 * exception handling.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Obrotro.Authentication.UserCredentialServices.Tracing;
using Microsoft.Win32;

namespace Obrotro.Authentication.IdentityAssertion
{
    /// <summary>
    /// IVDA Configuration
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Returns true only when the Enabled value exists and is nonzero; a missing key, a missing
        /// value or an unreadable value all give false.
        /// </summary>
        public static bool IsVirtualSmartcardEnabled()
        {
            var result = false;
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                {
                    var timer = new Stopwatch();
                    timer.Start();
                    // The loop ends only by the break below or by the timeout exception. If the
                    // value never appears, it reads roughly 20 times at 500 ms intervals, about 10
                    // seconds in all, before throwing.
                    for (; ; )
                    {
                        using (var subKey = hklm.OpenSubKey(VirtualSmartcardHive, false))
                        {
                            if (subKey != null)
                            {
                                var enabledKey = subKey.GetValue(VirtualSmartcardEnabled);
                                if (enabledKey != null)
                                {
                                    // The unboxing cast throws if the value is not a DWORD. That
                                    // exception is caught below, and result stays false.
                                    result = ((int)enabledKey != 0);
                                    break; // all known keys are assigned
                                }
                            }
                        }

                        // fall through
                        if (timer.Elapsed > RegistryRetryTimeout)
                            throw new Exception(string.Format("Couldn't read Enabled flag for {0}", RegistryRetryTimeout));
                        SecurityLog.TraceWarning("Couldn't read Enabled flag - retrying in {0}", RegistryRetryInterval);
                        Thread.Sleep((int)RegistryRetryInterval.TotalMilliseconds);
                    }
                }
            }
            catch (Exception e)
            {
                // The timeout exception also lands here, so callers get false rather than an
                // exception.
                SecurityLog.TraceError("Error reading Enabled flag [{0}]", e.Message);
            }
            SecurityLog.TraceInformation("Configuration::IsVirtualSmartcardEnabled [{0}]", result);
            return result;
        }

        public static string VirtualSmartcardAgentLocation()
        {
            // If the key is absent, OpenSubKey returns null and the GetValue call throws to the
            // caller. If only the value is absent, the method returns null.
            return (string)Registry.LocalMachine
                          .OpenSubKey(PluginRegistryHive)
                          .GetValue(TrustedAgentValue);
        }

        #region private members

        /// <summary>
        /// Upper bound on the wait in IsVirtualSmartcardEnabled; it is checked only after a failed
        /// read, so a read that succeeds late is still accepted.
        /// </summary>
        private static readonly TimeSpan RegistryRetryTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Pause between failed reads; with the 10-second timeout this gives about 20 attempts.
        /// </summary>
        private static readonly TimeSpan RegistryRetryInterval = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// The HIVE with the virtual smart card configuration.
        /// </summary>
        private const string VirtualSmartcardHive = @"Software\Policies\Obrotro\Authentication\VirtualSmartcard";

        /// <summary>
        /// The DWORD value under the <see cref="VirtualSmartcardHive"/> HIVE.
        /// </summary>
        private const string VirtualSmartcardEnabled = "Enabled";
        
        /// <summary>
        /// Identifies the VDA logon plugin registry, so we can locate the Logon Smart Card Agent DLL
        /// </summary>
        private const string PluginRegistryHive = @"SOFTWARE\Obrotro\VirtualDesktopAgent\Plugins\LogonCspVdaPlugin";
        
        /// <summary>
        /// Identifies the Logon Smart Card Agent DLL location
        /// </summary>
        private const string TrustedAgentValue = "TrustedSmartCardAgent";
        #endregion

    }
}
