/*
 * Maps one exit code to a success flag and a message, with value equality over all three fields.
 */
using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Tasks
{
    [DataContract]
    public sealed class ExitCodeInformation : System.IEquatable<ExitCodeInformation>
    {
        public ExitCodeInformation()
        {
        }

        [DataMember]
        public bool IsSuccess { get; set; }

        [DataMember]
        public long ExitCode { get; set; }

        [DataMember]
        public string Message { get; set; }

        public bool Equals(ExitCodeInformation other)
        {
            if (other == null) return false;

            return (IsSuccess == other.IsSuccess && ExitCode == other.ExitCode && Message == other.Message);
        }

        public override bool Equals(object obj)
        {
            // The as cast gives null for other types, so those compare unequal.
            return obj != null && Equals(obj as ExitCodeInformation);
        }

        public override int GetHashCode()
        {
            // A null Message hashes as 0. The fields are mutable, so changing one while the object
            // is in a hash set leaves it under its old hash.
            return (IsSuccess.GetHashCode() ^ ExitCode.GetHashCode() ^ (Message?.GetHashCode() ?? 0));
        }
    }
}
