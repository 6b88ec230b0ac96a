/*
 * Checks two contracts between the sync client and its host: how the exit-code enum values match
 * up, and the console line format. Log lines are "LOG|level|source|payload" and report lines are
 * "REPORT|payload", with each payload Base64 of its UTF-8 text. Console.Out and the static
 * EncodeOutput switch are restored afterwards so other tests see the normal settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Obrotro.Wem.DBSync.Common;
using Obrotro.Wem.DBSync.Common.Logging;
using Xunit;

namespace Tests.ObrotroWemDBSyncCommon
{
    public class SyncClientProtocolTests
    {
        // The sync client's exit code is read back by the agent host under its own names.
        [Fact]
        public void ExitCodesOfTheClientReadTheSameOnTheHostSide()
        {
            Assert.Equal(0, (int)SyncError.NoError);
            // Success is the same value as NoError, and Busy and NotSupported are the same values
            // as the client's own names.
            Assert.Equal(SyncError.Success, SyncError.NoError);
            Assert.Equal(SyncError.Busy, SyncError.AnotherTaskInProgress);
            Assert.Equal(SyncError.NotSupported, SyncError.UnsupportedRemoteDatabase);
            Assert.True(Enum.IsDefined(typeof(SyncError), (int)SyncError.InvalidInputOption));
            // Busy and UnknownError must stay distinct values so the host can tell them apart.
            Assert.NotEqual(SyncError.Busy, SyncError.UnknownError);
        }

        [Fact]
        public void LogAndReportLinesCarryBase64PayloadsThatParseBack()
        {
            var saved = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                ConsoleLogger.Log(LogLevel.Progress, "a|b\nc", "Run");
                // Single below shows this null-message call writes no second line starting with
                // LOG|.
                ConsoleLogger.Log(LogLevel.Info, null, "Run");
                ConsoleLogger.Report("done");
                ConsoleLogger.EncodeOutput = false;
                // With encoding off, this report writes no second line starting with REPORT|, or
                // Single below would throw.
                ConsoleLogger.Report("dropped");
            }
            finally
            {
                ConsoleLogger.EncodeOutput = true;
                Console.SetOut(saved);
            }

            var lines = sw.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var log = lines.Single(l => l.StartsWith("LOG|")).Split('|');
            Assert.Equal(4, log.Length);
            Assert.True(Enum.TryParse(log[1], out LogLevel level));
            Assert.Equal(LogLevel.Progress, level);
            Assert.Equal("Run", log[2]);
            Assert.Equal("a|b\nc", Encoding.UTF8.GetString(Convert.FromBase64String(log[3])));
            var report = lines.Single(l => l.StartsWith("REPORT|"));
            // Substring(7) skips the seven characters of "REPORT|".
            Assert.Equal("done", Encoding.UTF8.GetString(Convert.FromBase64String(report.Substring(7))));
        }
    }
}
