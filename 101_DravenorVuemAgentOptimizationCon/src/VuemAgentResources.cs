namespace Dravenor.Vuem.Agent.Optimization.Controllers
{
    /// <summary>
    /// Log message formats of the CPU optimization controller.
    /// </summary>
    internal static class VuemAgentResources
    {
        /// <summary>{0} cores, {1} process name, {2} process id, {3} process average, {4} total CPU.</summary>
        internal const string CpuOptAddedProcessAutoThreshold = "Automatic CPU spikes protection ({0} cores): process '{1}' PID '{2}' averaged {3}% CPU while the machine used {4}%; lowering its priority.";
        /// <summary>{0} process name, {1} process id, {2} process average.</summary>
        internal const string CpuOptAddedProcessThreshold = "CPU spikes protection: process '{0}' PID '{1}' averaged {2}% CPU over the threshold; lowering its priority.";
    }
}
