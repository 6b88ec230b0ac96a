/*
 * Runs the SendTo tool end to end. Each test creates files in its own temp folder and starts the
 * tool's assembly under mono with the quoted paths. It then compares the marker file the tool
 * wrote with the expected list. Run points XDG_CONFIG_HOME into the test root, so the marker lands
 * there and Dispose removes it with everything else. Run reads the marker only after the process
 * exits, so every file a test wants listed must be written before the call.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.CFSendTo
{
    /// <summary>
    /// Runs the tool as the SendTo menu does (the exe with the chosen paths) and reads the marker
    /// file it leaves for the mail add-in. Mono has no mailto: handler here, so the hand-off at
    /// the end fails and is not checked.
    /// </summary>
    public class SendToTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance gives every test its own folder, and Dispose deletes
        /// that folder recursively.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "cfsendto_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// This path sits under root's config folder only because Run sets XDG_CONFIG_HOME to that
        /// folder.
        /// </summary>
        private string Marker => Path.Combine(root, "config", "Obrotro", "Obrotro Files for Outlook", "marker.dat");

        public SendToTests() => Directory.CreateDirectory(root);

        public void Dispose() => Directory.Delete(root, true);

        private string[] Run(params string[] args)
        {
            var info = new ProcessStartInfo("mono") { UseShellExecute = false };
            // The tool's assembly path comes first, so mono runs it and passes the test paths on
            // as arguments. Each path is wrapped in double quotes so that a path containing spaces
            // stays one argument.
            info.Arguments = "\"" + typeof(global::CFSendTo.Program).Assembly.Location + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\""));
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(root, "config");
            // Lets Mono resolve paths without regard to case and accept Windows-style separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
                Assert.True(p.WaitForExit(60000));
            // If no marker was written this throws, and the test fails.
            return File.ReadAllLines(Marker);
        }

        private string Write(string relative)
        {
            string path = Path.Combine(root, relative);
            // Creates any parent folders named in relative, for example folder/sub for
            // folder/sub/deep.txt.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "x");
            return path;
        }

        [Fact]
        public void Send_ListsFilesAndFolderContents_DropsMissingAndSyncDb()
        {
            string file = Write("a.txt");
            string inFolder = Write(Path.Combine("folder", "b.doc"));
            // Neither .SyncDB in the listed folder nor the file in its subfolder may appear in the
            // marker.
            Write(Path.Combine("folder", ".SyncDB"));
            Write(Path.Combine("folder", "sub", "deep.txt"));

            string[] lines = Run(file, Path.Combine(root, "folder"), Path.Combine(root, "missing.txt"));

            // Order matters: the loose file comes first, then the folder's contents. deep.txt
            // being absent shows folders are not walked recursively, and missing.txt is dropped
            // without error.
            Assert.Equal(new[] { file, inFolder }, lines);
        }

        [Fact]
        public void NoArguments_LeavesEmptyMarker_WithoutStalePaths()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Marker));
            // A stale marker is planted first so the test proves the tool rewrites the file
            // instead of leaving old content.
            File.WriteAllText(Marker, "stale\n");

            Assert.Empty(Run());
        }

        [Fact]
        public void SwitchWithMoreArguments_IsTreatedAsPaths()
        {
            string file = Write("c.txt");

            // /u followed by more arguments is not taken as a switch. The marker holds only the
            // file, and the switch text itself is dropped.
            Assert.Equal(new[] { file }, Run("/u", file));
        }
    }
}
