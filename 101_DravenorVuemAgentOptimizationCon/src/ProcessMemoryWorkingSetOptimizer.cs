/*
 * Acts on one process's working set in two ways. Run empties it through ProcessUtilities.
 * SetWorkingSets then SetProcessWorkingSet pass configured minimum, maximum and flags to the Win32
 * SetProcessWorkingSetSizeEx. Both paths log a warning on failure.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Performances_Management;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    /// <summary>
    /// Works on the working set of one process: Run trims it (idle process), SetProcessWorkingSet
    /// applies configured limits with QUOTA_LIMITS_HARDWS_* flags.
    /// </summary>
    public class ProcessMemoryWorkingSetOptimizer
    {
        private readonly ProcessData _processData;
        private readonly ILogger _logger;
        private readonly IAgentServiceSettings _agentServiceSettings;
        /// <summary>
        /// Both sizes and the flags stay zero until SetWorkingSets is called, and
        /// SetProcessWorkingSet passes them as they are.
        /// </summary>
        private int _minWorkingSetSize;
        private int _maxWorkingSetSize;
        private uint _flags;

        /// <summary>
        /// SetLastError = true is what lets Marshal.GetLastWin32Error report this call's error code
        /// below.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetProcessWorkingSetSizeEx(IntPtr hProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize, uint flags);

        public ProcessMemoryWorkingSetOptimizer(ProcessData processData, ILogger logger, IAgentServiceSettings agentServiceSettings)
        {
            _processData = processData;
            _logger = logger;
            _agentServiceSettings = agentServiceSettings;
        }

        /// <summary>
        /// No result is returned; a failed trim is only logged as a warning.
        /// </summary>
        public void Run()
        {
            if (!ProcessUtilities.EmptyProcessWorkingSetById(_processData.Id))
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to reduce working set of * {_processData.Name} ({_processData.Id}) *");
                return;
            }
            if (_agentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                _logger.AddEvent(MiscUtils.GetCodePath(), $"Working set of * {_processData.Name} ({_processData.Id}) * reduced");
        }

        /// <summary>
        /// Stores the values without checking them; the Win32 call itself rejects invalid
        /// combinations.
        /// </summary>
        public ProcessMemoryWorkingSetOptimizer SetWorkingSets(int minWorkingSetSize, int maxWorkingSetSize, uint flags)
        {
            _minWorkingSetSize = minWorkingSetSize;
            _maxWorkingSetSize = maxWorkingSetSize;
            _flags = flags;
            return this;
        }

        public bool SetProcessWorkingSet()
        {
            try
            {
                // Process.Handle needs enough access to the target; a denied open or an exited
                // process throws into the catch below.
                using (var process = Process.GetProcessById((int)_processData.Id))
                {
                    // The ints are widened to IntPtr because the Win32 sizes are SIZE_T byte
                    // counts.
                    if (SetProcessWorkingSetSizeEx(process.Handle, (IntPtr)_minWorkingSetSize, (IntPtr)_maxWorkingSetSize, _flags))
                        return true;
                    _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to set working set of * {_processData.Name} ({_processData.Id}) *: error {Marshal.GetLastWin32Error()}");
                }
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), $"Unable to set working set of * {_processData.Name} ({_processData.Id}) *: {ex.Message}");
            }
            // Reached both after a refused call and after an exception.
            return false;
        }
    }
}
