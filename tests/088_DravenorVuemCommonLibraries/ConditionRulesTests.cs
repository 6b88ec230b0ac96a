/*
 * Checks validity, hash encoding, DataContract round trips, path matching and version comparison
 * for the app-control and privilege-management condition types. AL and PM alias two namespaces
 * that share class names such as PublisherCondition. Each test builds its conditions directly,
 * with no agent or registry state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Dravenor.Vuem.Common.Libraries;
using Xunit;
using AL = Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;
using PM = Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;

namespace Tests.DravenorVuemCommonLibraries
{
    // Validity and matching rules of the app-control and elevation conditions the agent caches apply.
    public class ConditionRulesTests
    {
        [Fact]
        public void AppLockerConditions_IsValid()
        {
            // A path condition is valid only once it has a path, and an empty path is refused by
            // the constructor.
            Assert.False(new AL.PathCondition(false).IsValid);
            Assert.True(new AL.PathCondition(@"C:\App\*", false).IsValid);
            Assert.Throws<ArgumentException>(() => new AL.PathCondition("", false));

            var hash = new AL.HashCondition(false);
            Assert.False(hash.IsValid);
            // Once the hash list has an entry, the condition becomes valid.
            hash.Hashes.Add(new AL.FileHash(new byte[32]));
            Assert.True(hash.IsValid);

            // A publisher condition needs a publisher as well as a file path.
            Assert.False(new AL.PublisherCondition(false) { FilePath = "*" }.IsValid);
            Assert.True(new AL.PublisherCondition(false) { FilePath = "*", Publisher = "O=X" }.IsValid);
        }

        [Fact]
        public void FileHash_ChecksLengthAndRoundTripsHex()
        {
            // The byte count must fit the hash type, and a SHA-1 hash is 20 bytes, so 32 bytes
            // throws.
            Assert.ThrowsAny<Exception>(() => new AL.FileHash(AL.FileHashType.SHA1, new byte[32]));
            // 0xAB followed by 38 zeros is 40 hex digits, or 20 bytes. The string form comes back
            // lower-case with its 0x prefix, and parsing it again gives an equal hash.
            var h = new AL.FileHash(AL.FileHashType.SHA1, "0xAB" + new string('0', 38));
            Assert.Equal("0xab" + new string('0', 38), h.HashDataString);
            Assert.Equal(h, new AL.FileHash(AL.FileHashType.SHA1, h.HashDataString));
        }

        /// <summary>
        /// Writes the value to a memory stream and reads it back. The position is reset to 0 first,
        /// because ReadObject reads from the current position.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void FileHash_Sha1SurvivesDataContractRoundTrip()
        {
            var h = new AL.FileHash(AL.FileHashType.SHA1, "0xAB" + new string('0', 38));
            var copy = RoundTrip(h);
            Assert.Equal(AL.FileHashType.SHA1, copy.HashType);
            Assert.Equal(h.Hash, copy.Hash);
        }

        [Fact]
        public void GeneralFileHash_SurvivesDataContractRoundTrip()
        {
            var data = new byte[32];
            data[0] = 0xAB;
            // A non-zero first byte means a round trip that lost or reordered content would not
            // compare equal.
            Assert.Equal(data, RoundTrip(new GeneralFileHash(data)).Hash);
        }

        [Fact]
        public void GeneralPathCondition_AnyFileMarkerMatchesFilesOfItsFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "apps");
            // With ANY_FILE as the last segment, MatchFile returns 0 for a file directly in the
            // folder and 1 for a file in a subfolder.
            var condition = new GeneralPathCondition(Path.Combine(dir, "ANY_FILE"));
            Assert.Equal(0, condition.MatchFile(new GeneralFileMatchInfo { Path = Path.Combine(dir, "tool.exe") }));
            Assert.Equal(1, condition.MatchFile(new GeneralFileMatchInfo { Path = Path.Combine(dir, "sub", "tool.exe") }));
        }

        [Fact]
        public void PublisherCondition_VersionsCompareNumerically()
        {
            var a = new AL.PublisherCondition(false) { FilePath = "*", LowSection = "9.0", HighSection = "9.0", Publisher = "P" };
            var b = new AL.PublisherCondition(false) { FilePath = "*", LowSection = "10.0", HighSection = "10.0", Publisher = "P" };
            // 9.0 must sort before 10.0; compared as plain strings it would sort after.
            Assert.True(a.CompareTo(b) < 0);
        }

        [Fact]
        public void PrivilegePublisher_MatchFile_VersionBoundsInclusive()
        {
            var c = new PM.PublisherCondition { Publisher = "P", Product = "Prod", FileName = "app.exe", LowSection = "1.2", HighSection = "2.0" };
            Func<string, int> match = v => c.MatchFile(new PM.FileMatchInfo { Publisher = "P", Product = "Prod", Name = "app.exe", Version = v });
            Assert.Equal(0, match("1.2.0.0"));
            Assert.Equal(0, match("2.0"));
            Assert.Equal(1, match("1.1.9.9"));
            Assert.Equal(1, match("2.0.0.1"));
        }
    }
}
