/*
 * Serializable upload history record with an id, a timestamp and one long Last value for each
 * local data kind: system, process and UX monitoring data, process and user entries, and
 * optimization actions. Clone returns a boxed copy.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalUploadHistoryEntry : ICloneable
    {
        [DataMember] public long Id { get; set; }
        [DataMember] public DateTime TimeStamp { get; set; }
        [DataMember] public long LastLocalSystemMonitoringData { get; set; }
        [DataMember] public long LastLocalProcessEntry { get; set; }
        [DataMember] public long LastLocalUserEntry { get; set; }
        [DataMember] public long LastLocalProcessMonitoringData { get; set; }
        [DataMember] public long LastLocalUxMonitoringData { get; set; }
        [DataMember] public long LastResourcesOptimizationAction { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
