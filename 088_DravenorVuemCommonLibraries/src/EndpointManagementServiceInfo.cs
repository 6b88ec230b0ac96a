/*
 * A serializable pairing of a site id with a service address string.
 */
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [DataContract]
    public class EndpointManagementServiceInfo
    {
        public EndpointManagementServiceInfo() { }

        [DataMember]
        public long SiteId { get; set; }

        [DataMember]
        public string Address { get; set; }
    }
}
