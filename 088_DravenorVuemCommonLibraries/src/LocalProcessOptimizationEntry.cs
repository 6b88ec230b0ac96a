/*
 * Serializable record of one process optimization event: its time, instance, numeric type, process
 * and user ids, the average that was detected, and descriptive process strings.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalProcessOptimizationEntry : ICloneable
    {
        [DataMember] public long ActionId { get; set; }
        [DataMember] public DateTime ActionTimeStamp { get; set; }
        [DataMember] public Guid InstanceGuid { get; set; }
        [DataMember] public int OptimizationType { get; set; }
        [DataMember] public long IdProcess { get; set; }
        [DataMember] public long IdUser { get; set; }
        [DataMember] public float DetectedAverage { get; set; }
        [DataMember] public string ProcessName { get; set; }
        [DataMember] public string ProcessFileName { get; set; }
        [DataMember] public string ProcessFileVersion { get; set; }
        [DataMember] public string ProcessUserName { get; set; }

        /// <summary>
        /// Whether the optimization was carried out or only considered.
        /// </summary>
        [DataMember] public bool ActionTaken { get; set; }

        /// <summary>
        /// Returns a boxed shallow copy. The string fields are shared with the original, which does
        /// no harm because strings are immutable.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
