/*
 * Feeds IPRange.Parse subnet masks, wildcards, dash ranges and single addresses, and compares the
 * start and end bytes it returns, joined as dotted text. Malformed input must throw.
 */
using System;
using Obrotro.GroupPolicy.Utilities;
using Xunit;

namespace Tests.ObrotroGroupPolicyUtilities
{
    public class IPRangeTests
    {
        private static string Range(string range)
        {
            IPRange.Parse(range, out var start, out var end);
            return string.Join(".", start) + "-" + string.Join(".", end);
        }

        [Fact]
        public void ParsesMaskWildcardRangeAndAddress()
        {
            // A /20 keeps the first 20 bits. The third byte 23 is 00010111, which masks to 16 for
            // the start, and setting the host bits gives 31.255 for the end.
            Assert.Equal("10.1.16.0-10.1.31.255", Range("10.1.23.7/20"));
            Assert.Equal("192.168.4.0-192.168.4.255", Range("192.168.4.*"));
            Assert.Equal("10.0.0.3-10.0.0.9", Range("10.0.0.3-10.0.0.9"));
            Assert.Equal("10.0.0.3-10.0.0.3", Range("10.0.0.3"));
        }

        [Fact]
        public void AnAddressStartingWithZeroKeepsAllFourBytes()
        {
            Assert.Equal("0.0.0.0-255.255.255.255", Range("0.0.0.0/0"));
        }

        [Fact]
        public void RejectsBadInput()
        {
            Assert.Equal("Enter an IP address, range or subnet.", Assert.Throws<ArgumentException>(() => Range("")).Message);
            Assert.Throws<ArgumentException>(() => Range("10.0.0.9-10.0.0.3"));
            // A range whose ends differ before the last byte is rejected too, even though its
            // start lies below its end.
            Assert.Throws<ArgumentException>(() => Range("10.0.0.3-10.0.1.3"));
            Assert.Throws<ArgumentException>(() => Range("10.0.0"));
            // A wildcard in a byte other than the last fails with FormatException rather than
            // ArgumentException.
            Assert.Throws<FormatException>(() => Range("10.*.0.1"));
        }
    }
}
