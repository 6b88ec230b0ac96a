/*
 * Exercises the agent helper against a per-test temp folder and a per-user registry subtree. The
 * constructor points the settings' app-data folder and both registry cache locations at them, each
 * test drives helper calls, and Dispose removes both. The registry tests check that creating the
 * task-cache and printer-management roots can be repeated safely, and that hive-prefixed value
 * paths resolve. The file tests check XML lookups and the pinned-shortcut, icon and shortcut-copy
 * caches. xUnit builds a new instance for each test, so every test gets its own folder, while all
 * tests share one registry key name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Libraries.Common;
using Microsoft.Win32;
using Xunit;

namespace Tests.AgentLibraries034
{
    public class VuemAgentHelperTests : IDisposable
    {
        /// <summary>
        /// Logger stub that keeps only warning and exception messages, so a test can count what the
        /// helper reported; events and init do nothing.
        /// </summary>
        private sealed class ListLogger : ILogger
        {
            public readonly List<string> Warnings = new List<string>();
            public readonly List<string> Exceptions = new List<string>();
            public void AddException(string codePath, string message) { Exceptions.Add(message); }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { Warnings.Add(message); }
            public void InitLog() { }
        }

        /// <summary>
        /// This path is relative to HKEY_CURRENT_USER, and both registry cache locations sit under
        /// it, so one DeleteSubKeyTree in Dispose removes everything the tests create.
        /// </summary>
        private const string TestKey = @"Software\Tests034";
        /// <summary>
        /// The GUID suffix stops parallel or leftover runs from sharing a folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t034_" + Guid.NewGuid().ToString("N"));
        private readonly ListLogger _logger = new ListLogger();
        private readonly AgentSettings _settings;
        private readonly VuemAgentHelper _helper;

        public VuemAgentHelperTests()
        {
            Directory.CreateDirectory(_dir);
            _settings = new AgentSettings(_logger);
            // The file-based caches are read back by combining this folder with setting values, as
            // the tests do with Path.Combine(_dir, ...).
            _settings.RuntimeValues.UserAppDataFolder = _dir;
            _settings.AgentValues.TasksExecCacheLocation = TestKey + @"\TasksExec";
            _settings.AgentValues.UserPrintersManagementLocation = TestKey + @"\Printers";
            _helper = new VuemAgentHelper(_logger, _settings);
        }

        public void Dispose()
        {
            // Passing false makes the delete quiet when a test never created the key.
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void TasksCacheRootGetsOneSubkeyPerTaskType()
        {
            // The second call shows that creating over existing subkeys still succeeds and adds
            // nothing.
            Assert.True(_helper.CreateTasksCacheRoot());
            Assert.True(_helper.CreateTasksCacheRoot());
            using (var key = Registry.CurrentUser.OpenSubKey(_settings.AgentValues.TasksExecCacheLocation))
            {
                // The test expects 19 subkeys after both calls, one per task type; a duplicate
                // from the second call would raise the count.
                Assert.Equal(19, key.SubKeyCount);
                Assert.Contains("printers_set_default", key.GetSubKeyNames());
            }
        }

        [Fact]
        public void UserPrintersRootStartsWithAnEmptyDefaultPrinterThatLaterCallsKeep()
        {
            var location = _settings.AgentValues.UserPrintersManagementLocation;
            var valueName = _settings.AgentValues.UserPrintersManagementDefaultPrnValueName;
            // The first call creates the default-printer value as an empty string. Writing
            // "Printer1" then stands in for a user's choice, which the second call must not reset.
            Assert.True(_helper.CreateUserPrintersManagementRoot());
            using (var key = Registry.CurrentUser.OpenSubKey(location, true))
            {
                Assert.Equal(string.Empty, key.GetValue(valueName));
                key.SetValue(valueName, "Printer1");
            }
            Assert.True(_helper.CreateUserPrintersManagementRoot());
            using (var key = Registry.CurrentUser.OpenSubKey(location))
                Assert.Equal("Printer1", key.GetValue(valueName));
        }

        [Fact]
        public void RegistryPathResolvesToItsValueOrComesBackUnchanged()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(TestKey + @"\Values"))
                key.SetValue("Data", 42, RegistryValueKind.DWord);

            // Hive prefixes match without regard to case ("hkcu") and also in the long form. The
            // DWORD 42 comes back as the string "42".
            Assert.Equal("42", _helper.GetRegistryValueFromStringPath(@"hkcu\" + TestKey + @"\Values\Data"));
            Assert.Equal("42", _helper.GetRegistryValueFromStringPath(@"HKEY_CURRENT_USER\" + TestKey + @"\Values\Data"));
            // A missing value, a missing key, an unsupported hive prefix (HKU) and text with no
            // hive all come back as the same input string, not null or an exception.
            foreach (var unresolved in new[] { @"HKCU\" + TestKey + @"\Values\Missing", @"HKCU\" + TestKey + @"\NoKey\Data", @"HKU\" + TestKey + @"\Values\Data", "literal" })
                Assert.Equal(unresolved, _helper.GetRegistryValueFromStringPath(unresolved));
            // The root-key lookup takes the split path segments and maps short or long hive names
            // to the static Registry fields, hence Assert.Same.
            Assert.Same(Registry.ClassesRoot, _helper.GetRegistryValueRootKey(new[] { "hkcr" }));
            Assert.Same(Registry.LocalMachine, _helper.GetRegistryValueRootKey(new[] { "HKEY_LOCAL_MACHINE" }));
        }

        [Fact]
        public void XmlEntriesAreFoundByNameAndTestedByNameOrValue()
        {
            var file = Path.Combine(_dir, "entries.xml");
            File.WriteAllText(file, "<properties><property><name>Color</name><value>Blue</value></property>" +
                                    "<property><name>Size</name><value>L</value></property></properties>");
            Assert.False(_helper.TestXmlFileExistence(Path.Combine(_dir, "missing.xml")));
            Assert.True(_helper.TestXmlFileExistence(file));
            var doc = _helper.LoadXmlFile(file);

            // Name lookup ignores case, so "color" finds the Color property, and the pair's Value
            // is its value element.
            var pair = Assert.Single(_helper.GetValuePairsByName(doc, "color"));
            Assert.Equal("Blue", pair.Value.InnerText);
            // "l" matches Size's value L, so the value test ignores case too. "Blue" is only a
            // value, so the name-only test fails.
            Assert.True(_helper.DoesXmlDocumentContainsTestedNameOrValue(doc, "l"));
            Assert.True(_helper.DoesXmlDocumentContainsTestedValue(doc, "blue"));
            Assert.False(_helper.DoesXmlDocumentContainsTestedName(doc, "Blue"));

            // For a document with no root, the pair lookup gives null rather than an empty
            // sequence, and the existence test gives false.
            var empty = new XmlDocument();
            Assert.Null(_helper.GetValuePairsByName(empty, "Color"));
            Assert.False(_helper.DoesXmlDocumentContainsTestedNameOrValue(empty, "Color"));
        }

        [Fact]
        public void PinnedShortcutsCacheIsBuiltThenEmptiedOfItsTopLevelShortcuts()
        {
            // The cache folder is the settings' relative location under the temp app-data folder.
            var cache = Path.Combine(_dir, _settings.AgentValues.PinnedShortcutsCachesLocation);
            Assert.True(_helper.CreatePinnedShortcutsCaches());
            var startMenu = Path.Combine(cache, ToolsAndDefs.StartMenuPinnedIconsFolder);
            Assert.True(Directory.Exists(Path.Combine(cache, ToolsAndDefs.ImplicitAppShortcutsPinnedIconsFolder)));
            Assert.True(Directory.Exists(startMenu));

            // One shortcut is placed at the cache's top level and one in the start-menu subfolder;
            // the second creation deletes only the first.
            File.WriteAllText(Path.Combine(cache, "app.lnk"), "x");
            File.WriteAllText(Path.Combine(startMenu, "kept.lnk"), "x");
            Assert.True(_helper.CreatePinnedShortcutsCaches());
            Assert.False(File.Exists(Path.Combine(cache, "app.lnk")));
            Assert.True(File.Exists(Path.Combine(startMenu, "kept.lnk")));
        }

        [Fact]
        public void IconsCacheCleanupRemovesOnlyIcons()
        {
            // The cache is created first so the test files have a folder to land in.
            Assert.True(_helper.CreateAppIconsCache());
            var cache = Path.Combine(_dir, _settings.AgentValues.IconCacheLocation);
            File.WriteAllText(Path.Combine(cache, "app.png"), "x");
            File.WriteAllText(Path.Combine(cache, "notes.txt"), "x");
            Assert.True(_helper.CleanAppIconsCache());
            // Only the .png is removed and the .txt survives, so cleanup does not empty the
            // folder.
            Assert.Equal(new[] { "notes.txt" }, Directory.GetFiles(cache).Select(Path.GetFileName));
        }

        [Fact]
        public void LnkCopyCreatesTheTargetAndNeverOverwritesAShortcut()
        {
            var source = Path.Combine(_dir, "old");
            // Two folder levels that do not exist yet, so the first copy must create the whole
            // path.
            var target = Path.Combine(_dir, "new", "QuickLaunch");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "a.lnk"), "new");
            File.WriteAllText(Path.Combine(source, "b.lnk"), "new");
            File.WriteAllText(Path.Combine(source, "c.txt"), "new");

            // The first copy brings only the two .lnk files; c.txt is left behind.
            _helper.ProcessLnkCopy(source, target);
            // Before the second copy, a.lnk is changed and b.lnk deleted. The copy restores b.lnk,
            // keeps the changed a.lnk, and exactly one warning is logged across both copies.
            File.WriteAllText(Path.Combine(target, "a.lnk"), "kept");
            File.Delete(Path.Combine(target, "b.lnk"));
            _helper.ProcessLnkCopy(source, target);

            Assert.Equal(new[] { "a.lnk", "b.lnk" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(target, "a.lnk")));
            Assert.Single(_logger.Warnings);
        }
    }
}
