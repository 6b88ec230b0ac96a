/*
 * Exercises IOHelper's file-system calls, XMLHelper's settings file and ProfilesHelper's hive
 * check against real disk, environment and registry state. xUnit makes a new instance per test, so
 * _root is a fresh temp folder created in the constructor. Dispose removes that folder with all
 * its content. Make writes a file under _root, creating missing folders first, and returns its
 * full path. Code that changes PATH or the registry puts the old state back in finally.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Xunit;

namespace Tests.DravenorUtilities
{
    public class IOHelperTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps concurrent or leftover runs apart.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "t005_" + Guid.NewGuid().ToString("N"));

        public IOHelperTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // Existence is checked first because a test may already have removed parts; the
            // recursive delete clears whatever is left.
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        private string Make(string relative, string content)
        {
            var path = Path.Combine(_root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void ExistsChecksAnswerWithinTimeout()
        {
            var file = Make("a.txt", "x");
            Assert.True(IOHelper.FileExistsAsync(file, 5000));
            Assert.False(IOHelper.FileExistsAsync(file + ".missing", 5000));
            Assert.True(IOHelper.DirectoryExistsAsync(_root, 5000));
            // A directory is not a file, so FileExistsAsync returns false for _root.
            Assert.False(IOHelper.FileExistsAsync(_root, 5000));
        }

        [Fact]
        public void FindExePathSearchesPathEntriesByFileName()
        {
            var bin = Path.Combine(_root, "bin");
            var tool = Make(Path.Combine("bin", "tool.exe"), "x");
            var oldPath = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // PATH lists a folder that does not exist before bin, so the search must step past
                // a missing entry. Entries are separated by ';'.
                Environment.SetEnvironmentVariable("PATH", Path.Combine(_root, "none") + ";" + bin);

                Assert.Equal(tool, IOHelper.FindExePath("tool.exe"));
                // a missing directory part falls back to the file name on PATH
                Assert.True(IOHelper.FindExePath(Path.Combine(_root, "gone", "tool.exe"), out var found));
                Assert.Equal(tool, found);
                // Without the .exe extension nothing matches, and null gives an empty string
                // rather than an exception.
                Assert.Equal(string.Empty, IOHelper.FindExePath("tool"));
                Assert.Equal(string.Empty, IOHelper.FindExePath(null));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", oldPath);
            }
        }

        [Fact]
        public void CopyKeepsExistingFilesUnlessOverwriteAndRecurses()
        {
            Make(Path.Combine("src", "a.txt"), "new");
            Make(Path.Combine("src", "sub", "b.txt"), "b");
            var dest = Path.Combine(_root, "dest");
            Make(Path.Combine("dest", "a.txt"), "old");

            // Without the overwrite flag the existing destination file keeps "old". Files in
            // subfolders are still copied.
            Assert.True(IOHelper.CopyDirectory(Path.Combine(_root, "src"), dest));
            Assert.Equal("old", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dest, "sub", "b.txt")));

            Assert.True(IOHelper.CopyDirectory(Path.Combine(_root, "src"), dest, true));
            Assert.Equal("new", File.ReadAllText(Path.Combine(dest, "a.txt")));

            // A missing source, or a destination whose parent folder does not exist, makes
            // CopyDirectory return false.
            Assert.False(IOHelper.CopyDirectory(Path.Combine(_root, "missing"), dest));
            Assert.False(IOHelper.CopyDirectory(Path.Combine(_root, "src"), Path.Combine(_root, "no", "parent")));
        }

        [Fact]
        public void MoveMovesFilesButLeavesSourceFolders()
        {
            Make(Path.Combine("src", "a.txt"), "new");
            Make(Path.Combine("src", "sub", "b.txt"), "b");
            Make(Path.Combine("dest", "a.txt"), "old");
            var dest = Path.Combine(_root, "dest");

            // With overwrite true the source a.txt replaces the destination copy. Files leave the
            // source tree, but the emptied src\sub folder stays.
            Assert.True(IOHelper.MoveDirectoryContent(Path.Combine(_root, "src"), dest, true));

            Assert.Equal("new", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.True(File.Exists(Path.Combine(dest, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(_root, "src", "sub", "b.txt")));
            Assert.True(Directory.Exists(Path.Combine(_root, "src", "sub")));
        }

        [Fact]
        public void DeleteReportsMissingFolderAndClearsContent()
        {
            Make(Path.Combine("del", "a.txt"), "a");
            Make(Path.Combine("del", "sub", "b.txt"), "b");
            var folder = Path.Combine(_root, "del");

            // DeleteFolderContent removes files and subfolders but keeps the folder itself.
            Assert.True(IOHelper.DeleteFolderContent(folder));
            Assert.True(IOHelper.IsDirectoryEmpty(folder));

            Assert.True(IOHelper.DeleteFolder(folder));
            Assert.False(Directory.Exists(folder));
            // A second DeleteFolder on a folder already removed reports false.
            Assert.False(IOHelper.DeleteFolder(folder));

            var file = Make("c.txt", "c");
            Assert.True(IOHelper.DeleteFile(file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void XmlSettingsKeepNonAsciiValues()
        {
            var file = Path.Combine(_root, "settings.xml");
            var xml = new XMLHelper();
            xml.Initialize(file);
            // The accented characters must come back unchanged after Store and a fresh Initialize
            // on the same file.
            xml.SetOption("Path", "C:\\Donn\u00e9es\\M\u00fcller");
            xml.Store();

            xml.Initialize(file);
            Assert.Equal("C:\\Donn\u00e9es\\M\u00fcller", xml.GetOption("Path"));
        }

        [Fact]
        public void ProfileWithLoadedHiveCountsAsLoaded()
        {
            // The hex hash of a new GUID gives a SID that no real profile uses.
            var sid = "S-1-5-21-5005-" + Guid.NewGuid().GetHashCode().ToString("X");
            using (var hives = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\hivelist"))
            {
                // Writing a hivelist value named \REGISTRY\USER\ plus the SID is enough for
                // IsProfileLoaded to report true.
                hives.SetValue(@"\REGISTRY\USER\" + sid, @"\Device\HarddiskVolume2\Users\t005\NTUSER.DAT");
                try
                {
                    Assert.True(ProfilesHelper.IsProfileLoaded(sid));
                    // The same SID with an extra digit is not reported loaded, so the match is on
                    // the whole SID, not a prefix.
                    Assert.False(ProfilesHelper.IsProfileLoaded(sid + "0"));
                }
                finally
                {
                    // Removed in finally so the added hivelist value never outlives the test.
                    hives.DeleteValue(@"\REGISTRY\USER\" + sid);
                }
            }
        }
    }
}
