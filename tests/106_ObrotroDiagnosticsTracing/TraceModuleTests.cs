/*
 * Tests the tracing stack end to end: CSV providers configured through a settings lookup,
 * in-memory holding of records above a module's level, live capture sessions, and always-on
 * records. Each test gets its own temp folder for CSV output, which Dispose removes. Provider
 * settings are static on TraceProviderFactory, so the always-on test resets them in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Obrotro.Diagnostics;
using Obrotro.Diagnostics.Tracing;
using Xunit;
using TraceModule = Obrotro.Diagnostics.Tracing.TraceModule;
using Trace = Obrotro.Diagnostics.Trace;

namespace Tests.ObrotroDiagnosticsTracing
{
    public class TraceModuleTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "t106_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        private TraceModule CsvModule(string name, string level)
        {
            var settings = new Dictionary<string, string>
            {
                { "TraceProvider." + name + ".Type", "CsvProvider" },
                { "TraceProvider." + name + ".BaseFilename", Path.Combine(_folder, name + ".csv") },
                { "TraceProvider." + name + ".Level", level },
            };
            // Only the three TraceProvider.<name> keys are answered; any other key gets null.
            return new TraceModule(name, (context, key) => settings.TryGetValue(key, out var value) ? value : null);
        }

        private List<string[]> ReadRecords(string name)
        {
            var records = new List<string[]>();
            using (var reader = new StreamReader(Path.Combine(_folder, name + ".csv")))
            {
                string[] fields = new string[14];
                // The fields array is reused for every line, hence the clone, and reading stops at
                // the first line with fewer than 14 fields. Field 6 holds the module name, 10 the
                // numeric level, 12 the message, and 13 begins with the id given to TC.
                while (CdfCapture.ParseCsvLine(reader, fields, new StringBuilder()) >= 14)
                {
                    records.Add((string[])fields.Clone());
                }
            }
            return records;
        }

        [Fact]
        public void RecordsAboveTheModuleLevelAreHeldUntilFlushed()
        {
            var module = CsvModule("LevelModule", "Warning");
            module.TraceVerbose("verbose");
            module.TraceInformation(new TC("tx1"), "info {0}", "a,b");
            module.TraceWarning("warning {0}", 2);
            module.TraceError("error");

            var written = ReadRecords("LevelModule");
            // At level Warning, the verbose and info records are not written but held in memory.
            Assert.Equal(new[] { "warning 2", "error" }, written.ConvertAll(f => f[12]));
            Assert.Equal("LevelModule", written[0][6]);
            Assert.Equal(((int)TraceLevel.Warning).ToString(), written[0][10]);

            // Flushing at Info writes the held info record after the others, while the verbose one
            // stays out. Its message "a,b" contains a comma and must still parse as one field.
            InMemoryTracing.Flush(TraceLevel.Info, "LevelModule");
            written = ReadRecords("LevelModule");
            Assert.Equal(new[] { "warning 2", "error", "info a,b" }, written.ConvertAll(f => f[12]));
            Assert.StartsWith("tx1", written[2][13]);
        }

        [Fact]
        public void CaptureSessionGetsEnabledModulesAtItsOwnLevel()
        {
            var module = CsvModule("CapturedModule", "Error");
            var handler = new Handler();
            using (var capture = CdfCapture.Start("t106", new CdfCaptureOptions { TraceRecordHandler = handler }))
            {
                // Starting a second session under a name already in use throws.
                Assert.Throws<InvalidOperationException>(() => CdfCapture.Start("t106", null));
                // The session's Info level admits the info record even though the module is set to
                // Error; the verbose record stays out.
                capture.EnableModule((int)CdfClass.MaxClass, (int)TraceLevel.Info, module.Guid);
                module.TraceInformation("seen");
                module.TraceVerbose("not seen");
            }
            // After dispose the session is gone, so this record never reaches the handler.
            module.TraceError("after stop");

            Assert.Equal(new[] { "seen" }, handler.Messages);
            Assert.Null(CdfCapture.TryGetSession("t106"));
        }

        [Fact]
        public void AlwaysOnRecordsIgnoreTheLevel()
        {
            var provider = new Handler();
            // Providers created while ProviderType is external come from this loader, so their
            // records land in the Handler.
            TraceProviderFactory.ExternalProviderLoader = (type, module) => provider;
            TraceProviderFactory.ProviderType = "external";
            try
            {
                var trace = new Trace(typeof(AlwaysOnModule));
                trace.LogTrace(Trace.Category.Information, Trace.SeverityLevel.Verbose, "dropped");
                trace.AOLogAlwaysOnInfo("kept {0}", 1);
                trace.TraceErr("error");
            }
            finally
            {
                TraceProviderFactory.ExternalProviderLoader = null;
                TraceProviderFactory.ProviderType = null;
            }
            Assert.Equal(new[] { "kept 1", "error" }, provider.Messages);
        }

        [TracingModule("AlwaysOnModule", "5DA5931D-D5B9-40D3-8CE8-3CC720338BE4")]
        private class AlwaysOnModule : Obrotro.Diagnostics.TraceModule
        {
        }

        /// <summary>
        /// Serves as both capture handler and external provider, collecting each message it
        /// receives.
        /// </summary>
        private class Handler : ICdfCaptureTraceRecordHandler, ITraceProvider
        {
            public List<string> Messages { get; } = new List<string>();
            public void OnHandleRecord(ICdfTraceRecord traceRecord) { Messages.Add(traceRecord.Message); }
            public void WriteRecord(ICdfTraceRecord record) { Messages.Add(record.Message); }
            public void Flush() { }
            public void Dispose() { }
        }
    }
}
