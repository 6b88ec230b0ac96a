/*
 * Tests for a tracing layer that formats security events, tags lines with a request correlation id
 * and logs method entry and exit. Most tests swap the process-wide Console.Out for a StringWriter
 * and match the captured lines. ConsoleModule supplies the module's console and code-list settings
 * through attributes. Correlation scopes nest: each test opens and disposes them in order and
 * checks that the outer state comes back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrotro.Authentication.UserCredentialServices.Tracing;
using Obrotro.Diagnostics;
using Xunit;

namespace Tests.ObrotroAuthenticationUserCredent072
{
    /// <summary>
    /// The error list mixes a non-numeric entry with 7, and code 8 appears in both an error list
    /// and the warning list; the theory below expects levels 1 and 2 for these codes.
    /// </summary>
    [TracingModule("Tests.UserCredentialServices072", "3F2504E0-4F89-41D3-9A0C-0305E82C3301")]
    [LoggingSettings(UseConsole = true, ErrorCodes = "7, x", ErrorCodesArray = new[] { 8 }, WarningCodes = "8")]
    public class ConsoleModule : TraceModule
    {
    }

    public class TracingTests
    {
        /// <summary>
        /// Console.Out is restored in the finally block even when the action throws. Until then,
        /// anything any thread writes to the console lands in this capture.
        /// </summary>
        private static string[] CaptureConsole(Action action)
        {
            var saved = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(saved);
            }
            // RemoveEmptyEntries drops blank lines, so callers only match lines that have text.
            return writer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Theory]
        [InlineData(7, 1)]  // error code from the comma list
        [InlineData(8, 2)]  // in the error array and the warning list: warning wins
        [InlineData(10, 3)] // unlisted: verbose
        public void TraceSecurity_WritesCodeCorrelationAndEventLevel(int code, int level)
        {
            var lines = CaptureConsole(() =>
            {
                // The correlation scope supplies the "[correlation: c1]" suffix; disposing it ends
                // that correlation before the asserts run.
                using (FasRequestContextScope.FromCorrelation(Correlation.FromTestString("c1")))
                {
                    SecurityLoggingBase<ConsoleModule>.TraceSecurity(code, "denied {0}", "bob");
                }
            });

            // For code 7 the line must end with "] [S7] denied bob [correlation: c1]"; the leading
            // bracket closes whatever prefix the logger writes first.
            Assert.Contains(lines, l => l.EndsWith("] [S" + code + "] denied bob [correlation: c1]"));
            // A second line reports the event level: the theory expects 1 for code 7, 2 for code 8
            // and 3 for code 10.
            Assert.Contains(lines, l => l.Contains("Logging Security Event: [LogLevel: " + level + "] [S" + code + "] denied bob"));
        }

        [Fact]
        public void BadFormat_IsLoggedNotThrown()
        {
            var logger = new SecurityLogger(typeof(ConsoleModule));
            var lines = CaptureConsole(() =>
            {
                // "{1}" with a single argument cannot be formatted; the test expects the raw
                // template to be logged instead of an exception escaping.
                logger.TraceInformation("bad {1}", "x");
                logger.TraceSecurity(5, "bad {1}", "x");
            });

            Assert.Contains(lines, l => l.EndsWith("THE MESSAGE FORMAT IS INCORRECT: bad {1}"));
            Assert.Contains(lines, l => l.Contains("SecurityLogger.TraceSecurity Error:"));
            // When formatting fails, the security path writes its error line and no event-level
            // line.
            Assert.DoesNotContain(lines, l => l.Contains("Logging Security Event"));
        }

        [Fact]
        public void CloudTransactionId_IsSanitizedAndCapped()
        {
            // " a b\n" loses its whitespace and becomes "cc#ab"; 60 'z' characters are cut to 50;
            // whitespace-only input gets a generated id starting "cc#local-".
            Assert.Equal("cc#ab", Correlation.CreateFromCloudTransactionId(" a b\n").Id);
            Assert.Equal("cc#" + new string('z', 50), Correlation.CreateFromCloudTransactionId(new string('z', 60)).Id);
            Assert.StartsWith("cc#local-", Correlation.CreateFromCloudTransactionId(" \t").Id);
        }

        [Fact]
        public void Scopes_NestAndRestore()
        {
            // With no scope open, AppendTo returns the message unchanged.
            Assert.Equal("m", Correlation.AppendTo("m"));
            using (FasRequestContextScope.FromCorrelation(Correlation.FromTestString("outer")))
            {
                // A diagnostic scope inside a correlation scope keeps the outer correlation id.
                using (FasRequestContextScope.CreateDiagnosticScope())
                {
                    Assert.True(FasRequestContext.IsPerformingDiagnostic);
                    Assert.Equal("m [correlation: outer]", Correlation.AppendTo("m"));
                }
                Assert.False(FasRequestContext.IsPerformingDiagnostic);

                // A plain new scope gets a correlation of its own, and disposing it brings back
                // "outer".
                using (new FasRequestContextScope())
                {
                    Assert.NotEqual("outer", Correlation.Current.Id);
                }
                Assert.Equal("outer", Correlation.Current.Id);
            }
            // After the outermost scope is disposed, no context remains.
            Assert.Null(FasRequestContext.Current);
        }

        /// <summary>
        /// Only information messages are recorded, already formatted; the other levels are ignored.
        /// </summary>
        private sealed class ListLogger : ILogger
        {
            public readonly List<string> Lines = new List<string>();
            public void TraceInformation(string message, params object[] parameters) { Lines.Add(string.Format(message, parameters)); }
            public void TraceWarning(string message, params object[] parameters) { }
            public void TraceError(string message, params object[] parameters) { }
            public void TraceSecurity(int code, string message, params object[] inserts) { }
        }

        [Fact]
        public void Tracer_LogsCallerEntryAndExit()
        {
            var logger = new ListLogger();
            // The using block is empty, so the logger should hold only the start line written at
            // construction and the finish line written at dispose, each naming the calling test
            // method.
            using (new Tracer(logger))
            {
            }

            Assert.Equal(new[] { "Starting Tracer_LogsCallerEntryAndExit", "Finished Tracer_LogsCallerEntryAndExit" }, logger.Lines);
        }
    }
}
