/*
 * Tests JalvaRa tracing: FunctionTrace.ConfigureTrace sending records to a file listener, and
 * FileTraceListener rolling its log by size and either deleting or zipping older logs. Each test
 * instance works in its own temp directory, which Dispose deletes with its contents. The
 * collection attribute groups these tests with the others named "JalvaRa trace" so they do not run
 * in parallel, because Trace.Listeners is process-wide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using JalvaRa.Diagnostics;
using Xunit;

namespace Tests.JalvaRa
{
    [Collection("JalvaRa trace")]
    public class FunctionTraceTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t020_" + Guid.NewGuid().ToString("N"));

        public FunctionTraceTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static string ReadShared(string path)
        {
            // ReadWrite and Delete sharing let the read open the file even while a writer still
            // holds it.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void ConfigureTrace_WritesRecordsAtOrBelowTheLevelToTheConfiguredFile()
        {
            // The records below show that at level Short, level-5 entries and errors are written
            // and Verbose ones are not.
            FunctionTrace.ConfigureTrace(FunctionTraceLevel.Short, _dir, "ProxySettings", null, 1, 3);
            // ConfigureTrace registers its listener under this name, and the test keeps a
            // reference so it can remove and dispose it, which releases the file.
            var listener = Trace.Listeners["syncFileListener"];
            try
            {
                var tracer = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
                tracer.Log("shown {0}", 42);
                tracer.Log(FunctionTraceLevel.Verbose, "too detailed");
                tracer.Error("failed {0}", "here");
                tracer.Exit();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                // Turning tracing off stops later tests in the collection from writing into this
                // test's directory.
                FunctionTrace.ConfigureTrace(FunctionTraceLevel.Off, null, null);
                listener.Dispose();
            }

            // The listener adds a suffix to the base name, so the file is found by pattern and
            // must be the only match.
            var file = Directory.GetFiles(_dir, "ProxySettings_*.log").Single();
            var text = ReadShared(file);
            var method = typeof(FunctionTraceTests).FullName + ".ConfigureTrace_WritesRecordsAtOrBelowTheLevelToTheConfiguredFile";
            Assert.Contains("Entry5: " + method, text);
            Assert.Contains("Trace5: " + method + " shown 42", text);
            Assert.Contains("Error1: " + method + " failed here", text);
            Assert.Contains("Exit5: " + method, text);
            Assert.DoesNotContain("too detailed", text);
        }

        // Size is checked every 512th write; each line here is over 2 KB, so a 1 MB log rolls at
        // every 512th write.
        private static void WriteBigLines(FileTraceListener listener, int count)
        {
            var line = new string('x', 2100);
            for (var i = 0; i < count; i++)
                listener.WriteLine(line, "Trace5");
        }

        [Fact]
        public void FullLog_RollsToANewFileAndDeletesLogsBeyondTheRetainedCount()
        {
            // 511 writes of 2100 bytes total 1,073,100 bytes, past 1 MB, but the size check first
            // runs on write 512. That write rolls the log. The next 1024 writes roll it twice
            // more, yet only two logs remain and no zip is made.
            using (var listener = new FileTraceListener(_dir, "app.log", 9, 1, 1))
            {
                WriteBigLines(listener, 511);
                Assert.Single(Directory.GetFiles(_dir, "app_*.log"));

                WriteBigLines(listener, 1);
                Assert.Equal(2, Directory.GetFiles(_dir, "app_*.log").Length);

                WriteBigLines(listener, 1024);
                Assert.Equal(2, Directory.GetFiles(_dir, "app_*.log").Length);
                Assert.Empty(Directory.GetFiles(_dir, "*.zip"));
            }
        }

        [Fact]
        public void FullLog_WithZipsRetained_CompressesTheOlderLogIntoAZip()
        {
            string firstLog;
            // The base name "app" has no extension and still yields app_*.log files.
            using (var listener = new FileTraceListener(_dir, "app", 9, 1, 0, 1))
            {
                WriteBigLines(listener, 1);
                firstLog = Path.GetFileName(Directory.GetFiles(_dir, "app_*.log").Single());
                // This brings the total to 511 writes, so the next write hits the 512-write check
                // and rolls.
                WriteBigLines(listener, 510);
                // Logs are ordered by creation time, so the rolled-over log must be clearly newer.
                Thread.Sleep(100);
                WriteBigLines(listener, 1);

                // The zip may appear after the roll, so the test polls for up to 20 s until a zip
                // exists and the first log is gone.
                var deadline = DateTime.Now.AddSeconds(20);
                while (DateTime.Now < deadline && (Directory.GetFiles(_dir, "app_*.zip").Length == 0 || File.Exists(Path.Combine(_dir, firstLog))))
                    Thread.Sleep(100);
            }

            var zip = Directory.GetFiles(_dir, "app_*.zip").Single();
            Assert.False(File.Exists(Path.Combine(_dir, firstLog)));
            Assert.Empty(Directory.GetFiles(_dir, "Temp_*"));
            using (var archive = new ZipArchive(File.OpenRead(zip)))
            {
                // The archive holds the first log under its own file name, and the written lines
                // are inside it.
                var entry = archive.Entries.Single(e => e.Name == firstLog);
                using (var reader = new StreamReader(entry.Open()))
                    Assert.Contains(new string('x', 2100), reader.ReadToEnd());
            }
        }
    }
}
