/*
 * Serializable sample of one process's resource use at a timestamp, tied to an instance, a
 * session, a process id and a user id. It holds float readings for CPU use, paged and nonpaged
 * pool, virtual bytes, working set (total and private), private bytes, and read and write
 * operation and transfer counts. It also holds the process name, file, version and description,
 * and the user name. Equals is not overridden, so the default struct equality compares every
 * field.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContract]
    public struct LocalProcessMonitoringEntry : ICloneable
    {
        [DataMember] public long SampleId { get; set; }
        [DataMember] public DateTime SampleTimeStamp { get; set; }
        [DataMember] public Guid InstanceGuid { get; set; }
        [DataMember] public Guid SessionGuid { get; set; }
        [DataMember] public int SessionId { get; set; }
        [DataMember] public long IdProcess { get; set; }
        [DataMember] public long IdUser { get; set; }
        [DataMember] public float CpuUsage { get; set; }
        [DataMember] public float PoolPagedBytes { get; set; }
        [DataMember] public float PoolNonpagedBytes { get; set; }
        [DataMember] public float VirtualBytes { get; set; }
        [DataMember] public float WorkingSet { get; set; }
        [DataMember] public float WorkingSetPrivate { get; set; }
        [DataMember] public float PrivateBytes { get; set; }
        [DataMember] public float ReadOperationCount { get; set; }
        [DataMember] public float WriteOperationCount { get; set; }
        [DataMember] public float ReadTransferCount { get; set; }
        [DataMember] public float WriteTransferCount { get; set; }
        [DataMember] public string ProcessName { get; set; }
        [DataMember] public string ProcessFileName { get; set; }
        [DataMember] public string ProcessFileVersion { get; set; }
        [DataMember] public string ProcessDescription { get; set; }
        [DataMember] public string ProcessUserName { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
