using System.ServiceModel;

using Dravenor.Common.Data;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Common.Data.Contracts
{
    /// <summary>
    /// VUEM Agent commands.
    /// </summary>
    /// <remarks>
    /// These commands will be issued by VUEM Agent service and should be received by the plugins.
    /// </remarks>
    [ServiceContract(CallbackContract = typeof(IAgentCommands))]    
    public interface IAgentCommands
    {
        /// <summary>
        /// Execute the command received from the Agent.
        /// </summary>
        /// <param name="msg">The command to be executed.  The parameters for commands are described inside the AgentCommand class.</param>
        [OperationContract(IsOneWay = true)]
        void ExecuteCommand( AgentCommand msg );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Changes in the connectivity state with the broker.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyConnectivityStateChange( ConnectivityState state );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// User related event has been raised.
        /// </summary>
        [OperationContract( IsOneWay = true )]
        void NotifyUserProcessEvent( string triggeredByProcess );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// External Task event has been raised.
        /// </summary>
        [OperationContract( IsOneWay = true )]
        void NotifyTriggeredExtTaskEvent( BuiltinTriggerType triggerType );  // this function will be referenced by the services clients. So, the name cannot change.
    }
}
