using System.Collections.Generic;
using System.Timers;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;

namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    /// <summary>
    /// What multi-session optimization did to a disconnected user's processes: the delay timer and
    /// the original CPU and IO priorities per process id, restored on reconnect or service stop.
    /// </summary>
    public class OptimizationInfor
    {
        public readonly ILogger _logger;
        public Timer _timer;
        public readonly Dictionary<int, PriorityClass> _processCpuPriority = new Dictionary<int, PriorityClass>();
        public readonly Dictionary<int, ProcessIoPriority> _processIoPriority = new Dictionary<int, ProcessIoPriority>();

        public OptimizationInfor(ILogger logger)
        {
            _logger = logger;
        }
    }
}
