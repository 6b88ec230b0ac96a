/*
 * These tests cover how filter rules and their conditions are evaluated. FiltersProvider serves
 * the rule and condition lists a test builds to AgentSettings' data repository. Controller
 * refreshes both lists before making a VuemFilterController, whose GetFilterRuleState gives a
 * rule's result by id. Check puts one condition into a rule of its own, so most tests assert
 * single condition types against files in a temporary folder, values under a HKCU key, environment
 * variables or dates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Xunit;

namespace Tests.Filters050
{
    public class FilterRulesTests : IDisposable
    {
        private sealed class NullLogger : ILogger
        {
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        // The agent host proxy, answering only the two filter lists.
        private sealed class FiltersProvider : RealProxy
        {
            private readonly List<VUEMFilterRule> _rules;
            private readonly List<VUEMFilterCondition> _conditions;

            public FiltersProvider(List<VUEMFilterRule> rules, List<VUEMFilterCondition> conditions) : base(typeof(IAgentDataProvider))
            {
                _rules = rules;
                _conditions = conditions;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                // Any other call gets null, or the zero value for value-type returns.
                object result = call.MethodName == "GetVuemFiltersRulesList" ? _rules
                    : call.MethodName == "GetVuemFiltersConditionsList" ? (object)_conditions
                    : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Every registry test works under this HKCU key, which Dispose deletes with its subtree.
        /// </summary>
        private const string TestKey = @"Software\Tests050";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t050_" + Guid.NewGuid().ToString("N"));
        private readonly List<VUEMFilterRule> _rules = new List<VUEMFilterRule>();
        private readonly List<VUEMFilterCondition> _conditions = new List<VUEMFilterCondition>();
        private readonly AgentSettings _settings = new AgentSettings(new NullLogger());

        public FilterRulesTests()
        {
            Directory.CreateDirectory(_dir);
            // Off by default so conditions that need a user are evaluated; one test turns it on.
            _settings.RuntimeValues.IsSystemAccount = false;
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Conditions holds condition ids separated by semicolons. State defaults to 1, and the
        /// tests pass 0 for the disabled cases.
        /// </summary>
        private void Rule(long id, string conditions, int state = 1) =>
            _rules.Add(new VUEMFilterRule { IdFilterRule = id, Name = "R" + id, State = state, Conditions = conditions });

        private void Condition(long id, int type, string testValue, string testResult, int state = 1) =>
            _conditions.Add(new VUEMFilterCondition { IdFilterCondition = id, Name = "C" + id, State = state, Type = type, TestValue = testValue, TestResult = testResult });

        /// <summary>
        /// The two refresh calls read the lists through the proxy before the controller is built.
        /// </summary>
        private VuemFilterController Controller()
        {
            _settings.InitializeDataRepository((IAgentDataProvider)new FiltersProvider(_rules, _conditions).GetTransparentProxy());
            _settings.DataRepository.RefreshFiltersRulesList();
            _settings.DataRepository.RefreshFiltersConditionsList();
            return new VuemFilterController(new NullLogger(), _settings);
        }

        // Evaluates one condition of the given type through a rule of its own.
        private bool Check(int type, string testValue, string testResult)
        {
            // Clearing first lets one test call Check many times, each time with only rule 10 and
            // condition 10.
            _rules.Clear();
            _conditions.Clear();
            Condition(10, type, testValue, testResult);
            Rule(10, "10");
            return Controller().GetFilterRuleState(10);
        }

        [Fact]
        public void RuleIsMetOnlyWhenEveryConditionIsMet()
        {
            var missing = Path.Combine(_dir, "missing");
            // The machine name, lower-cased, is the second entry, so the list matches although its
            // first entry does not.
            Condition(2, 2, null, "nomatch;" + Environment.MachineName.ToLowerInvariant()); // any entry of the list
            Condition(3, 58, null, _dir);
            Condition(4, 58, null, missing);
            Condition(5, 59, null, missing);
            // Rule 20 combines conditions the test expects to hold. Rule 21 adds condition 4, type
            // 58 on a missing path, and is expected to fail as a whole.
            Rule(20, "2;3;5");
            Rule(21, "2;4;3");
            var controller = Controller();

            Assert.True(controller.GetFilterRuleState(20));
            Assert.False(controller.GetFilterRuleState(21));
        }

        [Fact]
        public void BypassDisabledAndUnknownItemsNeverNarrowARule()
        {
            Condition(2, 58, null, Path.Combine(_dir, "missing"));
            Condition(3, 58, null, Path.Combine(_dir, "missing"), state: 0);
            Condition(4, 999, null, null);
            // Rule 20 is disabled, so its failing condition is not applied. Rule 21 lists id 1,
            // which has no condition, plus disabled condition 3 and condition 4 of type 999, and
            // still holds. Id 1 matches no rule and is also expected to be true.
            Rule(20, "2", state: 0);
            Rule(21, "1;3;4");
            var controller = Controller();

            Assert.True(controller.GetFilterRuleState(1));
            Assert.True(controller.GetFilterRuleState(20));
            Assert.True(controller.GetFilterRuleState(21));
        }

        [Fact]
        public void ConditionsThatNeedAUserAreSkippedNotInvertedUnderTheSystemAccount()
        {
            _settings.RuntimeValues.IsSystemAccount = true;
            // With IsSystemAccount on, each of these four condition types is expected to give true
            // even though its values would not match.
            Assert.True(Check(3, null, "nomatch"));
            Assert.True(Check(27, null, "nomatch"));
            Assert.True(Check(9, @"HKCU\" + TestKey + @"\Missing", "x"));
            Assert.True(Check(32, @"HKCU\" + TestKey + @"\Missing", "x"));
        }

        [Fact]
        public void ABadConditionListFailsTheWholeRule()
        {
            Condition(2, 999, null, null);
            // A trailing semicolon or a non-numeric entry makes reading the ids throw
            // FormatException, and GetFilterRuleState lets it through.
            Rule(20, "2;");
            Rule(21, "2;x");
            var controller = Controller();

            Assert.Throws<FormatException>(() => controller.GetFilterRuleState(20));
            Assert.Throws<FormatException>(() => controller.GetFilterRuleState(21));
        }

        [Fact]
        public void RegistryValueMatchesExactlyByWildcardOrByPresence()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(TestKey))
            {
                key.SetValue("Text", "Alpha-Beta");
                key.SetValue("Number", 1, RegistryValueKind.DWord);
            }
            var text = @"HKCU\" + TestKey + @"\Text";

            // Type 9 is expected to match the value's text against any list entry, exactly but
            // ignoring case, by a wildcard, or by ? for any value. The long hive name works too,
            // and a DWORD of 1 matches "1". A bare prefix, a missing value and an unknown hive
            // fail. Type 32 holds where type 9 fails on Alpha.
            Assert.True(Check(9, text, "x;alpha-beta"));
            Assert.True(Check(9, text, "*beta"));
            Assert.True(Check(9, text, "?"));
            Assert.True(Check(9, @"HKEY_CURRENT_USER\" + TestKey + @"\Number", "1"));
            Assert.False(Check(9, text, "Alpha"));
            Assert.False(Check(9, @"HKCU\" + TestKey + @"\Missing", "?"));
            Assert.False(Check(9, @"HKXX\" + TestKey + @"\Text", "?"));
            Assert.True(Check(32, text, "Alpha"));
        }

        [Fact]
        public void FileOrFolderPathsAreExpandedBeforeTheyAreTested()
        {
            File.WriteAllText(Path.Combine(_dir, "a.txt"), "");
            // The variable is set for this process only, and the paths keep %T050DIR% for the code
            // under test to expand.
            Environment.SetEnvironmentVariable("T050DIR", _dir);

            Assert.True(Check(58, null, Path.Combine("%T050DIR%", "a.txt")));
            Assert.True(Check(58, null, "%T050DIR%"));
            Assert.False(Check(58, null, Path.Combine("%T050DIR%", "b.txt")));
            Assert.True(Check(59, null, Path.Combine("%T050DIR%", "b.txt")));
        }

        [Fact]
        public void DateTimeMatchesADayOrARangeAndRejectsBadDates()
        {
            var culture = CultureInfo.CurrentCulture;
            // Switched to the invariant culture for the dates formatted below. The finally block
            // restores the caller's culture for later tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var now = DateTime.Now;
                string day(DateTime d) => d.ToString("MM/dd/yyyy");
                string time(DateTime d) => d.ToString("MM/dd/yyyy HH:mm:ss");

                // Type 60 takes semicolon-separated days or "-" ranges of days or times. A listed
                // day, or a range around now, holds. A later range, tomorrow alone, non-date text
                // and a bad range end fail. Type 61 holds on a bad date.
                Assert.True(Check(60, null, "01/01/2000;" + day(now)));
                Assert.True(Check(60, null, day(now.AddDays(-1)) + "-" + day(now.AddDays(1))));
                Assert.True(Check(60, null, time(now.AddHours(-2)) + "-" + time(now.AddHours(2))));
                Assert.False(Check(60, null, time(now.AddHours(1)) + "-" + time(now.AddHours(2))));
                Assert.False(Check(60, null, day(now.AddDays(1))));
                Assert.False(Check(60, null, "not a date"));
                Assert.False(Check(60, null, day(now) + "-later"));
                Assert.True(Check(61, null, "not a date"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FileVersionOfAFileWithoutVersionIsNotNewer()
        {
            var file = Path.Combine(_dir, "plain.txt");
            File.WriteAllText(file, "no version resource");

            Assert.False(Check(52, file, "1.0"));
            Assert.True(Check(53, file, "1.0"));
        }

        [Fact]
        public void SchedulingMatchesTodaysEnglishDayName()
        {
            var today = DateTime.Now.DayOfWeek.ToString();

            // DayOfWeek.ToString gives the English name whatever the culture, and the lower-cased
            // entry is expected to match.
            Assert.True(Check(7, null, "Funday;" + today.ToLowerInvariant()));
            Assert.False(Check(7, null, DateTime.Now.AddDays(1).DayOfWeek.ToString()));
            Assert.False(Check(7, null, "Funday"));
        }

        [Fact]
        public void EnvironmentVariableIsReadFromTheUserOrMachineScopeOnly()
        {
            // The variable is set only in the process, so type 8 does not find it while type 31
            // holds; an empty name fails.
            Environment.SetEnvironmentVariable("T050VAR", "process only");

            Assert.False(Check(8, "T050VAR", "?"));
            Assert.True(Check(31, "T050VAR", "?"));
            Assert.False(Check(8, "", "?"));
        }

        [Fact]
        public void DynamicValueComparesWithoutCaseOrByPresence()
        {
            // Type 46 is expected to match one entry ignoring case, or ? for any value, but not to
            // treat Val* as a wildcard. An empty value fails, and type 47 holds for a differing
            // value.
            Assert.True(Check(46, "Value", "x;VALUE"));
            Assert.True(Check(46, "Value", "?"));
            Assert.False(Check(46, "Value", "Val*"));
            Assert.False(Check(46, "", "?"));
            Assert.True(Check(47, "Value", "other"));
        }

        [Fact]
        public void NameListsMatchNamesAndNameValueListsAlsoValues()
        {
            var list = Path.Combine(_dir, "list.xml");
            // Each item has a name and a value. Type 56 should match key2 by name ignoring case,
            // but not Val1. Types 57 and 25 should match Val1. Type 25 should fail for Val3 or a
            // missing file.
            File.WriteAllText(list, "<list><item><name>Key1</name><value>Val1</value></item><item><name>Key2</name><value>Val2</value></item></list>");

            Assert.True(Check(56, list, "key2"));
            Assert.False(Check(56, list, "Val1"));
            Assert.True(Check(57, list, "Val1"));
            Assert.True(Check(25, list, "Val1"));
            Assert.False(Check(25, list, "Val3"));
            Assert.False(Check(25, Path.Combine(_dir, "missing.xml"), "Key1"));
        }

        [Fact]
        public void TransformerModeFollowsTheKioskSetting()
        {
            Assert.Equal(_settings.Kiosk.Enabled, Check(48, null, "Enabled"));
            Assert.Equal(!_settings.Kiosk.Enabled, Check(48, null, "Disabled"));
        }

        [Fact]
        public void IpAddressesMatchRangesWildcardsAndExactValues()
        {
            var conditions = new VuemFilterConditionController(new NullLogger(), _settings);
            var v4 = new[] { IPAddress.Parse("10.0.0.5") };

            Assert.True(conditions.IsIpAddressCompliantWithCondition(v4, "10.0.0.1-10.0.0.20"));
            Assert.True(conditions.IsIpAddressCompliantWithCondition(v4, "10.0.0.5-10.0.0.5"));
            Assert.False(conditions.IsIpAddressCompliantWithCondition(v4, "10.0.0.6-10.0.1.20"));
            Assert.True(conditions.IsIpAddressCompliantWithCondition(new[] { IPAddress.Parse("10.0.1.0") }, "10.0.0.6-10.0.1.20"));
            Assert.False(conditions.IsIpAddressCompliantWithCondition(v4, "fe80::1-fe80::9"));
            Assert.True(conditions.IsIpAddressCompliantWithCondition(v4, "10.*.0.5"));
            Assert.False(conditions.IsIpAddressCompliantWithCondition(v4, "10.*.5"));
            Assert.True(conditions.IsIpAddressCompliantWithCondition(v4, "10.0.0.5"));
            Assert.False(conditions.IsIpAddressCompliantWithCondition(v4, "10.0.0.50"));
        }
    }
}
