/*
 * Tests three loggers. The file logger is driven by agent settings, the event logger hands
 * formatted lines to subscribers, and the per-context logger for triggered external tasks writes
 * to a templated file without settings. Settings are assigned after each logger is built, because
 * the settings take the logger in their constructor. Each test writes entries and calls
 * CloseLogger before reading the output. Lines end with the code path and the message, split by
 * double tabs for events and single tabs for exceptions, which is how the tests tell the two kinds
 * apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.Logging;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.Logging035
{
    public class LoggerTests
    {
        /// <summary>
        /// Logging is switched on only through a raw "EnableLogging" = "1" configuration setting,
        /// in the same form as other configuration values.
        /// </summary>
        private static AgentSettings Settings(ILogger logger, string logFile, bool enableLogging)
        {
            var settings = new AgentSettings(logger);
            settings.AgentLogs.VuemAgentLogFile = logFile;
            if (enableLogging)
                settings.AgentLogs.ProcessFromRawValues(new List<VUEMAgentConfigurationSetting>
                    { new VUEMAgentConfigurationSetting { Name = "EnableLogging", Value = "1" } });
            return settings;
        }

        /// <summary>
        /// A missing file counts as zero lines, so the initial file can be measured before it
        /// exists.
        /// </summary>
        private static string[] Lines(string file) => File.Exists(file) ? File.ReadAllLines(file) : new string[0];

        [Fact]
        public void Entries_go_to_configured_file_and_a_single_note_to_the_initial_file()
        {
            // The initial log file path comes from default agent values and is shared across runs,
            // so the test compares line counts, not content.
            var initFile = new AgentValues().InitLogFile;
            var initLinesBefore = Lines(initFile).Length;
            var logFile = Path.Combine(Path.GetTempPath(), "t035_" + Guid.NewGuid() + ".txt");
            var logger = new Logger();
            logger.Settings = Settings(logger, logFile, true);

            logger.AddEvent("Cp.Event", "first");
            logger.AddException("Cp.Error", "boom");
            logger.AddEvent("Cp.Event", "second");
            // Entries are read only after closing.
            logger.CloseLogger();

            var lines = Lines(logFile);
            File.Delete(logFile);
            // The second line of the file is the banner's "Logging Started" line.
            Assert.Contains("Logging Started", lines[1]);
            var entries = lines.Where(l => l.Contains("Cp.")).ToArray();
            Assert.Equal(3, entries.Length);
            Assert.EndsWith("\t\tCp.Event\t\tfirst", entries[0]);
            Assert.EndsWith("\tCp.Error\tboom", entries[1]);
            Assert.DoesNotContain("\t\tCp.Error", entries[1]);
            Assert.EndsWith("\t\tCp.Event\t\tsecond", entries[2]);
            // Logging to the configured file adds exactly one line to the initial file.
            Assert.Equal(initLinesBefore + 1, Lines(initFile).Length);
        }

        [Fact]
        public void Logging_disabled_drops_entries_but_keeps_line_breaks()
        {
            var logFile = Path.Combine(Path.GetTempPath(), "t035_" + Guid.NewGuid() + ".txt");
            var logger = new Logger();
            logger.Settings = Settings(logger, logFile, false);

            logger.AddEvent("Cp.Event", "dropped");
            // A line break is written even with logging off, in the same double-tab layout as an
            // event.
            logger.LogMessageEx(LogParam.LogType.LineBreak, "-----", null, "Cp.Break");
            logger.CloseLogger();

            var text = File.ReadAllText(logFile);
            File.Delete(logFile);
            Assert.DoesNotContain("dropped", text);
            Assert.Contains("\t\tCp.Break\t\t-----", text);
        }

        [Fact]
        public void Initial_file_is_logged_to_without_the_enable_setting()
        {
            var initFile = new AgentValues().InitLogFile;
            var logger = new Logger();
            // Logging is off, yet this path still receives entries because it is the agent's
            // initial log file.
            logger.Settings = Settings(logger, initFile, false);

            logger.AddEvent("Cp.Init", "kept");
            logger.CloseLogger();

            var lines = Lines(initFile);
            Assert.Contains("Logging Started", lines[1]);
            Assert.EndsWith("\t\tCp.Init\t\tkept", lines.Last());
            // The five banner lines and the entry: no continuation note.
            Assert.Equal(6, lines.Count(l => l.Trim().Length > 0));
        }
    }

    public class EventLoggerTests
    {
        [Fact]
        public void Entries_are_raised_to_subscribers_once_settings_are_given()
        {
            var received = new List<string>();
            var logger = new EventLogger();
            logger.NewLogEntry += received.Add;
            // Settings are assigned after subscribing; the test without settings shows that
            // entries are dropped until they are set.
            logger.Settings = new AgentSettings(logger);

            logger.AddEvent("Cp.Event", "hello");
            logger.AddException("Cp.Error", "boom");
            logger.CloseLogger();

            Assert.Equal(2, received.Count);
            Assert.EndsWith("\t\tCp.Event\t\thello", received[0]);
            Assert.EndsWith("\tCp.Error\tboom", received[1]);
            Assert.DoesNotContain("\t\tCp.Error", received[1]);
        }

        [Fact]
        public void Debug_mode_sends_the_banner_first()
        {
            var received = new List<string>();
            var logger = new EventLogger();
            logger.NewLogEntry += received.Add;
            var settings = new AgentSettings(logger);
            // In debug mode the banner is raised as its own entry before the event, so one event
            // yields two entries.
            settings.AgentLogs.AgentDebugMode = true;
            logger.Settings = settings;

            logger.AddEvent("Cp.Event", "hello");
            logger.CloseLogger();

            Assert.Equal(2, received.Count);
            Assert.Contains("Logging Started", received[0]);
        }

        [Fact]
        public void Without_settings_entries_are_dropped()
        {
            var received = new List<string>();
            var logger = new EventLogger();
            logger.NewLogEntry += received.Add;

            logger.AddEvent("Cp.Event", "hello");
            logger.CloseLogger();

            Assert.Empty(received);
        }
    }

    public class TriggeredExtTasksLoggerTests
    {
        [Fact]
        public void Each_context_logs_to_its_own_file_without_settings()
        {
            // A unique context keeps the file name from colliding with other runs.
            var context = "Ctx" + Guid.NewGuid().ToString("N");
            var file = string.Format(new AgentValues().TriggeredExtTasksLogFileTemplate, context);
            // No settings are assigned: this logger writes on its own.
            var logger = new TriggeredExtTasksLogger(context);

            logger.AddEvent("Cp.Task", "ran");
            logger.AddException("Cp.Task", "failed");
            logger.CloseLogger();

            var lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Contains("Logging Started", lines[1]);
            // The two entries are the last two lines, after the banner.
            Assert.EndsWith("\t\tCp.Task\t\tran", lines[lines.Length - 2]);
            Assert.EndsWith("\tCp.Task\tfailed", lines[lines.Length - 1]);
        }

        [Fact]
        public void Blank_context_logs_to_the_unknown_file()
        {
            var file = string.Format(new AgentValues().TriggeredExtTasksLogFileTemplate, "Unknown");
            // A context made only of spaces counts as blank and maps to "Unknown" in the file
            // name.
            var logger = new TriggeredExtTasksLogger("  ");

            logger.AddEvent("Cp.Blank", "ran");
            logger.CloseLogger();

            var text = File.ReadAllText(file);
            File.Delete(file);
            Assert.Contains("\t\tCp.Blank\t\tran", text);
        }
    }
}
