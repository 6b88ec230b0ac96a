/*
 * Defines two WCF contracts: one returns a CallbackRelayPoint, and it names the other as its
 * callback contract, so a duplex channel on it can call the agent's operations back on the client.
 * Those operations return strings, some filtered by a start and end date.
 */
using System;
using System.ServiceModel;

namespace Obrotro.Wem.Common.Data.Shared
{
    [ServiceContract(CallbackContract = typeof(IAgentWcfService))]
    public interface IAgentCallbackContract
    {
        [OperationContract]
        CallbackRelayPoint GetCallbackRelayPoint();
    }

    [ServiceContract]
    public interface IAgentWcfService
    {
        /// <summary>
        /// One-way, so the caller waits for no reply or fault.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendAgentCommand(int command);

        [OperationContract]
        string GetLocalSystemMonitoringEntries(DateTime startDate, DateTime endDate);

        [OperationContract]
        string GetLocalProcessEntries();

        [OperationContract]
        string GetLocalUserEntries();

        [OperationContract]
        string GetLocalProcessMonitoringEntries(DateTime startDate, DateTime endDate);

        [OperationContract]
        string GetLocalProcessOptimizationEntries(DateTime startDate, DateTime endDate);

        [OperationContract]
        string GetLocalUxMonitoringEntries(DateTime startDate, DateTime endDate);
    }
}
