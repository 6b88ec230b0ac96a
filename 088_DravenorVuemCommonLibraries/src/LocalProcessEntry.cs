/*
 * Serializable record that describes a process by name, file name, product, company, description
 * and versions. Equality uses IdProcess alone, so two entries with the same id are equal even when
 * every other field differs.
 */
using System;
using System.Runtime.Serialization;

using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalProcessEntry : ICloneable
    {
        [DataMember] public long IdProcess { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public string ProductName { get; set; }
        [DataMember] public string Company { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string ProductVersion { get; set; }
        [DataMember] public string FileVersion { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is LocalProcessEntry))
                return false;
            var other = (LocalProcessEntry) obj;
            return this.IdProcess == other.IdProcess;
        }

        public override int GetHashCode()
        {
            // Only IdProcess is hashed, which matches Equals, so entries that are equal always
            // share a hash code.
            return (int)HashCode.Start.Hash(IdProcess);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
