using System;
using System.Diagnostics;

namespace Obrotro.Cds.CdsUtilities
{
    [DebuggerStepThrough]
    public static class DebugSupport
    {
        /// <summary>
        /// Subkey under HKLM. If null, an empty path is used.
        /// </summary>
        public static string RegistryPath { get; set; }

        public const String WaitForDebuggerAttachedTimeoutSecondsValue = "WaitForDebuggerAttachedTimeoutSeconds";
        public const String WaitForDebuggerAttachedIntervalMillisecondsValue = "WaitForDebuggerAttachedIntervalMilliseconds";
        public const int DefaultIntervalMilliseconds = 500;

        /// <summary>
        /// This function will check the service debug registry settings and will wait for debugger to attach during the configured in registry
        /// timeout.
        /// </summary>
        public static void WaitForDebuggerAttached()
        {
            // Returns early when a debugger is already attached, so Debugger.Break at the end is
            // skipped.
            if (Debugger.IsAttached)
                return;

            IRegistry registry = new Win32Registry();
            using (IRegistryKey hive = registry.LocalMachine)
            {
                using (IRegistryKey key = hive.OpenSubkey(RegistryPath ?? string.Empty, false))
                {
                    if (key == null)
                        return;

                    int waitTimeoutSeconds = GetWaitForDebuggerAttachedTimeoutSeconds(key);
                    // A missing, zero, negative or non-DWORD timeout turns the wait off.
                    if (waitTimeoutSeconds <= 0)
                        return;

                    Log.TraceMsg("Waiting for debugger to attach before starting the Service (will timeout in {0} seconds)", waitTimeoutSeconds);

                    // Elapsed time is measured from here. If the timeout is later raised to 60
                    // while 30 s have passed, about 30 s remain.
                    DateTime startTime = DateTime.UtcNow;
                    do
                    {
                        // sit in the wait loop but get refreshed values of timeout and interval
                        System.Threading.Thread.Sleep(GetWaitForDebuggerAttachedIntervalMilliseconds(key));

                        // we have timed out...
                        if ((DateTime.UtcNow - startTime).TotalSeconds >= waitTimeoutSeconds)
                            return;

                        // we can get updated registry settings here - i.e. someone resets timeout while we are waiting...
                        waitTimeoutSeconds = GetWaitForDebuggerAttachedTimeoutSeconds(key);

                        // or remove the registry settings altogether...
                        if (waitTimeoutSeconds <= 0)
                            return;
                    } while (!Debugger.IsAttached);
                }    // key != null
            }
            // Reached only when the loop ended because a debugger attached. Every timeout and
            // cancel path returns earlier.
            Debugger.Break();
        }

        private static int GetWaitForDebuggerAttachedTimeoutSeconds(IRegistryKey key)
        {
            object regObj = key.GetValue(WaitForDebuggerAttachedTimeoutSecondsValue, 0);
            // A value of any other registry type, for example a string, counts as 0 and turns the
            // wait off.
            return regObj as Int32? ?? 0;
        }

        private static int GetWaitForDebuggerAttachedIntervalMilliseconds(IRegistryKey key)
        {
            object regObj = key.GetValue(WaitForDebuggerAttachedIntervalMillisecondsValue, DefaultIntervalMilliseconds);
            // A non-DWORD value falls back to 500 ms. A negative DWORD makes Thread.Sleep throw.
            return regObj as Int32? ?? DefaultIntervalMilliseconds;
        }
    }
}
