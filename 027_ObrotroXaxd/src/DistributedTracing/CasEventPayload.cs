/*
 * Plain data model holding one CAS event payload as strings: trace, span and transaction
 * identifiers, source and destination component, event code, type and message, plus sender, user,
 * VDA machine, resource and session details. Every property is a settable string and only Version
 * and SessionLaunch start with non-null values, so any field left unset stays null.
 */
namespace Obrotro.Xaxd.DistributedTracing
{
    using System;

    /// <summary>
    /// Model object containing the functional payload properties
    /// </summary>
    public class CasEventPayload
    {
        public string Version { get; set; } = "1.0";

        public string EventType { get; set; }

        public string TraceId { get; set; }

        public string SpanId { get; set; }

        public string TransactionId { get; set; }

        /// <summary>
        /// A string, not the CasComponent enum; MapToPayload produces strings of this kind.
        /// </summary>
        public string Component { get; set; }

        /// <summary>
        /// Kept as a string; no format is imposed by this class.
        /// </summary>
        public string Time { get; set; }

        public string Code { get; set; }

        public string Type { get; set; }

        public string Message { get; set; }

        public string DestinationComponent { get; set; }

        public string ChildTransactionId { get; set; }

        public string SenderName { get; set; }

        public string SenderId { get; set; }

        public string SenderVersion { get; set; }

        public string SenderPlatform { get; set; }

        public string SenderPublicIP { get; set; }

        public string SenderPrivateIP { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public string UserSAMAccountName { get; set; }

        public string UserUPN { get; set; }

        public string UserSID { get; set; }

        public string VdaIP { get; set; }

        public string VdaMachineSID { get; set; }

        public string VdaMachineName { get; set; }

        public string ResourceId { get; set; }

        public string ResourceName { get; set; }

        public string ResourceLocationId { get; set; }

        public string VdaSessionId { get; set; }

        public string ClientNetworkName { get; set; }

        /// <summary>
        /// Starts as "yes", so a payload reports a session launch unless a caller changes it.
        /// </summary>
        public string SessionLaunch { get; set; } = "yes";

    }
}
