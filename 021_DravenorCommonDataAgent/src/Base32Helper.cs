/*
 * Decodes Base32 text to bytes with the standard alphabet. Case does not matter, and trailing
 * padding is dropped.
 */
using System;
using System.Collections.Generic;

namespace Dravenor.Common.Data.Agent
{
    /// <summary>
    /// Base32 (RFC 4648 alphabet) as the encrypted data names carry it; padding is ignored.
    /// </summary>
    public static class Base32Helper
    {
        private const string Base32Table = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static byte[] Base32Decode(string data)
        {
            var bytes = new List<byte>();
            int buffer = 0, bits = 0;
            foreach (var c in data.TrimEnd('=').ToUpperInvariant())
            {
                var index = Base32Table.IndexOf(c);
                if (index < 0)
                    throw new FormatException("Invalid Base32 character: " + c);
                // Each character adds 5 bits, and once 8 are held the top 8 are emitted. For "MY"
                // the buffer goes 12, then 408 with 10 bits, giving 408 >> 2 = 102; the 2 leftover
                // bits are dropped at the end.
                buffer = (buffer << 5) | index;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes.Add((byte)(buffer >> bits));
                }
            }
            return bytes.ToArray();
        }
    }
}
