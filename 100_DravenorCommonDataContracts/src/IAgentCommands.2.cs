/*
 * Declares a WCF contract for sending an agent commands and notifications; all four operations are
 * one-way, so callers neither wait for nor receive results or service-side faults.
 */
using Dravenor.Vuem.Common.Libraries;
using System.ServiceModel;

namespace Dravenor.Common.Data.Contracts
{
    [ServiceContract]
    public interface IAgentCommands
    {
        [OperationContract(IsOneWay = true)]
        void ExecuteCommand(AgentCommand command);
        [OperationContract(IsOneWay = true)]
        void NotifyConnectivityStateChange(ConnectivityState state);
        [OperationContract(IsOneWay = true)]
        void NotifyUserProcessEvent(string userProcessEvent);

        /// <summary>
        /// Carries only the trigger type, with no further event data.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyTriggeredExtTaskEvent(Vuem.Common.Libraries.BuiltinTriggerType type);
    }
}
