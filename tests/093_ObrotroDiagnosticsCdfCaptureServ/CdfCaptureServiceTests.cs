/*
 * Tests the capture service's command-line parsing, its service-control wrappers when the service
 * is missing, and the archiving paths of the ETL and CSV sessions. Several tests reach private
 * members through reflection. The CSV tests drive CsvProvider directly: records go to a
 * timestamped file, a file past its size limit is passed to the ArchiveFile handler, and the trail
 * count bounds how many archives stay on disk. Each test instance gets its own temporary folder,
 * which Dispose deletes if it was created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Obrotro.Diagnostics.CdfCaptureService;
using Obrotro.Diagnostics.CdfCaptureService.Utils;
using Obrotro.Diagnostics.Tracing;
using Xunit;

namespace Tests.ObrotroDiagnosticsCdfCaptureServ
{
    public class CdfCaptureServiceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "t093_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void CommandLineSetsSwitchesAndHandsTheRestToInstallUtil()
        {
            var commandLine = ServiceCommandLine.Instance;
            // Recognised switches set flags, with either / or - as the prefix. The rest pass
            // through to the install-utility string: first the fixed logging switches, then the
            // leftover switches in order, with the space-holding folder value quoted, then the
            // argument given to BuildInstallUtilArgs.
            commandLine.ProcessArgs(new[] { "/Install", "-noconsole", "/Rotate", "/Site=VDA", "/LogsFolder=C:\\My Logs", "/SCM" });

            Assert.True(commandLine.IsInstall);
            Assert.True(commandLine.NoConsole);
            Assert.True(commandLine.IsRotate);
            Assert.False(commandLine.IsFlush);
            Assert.Equal("/LogFile= /LogToConsole=true /ShowCallStack /Site=VDA /LogsFolder=\"C:\\My Logs\" /SCM /u",
                InstallUtilHelper.BuildInstallUtilArgs("/u"));
            // Giving /Uninstall a value is rejected with FormatException.
            Assert.Throws<FormatException>(() => commandLine.ProcessArgs(new[] { "/Uninstall=yes" }));
        }

        [Fact]
        public void ServiceChangesOnAMissingServiceReportFailureUnderNoThrow()
        {
            // With the trailing true, each change aimed at a service or account that does not
            // exist returns false instead of throwing.
            Assert.False(ServiceControlManager.ChangeServiceCredentials(null, "NoSuchService093", "NoSuchUser093", "x", true));
            Assert.False(ServiceControlManager.SetServiceStartType(null, "NoSuchService093", NativeMethods.START_TYPE.SERVICE_DEMAND_START, true));
            Assert.False(ServiceControlManager.DeleteService(null, "NoSuchService093", true));
            Assert.False(ServiceControlManager.AddAccountLogonAsServiceRight("NoSuchUser093", true));
        }

        [Fact]
        public void EtlArchivesKeepTheConfiguredBaseNameSoTheUploaderFindsThem()
        {
            Directory.CreateDirectory(_folder);
            // A 1 MiB (1 << 20 = 1,048,576 bytes) .etl file carrying the configured MyCapture base
            // name.
            File.WriteAllBytes(Path.Combine(_folder, "MyCapture-1.etl"), new byte[1 << 20]);
            var session = new EtlSession(null);
            // The private watcher is set by reflection, and its folder and filter are the only
            // place where the test supplies the capture's base name. The handler is then called
            // with a null argument.
            typeof(EtlSession).GetField("_fileSystemWatcher", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(session, new FileSystemWatcher(_folder, "MyCapture-*.etl"));

            typeof(EtlSession).GetMethod("OnNewEtlFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(session, new object[] { null });

            // Exactly one archive that starts with the MyCapture base name must appear.
            Assert.Single(Directory.GetFiles(_folder, "MyCapture*.zip"));
        }

        [Fact]
        public void WaitingForAnArchiveThatIsNeverWrittenEnds()
        {
            var session = new CsvSession(null);
            var wait = typeof(CsvSession).GetMethod("WaitForFileToBeUnlocked", BindingFlags.NonPublic | BindingFlags.Instance);

            // The wait runs on a worker task, so a wait that never ends fails the test after 60
            // seconds instead of hanging it. The archive path is never created.
            var task = System.Threading.Tasks.Task.Run(() => wait.Invoke(session, new object[] { Path.Combine(_folder, "CdfCapture.zip") }));

            Assert.True(task.Wait(TimeSpan.FromSeconds(60)));
        }

        /// <summary>
        /// Builds a fixed Error-class record whose metadata holds a quoted key with a comma inside
        /// its value, so both CSV quoting and metadata parsing are tested.
        /// </summary>
        private static CdfTraceRecord Record(string message)
        {
            return new CdfTraceRecord(0, new DateTime(2024, 1, 2, 3, 4, 5), 1, 2, 3, 0, "Module", CdfClass.Error, 1, message, "M", "F.cs", 7, "\"Key\"=\"a,b\"");
        }

        [Fact]
        public void CaptureFilesRotateIntoTheArchiveTrail()
        {
            // Size limit 200, a trail of two, and processSafe on.
            var csv = CsvProvider.Create("Csv", Path.Combine(_folder, "CdfCapture.csv"), sizeLimit: 200, trailCount: 2, processSafe: true);
            csv.ArchiveExtension = ".zip";
            var archived = new List<string>();
            csv.ArchiveFile += (sender, e) =>
            {
                archived.Add(csv.FilePathName);
                File.Move(csv.FilePathName, Path.ChangeExtension(csv.FilePathName, ".zip"));
            };

            var first = csv.FilePathName;
            // The name carries a millisecond timestamp before the extension, so each file created
            // after a rotation gets a new name.
            Assert.Matches(@"CdfCapture\.\d{4}-\d\d-\d\d\.\d\d\.\d\d\.\d{2}\.\d{3}\.csv$", first);
            // The CR LF pair in the message is written as the single character U+0003, so the
            // record stays on one CSV line and ParseCsvLine still reports all 14 fields.
            csv.OnHandleRecord(Record("one\r\ntwo"));
            using (var reader = new StreamReader(first))
            {
                var fields = new string[14];
                Assert.Equal(14, CdfCapture.ParseCsvLine(reader, fields, new StringBuilder()));
                Assert.Equal(new[] { "Module", "F.cs", "7", "M", "1", "Error", "one\u0003two", "\"Key\"=\"a,b\"" }, fields.Skip(6));
                // Metadata parsing strips the quotes and keeps the comma inside the value.
                Assert.Equal("a,b", Record("x").Metadata.TryGetValue("Key", out var value) ? value : null);
            }

            // Records of 200 characters go over the 200 limit and force rotations. The short sleep
            // keeps successive file timestamps apart.
            for (int i = 0; i < 4; i++)
            {
                System.Threading.Thread.Sleep(5);
                csv.OnHandleRecord(Record(new string('x', 200)));
            }
            csv.Dispose();

            Assert.Equal(first, archived[0]);
            // Three distinct files were archived, but with a trail count of 2 only two archives
            // remain beside the current file.
            Assert.Equal(3, archived.Distinct().Count());
            var kept = Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(3, kept.Length);
            Assert.All(kept.Take(2), f => Assert.EndsWith(".zip", f));
            Assert.Equal(Path.GetFileName(csv.FilePathName), kept[2]);
        }

        [Fact]
        public void FlushKeepsTheFileAndRotateStartsANewOne()
        {
            var csv = CsvProvider.Create("Csv", Path.Combine(_folder, "CdfCapture.csv"), sizeLimit: 1000000, trailCount: 10, processSafe: false);
            int archives = 0;
            csv.ArchiveFile += (sender, e) => archives++;
            var first = csv.FilePathName;
            csv.OnHandleRecord(Record("a"));

            // A callback that returns true keeps writing to the same file and raises no archive.
            // The callback at 217 returns false, which starts a new file and raises ArchiveFile
            // once.
            csv.CloseAndReopen(() => { File.Copy(csv.FilePathName, csv.FilePathName + ".flush"); return true; });
            csv.OnHandleRecord(Record("b"));
            Assert.Equal(first, csv.FilePathName);
            Assert.Equal(0, archives);

            csv.CloseAndReopen(() => { File.Move(csv.FilePathName, first + ".rotated"); return false; });
            csv.OnHandleRecord(Record("c"));
            csv.Dispose();

            Assert.Equal(1, archives);
            Assert.NotEqual(first, csv.FilePathName);
            // The moved file holds the two records written before rotation, and the new file holds
            // only the third.
            Assert.Equal(2, File.ReadAllLines(first + ".rotated").Length);
            Assert.Single(File.ReadAllLines(csv.FilePathName));
        }
    }
}
