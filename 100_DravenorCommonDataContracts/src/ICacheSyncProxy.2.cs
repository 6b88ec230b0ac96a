/*
 * Session-required WCF contract with two calls that each return a success bool and hand back a
 * text report through an out parameter.
 */
using Dravenor.Common.Data.Faults;
using System.ServiceModel;

namespace Dravenor.Common.Data.Contracts
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    [StandardFaults]
    public interface ICacheSyncProxy
    {
        [OperationContract]
        bool SynchronizeAndGetReport(out string report, bool reinitialize);
        [OperationContract]
        bool RefreshAgentServiceSettings(out string report);
    }
}
