/*
 * Describes one printer assignment: display name and target path, action type, the integer
 * UseExtCredentials flag with ExtLogin and ExtPassword, and site and revision ids, all as data
 * members. A nested PrinterDefaultType enum names the values 0 and 1, and Clone returns a boxed
 * memberwise copy.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    [Serializable]
    [DataContractAttribute]
    public struct VUEMPrinter : ICloneable
    {
        [DataMemberAttribute]
        public int State { get; set; }

        [DataMemberAttribute]
        public int ActionType { get; set; }

        [DataMemberAttribute]
        public int UseExtCredentials { get; set; }

        [DataMemberAttribute]
        public long IdPrinter { get; set; }

        [DataMemberAttribute]
        public long IdSite { get; set; }

        [DataMemberAttribute]
        public long RevisionId { get; set; }

        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Description { get; set; }

        [DataMemberAttribute]
        public string DisplayName { get; set; }

        [DataMemberAttribute]
        public string TargetPath { get; set; }

        [DataMemberAttribute]
        public string ExtLogin { get; set; }

        [DataMemberAttribute]
        public string ExtPassword { get; set; }

        [DataMemberAttribute]
        public string Reserved01 { get; set; }

        /// <summary>
        /// Whether an assigned printer is set as the default one.
        /// </summary>
        public enum PrinterDefaultType
        {
            /// <summary>
            /// The values are explicit, so casting to int gives 0 for False and 1 for True, and an
            /// int maps back the same way. The enum is reached as VUEMPrinter.PrinterDefaultType.
            /// </summary>
            False = 0,
            True = 1
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
