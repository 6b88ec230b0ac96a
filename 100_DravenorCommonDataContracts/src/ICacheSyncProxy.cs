using System.ServiceModel;

namespace Dravenor.Common.Data.Contracts
{
    /// <summary>
    /// A proxy to VUEM agent service that the Agent calls to Sync and Update its cache.
    /// </summary>
    [ServiceContract]
    public interface ICacheSyncProxy
    {        
        /// <summary>
        /// Indicates if an update to the Agent's cache is needed
        /// </summary>
        /// <param name="report">Returns a verbose synchronization report, and may include an exception and stack trace</param>
        /// <param name="retrieveServiceSettings">Determines whether to update the agent's service settings </param>
        /// <returns>Whether or not the Agent's cache was updated</returns>
        [OperationContract]
        bool SynchronizeAndGetReport( out string report, bool retrieveServiceSettings );  // this function will be referenced by the services clients. So, the name cannot change.

        /// <summary>
        /// Sends a signal to the agent's execution engine to retrieve the service settings
        /// </summary>
        /// <param name="report">A verbose report about the retrieval, and may include an exception and stack trace</param>
        [OperationContract]
        bool RefreshAgentServiceSettings( out string report );  // this function will be referenced by the services clients. So, the name cannot change.        
    }
}
