/*
 * Serializable history row that counts adjustments made to one process for one user. Equality and
 * hashing use Id, IdUser and IdProcess only. The process strings and AdjustmentCount play no part
 * in comparisons.
 */
using System;
using System.Runtime.Serialization;

using Dravenor.Utilities.Common;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalProcessOptimizationHistoryEntry : ICloneable
    {
        [DataMember] public long Id { get; set; }
        [DataMember] public DateTime EntryTimeStamp { get; set; }
        [DataMember] public long IdUser { get; set; }
        [DataMember] public long IdProcess { get; set; }
        [DataMember] public long AdjustmentCount { get; set; }
        [DataMember] public string ProcessName { get; set; }
        [DataMember] public string ProcessFileName { get; set; }
        [DataMember] public string ProcessFileVersion { get; set; }
        [DataMember] public string ProcessUserName { get; set; }

        /// <summary>
        /// The process as the local database identifies it: name, file name and file version.
        /// </summary>
        public string ProcessKey => string.Join("|", ProcessName, ProcessFileName, ProcessFileVersion);

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is LocalProcessOptimizationHistoryEntry))
                return false;
            LocalProcessOptimizationHistoryEntry other = (LocalProcessOptimizationHistoryEntry)obj;
            // ProcessKey joins its parts with a bar, so a, b.exe and 1.0 give a|b.exe|1.0, but
            // that key has no effect on equality.
            return Id == other.Id && IdUser == other.IdUser && IdProcess == other.IdProcess;
        }

        public override int GetHashCode()
        {
            // The hash folds in the same three ids that Equals compares, so entries that are equal
            // always get the same hash code.
            HashCode h = HashCode.Start;
            h = h.Hash(Id);
            h = h.Hash(IdUser);
            return (int)h.Hash(IdProcess);
        }
    }
}
