/*
 * Exercises the directory-services controller's group diff, its debug-only logging of group
 * changes, the AD site lookup and the user attribute lookup. Each test builds a controller over
 * fresh settings that differ only in the agent debug-mode flag. The shared list logger lets the
 * assertions check which events were written. Both diff methods take the cached group SIDs first
 * and the current ones second.
 */
using System;
using System.Collections.Generic;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Agent.DirectoryServices.Controller;
using Xunit;

namespace Tests.DirectoryServices038
{
    /// <summary>
    /// Keeps each logged message in one of three lists by kind and drops the code path, so tests
    /// can check exact message text and counts.
    /// </summary>
    internal sealed class ListLogger : ILogger
    {
        public readonly List<string> Exceptions = new List<string>();
        public readonly List<string> Events = new List<string>();
        public readonly List<string> Warnings = new List<string>();
        public void AddException(string codePath, string message) { Exceptions.Add(message); }
        public void AddEvent(string codePath, string message) { Events.Add(message); }
        public void AddWarning(string codePath, string message) { Warnings.Add(message); }
        public void InitLog() { }
    }

    public class DirectoryServicesControllerTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so this logger starts empty in every
        /// test.
        /// </summary>
        private readonly ListLogger _logger = new ListLogger();

        /// <summary>
        /// Debug mode is what turns on per-group event logging; with it off, the group methods are
        /// expected to write no events.
        /// </summary>
        private DirectoryServicesController Controller(bool debug)
        {
            var settings = new AgentSettings(_logger);
            settings.AgentLogs.AgentDebugMode = debug;
            return new DirectoryServicesController(_logger, settings);
        }

        [Fact]
        public void GroupDiff_AgainstCachedGroups_GivesNewAndRemovedInOrder()
        {
            var controller = Controller(false);
            var cached = new List<string> { "S-1-5-21-1-2-3-1101", "S-1-5-21-1-2-3-1102", "S-1-5-21-1-2-3-1103" };
            var current = new List<string> { "S-1-5-21-1-2-3-1104", "S-1-5-21-1-2-3-1102", "S-1-5-21-1-2-3-1105" };

            // New groups keep the order of the current list (1104, then 1105). Removed groups keep
            // the order of the cached list (1101, then 1103). 1102 is in both lists, so it appears
            // in neither result.
            Assert.Equal(new[] { "S-1-5-21-1-2-3-1104", "S-1-5-21-1-2-3-1105" }, controller.GetNewDirectoryServiceGroups(cached, current));
            Assert.Equal(new[] { "S-1-5-21-1-2-3-1101", "S-1-5-21-1-2-3-1103" }, controller.GetRemovedDirectoryServiceGroups(cached, current));
            // With debug mode off, computing both diffs writes no events at all.
            Assert.Empty(_logger.Events);
        }

        [Fact]
        public void GroupDiff_InDebugMode_LogsEachChangedGroupWithItsNameAndSid()
        {
            // Cached holds 544 and 1001 and current holds 1001 and 1002. So 1002 is the one new
            // group, 544 is the one removed group, and 1001 is not logged.
            var controller = Controller(true);
            var cached = new List<string> { "S-1-5-32-544", "S-1-5-21-1-2-3-1001" };
            var current = new List<string> { "S-1-5-21-1-2-3-1001", "S-1-5-21-1-2-3-1002" };

            controller.GetNewDirectoryServiceGroups(cached, current);
            controller.GetRemovedDirectoryServiceGroups(cached, current);

            // An unresolved SID stands as its own name; the well-known one is translated.
            Assert.Equal(new[]
            {
                "New Active Directory Group: S-1-5-21-1-2-3-1002 (SID: S-1-5-21-1-2-3-1002)",
                @"Removed Active Directory Group: BUILTIN\Administrators (SID: S-1-5-32-544)"
            }, _logger.Events);
        }

        [Fact]
        public void LogUserGroups_OutsideDebugMode_ResolvesAndLogsNothing()
        {
            // Not a SID: resolving it would throw, so this passes only if nothing is resolved.
            Controller(false).LogUserDirectoryServiceGroups(new List<string> { "not-a-sid" }, true);

            Assert.Empty(_logger.Events);
        }

        [Fact]
        public void AdSiteName_WithoutDomain_IsFalseAndEmpty()
        {
            // Outside a domain the lookup returns false and sets the out value to the empty string
            // rather than null.
            Assert.False(Controller(false).GetCurrentAdSiteName(out string site));
            Assert.Equal(string.Empty, site);
        }

        [Fact]
        public void UserAttribute_WithoutDirectory_HelperFaultSurfacesAsAggregateException()
        {
            // The filter condition caller (050) catches this and counts the condition as unmet.
            Assert.Throws<AggregateException>(() =>
                Controller(false).GetActiveDirectoryUserAttribute(Environment.UserName, Environment.UserDomainName, "mail"));
        }
    }
}
