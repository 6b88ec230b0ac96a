using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Executable task option struct.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct ExecutableTaskOptionItem
    {
        /// <summary>
        /// Script type.
        /// </summary>
        [DataMember]
        public string scriptType { get; set; }

        /// <summary>
        /// Is it predefined?
        /// </summary>
        [DataMember]
        public bool predefined { get; set; }

        /// <summary>
        /// Work folder.
        /// </summary>
        [DataMember]
        public string workFolder { get; set; }

        /// <summary>
        /// Download link.
        /// </summary>
        [DataMember]
        public string downloadLink { get; set; }

        /// <summary>
        /// Does it have report?
        /// </summary>
        [DataMember]
        public bool hasReport { get; set; }

        /// <summary>
        /// Report location.
        /// </summary>
        [DataMember]
        public string reportLocation { get; set; }

        /// <summary>
        /// Report line limit.
        /// </summary>
        [DataMember]
        public int reportLineLimit { get; set; }

        /// <summary>
        /// Run as permission level.
        /// </summary>
        [DataMember]
        public RunAsPermissionLevel runAs { get; set; }

        /// <summary>
        /// Clone the struct.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // A memberwise copy of a struct is field-by-field, so the copy shares the same string
            // instances; strings are immutable, so no field can change through the other copy.
            return MemberwiseClone();
        }
    }
}
