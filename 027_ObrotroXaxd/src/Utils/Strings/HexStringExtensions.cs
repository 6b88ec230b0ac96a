using System.Text;

namespace Obrotro.Xaxd.Utils.Strings
{
    /// <summary>
    /// Hex text of byte arrays, as the hash helpers return their digests.
    /// </summary>
    public static class HexStringExtensions
    {
        /// <summary>
        /// Returns the bytes as lower-case hex, two digits per byte and no separators.
        /// </summary>
        public static string HexStringFromBytes(this byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
