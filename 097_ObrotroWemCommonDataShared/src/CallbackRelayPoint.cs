using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obrotro.Wem.Common.Data.Shared
{
    /// <summary>
    /// Sent over WCF as a data contract, so only members marked DataMember are serialized; renaming
    /// one changes the wire contract.
    /// </summary>
    [DataContractAttribute]
    public class CallbackRelayPoint
    {
        [DataMember]
        public AgentCallbackRelay Type { get; set; }
        [DataMember]
        public string Location { get; set; }    // either forest name or virtual machine name, use this one if via connector
        [DataMember]
        public string AgentEndpoint { get; set; }
        [DataMember]
        public string Reserved { get; set; }
    }
}
