using System.Collections.Generic;
using System.ServiceModel;

namespace Dravenor.Common.Data.Contracts
{
    /// <summary>
    /// Plugin commands.
    /// </summary>
    /// <remarks>
    /// These commands are issued by VUEM Agent Plugin and should be received by the VUEM Agent service.
    /// </remarks>
    [ServiceContract]    
    public interface IAgentMessaging
    {
        /// <summary>
        /// Registers the plugin host for VUEM agent commands.        
        /// </summary>
        /// <param name="cacheSequenceId">The agent's cache sequence id</param>
        [OperationContract]
        void StartListeningForCommands( uint cacheSequenceId );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Unregisters the plugin host for VUEM agent commands.        
        /// </summary>        
        [OperationContract]
        void StopListeningForCommands();  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Set the user process name and the process id to be monitored for the given user.
        /// </summary>
        /// <remarks> This method is only used for the Obrotro Receiver for Windows user input monitoring processes</remarks>
        [OperationContract]
        bool SetMonitoredUserProcesses( string userName, IList<string> userProcessNames );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Set the session event as the indicator to monitor for the external task.
        /// </summary>
        [OperationContract]
        bool SetMonitoredSessionEvents( long sessionEventValue );  // this function will be referenced by the services clients. So, the name cannot change.
    }
}
