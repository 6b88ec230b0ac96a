using System;

namespace Dravenor.Vuem.Agent.Monitoring.Controllers
{
    public partial class ProcessActivityMonitoringConsumer
    {
        /// <summary>
        /// A process counts once it has been given processor time; a sample whose times could not
        /// be read (a process the service cannot open) or a process just started with none yet is
        /// left out of the activity monitoring.
        /// </summary>
        private static Boolean IsLongRunningProcess(Dravenor.Utilities.Microsoft.ProcessMgmt.ProcessInfo sample)
        {
            return sample.UserTime + sample.KernelTime > 0;
        }
    }
}
