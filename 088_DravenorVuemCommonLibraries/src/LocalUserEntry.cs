/*
 * Serializable user record made of an id and a name. Equality and hashing use only IdUser, so two
 * entries with the same id but different names are equal and hash the same. Clone returns a boxed
 * copy.
 */
using System;
using System.Runtime.Serialization;

using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalUserEntry : ICloneable
    {
        [DataMember] public long IdUser { get; set; }
        [DataMember] public string Name { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is LocalUserEntry))
                return false;
            var other = (LocalUserEntry)obj;
            return this.IdUser == other.IdUser;
        }

        public override int GetHashCode()
        {
            return (int) HashCode.Start.Hash(IdUser);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
