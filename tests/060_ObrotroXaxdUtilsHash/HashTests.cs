/*
 * Checks the hashing helpers: file digests of known content in three algorithms, string hashing,
 * JSON hashing that ignores property order, and a keyed hash. Each expected value is compared as a
 * lowercase hex string with no separators.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Obrotro.Xaxd.Utils.Hash;
using Xunit;

namespace Tests.ObrotroXaxdUtilsHash
{
    public class HashTests
    {
        [Fact]
        public void FileDigestsAreLowerCaseHexOfTheContents()
        {
            // GetTempFileName creates an empty file, so the finally block always has a file to
            // delete.
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "abc");
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FileHashing.Md5(path));
                Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", FileHashing.Sha1(path));
                Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", FileHashing.Sha256(path));
            }
            finally
            {
                File.Delete(path);
            }
            // The test expects an empty path to be refused with ArgumentNullException, not a
            // file-not-found error.
            Assert.Throws<ArgumentNullException>(() => FileHashing.Sha512(""));
        }

        [Fact]
        public void StringIsHashedAsItsUtf8Bytes()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".GetMD5Hash());
            // A null receiver is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ((object)null).GetSHA1Hash());
        }

        [Fact]
        public void JsonHashDoesNotDependOnPropertyOrder()
        {
            string expected;
            using (var sha = SHA256.Create())
            {
                // BitConverter gives uppercase pairs such as "AB-CD", so the dashes are removed
                // and the text lowered to match the helper's format.
                expected = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes("{\"a\":1,\"b\":2}"))).Replace("-", "").ToLowerInvariant();
            }
            // The two objects declare a and b in opposite orders, so both can equal one digest
            // only if the JSON is written with its keys sorted.
            Assert.Equal(expected, new { b = 2, a = 1 }.GetJsonSHA256Hash());
            Assert.Equal(expected, new { a = 1, b = 2 }.GetJsonSHA256Hash());
        }

        [Fact]
        public void KeyedHashUsesTheKey()
        {
            // RFC 4231, test case 2.
            var digest = "what do ya want for nothing?".GetKeyedHash<HMACSHA256>(Encoding.ASCII.GetBytes("Jefe"));
            Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843", digest);
        }
    }
}
