/*
 * Pairs a site id with an authorization level as a serializable value type; Clone returns the pair
 * boxed as object.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct VUEMAdminPermission : ICloneable
    {
        [DataMember]
        public long idSite { get; set; }

        [DataMember]
        public VUEMAdminAuthorization AuthorizationLevel { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
