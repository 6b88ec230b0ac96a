/*
 * Holds five user counts as a data contract, each preset to -1 so a count that was never filled in
 * differs from a real zero.
 */
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [DataContract]
    public class UserInformationCount
    {
        [DataMember]
        public long UserAllSite { get; set; } = -1;
        [DataMember]
        public long UserCurrentSite { get; set; } = -1;
        [DataMember]
        public long UserLast24Hour { get; set; } = -1;
        [DataMember]
        public long UserLastMonth { get; set; } = -1;
        [DataMember]
        public long UserExpired { get; set; } = -1;
    }
}
