/*
 * Defines the session-based WCF service a sync client talks to: a StartSession overload opens the
 * session, the other operations run only inside it, and CloseSession ends it.
 */
using Dotmim.Sync;
using System.ServiceModel;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Dotmim.Sync.Messages;
using Dotmim.Sync.Enumerations;

namespace Obrotro.Wem.DBSync.Contract
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ISyncProviderContract
    {
        /// <summary>
        /// A WCF contract needs a distinct operation name for each overload, so all three
        /// StartSession overloads set Name.
        /// </summary>
        [OperationContract(Name = "StartSessionWithWinAuth")]
        void StartSession();

        [OperationContract(Name = "StartSessionWithConnectorAuth")]
        void StartSession(ConnectorAuthToken token);
        
        [OperationContract(Name = "StartSessionWithFMATrustAuth")]
        void StartSession(FMATrustAuthToken token);

        [OperationContract(IsInitiating = false, IsTerminating = true)]
        void CloseSession();

        [OperationContract(IsInitiating = false)]
        DatabaseStatus GetDatabaseStatus();

        [OperationContract(IsInitiating = false)]
        EncryptedDataResponse GetEncryptedData(string agentPublicKey, long agentVersionStamp);

        /// <summary>
        /// Every sync step goes through this one operation, with the step and its serialized
        /// message carried in SyncRequest and the result in SyncResponse.
        /// </summary>
        [OperationContract(IsInitiating = false)]
        Task<SyncResponse> ProcessSyncRequest(SyncRequest request);
    }
}
