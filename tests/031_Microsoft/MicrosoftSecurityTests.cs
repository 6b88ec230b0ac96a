using System.IO;
using System.Text;
using Dravenor.Security.Microsoft.CRC;
using Dravenor.Security.Microsoft.Crypto;
using Xunit;

namespace Tests._031_Microsoft
{
    public class MicrosoftSecurityTests
    {
        [Fact]
        public void TripleDes_StringRoundTrip_WithSixteenByteKey()
        {
            // 088 VuemCryptoHelper hands in MD5 digests: a 16-byte key and the first 8 bytes as IV.
            var key = new byte[16];
            var iv = new byte[8];
            for (var i = 0; i < key.Length; i++) key[i] = (byte)(i * 7 + 1);
            for (var i = 0; i < iv.Length; i++) iv[i] = (byte)(i + 3);
            var helper = new TripleDESHelper(key, iv);

            var cipher = helper.Encrypt("päss wörd 123");

            Assert.NotEqual("päss wörd 123", cipher);
            Assert.Equal("päss wörd 123", new TripleDESHelper(key, iv).Decrypt(cipher));
        }

        [Fact]
        public void Crc32_OfStandardCheckString_IsKnownValue()
        {
            // The standard check value covers the table, the update step and the final inversion.
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes("123456789")))
            {
                Assert.Equal(0xCBF43926u, new Crc32Calculator().GetCrc32(stream));
            }
        }
    }
}
