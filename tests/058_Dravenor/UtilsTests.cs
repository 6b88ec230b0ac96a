/*
 * Covers small helpers one at a time: caller naming, substring and conversion functions in
 * MiscUtils, the Partition extension, the disposable lock helpers, Wildcard, XML round trips, OS
 * version checks and day ranges. Each fact is independent and uses only literal inputs, apart from
 * the version check, which compares against the current OS version.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using Dravenor.Utilities.Extensions;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Xunit;

namespace Tests.Dravenor058
{
    public class UtilsTests
    {
        [Fact]
        public void CodePathNamesTheCallingClassAndMethod()
        {
            // GetCodePath gives "Class.Method" of its caller, and a given argument replaces the
            // class part. GetFuncName gives only the method.
            Assert.Equal("UtilsTests.CodePathNamesTheCallingClassAndMethod", MiscUtils.GetCodePath());
            Assert.Equal("T.CodePathNamesTheCallingClassAndMethod", MiscUtils.GetCodePath("T"));
            Assert.Equal("CodePathNamesTheCallingClassAndMethod", MiscUtils.GetFuncName());
        }

        [Fact]
        public void StringHelpersClampToTheString()
        {
            // When the count is larger than the string, the whole string comes back instead of an
            // error.
            Assert.Equal("ab", MiscUtils.Left("abcdef", 2));
            Assert.Equal("abc", MiscUtils.Left("abc", 10));
            Assert.Equal("ef", MiscUtils.Right("abcdef", 2));
            // Mid takes a zero-based start: index 3 of "CN=Sales" skips "CN=". A start past the
            // end gives an empty string.
            Assert.Equal("Sales", MiscUtils.Mid("CN=Sales", 3));
            Assert.Equal("cd", MiscUtils.Mid("abcdef", 2, 2));
            Assert.Equal(string.Empty, MiscUtils.Mid("abc", 5));
            // Truncate removes the count from the end, so "abcdef" with 2 leaves "abcd". This is
            // unlike Left, which keeps the count.
            Assert.Equal("abcd", MiscUtils.Truncate("abcdef", 2));
            Assert.Equal("C:\\a b", MiscUtils.UnquoteString("\"C:\\a b\""));
            Assert.Equal("abc", MiscUtils.RemoveWhiteSpaces(" a b\tc "));
        }

        [Fact]
        public void ConversionsFollowTheStoredForms()
        {
            Assert.True(MiscUtils.StringToBool("1"));
            Assert.True(MiscUtils.StringToBool("True"));
            Assert.False(MiscUtils.StringToBool("0"));
            // Only the forms "1" and "True" are accepted, so "yes" reads as false.
            Assert.False(MiscUtils.StringToBool("yes"));
            Assert.True(MiscUtils.IntToBool(2));
            Assert.Equal(0, MiscUtils.BoolToInt(false));
            // Bit i is worth 2^i. Bits 0, 2 and 5 are set, so 1 + 4 + 32 = 37.
            Assert.Equal(37L, MiscUtils.BitArrayTolong(new BitArray(new[] { true, false, true, false, false, true })));
            // Comma-separated hex pairs become bytes: "ff" gives 255 and "20" gives 32.
            Assert.Equal(new byte[] { 1, 0xff, 0x20 }, MiscUtils.StrToByteArray("01,ff,20"));
        }

        [Fact]
        public void PartitionKeepsOrderAndLastShortBatch()
        {
            // Five items in batches of two give 2, 2 and 1, in the original order, so the last
            // batch holds 5.
            var parts = Enumerable.Range(1, 5).Partition(2).ToList();
            Assert.Equal(new[] { 2, 2, 1 }, parts.Select(p => p.Count));
            Assert.Equal(5, parts[2][0]);
        }

        [Fact]
        public void WriteLockExcludesReadersUntilDisposed()
        {
            var slimLock = new ReaderWriterLockSlim();
            using (slimLock.GetWriteLock())
            {
                var read = true;
                // The read attempt runs on another thread, because with the default no-recursion
                // policy the writing thread's own TryEnterReadLock would throw rather than return
                // false. A timeout of 0 makes it return immediately.
                var reader = new Thread(() => read = slimLock.TryEnterReadLock(0));
                reader.Start();
                reader.Join();
                Assert.False(read);
            }

            using (slimLock.GetReadLock())
            {
                Assert.True(slimLock.IsReadLockHeld);
            }

            // Leaving the using block released the read lock.
            Assert.False(slimLock.IsReadLockHeld);
        }

        [Fact]
        public void WildcardMatchesWholeNamesOnly()
        {
            // "*" matches any run of characters and "?" matches exactly one.
            Assert.Matches(new Wildcard("a*.t?t"), "abc.txt");
            // The match must start at the beginning of the name, so a leading "x" fails it.
            Assert.DoesNotMatch(new Wildcard("a*.txt"), "xabc.txt");
            // "." is literal here, so "abtxt" has no dot to match.
            Assert.DoesNotMatch(new Wildcard("a.txt"), "abtxt");
        }

        public class Item
        {
            public string Name { get; set; }
            public int Size { get; set; }
        }

        [Fact]
        public void XmlSerializationRoundTripsAndReportsBadXml()
        {
            // "&" must be escaped on the way out and restored on the way back.
            var xml = XmlSerialization.SerializeObject(new Item { Name = "x & y", Size = 3 });
            var back = XmlSerialization.DeserializeObject<Item>(xml);
            Assert.Equal("x & y", back.Name);
            Assert.Equal(3, back.Size);
            // Malformed XML is reported as a SerializationException rather than an XML parser
            // exception.
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => XmlSerialization.DeserializeObject<Item>("<nope"));
        }

        [Fact]
        public void VersionChecksFollowTheOsVersion()
        {
            var version = VersionInfo.OSVersion();
            // The first check holds from version 6.2, and the second from major version 10.
            Assert.Equal(version >= new Version(6, 2), VersionInfo.IsWindows8OrGreater());
            Assert.Equal(version.Major >= 10, VersionInfo.IsWindows10OrGreater());
        }

        [Fact]
        public void EachDayIncludesBothEnds()
        {
            // The span covers three calendar days, and both end days are counted.
            var days = MiscUtils.EachDay(new DateTime(2024, 2, 28), new DateTime(2024, 3, 1)).ToList();
            Assert.Equal(3, days.Count);
            // ToList forces enumeration inside the lambda, so the reversed range throws there
            // whether the check is eager or lazy.
            Assert.Throws<ArgumentException>(() => MiscUtils.EachDay(days[2], days[0]).ToList());
        }
    }
}
