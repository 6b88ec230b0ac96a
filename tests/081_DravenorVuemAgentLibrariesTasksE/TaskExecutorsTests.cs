/*
 * Tests the agent's task executors for environment variables, registry values, file system
 * operations and ini files against temporary targets. Each test gets its own settings object, a
 * logger that keeps only exception messages, a temp folder, and a uniquely named current-user
 * registry key. Dispose clears the variable, the key tree and the folder. Executors are run
 * through ProcessVuemTask, which returns an EntityTaskResult. They are undone through
 * ProcessVuemRevertTask, which returns whether the undo succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Libraries.Tasks.Executors;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Xunit;

namespace Tests.TaskExecutors081
{
    public class TaskExecutorsTests : IDisposable
    {
        /// <summary>
        /// It keeps exception messages so a test can check that a failure was logged; events and
        /// warnings are dropped.
        /// </summary>
        private sealed class ListLogger : ILogger
        {
            public readonly List<string> Exceptions = new List<string>();
            public void AddException(string codePath, string message) { Exceptions.Add(message); }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        private readonly ListLogger _logger = new ListLogger();
        private readonly AgentSettings _settings;
        /// <summary>
        /// A new GUID for each test instance keeps separate runs from sharing a folder or a
        /// registry key.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t081_" + Guid.NewGuid().ToString("N"));
        private readonly string _key = @"Software\Tests081_" + Guid.NewGuid().ToString("N");
        private const string EnvName = "T081_VARIABLE";

        public TaskExecutorsTests()
        {
            // The settings are built per test, so enforcement switched on in one test does not
            // carry over into another.
            _settings = new AgentSettings(_logger);
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(EnvName, null);
            Registry.CurrentUser.DeleteSubKeyTree(_key, false);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// This is a process-scoped variable whose value may hold %NAME% references, which the
        /// executor expands.
        /// </summary>
        private VUEMUserAssignedEnvVariable EnvVariable(string value) =>
            new VUEMUserAssignedEnvVariable { Name = "Env", IdEnvVariable = 1, VariableName = EnvName, VariableValue = value, VariableType = "Process" };

        /// <summary>
        /// This builds a registry value action with ActionType 0, aimed at a Sub key below the
        /// per-test key.
        /// </summary>
        private IVuemTaskExecutor RegValue(string name, string type, string value) =>
            new VuemRegistryValueExecutor(_logger, _settings, new VUEMUserAssignedRegValue
            {
                Name = "Reg", IdRegValue = 2, ActionType = 0, TargetPath = _key + @"\Sub", TargetName = name, TargetType = type, TargetValue = value
            }, null);

        /// <summary>
        /// As the tests below use them, action type 0 copies SourcePath to TargetPath, 1 removes
        /// the source, and 8 makes sure the folder exists.
        /// </summary>
        private IVuemTaskExecutor FileSystem(int actionType, string source, string target = "", int overwrite = 0) =>
            new VuemFilesystemOperationExecutor(_logger, _settings, new VUEMUserAssignedFileSystemOp
            {
                Name = "Fs", IdFileSystemOp = 3, ActionType = actionType, SourcePath = source, TargetPath = target, TargetOverwrite = overwrite
            });

        /// <summary>
        /// Enforcement for environment variable entities is switched on through the same raw
        /// setting list the agent configuration supplies, with Value and State both set to 1.
        /// </summary>
        private void EnforceEnvironmentVariables()
        {
            _settings.EnforceExecution.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
            {
                new VUEMAgentConfigurationSetting { Name = "EnforceProcessVuemEnvVariables", Value = "1", State = 1 }
            });
        }

        [Fact]
        public void EnvironmentVariable_IsSetExpandedAndRemovedOnRevert()
        {
            Environment.SetEnvironmentVariable("T081_BASE", "base");
            // The value refers to T081_BASE, which is set just above so expansion has something to
            // replace.
            IVuemTaskExecutor executor = new VuemEnvironmentVariableExecutor(_logger, _settings, EnvVariable("%T081_BASE%-value"));

            Assert.Equal(EntityTaskResult.Success, executor.ProcessVuemTask());
            Assert.Equal("base-value", Environment.GetEnvironmentVariable(EnvName));

            // Revert removes the variable instead of restoring an earlier value, since it had none
            // before.
            Assert.True(executor.ProcessVuemRevertTask());
            Assert.Null(Environment.GetEnvironmentVariable(EnvName));
        }

        [Fact]
        public void PreviouslyProcessedAction_IsSkippedUnlessItsEntityIsEnforced()
        {
            // The last argument marks the action as processed before, so without enforcement it is
            // skipped and nothing is set.
            IVuemTaskExecutor skipped = new VuemEnvironmentVariableExecutor(_logger, _settings, EnvVariable("again"), true);
            Assert.Equal(EntityTaskResult.AlreadyExecuted, skipped.ProcessVuemTask());
            Assert.Null(Environment.GetEnvironmentVariable(EnvName));

            EnforceEnvironmentVariables();
            IVuemTaskExecutor enforced = new VuemEnvironmentVariableExecutor(_logger, _settings, EnvVariable("again"), true);
            // Once enforcement is on, the same previously processed action runs again.
            Assert.Equal(EntityTaskResult.Success, enforced.ProcessVuemTask());
            Assert.Equal("again", Environment.GetEnvironmentVariable(EnvName));
        }

        [Fact]
        public void RegistryValues_AreWrittenWithTheirKindAndRevertRemovesTheEmptyKey()
        {
            // 4294967295 is the largest unsigned 32-bit value; it is stored as a DWORD and read
            // back as the signed int -1.
            Assert.Equal(EntityTaskResult.Success, RegValue("Dword", "REG_DWORD", "4294967295").ProcessVuemTask());
            // The REG_MULTI_SZ text is split on semicolons into separate strings.
            var multi = RegValue("Multi", "REG_MULTI_SZ", "a;b");
            Assert.Equal(EntityTaskResult.Success, multi.ProcessVuemTask());

            using (var key = Registry.CurrentUser.OpenSubKey(_key + @"\Sub"))
            {
                Assert.Equal(-1, key.GetValue("Dword"));
                Assert.Equal(new[] { "a", "b" }, (string[])key.GetValue("Multi"));
            }

            // A new executor carrying a different value still reverts the DWORD. Once both values
            // are gone, the empty Sub key is deleted, which the next assert checks.
            Assert.True(RegValue("Dword", "REG_DWORD", "0").ProcessVuemRevertTask());
            Assert.True(multi.ProcessVuemRevertTask());
            Assert.Null(Registry.CurrentUser.OpenSubKey(_key + @"\Sub"));
        }

        [Fact]
        public void RegistryValue_BadDwordAndMissingKeyReportFailure()
        {
            // Text that does not parse as a number gives Error and logs an exception instead of
            // throwing.
            Assert.Equal(EntityTaskResult.Error, RegValue("Dword", "REG_DWORD", "not a number").ProcessVuemTask());
            Assert.NotEmpty(_logger.Exceptions);
            // Reverting a value under a key that is not there returns false.
            Assert.False(RegValue("Other", "REG_SZ", "x").ProcessVuemRevertTask());
        }

        [Fact]
        public void FileCopy_WithWildcardCopiesOnlyMatchingFiles()
        {
            var source = Path.Combine(_dir, "src");
            // The trailing separator marks the target as a folder to copy into.
            var target = Path.Combine(_dir, "dst") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "a.log"), "a");
            File.WriteAllText(Path.Combine(source, "b.txt"), "b");

            // The wildcard in the source file name selects which files in that folder are copied.
            Assert.Equal(EntityTaskResult.Success, FileSystem(0, Path.Combine(source, "*.log"), target).ProcessVuemTask());

            Assert.True(File.Exists(Path.Combine(target, "a.log")));
            Assert.False(File.Exists(Path.Combine(target, "b.txt")));
        }

        [Fact]
        public void FileOperations_RemoveAndEnsureFolder()
        {
            var file = Path.Combine(_dir, "gone.txt");
            File.WriteAllText(file, "x");
            var folder = Path.Combine(_dir, "made", "deep");

            Assert.Equal(EntityTaskResult.Success, FileSystem(1, file).ProcessVuemTask());
            // Both missing levels of the nested folder are created.
            Assert.Equal(EntityTaskResult.Success, FileSystem(8, folder).ProcessVuemTask());

            Assert.False(File.Exists(file));
            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public void FileCopy_OfMissingSourceFails()
        {
            // A missing source fails before anything is written, so the target folder is never
            // created.
            var result = FileSystem(0, Path.Combine(_dir, "missing.txt"), Path.Combine(_dir, "out") + Path.DirectorySeparatorChar).ProcessVuemTask();

            Assert.Equal(EntityTaskResult.Error, result);
            Assert.False(Directory.Exists(Path.Combine(_dir, "out")));
        }

        [Fact]
        public void IniFileWrite_FailureIsReportedNotThrown()
        {
            // The ini helper writes through the Windows profile API; where that is missing the
            // executor logs the failure and reports an error for this action only.
            var ini = Path.Combine(_dir, "settings.ini");
            IVuemTaskExecutor executor = new VuemIniFileOperationExecutor(_logger, _settings, new VUEMUserAssignedIniFileOp
            {
                Name = "Ini", IdIniFileOp = 4, TargetPath = ini, TargetSectionName = "Section", TargetValueName = "Key", TargetValue = "Value"
            });

            var result = executor.ProcessVuemTask();

            // On success, the file holds the value in key=value form under its section.
            if (result == EntityTaskResult.Success)
                Assert.Contains("Key=Value", File.ReadAllText(ini));
            else
                Assert.Equal(EntityTaskResult.Error, result);
            // Revert returns true whichever way the write went.
            Assert.True(executor.ProcessVuemRevertTask());
        }
    }
}
