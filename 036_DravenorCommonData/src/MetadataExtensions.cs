using System;
using System.Linq;
using System.Security.Principal;

namespace Dravenor.Utilities.Extensions.Metadata
{
    /// <summary>
    /// Turns ids into the forms directory search filters take.
    /// </summary>
    internal static class MetadataExtensions
    {
        public static Guid ToGuid(this string value) => new Guid(value);

        /// <summary>
        /// The bytes of the GUID, each escaped as \xx, e.g. "\a1\b2...".
        /// </summary>
        public static string ToOctet(this Guid value) => ToOctet(value.ToByteArray());

        /// <summary>
        /// The binary form of a string SID, escaped the same way as ToOctet.
        /// </summary>
        public static string ToSid(this string value)
        {
            var sid = new SecurityIdentifier(value);
            var bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            return ToOctet(bytes);
        }

        private static string ToOctet(byte[] bytes) => string.Concat(bytes.Select(b => "\\" + b.ToString("x2")));
    }
}
