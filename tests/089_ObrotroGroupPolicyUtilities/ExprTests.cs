/*
 * Builds a filter from the Expr combinators and compares the text they render. Calls appear with
 * namespace-qualified function names, byte arrays as bracketed literals and a registry-value test
 * as $Name.isValid. An Or with no operands collapses to true.
 */
using Obrotro.GroupPolicy.Utilities;
using Xunit;

namespace Tests.ObrotroGroupPolicyUtilities
{
    public class ExprTests
    {
        [Fact]
        public void BuildsFilterExpressionText()
        {
            FAString ip = Expr.StringVar("ClientIP");
            var filter = Expr.And(Expr.IsIpInRange(ip, new byte[] { 10, 0, 0, 0 }, new byte[] { 10, 0, 0, 255 }),
                                  Expr.Not(Expr.RegistryValueExists("Off")));
            Assert.Equal("And( Obrotro.Policy.Templates:IsIpInRange( ClientIP, [CgAAAA==], [CgAA/w==] ), Not( $Off.isValid ) )", filter.Value);
            Assert.Equal("FullArmor.GroupPolicyFramework.FunctionTypes:If(x, [AQ==], [AA==])", Expr.BoolToByteArray(Expr.BoolVar("x")).Value);
            Assert.Equal("true", Expr.Or().Value);
        }
    }
}
