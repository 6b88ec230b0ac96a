using Dravenor.Common.Data;
using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// The tray agent's worker as the application context and the kiosk controllers see it.
    /// </summary>
    public interface IUiAgentController : IBaseWorker
    {
        void DoAsyncSafeRefresh(AgentExecutionContext executionContext, AgentRefreshType refreshType = AgentRefreshType.Desktop);

        void StartAutoRefreshThread();

        void StopAutoRefreshThread();
    }
}
