/*
 * A WCF data contract sent as the detail of a typed FaultException, pairing a numeric reason with
 * free text. Reason holds a ReasonCode value cast to int. ToFaultException wraps the instance,
 * using Details as the reason text and the number as the fault code.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obrotro.Authentication.UserCredentialServices
{
    [DataContract]
    public class FederatedAuthenticationServerFault
    {
        /// <summary>
        /// Values are implicit, from NetworkError = 0 to ClientNotEnrolled = 10, so reordering the
        /// members changes the numbers sent over the wire.
        /// </summary>
        public enum ReasonCode
        {
            NetworkError,
            AccessDenied,
            TooBusy,
            UnknownRole,
            InvalidUserPrincipalName,
            UnsupportedOperation,
            LogonEvidenceTooStale,
            LogonEvidenceRejected,
            Unknown,
            CredentialMappingError,
            ClientNotEnrolled
        }

        /// <summary>
        /// The reason codes as int constants, so a switch on Reason can name them.
        /// </summary>
        public static class FaultReason
        {
            public const int CredentialMappingError = (int)ReasonCode.CredentialMappingError;
            public const int ClientNotEnrolled = (int)ReasonCode.ClientNotEnrolled;
        }

        private int _reasonCode;
        private string _details;

        [DataMember]
        public int Reason
        {
            get => _reasonCode;
            set => _reasonCode = value;
        }

        [DataMember]
        public string Details
        {
            get => _details;
            set => _details = value;
        }

        public override string ToString()
        {
            return "FederatedAuthenticationServerFault: [Error: " + Reason.ToString() + "][Details: "  + Details + "]";
        }

        public FaultException<FederatedAuthenticationServerFault> ToFaultException()
        {
            // Fully qualified because the nested FaultReason class hides the System.ServiceModel
            // type inside this class.
            return new FaultException<FederatedAuthenticationServerFault>(this, new System.ServiceModel.FaultReason(Details), new FaultCode(Reason.ToString()));
        }
    }
}
