/*
 * Checks the static Log facade in two modes. With no sink installed, an error written after Init
 * is captured as an error-class trace record. With a FixedLogSink installed, each call reaches the
 * sink overload for its category. Records and Sink only collect what they are handed, so the
 * assertions can inspect it. The last case shows that calling Init again leaves an installed sink
 * in place.
 */
using System.Collections.Generic;
using Obrotro.Cds.CdsUtilities;
using Obrotro.Cds.CdsUtilities.EventLogManagement;
using Obrotro.Diagnostics.Tracing;
using Xunit;
using SeverityLevel = Obrotro.Diagnostics.Trace.SeverityLevel;

namespace Tests.ObrotroCdsCdsUtilities
{
    public class LogInitialized
    {
        /// <summary>
        /// xUnit builds this fixture once for LogTests, before its first test runs, so every test
        /// can log without calling Init itself.
        /// </summary>
        public LogInitialized()
        {
            // No LogTo* settings in the test configuration, so Init falls back to CDF tracing.
            Log.Init(typeof(AoTracing), "T004");
        }
    }

    public class LogTests : IClassFixture<LogInitialized>
    {
        class Records : ICdfCaptureTraceRecordHandler
        {
            public readonly List<ICdfTraceRecord> Items = new List<ICdfTraceRecord>();
            /// <summary>
            /// Adds take a lock on the list, so records handed over while the capture runs cannot
            /// interleave.
            /// </summary>
            public void OnHandleRecord(ICdfTraceRecord traceRecord) { lock (Items) Items.Add(traceRecord); }
        }

        class Sink : ILogSink
        {
            /// <summary>
            /// Each entry starts with the category name, then the severity or the module name where
            /// that overload has one, then the message. This lets the assertions tell which
            /// overload Log picked.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public void DebugMsg(string message, LogSourceModule source) { Calls.Add("Debug " + message); }
            public void TraceEntryExit(string message, LogSourceModule source) { Calls.Add("EntryExit " + message); }
            public void TraceEntryExit(SeverityLevel logLevel, string message, LogSourceModule source) { Calls.Add("EntryExit " + logLevel + " " + message); }
            public void TraceMsg(string message, LogSourceModule source) { Calls.Add("Msg " + source.ModuleName + " " + message); }
            public void TraceMsg(SeverityLevel logLevel, string message, LogSourceModule source) { Calls.Add("Msg " + logLevel + " " + message); }
            public void TraceErr(string message, LogSourceModule source) { Calls.Add("Err " + message); }
        }

        [Fact]
        public void WithoutSettingsMessagesGoToTheCdfModule()
        {
            var records = new Records();
            // Logging happens inside the using block, while the capture is running; the assertion
            // runs only after disposal ends it.
            using (var capture = CdfCapture.Start("T004-Log", new CdfCaptureOptions { TraceRecordHandler = records }))
            {
                capture.EnableModules(new[] { "5DA5931D-D5B9-40D3-8CE8-3CC720338BE3" });
                // Format "{0}" with argument 7 gives the expected text "install failed 7", and it
                // must arrive with the error class.
                Log.TraceErr("install failed {0}", 7);
            }
            Assert.Contains(records.Items, r => r.Message == "install failed 7" && r.Class == CdfClass.Error);
        }

        [Fact]
        public void FixedLogSinkGetsEachCategoryThroughItsOverload()
        {
            var sink = new Sink();
            // FixedLogSink is set through the type, so it is shared state, and every following
            // call in this method goes to sink.
            Log.FixedLogSink = sink;
            // The overload without a severity lands in TraceMsg(message, source). Its source
            // carries the module name "T004" passed to Init, hence "Msg T004 port 80".
            Log.TraceMsg("port {0}", 80);
            Log.TraceMsg(4, "level four");
            Log.TraceEntryExit("enter");
            // Format "{1}" with a single argument has no index 1, so formatting fails. The call
            // still reaches TraceErr, with a message starting Message format "{1}" failed, and
            // nothing is thrown at the caller.
            Log.TraceErr("{1}", 1);
            Assert.Contains("Msg T004 port 80", sink.Calls);
            Assert.Contains("Msg " + (SeverityLevel)4 + " level four", sink.Calls);
            Assert.Contains("EntryExit enter", sink.Calls);
            Assert.Contains(sink.Calls, call => call.StartsWith("Err Message format \"{1}\" failed"));
        }

        [Fact]
        public void InitAgainKeepsTheInstalledSinks()
        {
            var sink = new Sink();
            Log.FixedLogSink = sink;
            // Init runs again after the sink is installed; the next message still reaching sink
            // shows that FixedLogSink survives it.
            Log.Init(typeof(AoTracing), "T004");
            Log.TraceMsg("after {0}", "init");
            Assert.Contains("Msg T004 after init", sink.Calls);
        }
    }
}
