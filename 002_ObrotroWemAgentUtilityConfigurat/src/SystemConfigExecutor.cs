using System;
using Microsoft.Win32;

namespace Obrotro.Wem.AgentUtility.Configuration
{
    /// <summary>
    /// Executor to configure Windows system.
    /// </summary>
    class SystemConfigExecutor
    {
        private const string WinLogonKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
        private const string SystemControlKey = @"SYSTEM\CurrentControlSet\Control";

        /// <summary>
        /// Run this executor.
        /// </summary>
        /// <param name="options">The system config options.</param>
        /// <returns>Zero for success, nonzero otherwise.</returns>
        public static int Run(SystemConfigOptions options)
        {
            int result = 0;

            Logger.LogInfo("Configure system settings...", nameof(Run));
            string enterCmd = "Configure system settings...";
            Console.WriteLine();
            Console.WriteLine(enterCmd);

            // Set "waitForNetwork".
            // This policy is used to decide whether the computer must wait for the network at startup 
            // and logon for either fast or always wait on computer restart or logon over dial-up or remote access connections.
            // Default 0 (disabled).
            if (options.WaitForNetwork != null)
            {
                if (options.WaitForNetwork < 0)
                {
                    string logMessage = string.Format("Invalid WaitForNetwork value: {0}", options.WaitForNetwork);
                    Logger.LogWarning(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);
                }
                else
                {
                    string logMessage = string.Format("Setting WaitForNetwork: {0}", options.WaitForNetwork);
                    Logger.LogInfo(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);

                    // Negative values are rejected above, so the cast to uint cannot wrap; a
                    // negative value only gives a warning and does not change the result code.
                    if (CommonTasks.SetRegValue(WinLogonKey, "WaitForNetwork", (uint)options.WaitForNetwork, RegistryValueKind.DWord) != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set WaitForNetwork.");
                        result = 1;
                    }
                }
            }

            // Set "SyncForegroundPolicy".
            // This policy controls whether Group Policy always waits for the network to start at computer startup
            // and at user logon. This setting also controls whether Group Policy waits for network notification 
            // that a fast network connection is present, before it applies policy.
            // Regardless of the setting of this policy, Group Policy waits for the network at computer startup 
            // for synchronous policies, during resume from hibernate, and during user logon for operations 
            // where the user must wait (logon, folder redirection, etc.)
            // When this setting is disabled, the policy settings do not override local computer preferences.
            // By default, this setting is disabled.
            if (options.SyncForegroundPolicy != null)
            {
                // Only 0 or 1 is accepted; any other value is reported and skipped without failing
                // the run.
                if (options.SyncForegroundPolicy != 0 && options.SyncForegroundPolicy != 1)
                {
                    string logMessage = string.Format("Invalid SyncForegroundPolicy value: {0}", options.SyncForegroundPolicy);
                    Logger.LogWarning(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);
                }
                else
                {
                    string logMessage = string.Format("Setting SyncForegroundPolicy: {0}", options.SyncForegroundPolicy);
                    Logger.LogInfo(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);

                    // The value is limited to 0 or 1 at this point, so the DWORD is exactly that
                    // value.
                    if (CommonTasks.SetRegValue(WinLogonKey, "SyncForegroundPolicy", (uint)options.SyncForegroundPolicy, RegistryValueKind.DWord) != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set SyncForegroundPolicy.");
                        result = 1;
                    }
                }
            }
     
            // Set "gpNetworkStartTimeoutPolicyValue".
            if (options.GpNetworkStartTimeoutPolicyValue != null)
            {
                // A negative timeout is skipped with a warning, and result stays 0.
                if (options.GpNetworkStartTimeoutPolicyValue < 0)
                {
                    string logMessage = string.Format("Invalid GpNetworkStartTimeoutPolicyValue value: {0}", options.GpNetworkStartTimeoutPolicyValue);
                    Logger.LogWarning(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);
                }
                else
                {
                    string logMessage = string.Format("Setting GpNetworkStartTimeoutPolicyValue: {0}", options.GpNetworkStartTimeoutPolicyValue);
                    Logger.LogInfo(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);

                    // The cast is safe because the value is non-negative; zero is written as-is.
                    if (CommonTasks.SetRegValue(WinLogonKey, "GpNetworkStartTimeoutPolicyValue", (uint)options.GpNetworkStartTimeoutPolicyValue, RegistryValueKind.DWord) != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set GpNetworkStartTimeoutPolicyValue.");
                        result = 1;
                    }
                }
            }

            // Set "ServicesPipeTimeout".
            if (options.ServicesPipeTimeout != null)
            {
            // A negative value is only warned about, so the run can still return success.
            if (options.ServicesPipeTimeout < 0)
                {
                    string logMessage = string.Format("Invalid ServicesPipeTimeout value: {0}", options.ServicesPipeTimeout);
                    Logger.LogWarning(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);
                }
                else
                {
                    string logMessage = string.Format("Setting ServicesPipeTimeout: {0}", options.ServicesPipeTimeout);
                    Logger.LogInfo(logMessage, nameof(Run));
                    Console.WriteLine();
                    Console.WriteLine(logMessage);

                    // This one is written under the Control key, not Winlogon; like the others it
                    // is written as a DWORD.
                    if (CommonTasks.SetRegValue(SystemControlKey, "ServicesPipeTimeout", (uint)options.ServicesPipeTimeout, RegistryValueKind.DWord) != 0)
                    {
                        Console.WriteLine("ERROR: Failed to set ServicesPipeTimeout.");
                        result = 1;
                    }
                }
            }

            // Returns 1 if any registry write failed; invalid inputs that were skipped do not
            // count as failures.
            return result;
        }
    }
}
