/*
 * Prepares the agent for removal by running up to four cleanup steps in a fixed order, each
 * enabled by its own option: logoff-check module removal, native image deletion, firewall rule
 * removal and key-pair removal. A failing step sets the result to 1 without stopping the later
 * ones. Key-pair removal differs: it requires the process to run as LocalSystem, and otherwise it
 * returns 1 at once.
 */
using System;
using System.Security.Principal;

namespace Obrotro.Wem.AgentUtility.Configuration
{
    /// <summary>
    /// Executor to uninstall WEM agent.
    /// </summary>
    class UninstallExecutor
    {
        /// <summary>
        /// Run this executor.
        /// </summary>
        /// <param name="options">The uninstall config options.</param>
        /// <returns>Zero for success, nonzero otherwise.</returns>
        public static int Run(UninstallOptions options)
        {
            // Any failed step makes this 1; with no option set it stays 0.
            int result = 0;

            Logger.LogInfo("Configure WEM agent for uninstallation...", nameof(Run));
            string enterCmd = "Configure WEM agent for uninstallation...";
            Console.WriteLine();
            Console.WriteLine(enterCmd);

            if (options.RemoveLogoffCheck)
            {
                Logger.LogInfo("Removing WEM user session agent from LogoffCheckSysModules...", nameof(Run));
                string rmLogoffCheckCmd = "Removing WEM user session agent from LogoffCheckSysModules...";
                Console.WriteLine();
                Console.WriteLine(rmLogoffCheckCmd);
                int resLogoffCheck = CommonTasks.RemoveLogoffCheckSysModules();
                string rmLogoffCheckMsg = string.Format("Finished removing WEM user session agent from LogoffCheckSysModules. Result: {0}", resLogoffCheck);
                Logger.LogInfo(rmLogoffCheckMsg, nameof(Run));
                Console.WriteLine(rmLogoffCheckMsg);
                if (resLogoffCheck != 0) result = 1;
            }

            if (options.NgenUninstall)
            {
                Logger.LogInfo("Deleting native images of agent assembly files...", nameof(Run));
                string ngenRmCmd = "Deleting native images of agent assembly files...";
                Console.WriteLine();
                Console.WriteLine(ngenRmCmd);
                int ngenRmResult = CommonTasks.NgenUninstall();
                string ngenRmMsg = string.Format("Finished deleting native images of agent assembly files. Result: {0}", ngenRmResult);
                Logger.LogInfo(ngenRmMsg, nameof(Run));
                Console.WriteLine(ngenRmMsg);
                if (ngenRmResult != 0) result = 1;
            }

            if (options.RemoveFirewallRules)
            {
                // Remove firewall rules.
                Logger.LogInfo("Removing inbound firewall rule...", nameof(Run));
                string rmInboundMsg = "Removing inbound firewall rule...";
                Console.WriteLine();
                Console.WriteLine(rmInboundMsg);
                // Inbound and outbound rules are removed separately, and the outbound removal
                // still runs when the inbound one fails.
                int firewallResultInBound = CommonTasks.RemoveInboundFirewallRule();
                string inboundRuleMsg = string.Format("Finished removing inbound firewall rule. Result: {0}", firewallResultInBound);
                Logger.LogInfo(inboundRuleMsg, nameof(Run));
                Console.WriteLine(inboundRuleMsg);
                if (firewallResultInBound != 0) result = 1;

                Logger.LogInfo("Removing outbound firewall rule...", nameof(Run));
                string rmOutboundMsg = "Removing outbound firewall rule...";
                Console.WriteLine();
                Console.WriteLine(rmOutboundMsg);
                int firewallResultOutBound = CommonTasks.RemoveOutboundFirewallRule();
                string outboundRuleMsg = string.Format("Finished removing outbound firewall rule. Result: {0}", firewallResultOutBound);
                Logger.LogInfo(outboundRuleMsg, nameof(Run));
                Console.WriteLine(outboundRuleMsg);
                if (firewallResultOutBound != 0) result = 1;
            }

            if (options.RemoveKeyPair)
            {
                // Consider different security context, e.g., launch from top-right corner while double-clicking the batch script
                using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
                {
                    // Only the LocalSystem account passes; an administrator in an ordinary
                    // elevated session is refused. The refusal is logged but not printed to the
                    // console.
                    if (!currentUser.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
                    {
                        Logger.LogException("Access denied.", nameof(Run));
                        result = 1;
                        // Key removal is the last step, so no other work is skipped, but any
                        // earlier result is replaced by 1.
                        return result;
                    }
                }

                Logger.LogInfo("Removing agent local key-pair...", nameof(Run));
                // The return value of the key removal is not used, so result keeps whatever the
                // earlier steps set.
                CommonTasks.RemoveAgentRSAKey();
            }

            return result;
        }
    }
}
