/*
 * Exercises the token strings that VersionTokenDecoder parses. Tokens are separated by semicolons.
 * P= names a product with an optional version range and edition, S= adds a scope, and G= names a
 * group with an optional access flag. The Selected helper parses a string, wraps the result in a
 * decoder and lists every product version marked as selected, as short name plus display version.
 * The other tests check the canonical text, matching between two parsed tokens, group read and
 * write rights, the applies-to text, and the errors thrown for tokens with too many fields.
 */
using System;
using System.Linq;
using Obrotro.GroupPolicy.Utilities;
using Xunit;

namespace Tests.ObrotroGroupPolicyUtilities
{
    public class VersionTokenDecoderTests
    {
        private static string[] Selected(string metadata)
        {
            var decoder = new VersionTokenDecoder(VersionTokenDecoder.CreateFromString(metadata));
            return decoder.Products.SelectMany(p => p.ProductVersions)
                          .Where(v => v.IsSelected)
                          .Select(v => v.Product.ShortName + " " + v.DisplayVersion)
                          .ToArray();
        }

        [Fact]
        public void ProductTokenSelectsVersionRangeAndEdition()
        {
            // The range 7.20 to 7.22 maps to the display versions 1811, 1903 and 1906, and M keeps
            // only the Multi-session OS edition.
            Assert.Equal(new[] { "XD 1811 Multi-session OS", "XD 1903 Multi-session OS", "XD 1906 Multi-session OS" },
                         Selected("P=XD,7.20,7.22,M"));
            Assert.Equal(new[] { "XD 5.5 Desktop OS", "XD 5.6 Feature Pack" }, Selected("P=XD,5.2,5.6"));
        }

        [Fact]
        public void ScopesDefaultToAllUntilGiven()
        {
            // With no S= token the canonical text reports all scopes, and once S= tokens are given
            // they are listed in the order written.
            Assert.Contains("All scopes", VersionTokenDecoder.CreateCanonicalString("P=*"));
            var canonical = VersionTokenDecoder.CreateCanonicalString("P=XA;S=XD;S=AD");
            Assert.Contains("Application Server, all versions", canonical);
            Assert.Contains("Supported Scopes:" + Environment.NewLine + "  XD" + Environment.NewLine + "  AD", canonical);
        }

        [Fact]
        public void MatchNeedsSharedVersionAndScope()
        {
            var xd = VersionTokenDecoder.CreateFromString("P=XD;S=XD");
            Assert.True(xd.Match(VersionTokenDecoder.CreateFromString("P=XD,7.33")));
            // Matching needs both a shared product version and a shared scope; neither a different
            // product nor a different scope matches.
            Assert.False(xd.Match(VersionTokenDecoder.CreateFromString("P=XA")));
            Assert.False(xd.Match(VersionTokenDecoder.CreateFromString("P=XD;S=AD")));
        }

        [Fact]
        public void GroupTokensGrantReadOrReadWrite()
        {
            var readOnly = VersionTokenDecoder.CreateFromString("G=Tests089Group,R");
            // Group names compare without regard to case, and a group token without a flag grants
            // write as well as read.
            var readWrite = VersionTokenDecoder.CreateFromString("G=tests089group");
            Assert.True(readOnly.CanRead(readWrite));
            Assert.False(readOnly.CanWrite(readWrite));
            Assert.True(readWrite.CanWrite(readWrite));
        }

        [Fact]
        public void MalformedTokensThrow()
        {
            // S= takes a single scope per token, and P= or G= tokens with extra fields are
            // rejected.
            Assert.Throws<ArgumentException>(() => VersionTokenDecoder.CreateFromString("S=XD,AD"));
            Assert.Throws<ArgumentException>(() => VersionTokenDecoder.CreateFromString("P=XD,1.0,2.0,M,X"));
            Assert.Throws<ArgumentException>(() => VersionTokenDecoder.CreateFromString("G=a,r,w"));
        }

        [Fact]
        public void AppliesToStringJoinsSelectedVersionsPerProduct()
        {
            // Products are joined with semicolons and the selected versions of each product with
            // commas; XA is shown by its full product name.
            Assert.Equal("Application Server: 6.0 Application Server; XD: 2203 Multi-session OS, 2203 Single-session OS",
                         VersionTokenDecoder.AppliesToStringFromToken(VersionTokenDecoder.CreateFromString("P=XA,6.0,6.0;P=XD,7.33")));
        }
    }
}
