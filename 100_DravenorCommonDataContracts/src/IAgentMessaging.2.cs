/*
 * Session-required WCF duplex contract: the service calls the client back through IAgentCommands.
 * The two one-way listen calls return before the service acts and report no result or fault, while
 * the two Set calls wait for a bool reply.
 */
using Dravenor.Common.Data.Faults;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Dravenor.Common.Data.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(Dravenor.Common.Data.Contracts.IAgentCommands))]
    [StandardFaults]
    public interface IAgentMessaging
    {
        [OperationContract(IsOneWay = true)]
        void StartListeningForCommands(uint sessionId);
        [OperationContract(IsOneWay = true)]
        void StopListeningForCommands();
        [OperationContract]
        bool SetMonitoredUserProcesses(string processEvent, IList<string> processList);
        [OperationContract]
        bool SetMonitoredSessionEvents(Int64 eventsFlag);
    }
}
