/*
 * Holds, per user, the original CPU and I/O priorities of processes changed by optimization, and
 * sets them back when the agent stops. One lazily created instance is shared through Instance, and
 * its public dictionary is only read and cleared here. StopMultiSessionOptimization walks every
 * user entry and restores CPU priorities, then I/O priorities, for PIDs that are still running. It
 * empties each inner collection and finally clears the whole map. Working sets are not restored;
 * debug mode only logs that they are skipped.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    /// <summary>
    /// Tool used to automatically detect locked session and 
    /// restore optimized processes for cpu and/or priority.
    /// </summary>
    public class MultiSessionOptimizationController
    {
        /// <summary>
        /// Dictionary that will store per UserInfor Key the optimizationinfor containing processes a
        /// and their original priority.
        /// </summary>
        public ConcurrentDictionary<UserInfor, OptimizationInfor> UserOptimizationInfor = new ConcurrentDictionary<UserInfor, OptimizationInfor>();
        /// <summary>
        /// Private, so the only instance is the one Lazy creates.
        /// </summary>
        private MultiSessionOptimizationController()
        { }

        //Using lazy initialization to get a thread-safe singleton...
        private static readonly Lazy<MultiSessionOptimizationController> lazy =
        new Lazy<MultiSessionOptimizationController>(() => new MultiSessionOptimizationController(), true);

        /// <summary>
        /// The true flag passed to Lazy makes creation thread-safe, so concurrent first calls get
        /// the same object.
        /// </summary>
        public static MultiSessionOptimizationController Instance { get { return lazy.Value; } }


        /// <summary>
        /// The logger and settings are passed in because the singleton stores neither.
        /// </summary>
        public void StopMultiSessionOptimization(ILogger Logger, IAgentServiceSettings agentServiceSettings)
        {

            // Enumerating a ConcurrentDictionary does not throw if it changes meanwhile. Entries
            // added during the walk may or may not be seen.
            foreach (var optData in UserOptimizationInfor)
            {
                // The user SID from the key is used only in log messages.
                var session = optData.Key._userSid;
                var procinfos = optData.Value;
                Logger.AddEvent(MiscUtils.GetCodePath(), "Reselecting running optimized process for user sid " + session + " before closing agent");
                foreach (var thisprocess in procinfos._processCpuPriority)
                {
                    Process useless;
                    try
                    {
                        // GetProcessById throws ArgumentException when no process has that PID.
                        // That case is expected and logged only in debug mode.
                        useless = Process.GetProcessById(thisprocess.Key);
                    }
                    catch (ArgumentException ex)
                    {
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Unable to get Pid {thisprocess.Key} : {ex.Message}");
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), "Unable to get by pid : " + ex.Message);
                        continue;
                    }
                    // A process can exit between the lookup and this check, so only live processes
                    // get a priority set.
                    if (useless.HasExited)
                    {
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(), "Reselect user pid found with no process : " + thisprocess.Key);
                    }
                    else
                    {
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Reselect user pid {thisprocess.Key} found for process : {useless.ProcessName} set it to priority {thisprocess.Value} for user {session}.");

                        // Applies the priority stored for this PID.
                        ProcessUtilities.SetProcessPriority((uint)thisprocess.Key, thisprocess.Value);
                    }
                }
                // Emptied once the walk is done, so the user entry keeps no CPU priorities that
                // have already been handled.
                procinfos._processCpuPriority.Clear();

                // The same lookup and exit checks as above, applied to the stored I/O priorities.
                foreach (var thisprocess in procinfos._processIoPriority)
                {
                    Process useless;
                    try
                    {
                        useless = Process.GetProcessById(thisprocess.Key);
                    }
                    catch (ArgumentException ex)
                    {
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Unable to get Pid {thisprocess.Key} : {ex.Message}");
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), "Unable to get by pid : " + ex.Message);
                        continue;
                    }

                    if (useless.HasExited)
                    {
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(), "Reselect user pid found with no process : " + thisprocess.Key);
                    }
                    else
                    {
                        if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(), $"Reselect user pid {thisprocess.Key} found for process : {useless.ProcessName} set it to io priority {thisprocess.Value} for user {session}.");

                        ProcessUtilities.SetProcessIoPriority((uint)thisprocess.Key, thisprocess.Value);
                    }
                }
                procinfos._processIoPriority.Clear();

                // Working-set trims are not reversed; only a debug log records the skip.
                if (agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), $"Skip memory working set trim for disconnected user sid {session} for optimized processes...");
            }
            // Empties the per-user map once every entry seen by the walk has been handled.
            UserOptimizationInfor.Clear();
        }
    }
}
