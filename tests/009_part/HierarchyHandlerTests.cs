/*
 * Tests the process-hierarchy controller in two ways. Check sends a request carrying a process id
 * and a child path through Pipe.Verdict, with the feature switch set directly in the agent's
 * private settings. The second test calls the private rule matcher by reflection to see how
 * block-list and allow-list rules treat a matching and a non-matching path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.Part009
{
    public class HierarchyHandlerTests
    {
        private static short Check(string enabled, uint pid)
        {
            var agent = new ProcessHierarchyAgent(new NullLogger(), true);
            Pipe.SetField(agent, "settings", new List<ProcessHierarchyControlSetting> { new ProcessHierarchyControlSetting { Setting = "EnableFeature", Value = enabled } });
            // Field 1 carries the pid as four raw bytes, not as text.
            byte[] request = Pipe.Request((1, BitConverter.GetBytes(pid)), Pipe.Text(2, @"C:\apps\child.exe"));
            return Pipe.Verdict(pipe => new ProcessHierarchyController(request, request.Length, agent, pipe, new NullLogger()));
        }

        [Fact]
        public void DisabledControlAllowsAndAnUnknownProcessIsAnError()
        {
            Assert.Equal(0, Check("0", 999999));
            // With the feature on, the same pid gives -1 instead.
            Assert.Equal(-1, Check("1", 999999));
        }

        [Fact]
        public void ABlockRuleBlocksMatchingChildrenAndAnAllowRuleBlocksTheOthers()
        {
            string child = Path.GetTempFileName();
            var agent = new ProcessHierarchyAgent(new NullLogger(), true);
            // Only the private matcher is called, so a bare 12-byte header and a null pipe
            // suffice.
            var handler = new ProcessHierarchyController(new byte[12], 12, agent, null, new NullLogger());
            MethodInfo matches = typeof(ProcessHierarchyController).GetMethod("MatchesChildProcessRules", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<PolicyType, string, bool> blocked = (policy, file) => (bool)matches.Invoke(handler, new object[]
            {
                new ProcessHierarchyControlRule { PolicyType = policy, ChildProcessConditions = new List<GeneralConditionBase> { new GeneralPathCondition(child) } },
                new GeneralFileMatchInfo { Path = file }
            });

            Assert.True(blocked(PolicyType.BlockListMode, child));
            Assert.False(blocked(PolicyType.BlockListMode, child + ".other"));
            Assert.False(blocked(PolicyType.AllowListMode, child));
            // The allow-list rule reports the matching file as unblocked and the other path as
            // blocked.
            Assert.True(blocked(PolicyType.AllowListMode, child + ".other"));
            File.Delete(child);
        }
    }
}
