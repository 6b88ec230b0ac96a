/*
 * xUnit tests that put action strings through the controller and compare the result. Each string
 * first has its environment variables expanded and then its dynamic tokens replaced. Each test
 * instance gets its own temp folder and sets T001_SHARE before building the settings and
 * controller. Dispose removes the HKCU test key and that folder. ListLogger keeps only warnings,
 * which lets a test check that a failed XML lookup was reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Microsoft.Win32;
using Xunit;

namespace Tests.Tokens001
{
    // Debug mode is on in every test, so every log message format runs too.
    public class DynamicTokensTests : IDisposable
    {
        /// <summary>
        /// Logger that records warning messages only; exceptions, events and InitLog are ignored,
        /// so tests can assert on warnings alone.
        /// </summary>
        private sealed class ListLogger : ILogger
        {
            public readonly List<string> Warnings = new List<string>();
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { Warnings.Add(message); }
            public void InitLog() { }
        }

        private const string TestKey = @"Software\Tests001";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder; the "N"
        /// Guid format gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t001_" + Guid.NewGuid().ToString("N"));
        private readonly ListLogger _logger = new ListLogger();
        private readonly AgentSettings _settings;
        private readonly DynamicTokensController _controller;

        public DynamicTokensTests()
        {
            Directory.CreateDirectory(_dir);
            // Process-wide and never reset; tests expect %T001_SHARE% to expand to "fileserver".
            Environment.SetEnvironmentVariable("T001_SHARE", "fileserver");
            _settings = new AgentSettings(_logger);
            _settings.AgentLogs.AgentDebugMode = true;
            _settings.RuntimeValues.ComponentsPath = @"C:\Agent";
            _controller = new DynamicTokensController(_logger, _settings);
        }

        public void Dispose()
        {
            // The false argument keeps this from throwing when the key is absent, which is the
            // case in every test but the registry one.
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
            Directory.Delete(_dir, true);
        }

        // As the executors and filters call it: environment variables first, then the tokens.
        private string Process(string action) => _controller.ReplaceDynamicTokens(_controller.ExpandEnvironmentVariables(action));

        [Fact]
        public void EnvironmentAndHashTokensAreReplacedInAnyCase()
        {
            // Expected trace: %T001_SHARE% becomes "fileserver", both ComputerName tokens become
            // the machine name whatever their case, and ##DIRECTORYPATH## becomes the
            // ComponentsPath set in the constructor.
            Assert.Equal(
                @"\\fileserver\" + Environment.MachineName + @"\C:\Agent\" + Environment.MachineName,
                Process(@"\\%T001_SHARE%\##ComputerName##\##DIRECTORYPATH##\##computername##"));
        }

        [Fact]
        public void UnknownTokensAreLeftAlone()
        {
            // One unknown name for each token delimiter style, plus an unset variable; each is
            // expected to pass through unchanged.
            const string action = @"run ##NoSuchToken## [NoSuch(x)] #NoSuch(abc,1)# &NoSuch(abc)& %T001_UNSET%";
            Assert.Equal(action, Process(action));
        }

        [Fact]
        public void StringOperationsAreApplied()
        {
            // Worked values: Left(Hello,2)=He, RIGHT(Hello,3)=llo, trunc(Hello,1)=Hell (one
            // character dropped from the end), Modulo(17,5)=2. The upper- and lower-case spellings
            // show that operation names ignore case.
            Assert.Equal("He-llo-Hell-2-He", Process("#Left(Hello,2)#-#RIGHT(Hello,3)#-#trunc(Hello,1)#-#Modulo(17,5)#-#left(Hello,2)#"));
            // Trim gives "a b" and NoSpaces gives "abc". Env receives text that Process has
            // already expanded, and the expected result is that text, "fileserver".
            Assert.Equal("a b|abc|fileserver", Process("&Trim(  a b  )&|&NoSpaces( a b c )&|&Env(%T001_SHARE%)&"));
            // "a-b-c" split on "-" gives b at index 1. The second input holds a real tab, while
            // the separator is the two characters backslash and t, and the expected "y" shows they
            // are read as a tab.
            Assert.Equal("b|y", Process("$Split(a-b-c,-,1)$|$split(x\ty,\\t,1)$"));
            // Start positions count from zero: Substr(ABCDEF,1,3) takes three characters from
            // index 1, giving BCD, and Mid(ABCDEF,2,2) gives CD.
            Assert.Equal("BCD|CD", Process("!Substr(ABCDEF,1,3)!|!Mid(ABCDEF,2,2)!"));
        }

        [Fact]
        public void OperationsWorkOnResolvedHashTokens()
        {
            // The inner ##ComputerName## is replaced before Left runs, so Left works on the
            // machine name.
            Assert.Equal(Environment.MachineName.Substring(0, 2), Process("#Left(##ComputerName##,2)#"));
        }

        [Fact]
        public void TokensThatCannotBeComputedStay()
        {
            // Not an integer for modulo; a count written with a leading zero is not found again.
            Assert.Equal("#Modulo(abc,2)#", Process("#Modulo(abc,2)#"));
            Assert.Equal("#Left(Hello,02)#", Process("#Left(Hello,02)#"));
        }

        [Fact]
        public void BadOperationArgumentsThrow()
        {
            // Unlike the cases above, these arguments make the call throw rather than leave the
            // token: division by zero, a non-numeric count, index 5 of a two-part split, and a
            // length of 5 from index 1 of a three-character string.
            Assert.Throws<DivideByZeroException>(() => Process("#Modulo(17,0)#"));
            Assert.Throws<FormatException>(() => Process("#Left(Hello,x)#"));
            Assert.Throws<IndexOutOfRangeException>(() => Process("$Split(a-b,-,5)$"));
            Assert.Throws<ArgumentOutOfRangeException>(() => Process("!Substr(ABC,1,5)!"));
        }

        [Fact]
        public void RegistryTokenReadsTheValue()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(TestKey))
            {
                key.SetValue("Server", "srv01");
            }

            // The token names the hive as HKCU and uses the last path segment as the value name.
            Assert.Equal("connect srv01", Process(@"connect [RegistryEntry(HKCU\Software\Tests001\Server)]"));
        }

        [Fact]
        public void XmlTokenReadsTheNamedValueOrStays()
        {
            var file = Path.Combine(_dir, "conf.xml");
            File.WriteAllText(file, "<properties><property><name>Server</name><value>srv02</value></property></properties>");

            // The lookup name "server" finds the property named "Server", so name matching ignores
            // case.
            Assert.Equal("srv02", Process("[XmlEntry(" + file + ",server)]"));

            var missing = "[XmlEntry(" + file + ",Other)]";
            // A name with no matching property leaves the token as written and logs a warning.
            Assert.Equal(missing, Process(missing));
            Assert.NotEmpty(_logger.Warnings);
        }

        [Fact]
        public void XmlTokenWithAnEnvironmentVariableInItsPathIsReplaced()
        {
            // As VuemApplicationExecutor calls it when expansion is off: the tokens alone.
            Environment.SetEnvironmentVariable("T001_DIR", _dir);
            File.WriteAllText(Path.Combine(_dir, "conf.xml"), "<properties><property><name>Server</name><value>srv02</value></property></properties>");

            // Only ReplaceDynamicTokens is called, yet the %T001_DIR% in the XML path still
            // resolves. T001_DIR stays set after the test.
            Assert.Equal("srv02", _controller.ReplaceDynamicTokens("[XmlEntry(%T001_DIR%" + Path.DirectorySeparatorChar + "conf.xml,Server)]"));
        }
    }
}
