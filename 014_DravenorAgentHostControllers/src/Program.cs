/*
 * Entry point: runs the agent host as a Windows service.
 */
using System.ServiceProcess;

namespace Dravenor.Agent.Host.Controllers
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new AgentHostWindowsService());
        }
    }
}
