/*
 * Checks QueryParser.ParseWMQ on WQL SELECT text. A SessionID equality becomes
 * ParseResult.SessionID, which the provider can filter on at the source. Any other WHERE condition
 * sets NeedToEvaluate, and Evaluate then applies it to each instance. The grouping tests trace
 * AND/OR chains and bracketed groups through Evaluate. Evaluate is given a stub WMI object that
 * holds one property.
 */
using System;
using Obrotro.Dmc.Vda.Wmi;
using Obrotro.Dmc.Vda.Wmi.Provider;
using Xunit;

namespace Tests.ObrotroDmcVdaWmi
{
    public class QueryParserTests
    {
        [Fact]
        public void SessionIdEquality_FiltersAtTheSourceWithoutEvaluation()
        {
            ParseResult result = QueryParser.ParseWMQ("SELECT * FROM Obrotro_Process WHERE SessionID = '3'");

            Assert.Equal("Obrotro_Process", result.ManagementClass);
            // The quotes around '3' are removed, and the session condition is taken out of the
            // filter, which leaves nothing to evaluate.
            Assert.Equal("3", result.SessionID);
            Assert.False(result.NeedToEvaluate);
        }

        [Fact]
        public void OtherConditions_AreEvaluatedOnEachInstance()
        {
            ParseResult result = QueryParser.ParseWMQ("SELECT ProcessName FROM Obrotro_Process WHERE CpuUsagePercent > 50");

            // SessionID stays null because the WHERE clause does not mention the session.
            Assert.Null(result.SessionID);
            Assert.True(result.NeedToEvaluate);
            // 75 > 50 holds and 10 > 50 does not, so the two Evaluate calls give true and false.
            Assert.True(result.Evaluate(new Instance("CpuUsagePercent", 75)));
            Assert.False(result.Evaluate(new Instance("CpuUsagePercent", 10)));
        }

        [Fact]
        public void StringPropertyComparedWithANumber_UsesTheNumericResult()
        {
            ParseResult result = QueryParser.ParseWMQ("SELECT * FROM Obrotro_Process WHERE SessionId > 2");

            // The stored values are strings. "3" > 2 gives true and "1" > 2 gives false.
            Assert.True(result.Evaluate(new Instance("SessionId", "3")));
            Assert.False(result.Evaluate(new Instance("SessionId", "1")));
        }

        [Fact]
        public void ThreeJoinedComparisons_GroupFromTheLeft()
        {
            ParseResult result = QueryParser.ParseWMQ("SELECT * FROM Obrotro_Process WHERE CpuUsagePercent > 50 AND CpuUsagePercent < 60 OR CpuUsagePercent = 10");

            // With CPU 10, grouping from the left gives (false AND true) OR true = true. Grouping
            // from the right would give false AND (true OR true) = false, so the test tells the
            // two apart.
            Assert.True(result.Evaluate(new Instance("CpuUsagePercent", 10)));
            // Literal booleans take the same route: (false AND true) OR true is true, whereas
            // false AND (true OR true) would be false.
            Assert.True(QueryParser.ParseWMQ("SELECT * FROM Obrotro_Process WHERE false AND true OR true").Evaluate(new Instance("CpuUsagePercent", 10)));
        }

        [Fact]
        public void BracketedGroupThenAndComparison_EvaluatesBothComparisons()
        {
            ParseResult result = QueryParser.ParseWMQ("SELECT * FROM Obrotro_Process WHERE (CpuUsagePercent > 50) AND CpuUsagePercent < 60");

            // 55: (55 > 50) AND 55 < 60 is true. 75: true AND false is false, so the comparison
            // after the bracket is not dropped.
            Assert.True(result.Evaluate(new Instance("CpuUsagePercent", 55)));
            Assert.False(result.Evaluate(new Instance("CpuUsagePercent", 75)));
        }

        [Fact]
        public void ComparisonThenAndBracketedGroup_EvaluatesTheGroup()
        {
            ParseResult result = QueryParser.ParseWMQ("SELECT * FROM Obrotro_Process WHERE CpuUsagePercent > 50 AND (CpuUsagePercent < 60 OR CpuUsagePercent = 90)");

            // 55 > 50 AND (55 < 60 OR 55 = 90) gives true AND (true OR false) = true.
            Assert.True(result.Evaluate(new Instance("CpuUsagePercent", 55)));
        }

        [Fact]
        public void QueryWithoutClass_IsRejected()
        {
            // With no FROM clause there is no class name, and parsing throws.
            Assert.Throws<QueryParseException>(() => QueryParser.ParseWMQ("SELECT *"));
        }

        // A WMI instance holding one property.
        private class Instance : IWbemClassObject
        {
            private readonly string _name;
            private readonly object _value;
            public Instance(string name, object value) { _name = name; _value = value; }

            /// <summary>
            /// Always reports exactly one property name, whatever the query or flags.
            /// </summary>
            public int GetNames(string q, int flags, ref object qv, out string[] names) { names = new[] { _name }; return 0; }
            /// <summary>
            /// Returns 0 (success) even for an unknown name, in which case the value is set to
            /// null.
            /// </summary>
            public int Get(string name, int flags, ref object value, ref CIMTYPE type, ref int flavor) { value = name == _name ? _value : null; return 0; }

            /// <summary>
            /// Every other member throws, so a test fails loudly if the parser ever calls one.
            /// </summary>
            public int GetQualifierSet(out IWbemQualifierSet q) => throw new NotSupportedException();
            public int Put(string name, int flags, ref object value, int type) => throw new NotSupportedException();
            public int Delete(string name) => throw new NotSupportedException();
            public int BeginEnumeration(int flags) => throw new NotSupportedException();
            public int Next(int flags, out string name, out object value, ref CIMTYPE type, ref int flavor) => throw new NotSupportedException();
            public int EndEnumeration() => throw new NotSupportedException();
            public int GetPropertyQualifierSet(string p, out IWbemQualifierSet q) => throw new NotSupportedException();
            public int Clone(out IWbemClassObject copy) => throw new NotSupportedException();
            public int GetObjectText(int flags, out string text) => throw new NotSupportedException();
            public int SpawnDerivedClass(int flags, out IWbemClassObject c) => throw new NotSupportedException();
            public int SpawnInstance(int flags, out IWbemClassObject i) => throw new NotSupportedException();
            public int CompareTo(int flags, IWbemClassObject other) => throw new NotSupportedException();
            public int GetPropertyOrigin(string name, out string className) => throw new NotSupportedException();
            public int InheritsFrom(string ancestor) => throw new NotSupportedException();
            public int GetMethod(string name, int flags, out IWbemClassObject i, out IWbemClassObject o) => throw new NotSupportedException();
        }
    }
}
