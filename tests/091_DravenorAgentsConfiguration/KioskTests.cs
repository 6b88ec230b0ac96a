/*
 * Tests the kiosk setting classes, each of which takes one VUEMKioskSettings row at a time through
 * ProcessSingleSetting. It also tests ToolDescription.Start for a program that cannot be started.
 * Rows carry the payload in Value and an on or off flag in State, and for websites the display
 * names are in Reserved01. ListLogger keeps only event messages so that a test can check what
 * Start logged; exceptions and warnings are dropped.
 */
using System;
using System.Collections.Generic;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.DravenorAgentsConfiguration
{
    public class KioskTests
    {
        private sealed class ListLogger : ILogger
        {
            public readonly List<string> Events = new List<string>();
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { Events.Add(message); }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        /// <summary>
        /// State defaults to 0, which reads as disabled in the classes that take their enabled flag
        /// from State.
        /// </summary>
        private static VUEMKioskSettings Row(string name, string value, int state = 0)
        {
            return new VUEMKioskSettings { Name = name, Value = value, State = state };
        }

        [Fact]
        public void PowerSettingsTakeEnabledFromStateAndKeepLastValidTime()
        {
            var power = new KioskModePowerSettings();
            // The seconds are dropped: 08:30:15 is kept as 8 h 30 min.
            power.ProcessSingleSetting(Row(KioskModeRawConstants.SHUTDOWN_AFTER_IDLE_TIME, "08:30:15", 1));
            Assert.True(power.ShutdownAfterEnabled);
            Assert.Equal(new TimeSpan(8, 30, 0), power.ShutdownAfter);

            // 12:60 is not a valid time, so only the enabled flag follows State and the earlier
            // 8:30 stays.
            power.ProcessSingleSetting(Row(KioskModeRawConstants.SHUTDOWN_AFTER_IDLE_TIME, "12:60", 0));
            Assert.False(power.ShutdownAfterEnabled);
            Assert.Equal(new TimeSpan(8, 30, 0), power.ShutdownAfter);

            // 5m does not parse as a number, so the idle time becomes 0, while State still sets
            // the enabled flag.
            power.ProcessSingleSetting(Row(KioskModeRawConstants.SHUTDOWN_AFTER_IDLE_TIME_ENABLED, "5m", 1));
            Assert.True(power.ShutdownAfterIdleEnabled);
            Assert.Equal(0, power.ShutdownAfterIdleTime);
        }

        [Fact]
        public void ToolListDropsMalformedEntriesAndTracksChanges()
        {
            var tools = new KioskModeToolsSettings(new ListLogger());
            // Entries are split on & and their fields on |, in the order name, path, arguments,
            // then three flags. Here 1|0|1 gives enabled and maximized but not auto-launch. The
            // two-field entry and the empty entries are dropped.
            var row = Row(KioskModeConst.TOOLS_PARAMETERS, "Calc|calc.exe|/x|1|0|1&bad|entry&&");
            tools.ProcessSingleSetting(row);
            var tool = Assert.Single(tools.ToolList);
            Assert.Equal("Calc", tool.Name);
            Assert.Equal("calc.exe", tool.FilePath);
            Assert.Equal("/x", tool.Args);
            Assert.True(tool.Enabled && tool.Maximized && !tool.AutoLaunch);
            Assert.True(tools.RecentlyChanged);

            // Feeding the same row again leaves the list unchanged, so RecentlyChanged turns
            // false.
            tools.ProcessSingleSetting(row);
            Assert.False(tools.RecentlyChanged);
        }

        [Fact]
        public void SiteListTakesUrlsFromValueAndNamesFromReserved01()
        {
            var sites = new KioskModeSites();
            // Value holds url;flag pairs separated by |, and Reserved01 holds the names in the
            // same order.
            sites.ProcessSingleSetting(new VUEMKioskSettings
            {
                Name = KioskModeConst.LIST_OF_WEBSITES, Value = "site.org;1|other.org;0", Reserved01 = "Site|Other"
            });
            Assert.Equal(new[] { "site.org", "other.org" }, sites.SiteList.ConvertAll(s => s.Url));
            Assert.Equal(new[] { "Site", "Other" }, sites.SiteList.ConvertAll(s => s.Name));
            Assert.Equal(new[] { true, false }, sites.SiteList.ConvertAll(s => s.IsEnabled));
        }

        [Fact]
        public void ToolThatCannotStartIsLoggedAndReportsFalse()
        {
            var logger = new ListLogger();
            // The GUID gives a path that cannot exist, so Start fails, and the log entry must name
            // that path.
            var tool = new ToolDescription(logger) { FilePath = "/nonexistent/dir/tool-" + Guid.NewGuid() };
            Assert.False(tool.Start());
            Assert.Contains(logger.Events, e => e.Contains(tool.FilePath));
        }

        [Fact]
        public void ToolWithBracesInItsArgumentsIsStartedWithThem()
        {
            var logger = new ListLogger();
            // Braces in Args do not change the outcome: the start still fails only for the missing
            // path and is logged in the same way.
            var tool = new ToolDescription(logger) { FilePath = "/nonexistent/dir/tool-" + Guid.NewGuid(), Args = "/id {6B29FC40-CA47-1067-B31D-00DD010662DA}" };
            Assert.False(tool.Start());
            Assert.Contains(logger.Events, e => e.Contains(tool.FilePath));
        }
    }
}
